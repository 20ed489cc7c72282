/*
 * One node of the camera tree, built as a WPF DependencyObject so the view can bind to its expand
 * state, checkbox, icon and name parts. A node that is not a camera starts with one placeholder
 * child so the view shows an expander. Setting IsExpanded true replaces the placeholder with
 * children built from the entity's hierarchical children; setting it false removes them and puts
 * the placeholder back. A child must pass the tree's EntityFilter, be a folder, role or metadata
 * camera, not be configured already and, in search mode, appear in the search list. Checking a
 * node forwards its entity to the owning CameraTreeSelector's selection.
 */
namespace ForensicSearchClient.ConfigPages.SelectCamera
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    using Genetec.Sdk;
    using Genetec.Sdk.Entities;
    using Genetec.Sdk.Queries;


    /// <summary>
    /// Camera tree view entity item.
    /// </summary>
    public sealed class EntityItem : DependencyObject
    {
        /// <summary>
        /// Expand camera tree.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            nameof(IsExpanded),
            typeof(bool),
            typeof(EntityItem),
            new PropertyMetadata(false, OnPropertyIsExpandedChanged));

        /// <summary>
        /// Checkbox value.
        /// </summary>
        public static readonly DependencyProperty CheckBoxSetProperty = DependencyProperty.Register(
            nameof(IsChecked),
            typeof(bool),
            typeof(EntityItem),
            new PropertyMetadata(false, OnCheckBoxSetPropertyChanged));

        /// <summary>
        /// Show or hide checkbox.
        /// </summary>
        public static readonly DependencyProperty CheckBoxVisibleSetProperty = DependencyProperty.Register(
            nameof(IsCheckboxVisible),
            typeof(Visibility),
            typeof(EntityItem));

        /// <summary>
        /// Placeholder child shared by collapsed non-camera nodes; built by the private
        /// constructor, it has no entity, name or Children and is never registered with a tree.
        /// </summary>
        [ThreadStatic]
        private static readonly EntityItem Empty = new EntityItem();
        /// <summary>
        /// Read-only keys, so only this class sets Icon and the three name parts, which Update
        /// fills from the entity name.
        /// </summary>
        private static readonly DependencyPropertyKey IconPropertyKey = DependencyProperty.RegisterReadOnly(nameof(Icon), typeof(ImageSource), typeof(EntityItem), new PropertyMetadata());
        private static readonly DependencyPropertyKey NameLeftPropertyKey = DependencyProperty.RegisterReadOnly(nameof(NameLeft), typeof(string), typeof(EntityItem), new PropertyMetadata());
        private static readonly DependencyPropertyKey NameSelectedPropertyKey = DependencyProperty.RegisterReadOnly(nameof(NameSelected), typeof(string), typeof(EntityItem), new PropertyMetadata());
        private static readonly DependencyPropertyKey NameRightPropertyKey = DependencyProperty.RegisterReadOnly(nameof(NameRight), typeof(string), typeof(EntityItem), new PropertyMetadata());
        private static readonly DependencyProperty TextBackgroundColorProperty = DependencyProperty.Register(nameof(TextBackgroundColor), typeof(Brush), typeof(EntityItem));
        private readonly Entity entity;
        private readonly IEngine sdkEngine;
        /// <summary>
        /// Shared with the tree and handed unchanged to every child, so all nodes of one tree
        /// consult the same lists.
        /// </summary>
        private List<CameraData> allreadyAddedCamerasList;
        private List<SearchItem> searchFoundItemsList;
        /// <summary>
        /// Fixed at construction and passed to children; true limits Expand to entities in
        /// searchFoundItemsList and skips registration in the tree index.
        /// </summary>
        private bool searchMode;
#pragma warning disable SA1401 // Fields should be private
        /// <summary>
        /// Root constructor: the full constructor with no parent, so the root's checkbox starts
        /// unchecked.
        /// </summary>
        internal EntityItem(IEngine sdkEngine, CameraTreeSelector tree, Entity entity, List<CameraData> allreadyAddedCameras, bool searchMode, List<SearchItem> searchFoundItemsList, string searchString)
            : this(sdkEngine, tree, entity, null, allreadyAddedCameras, searchMode, searchFoundItemsList, searchString)
        {
        }

        /// <summary>
        /// Media type a camera's metadata stream must carry for the metadata-camera check to return
        /// true.
        /// </summary>
        private static Guid mediaTypeMetadata = new Guid("b23f13aa-1f1d-4d87-865a-d1d706584504");

        /// <summary>
        /// Non-camera nodes put the placeholder here; cameras leave it empty and never expose it,
        /// since Children stays null for them.
        /// </summary>
        private ObservableCollection<EntityItem> children = new ObservableCollection<EntityItem>();

        private string searchString = string.Empty;

        internal EntityItem(IEngine sdkEngine, CameraTreeSelector tree, Entity entity, EntityItem parent, List<CameraData> allreadyAddedCameras, bool searchMode, List<SearchItem> searchFoundItemsList, string searchString)
        {
            // The constructor fills the fields, the checked state inherited from the parent and
            // the name parts, then either registers the node with the tree or, in search mode,
            // applies the listed expand state.
            if (sdkEngine is null)
            {
                throw new ArgumentNullException(nameof(sdkEngine));
            }

            if (entity is null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            this.allreadyAddedCamerasList = allreadyAddedCameras;
            // Non-camera nodes get the placeholder so the view can offer an expander, and their
            // checkbox is hidden; cameras get no Children collection and a visible checkbox.
            if (entity.EntityType != EntityType.Camera)
            {
                this.children.Add(Empty);
                this.Children = new ReadOnlyObservableCollection<EntityItem>(this.children);
                // A view over the same children, which Expand fills in sorted order.
                this.ChildrenView = new ListCollectionView(this.children);
                this.IsCheckboxVisible = Visibility.Collapsed;
            }
            else
            {
                this.IsCheckboxVisible = Visibility.Visible;
            }

            // These fields are set before IsChecked and IsExpanded are assigned below, because
            // those assignments fire callbacks that read entity, Tree, the lists and searchString.
            this.searchMode = searchMode;
            this.searchFoundItemsList = searchFoundItemsList;
            this.sdkEngine = sdkEngine;
            this.entity = entity;
            this.searchString = searchString;
            this.Tree = tree;
            this.Parent = parent;
            this.Guid = this.entity.Guid;
            if (parent != null)
            {
                // Inheriting a checked parent fires the checkbox callback, so a new camera under a
                // checked node joins the tree's selection as it is created.
                this.IsChecked = parent.IsChecked;
            }

            // Fills the name parts and icon before the node is registered or expanded.
            this.Update(searchString);

            if (!searchMode)
            {
                // Browse-mode nodes join the tree index; a parent's Collapse takes them out again.
                tree.AddItem(this);
            }
            else
            {
                // A listed search-mode node opens as the search decided; setting IsExpanded true
                // runs Expand at once, so the whole listed path below the root is built
                // recursively during construction. A false value matches the default and runs
                // nothing.
                var search = searchFoundItemsList.FirstOrDefault(x => x.Entity == entity);
                if (search != null)
                {
                    this.IsExpanded = search.IsExpand;
                }
            }
        }
#pragma warning restore SA1401 // Fields should be private

        /// <summary>
        /// Used only for the placeholder: entity and Children stay null and no property is set.
        /// </summary>
        private EntityItem()
        {
        }

        /// <summary>
        /// Gets Items.
        /// </summary>
        public ReadOnlyObservableCollection<EntityItem> Children { get; private set; }

        /// <summary>
        /// Gets child view.
        /// </summary>
        public ICollectionView ChildrenView { get; private set; }

        /// <summary>
        /// Gets Entity's Guid.
        /// </summary>
        public Guid Guid { get; private set; }

        /// <summary>
        /// Gets or Sets Icon.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                return (ImageSource)this.GetValue(IconPropertyKey.DependencyProperty);
            }

            private set
            {
                this.SetValue(IconPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets or Sets IsExpanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return (bool)this.GetValue(IsExpandedProperty);
            }

            // A change runs Expand or Collapse through OnPropertyIsExpandedChanged; WPF invokes
            // the callback only when the value actually changes.
            set
            {
                this.SetValue(IsExpandedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Checked.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return (bool)this.GetValue(CheckBoxSetProperty);
            }

            set
            {
                // A change runs OnCheckBoxSetPropertyChanged, which adds or removes the entity in
                // the tree's selection.
                this.SetValue(CheckBoxSetProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Is checkbox is visible.
        /// </summary>
        public Visibility IsCheckboxVisible
        {
            get
            {
                return (Visibility)this.GetValue(CheckBoxVisibleSetProperty);
            }

            set
            {
                this.SetValue(CheckBoxVisibleSetProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets Left part of search text.
        /// </summary>
        public string NameLeft
        {
            get
            {
                return (string)this.GetValue(NameLeftPropertyKey.DependencyProperty);
            }

            private set
            {
                this.SetValue(NameLeftPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets or sets Selected part of search text.
        /// </summary>
        public string NameSelected
        {
            get
            {
                return (string)this.GetValue(NameSelectedPropertyKey.DependencyProperty);
            }

            private set
            {
                this.SetValue(NameSelectedPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets or sets Right part of search text.
        /// </summary>
        public string NameRight
        {
            get
            {
                return (string)this.GetValue(NameRightPropertyKey.DependencyProperty);
            }

            private set
            {
                this.SetValue(NameRightPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets or sets color of selected search text.
        /// </summary>
        public Brush TextBackgroundColor
        {
            get
            {
                return (Brush)this.GetValue(TextBackgroundColorProperty);
            }

            set
            {
                this.SetValue(TextBackgroundColorProperty, value);
            }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        public EntityItem Parent { get; private set; }

        /// <summary>
        /// Gets the tree.
        /// </summary>
        public CameraTreeSelector Tree { get; private set; }

        /// <summary>
        /// Returns if the camera is an telvonex metadata camera.
        /// </summary>
        /// <param name="sdkEngine">Sdk engine type.</param>
        /// <param name="cameraEnt">Camera entity.</param>
        /// <returns>Returns true if camera is an telvonex metadata camera.</returns>
        public static bool IsTelvonexMetadataCamera(IEngine sdkEngine, Entity cameraEnt)
        {
            // Returns true only for a Camera whose video unit reports the expected manufacturer
            // and which has a metadata stream of media type mediaTypeMetadata; a unit with
            // firmware that parses below 9.5 is rejected first.
            var camera = cameraEnt as Camera;
            if (camera == null)
            {
                return false;
            }

            if (cameraEnt.EntityType != EntityType.Camera)
            {
                return false;
            }

            // A unit entity of another type makes this cast throw; a null from GetEntity returns
            // false below.
            var cameraUnit = (VideoUnit)sdkEngine.GetEntity(camera.Unit);
            if (cameraUnit == null)
            {
                return false;
            }

            // Firmware that is null or does not parse as a Version skips this test; "9.4" parses
            // below 9.5 and returns false, while "10.0" passes.
            if (cameraUnit.FirmwareVersion != null)
            {
                if (Version.TryParse(cameraUnit.FirmwareVersion, out var unitFirmware))
                {
                    var telvonexCameraLowestSupportedFw = new Version(9, 5);
                    if (unitFirmware < telvonexCameraLowestSupportedFw)
                    {
                        return false;
                    }
                }
            }

            if (cameraUnit.Manufacturer == null)
            {
                return false;
            }

            // Manufacturer must equal "Telvonex" exactly, case included.
            if (cameraUnit.Manufacturer == "Telvonex")
            {
                // A missing stream list, or no stream of the metadata media type, means false.
                if (camera.MetadataStreams == null)
                {
                    return false;
                }

                var streams = camera.MetadataStreams.FirstOrDefault(x => x.MediaType == mediaTypeMetadata);
                if (streams != null)
                {
                    return true;
                }
            }

            return false;
        }

        private static void OnPropertyIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The static WPF callback hands the change to the instance; the placeholder has no
            // entity and never has IsExpanded changed by this code.
            var entityItem = d as EntityItem;
            entityItem?.OnIsExpandedChanged();
        }

        private static void OnCheckBoxSetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var entityItem = d as EntityItem;
            entityItem?.OnCheckBoxSetPropertyChanged();
        }

        private void Collapse()
        {
            // Each current child is taken out of the tree index, then the placeholder is put back
            // so the expander remains.
            foreach (var child in this.children)
            {
                this.Tree.RemoveItem(child);
            }

            this.children.Clear();
            this.children.Add(Empty);
        }

        private void Expand()
        {
            // Children are rebuilt from scratch on every expand; clearing also removes the
            // placeholder.
            this.children.Clear();
            var childList = new List<EntityItem>();
            foreach (var childGuid in this.entity.HierarchicalChildren)
            {
                var ent = this.sdkEngine.GetEntity(childGuid);
                // Entities missing from the SDK, or whose type is not in the tree's EntityFilter,
                // are skipped.
                if (ent != null && this.Tree.EntityFilter.Contains(ent.EntityType))
                {
                    if (ent.EntityType == EntityType.Role ||
                        ent.EntityType == EntityType.Folder ||
                        IsTelvonexMetadataCamera(this.sdkEngine, ent))
                    {
                        // Configured entities are hidden at every level, not only among cameras.
                        if (this.allreadyAddedCamerasList.Where(i => i.Id == ent.Guid).Count() <= 0)
                        {
                            if (this.searchMode)
                            {
                                // In search mode only entities the search listed appear, so
                                // folders show just the path down to the matches.
                                if (this.searchFoundItemsList.Any(x => x.Entity == ent))
                                {
                                    childList.Add(new EntityItem(this.sdkEngine, this.Tree, ent, this, this.allreadyAddedCamerasList, this.searchMode, this.searchFoundItemsList, this.searchString));
                                }
                            }
                            else
                            {
                                childList.Add(new EntityItem(this.sdkEngine, this.Tree, ent, this, this.allreadyAddedCamerasList, this.searchMode, this.searchFoundItemsList, this.searchString));
                            }
                        }
                    }
                }
            }

            // Sorts by EntityType value first, then by the full display name rebuilt from its
            // three parts. Each child is built, and has expanded itself if its search entry says
            // so, before any of them is inserted.
            childList = childList.OrderBy(x => x.entity.EntityType).ThenBy(x => x.NameLeft + x.NameSelected + x.NameRight).ToList();

            foreach (var child in childList)
            {
                this.children.Add(child);
            }
        }

        private void Update(string searchString)
        {
            // Splits the name around the first match of searchString, ignoring case, for
            // highlighting. For "Lobby Cam 2" and "cam": indexStart is 6, left is "Lobby ",
            // indexRight is 9, selected is "Cam" in the name's own casing, and right is " 2". With
            // no match or an empty search string the whole name goes to NameLeft.
            if (this.entity.Name.IndexOf(searchString, StringComparison.CurrentCultureIgnoreCase) >= 0 && searchString != string.Empty)
            {
                var indexStart = this.entity.Name.IndexOf(searchString, StringComparison.CurrentCultureIgnoreCase);
                var left = this.entity.Name.Substring(0, indexStart);
                var indexRight = this.entity.Name.IndexOf(searchString, StringComparison.CurrentCultureIgnoreCase) + searchString.Length;
                var rigth = this.entity.Name.Substring(indexRight);
                var selected = this.entity.Name.Substring(indexStart, indexRight - indexStart);
                this.NameLeft = left;
                this.NameSelected = selected;
                this.NameRight = rigth;
            }
            else
            {
                this.NameLeft = this.entity.Name;
                this.NameSelected = string.Empty;
                this.NameRight = string.Empty;
            }

            this.Icon = this.entity.GetIcon(true);
        }

        private void AddCameraToSelectedList(Entity ent)
        {
            // A configured camera is never added to the selection even when checked; unchecking
            // always forwards the removal.
            if (this.allreadyAddedCamerasList.Where(i => i.Id == ent.Guid).Count() <= 0)
            {
                this.Tree.AddSelectedCamera(ent);
            }
        }

        private void RemoveCameraFromSelectedList(Entity ent)
        {
            this.Tree.RemoveSelectedCamera(ent);
        }

        private void OnCheckBoxSetPropertyChanged()
        {
            if (this.IsChecked)
            {
                this.AddCameraToSelectedList(this.entity);
            }
            else
            {
                this.RemoveCameraFromSelectedList(this.entity);
            }
        }

        private void OnIsExpandedChanged()
        {
            if (this.IsExpanded)
            {
                this.Expand();
            }
            else
            {
                this.Collapse();
            }
        }
    }
}
