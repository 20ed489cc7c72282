/*
 * Builds a tree of folders, roles and cameras for picking cameras, rooted at the system
 * configuration entity. Refresh builds a browse root whose EntityItem nodes register themselves in
 * treeItems as they are created. Search clears the tree and runs an SDK entity-configuration query
 * on a background task to fill searchList, adding each hit's ancestors and the contents of
 * matching folders. It then queues, on the dispatcher, a search-mode root that shows only listed
 * entities. Nodes report checkbox changes through AddSelectedCamera and RemoveSelectedCamera,
 * which raise SelectedItemChanged. Initialize must run before Refresh or Search, since both read
 * SdkEngine.
 */
namespace ForensicSearchClient.ConfigPages.SelectCamera
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Genetec.Sdk;
    using Genetec.Sdk.Entities;
    using Genetec.Sdk.Queries;

    /// <summary>
    /// Interaction logic for CameraTreeSelector.xaml.
    /// </summary>
    public partial class CameraTreeSelector : UserControl
    {
        /// <summary>
        /// Index from entity Guid to the live browse-mode nodes showing that entity; one entity can
        /// have several nodes, so each key holds a list. AddItem fills it, RemoveItem drops
        /// collapsed children and ClearItems empties it; search-mode nodes are not registered.
        /// </summary>
        private readonly Dictionary<Guid, List<EntityItem>> treeItems = new Dictionary<Guid, List<EntityItem>>();
        /// <summary>
        /// Backing store for CameraItems; Refresh and Search clear it before adding a new system
        /// configuration root.
        /// </summary>
        private readonly ObservableCollection<EntityItem> rootItems = new ObservableCollection<EntityItem>();

        /// <summary>
        /// Entities whose checkbox is checked, kept unique by Guid; every add or remove that passes
        /// the Guid test raises SelectedItemChanged.
        /// </summary>
        private readonly List<Entity> selectyedCameraList = new List<Entity>();

        /// <summary>
        /// Entities listed by the current search, with their folder or role ancestors and the
        /// contents of matching folders, each with the expand state its search-mode node opens
        /// with.
        /// </summary>
        private List<SearchItem> searchList = new List<SearchItem>();

        /// <summary>
        /// Cameras already configured; any entity whose Guid is here is left out of search results,
        /// expanded children and the selection.
        /// </summary>
        private List<CameraData> allreadyAddedCameras = new List<CameraData>();

        /// <summary>
        /// The continuation of the latest search, which CancelSearch blocks on.
        /// </summary>
        private Task searchTask;
        /// <summary>
        /// Token source of the latest search; Search replaces it and CancelSearch cancels it.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Rows visited by the query loop, reset at the start of each search and only written to
        /// the debug log.
        /// </summary>
        private int entitiesCounter;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraTreeSelector"/> class.
        /// </summary>
        public CameraTreeSelector()
        {
            // The read-only wrapper follows rootItems, so roots added later by Refresh or a search
            // continuation show up in CameraItems without reassigning the property.
            this.CameraItems = new ReadOnlyObservableCollection<EntityItem>(this.rootItems);
            this.InitializeComponent();
        }

        /// <summary>
        /// Fires when user is selecting item in tree.
        /// </summary>
        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// Gets camera items.
        /// </summary>
        public ReadOnlyObservableCollection<EntityItem> CameraItems { get; private set; }

        /// <summary>
        /// Gets or sets Entity filter list. Default to All type.
        /// </summary>
        public ICollection<EntityType> EntityFilter { get; set; }

        /// <summary>
        /// Gets the list of selectd item guids.
        /// </summary>
        public ICollection<Guid> SelectedItemList
        {
            get
            {
                // Walks every node reachable from the roots and collects checked Guids; the
                // HashSet keeps one Guid when an entity is checked in several nodes. Collapsed
                // nodes hold only the unchecked placeholder, so nothing below them is counted.
                var selectedItems = new HashSet<Guid>();

                foreach (var root in this.rootItems)
                {
                    GetSelectedItems(root, selectedItems);
                }

                return selectedItems;
            }
        }

        private IEngine SdkEngine { get; set; }

        /// <summary>
        /// Add the selected camera in the list.
        /// </summary>
        /// <param name="entity">Camera to be selected.</param>
        public void AddSelectedCamera(Entity entity)
        {
            // Comparing by Guid keeps one entry per entity even when several nodes or Entity
            // instances report it; checking an entity already present raises no event.
            if (!this.selectyedCameraList.Any(i => i.Guid == entity.Guid))
            {
                this.selectyedCameraList.Add(entity);
                this.OnSelectedItemChanged(this.selectyedCameraList.Count);
            }
        }

        /// <summary>
        /// Remove the selected camera from the list.
        /// </summary>
        /// <param name="entity">Camera to be unselected.</param>
        public void RemoveSelectedCamera(Entity entity)
        {
            // The event is raised only when an entry with this Guid was found; an unknown entity
            // changes nothing.
            if (this.selectyedCameraList.Any(i => i.Guid == entity.Guid))
            {
                this.selectyedCameraList.Remove(entity);
                this.OnSelectedItemChanged(this.selectyedCameraList.Count);
            }
        }

        /// <summary>
        /// Initializes the control with an Engine.
        /// </summary>
        /// <param name="sdk">SDK engine.</param>
        /// <param name="allreadyAddedCameras">Allready added cameras.</param>
        public void Initialize(Engine sdk, List<CameraData> allreadyAddedCameras)
        {
            // SdkEngine has to be set before the Refresh call below, which reads the system
            // configuration entity from it.
            if (sdk is null)
            {
                throw new ArgumentNullException(nameof(sdk));
            }

            this.SdkEngine = sdk;
            this.allreadyAddedCameras = allreadyAddedCameras;
            this.Refresh();
        }

        /// <summary>
        /// Cancel the camera seach.
        /// </summary>
        public void CancelSearch()
        {
            // Cancels the current search, then blocks until its task ends; the continuation only
            // queues its UI work, and that work does nothing once the search is cancelled, so no
            // continuation touches the tree after this returns.
            this.cts?.Cancel();
            this.searchTask?.Wait();
            // The search's own dispatcher callbacks skip the cursor reset once cancelled, so this
            // call is what clears the wait cursor after a cancel.
            this.Dispatcher.Invoke(
                delegate
                {
                    Mouse.OverrideCursor = null;
                });
        }

        /// <summary>
        /// Refreshes the tree view.
        /// </summary>
        public void Refresh()
        {
            // The index is cleared first; the new root's constructor registers itself again
            // through AddItem.
            this.ClearItems();
            this.rootItems.Clear();

            var sysConfigEntity = this.SdkEngine.GetEntity(SdkGuids.SystemConfiguration);
            // With no system configuration entity the tree stays empty.
            if (sysConfigEntity != null)
            {
                // Browse mode: searchMode false, no found list and an empty search string, so
                // every child passing the filters appears and names are not split for
                // highlighting.
                this.rootItems.Add(new EntityItem(this.SdkEngine, this, sysConfigEntity, this.allreadyAddedCameras, false, null, string.Empty));
            }
        }

        /// <summary>
        /// Seach section.
        /// </summary>
        /// <param name="searchString">Seach string.</param>
        /// <param name="dialog">Camera select dialog.</param>
        public void Search(string searchString, SelectCameraDialog dialog)
        {
            this.ClearItems();
            this.rootItems.Clear();
            // Each search fills a list of its own, so a query left running by a cancelled search
            // cannot add to the list of a later one.
            this.searchList = new List<SearchItem>();

            var sysConfigEntity = this.SdkEngine.GetEntity(SdkGuids.SystemConfiguration);
            // Without the system configuration entity no search runs, the buttons stay enabled and
            // the tree stays empty.
            if (sysConfigEntity != null)
            {
                // The buttons stay disabled until the continuation re-enables them, which it skips
                // when the search is cancelled.
                dialog.DisableButtonInput();

                // Invoke rather than InvokeAsync, so the wait cursor is set before the background
                // task starts.
                this.Dispatcher.Invoke(
                        delegate
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                        });

                #pragma warning disable CA1416
                // A new token source per search; the search and its continuation keep their own.
                var searchCts = this.cts = new CancellationTokenSource();
                // Measures from task start to the continuation; the time is logged only when the
                // search was not cancelled.
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                // The continuation runs whether SearchEntities completes or throws; a failed
                // search is logged and still builds the tree from whatever searchList holds.
                this.searchTask = Task.Run(() => { this.SearchEntities(searchString, searchCts); }).ContinueWith(
                    delegate (Task search)
                    {
                        // search.Exception is the AggregateException that wraps what
                        // SearchEntities threw.
                        if (search.IsFaulted)
                        {
                            Telvonex.LoggerRegistryConfig.Log.Error($"Config tool add camera search failed {search.Exception}");
                        }

                        if (!searchCts.IsCancellationRequested)
                        {
                            stopwatch.Stop();
                            Telvonex.LoggerRegistryConfig.Log.Debug($"Config tool add camera search time = {stopwatch.ElapsedMilliseconds} ms");
                            // Queued, not waited for, because CancelSearch waits for this task on
                            // the UI thread; a cancel before they run leaves tree and buttons alone.
                            this.Dispatcher.InvokeAsync(
                                    delegate
                                    {
                                        // In search mode the root and every node it expands show
                                        // only entities in searchList, with names split around the
                                        // search string for highlighting.
                                        if (!searchCts.IsCancellationRequested)
                                            this.rootItems.Add(new EntityItem(this.SdkEngine, this, sysConfigEntity, this.allreadyAddedCameras, true, this.searchList, searchString));
                                    });

                            this.Dispatcher.InvokeAsync(
                                delegate
                                {
                                    if (!searchCts.IsCancellationRequested)
                                    {
                                        Mouse.OverrideCursor = null;
                                        dialog.EnableButtonInput();
                                    }
                                });
                        }
                    });
                #pragma warning restore CA1416
            }
        }

        internal void AddItem(EntityItem item)
        {
            // Registers the node under its entity Guid, creating that Guid's list on first use.
            this.GetItemList(item.Guid).Add(item);
        }

        internal void ClearItems()
        {
            // Only the index is dropped; nodes already in rootItems stay on screen until rootItems
            // is cleared, which Refresh and Search do next.
            this.treeItems.Clear();
        }

        internal void RemoveItem(EntityItem item)
        {
            // Removes one node instance; the Guid's list stays in the index even when it becomes
            // empty.
            this.GetItemList(item.Guid).Remove(item);
        }

        /// <summary>
        /// Raise the checkbox select event.
        /// </summary>
        /// <param name="selectedCounter">Selected checkboxes.</param>
        protected virtual void OnSelectedItemChanged(int selectedCounter)
        {
            // Handlers get EventArgs.Empty and read the selection themselves, for example through
            // SelectedItemList.
            this.SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }

        private static void GetSelectedItems(EntityItem item, ICollection<Guid> selectedItems)
        {
            // Depth-first; a camera node has null Children and contributes only itself.
            if (item.IsChecked)
            {
                selectedItems.Add(item.Guid);
            }

            if (item.Children != null)
            {
                foreach (var child in item.Children)
                {
                    GetSelectedItems(child, selectedItems);
                }
            }
        }

        private Entity GetParent(Entity entity)
        {
            // Returns the first hierarchical parent, in the order HierarchicalParents lists them,
            // that is a folder or role, or null when none is. Each call climbs one level, which
            // SearchEntities repeats to collect every ancestor.
            foreach (Guid parent in entity.HierarchicalParents)
            {
                var parentEntity = this.SdkEngine.GetEntity(parent);
                if (parentEntity.EntityType == EntityType.Folder || parentEntity.EntityType == EntityType.Role)
                {
                    return parentEntity;
                }
            }

            return null;
        }

        private void AddChildren(string searchText, Entity startNode, bool addAll, List<CameraData> allreadyAddedCameras, CancellationTokenSource cts)
        {
            // Depth-first walk from startNode that adds matching folders, roles and metadata
            // cameras to searchList. With addAll true every visited node counts as a match and is
            // added with IsExpand false, so a matched folder's contents appear collapsed; with
            // addAll false only names containing searchText, ignoring case, are added, and they
            // open expanded. The token is checked before each node and each child.
            if (cts.IsCancellationRequested)
            {
                return;
            }

            // The non-short-circuit | evaluates the name test even when addAll is true; either
            // side being true admits the node.
            if (startNode.Name.ToLower().Contains(searchText.ToLower()) | addAll)
            {
                if (!this.searchList.Any(x => x.Entity == startNode))
                {
                    if (startNode.EntityType == EntityType.Role ||
                        startNode.EntityType == EntityType.Folder ||
                        EntityItem.IsTelvonexMetadataCamera(this.SdkEngine, startNode))
                    {
                        // A camera that is already configured is not listed, but the walk still
                        // goes on into its children below.
                        if (allreadyAddedCameras.Where(i => i.Id == startNode.Guid).Count() <= 0)
                        {
                            this.searchList.Add(new SearchItem(startNode, !addAll));
                        }
                    }
                }
            }

            if (startNode.HierarchicalChildren.Count != 0)
            {
                foreach (Guid childGuid in startNode.HierarchicalChildren)
                {
                    var child = this.SdkEngine.GetEntity(childGuid);
                    // Only folders and cameras are descended into; roles and other child types are
                    // neither listed nor walked.
                    if (child.EntityType == EntityType.Folder || child.EntityType == EntityType.Camera)
                    {
                        if (!cts.IsCancellationRequested)
                        {
                            this.AddChildren(searchText, child, addAll, allreadyAddedCameras, cts);
                        }
                    }
                }
            }
        }

        private List<EntityItem> GetItemList(Guid id)
        {
            // The list returned is the one stored in treeItems, so the caller's Add or Remove
            // changes the index directly.
            List<EntityItem> itemList;
            if (this.treeItems.ContainsKey(id))
            {
                itemList = this.treeItems[id];
            }
            else
            {
                itemList = new List<EntityItem>();
                this.treeItems.Add(id, itemList);
            }

            return itemList;
        }

        private async Task GetMatchingNodesAsync(string searchString, List<CameraData> allreadyAddedCameras)
        {
            // Pages through an entity-configuration report for cameras and folders whose names
            // contain searchString. Each folder, role or metadata camera that is neither
            // configured nor already listed is added with IsExpand true. Each page is fetched by
            // wrapping the SDK's BeginQuery and EndQuery pair with Task.Factory.FromAsync.
            const int pageSize = 10000;
            // This search's own list, kept even if a later search replaces the field.
            var searchList = this.searchList;
            var query = this.SdkEngine.ReportManager.CreateReportQuery(ReportType.EntityConfiguration) as EntityConfigurationQuery;
            query.EntityTypeFilter.Add(EntityType.Camera);
            query.EntityTypeFilter.Add(EntityType.Folder);
            query.Name = searchString;
            query.NameSearchMode = StringSearchMode.Contains;
            query.StrictResults = true;
            query.Page = 1;
            query.PageSize = pageSize;
            var isRestCompleted = false;
            while (!isRestCompleted)
            {
                Telvonex.LoggerRegistryConfig.Log.Debug($"Get page {query.Page} searched etities {this.entitiesCounter}");
                var args = await Task.Factory.FromAsync(query.BeginQuery(null, null), result => query.EndQuery(result));
                var rowCount = args.Data.Rows.Count;
                // The loop ends on the first page whose row count is at most pageSize; only a page
                // with more rows than pageSize leads to a request for the next page.
                isRestCompleted = rowCount <= pageSize;
                // loopCount caps the rows read at pageSize; with 10001 rows, for example, only the
                // first 10000 are read.
                var loopCount = isRestCompleted ? rowCount : pageSize;

                foreach (DataRow row in args.Data.Rows)
                {
                    this.entitiesCounter++;
                    for (var index = 0; index < loopCount; index++)
                    {
                        var guid = (Guid)args.Data.Rows[index]["Guid"];
                        var ent = this.SdkEngine.GetEntity(guid);
                        if (ent.EntityType == EntityType.Role ||
                            ent.EntityType == EntityType.Folder ||
                            EntityItem.IsTelvonexMetadataCamera(this.SdkEngine, ent))
                        {
                            // Both tests compare by Guid, against the configured cameras and
                            // against this search's list, so each entity is listed once.
                            if (allreadyAddedCameras.Where(i => i.Id == ent.Guid).Count() <= 0 && searchList.Where(i => i.Entity.Guid == ent.Guid).Count() <= 0)
                            {
                                searchList.Add(new SearchItem(ent, true));
                            }
                        }
                    }
                }

                query.Page++;
            }
        }

        private void SearchEntities(string searchString, CancellationTokenSource cts)
        {
                // Runs on the background task. It fills searchList from the query, then adds every
                // folder or role ancestor of each hit, expanded, and walks the contents of each
                // expanded folder with AddChildren. On cancellation, or when nothing was found, it
                // returns early and leaves searchList as it is.
                this.entitiesCounter = 0;
                try
                {
                    // Wait(token) stops waiting on cancel, but the query task itself keeps running
                    // and may still add to the list this search started with.
                    this.GetMatchingNodesAsync(searchString, this.allreadyAddedCameras).Wait(cts.Token);
                    Telvonex.LoggerRegistryConfig.Log.Debug($"Config tool add camera search total entities = {this.entitiesCounter}");
                } catch(OperationCanceledException) {
                    Telvonex.LoggerRegistryConfig.Log.Debug("OperationCanceledException");
                }

                if (cts.IsCancellationRequested || this.searchList.Count <= 0)
                {
                    return;
                }

                // Iterates a snapshot because ancestors are appended to searchList inside the
                // loop; ancestors added here are not visited by this loop.
                foreach (var item in this.searchList.ToList())
                {
                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }

                    var parent = this.GetParent(item.Entity);
                    while (parent != null)
                    {
                        // An ancestor already listed keeps its entry and expand state; the climb
                        // still continues past it.
                        if (!this.searchList.Any(x => x.Entity == parent))
                        {
                            this.searchList.Add(new SearchItem(parent, true));
                        }

                        parent = this.GetParent(parent);
                    }

                    // Only folders listed with IsExpand true have their contents walked;
                    // AddChildren adds those contents with IsExpand false, so they appear in the
                    // tree but stay collapsed.
                    if (item.Entity.EntityType == EntityType.Folder && item.IsExpand)
                    {
                        if (cts.IsCancellationRequested)
                        {
                            break;
                        }

                        this.AddChildren(searchString, item.Entity, true, this.allreadyAddedCameras, cts);
                    }
                }
        }
    }
}
