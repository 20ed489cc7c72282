/*
 * Provides a configuration page listing the cameras stored in a plugin role's configuration, and
 * writes that list back on save. Setting Entity records the role's Guid and shows the page only
 * for forensic search plugin roles. Refresh reads the role's SpecificConfiguration and fills the
 * shared camera list with one CameraData per resolvable camera. Later edits to that list mark the
 * page dirty, but loading and sorting detach the handler so they do not. Save rebuilds the camera
 * Guids from the list in display order and serializes the configuration back onto the role.
 */
using Telvonex.ApplicationTracking;
using Genetec.Sdk;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Workspace.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telvonex.LoggerRegistryConfig;
using ForensicSearchCommon;

namespace ForensicSearchClient.ConfigPages
{
    #region - CameraData class
    /// <summary>
    /// Holds one camera row for the list: its entity Guid, the text shown and the icon.
    /// </summary>
    public class CameraData
    {
        public CameraData(Guid guid, string cameradInfo, ImageSource entityIcon)
        {
            Id = guid;
            DisplayData = cameradInfo;
            EntityIcon = entityIcon;
        }

        public Guid Id { get; set; }
        public string DisplayData { get; set; }
        public ImageSource EntityIcon { get; set; }
    }
    #endregion

    public class CameraPluginConfigPage : ConfigPage, INotifyPropertyChanged
    {
        #region - Declarations
        private readonly Logger logger;
        private Guid pluginGuid;
        private PluginConfig pluginConfig;
        /// <summary>
        /// Backs CameraListBox; Refresh fills it, and its CollectionChanged handler sets IsDirty.
        /// </summary>
        private SortableObservableCollection<CameraData> cameraList;
        #endregion

        #region - Constructor and Properties
        public CameraPluginConfigPage()
        {
            logger = Logger.CreateClassLogger(typeof(CameraPluginConfigPage));
            pluginConfig = new PluginConfig();
            cameraList = new SortableObservableCollection<CameraData>();
            View = new CameraConfigPageView { DataContext = this };
        }

        public SortableObservableCollection<CameraData> CameraListBox
        {
            get
            {
                // The handler is detached while sorting because each Move raises
                // CollectionChanged, which would otherwise mark the page dirty on every read.
                cameraList.CollectionChanged -= CameraList_CollectionChanged;
                cameraList.Sort(x => x.DisplayData, System.ComponentModel.ListSortDirection.Ascending);
                cameraList.CollectionChanged += CameraList_CollectionChanged;

                return cameraList;
            }
        }

        protected override EntityType EntityType => EntityType.Role;
        protected override string Name => "Camera selection";
        protected override ImageSource Image => new BitmapImage(new Uri("pack://application:,,,/ForensicSearchClient;component/Resources/CameraIcon.png", UriKind.RelativeOrAbsolute));

        /// <summary>
        /// Only the setter exists: it stores the Guid for Refresh and Save, and hides the page
        /// unless the role's subtype is the forensic search plugin. A Guid that is not a role also
        /// hides it.
        /// </summary>
        protected override Guid Entity
        {
            set
            {
                var pluginEntity = Workspace.Sdk.GetEntity(value) as Role;
                pluginGuid = value;

                IsVisible = pluginEntity?.SubType == Globals.ForensicSearchPluginGuid;

                IsDirty = false;
            }
        }
        #endregion

        #region - Public methods

        public void RefreshCameraList()
        {
            Refresh();
        }
        #endregion

        #region - Private methods 
        protected override void Refresh()
        {
            var pluginEntity = Workspace.Sdk.GetEntity(pluginGuid) as Role;
            if (pluginEntity == null)
            {
                return;
            }

            // Detached so loading entries does not set IsDirty. The previous role's cameras are
            // cleared first, also when this role's configuration is empty.
            cameraList.CollectionChanged -= CameraList_CollectionChanged;
            cameraList.Clear();
            if (String.IsNullOrWhiteSpace(pluginEntity.SpecificConfiguration))
            {
                pluginConfig = PluginConfig.GetDefaultConfig();
            }
            else
            {
                // Deserializing replaces pluginConfig, so settings other than CameraList come from
                // the stored text and are written back unchanged by Save.
                pluginConfig = SerializationHelper.DeserializeFromString<PluginConfig>(pluginEntity.SpecificConfiguration);
                foreach (Guid item in pluginConfig.CameraList)
                {
                    var worlordCamera = Workspace.Sdk.GetEntity(item) as Camera;
                    if (worlordCamera == null)
                    {
                        // A Guid that no longer resolves to a camera is skipped, so the next Save
                        // drops it from the configuration.
                        Log.Error("Error Camera does not exist");
                    }
                    else
                    {
                        cameraList.Add(new CameraData(item, worlordCamera.Name, worlordCamera.GetIcon(true)));
                    }
                }
            }
            cameraList.CollectionChanged += CameraList_CollectionChanged;
            logger.TraceDebug("Config page refresh ");
            // An empty property name tells bindings that all properties changed, so the view
            // re-reads CameraListBox and receives it sorted.
            OnPropertyChanged(String.Empty);
        }

        protected override void Save()
        {
            var pluginEntity = Workspace.Sdk.GetEntity(pluginGuid) as Role;
            if (pluginEntity == null)
                return;

            // The list is rebuilt from the sorted list rather than edited, so the saved order is
            // ascending by display name. A missing role returns before this and leaves the stored
            // configuration untouched.
            pluginConfig.CameraList.Clear();
            foreach (var item in CameraListBox)
            {
                pluginConfig.CameraList.Add(item.Id);
            }

            pluginEntity.SpecificConfiguration = SerializationHelper.SerializeToString(pluginConfig);
        }

        protected override void Activate()
        {
            try
            {
                // Exceptions are reported to the tracker and not rethrown; if base.Activate
                // throws, the EntitiesInvalidated subscription is skipped.
                base.Activate();

                Workspace.Sdk.EntitiesInvalidated += EngineOnEntitiesInvalidated;
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackException(ex, "Failed to Activate Plugin");
            }
        }

        protected override void Deactivate()
        {
            base.Deactivate();

            // Removes the handler added in Activate so it does not stay attached to the SDK.
            Workspace.Sdk.EntitiesInvalidated -= EngineOnEntitiesInvalidated;
        }

        private void CameraList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }
        #endregion

        #region - EventHandlers

        private void EngineOnEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs entitiesInvalidated)
        {
        }
        #endregion
    }

    #region - Class SortableObservableCollection implemented for Camera ListView sorting
    /// <summary>
    /// Sorts in place by moving items with Move, so bound views receive move notifications rather
    /// than a reset.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            // Direction values other than Ascending or Descending leave the order unchanged.
            switch (direction)
            {
                case ListSortDirection.Ascending:
                    ApplySort(Items.OrderBy(keySelector));
                    break;
                case ListSortDirection.Descending:
                    ApplySort(Items.OrderByDescending(keySelector));
                    break;
            }
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer)
        {
            ApplySort(Items.OrderBy(keySelector, comparer));
        }

        private void ApplySort(IEnumerable<T> sortedItems)
        {
            var sortedItemsList = sortedItems.ToList();

            // Each item is moved from its current index to its sorted index in turn. For example,
            // [C, A, B] becomes [A, C, B] when A moves from 1 to 0, then [A, B, C] when B moves
            // from 2 to 1, and C stays at 2.
            foreach (var item in sortedItemsList)
            {
                Move(IndexOf(item), sortedItemsList.IndexOf(item));
            }
        }
    }
    #endregion
}
