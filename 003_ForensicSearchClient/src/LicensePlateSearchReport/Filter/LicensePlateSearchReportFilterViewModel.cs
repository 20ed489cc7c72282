using System.Windows;
using ForensicSearchClient.Properties;
using JetBrains.Annotations;
using ForensicSearchCommon.Filters;
using System.ComponentModel;
using Telvonex.LoggerRegistryConfig;
using System.Runtime.CompilerServices;

namespace ForensicSearchClient.LicensePlateSearchReport.Filter
{
    /// <summary>
    /// Bridges the filter view to a LicensePlateSearchReportFilter; every wrapper property reads
    /// and writes straight through to that object.
    /// </summary>
    public class LicensePlateSearchReportFilterViewModel : FrameworkElement, INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced wholesale when saved filter data is restored, so the wrapper properties always
        /// read the current instance.
        /// </summary>
        private LicensePlateSearchReportFilter licensePlateSearchFilter = new LicensePlateSearchReportFilter();

        #region Ctor

        /// <summary>
        /// Constructor.
        /// </summary>
        public LicensePlateSearchReportFilterViewModel()
        {
            Log.Debug("LicenseSearchReportFilterViewModel");
        }
       
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event that is raised when a property is changed on the object.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Filter used to perform the search.
        /// </summary>
        public LicensePlateSearchReportFilter LicensePlateFilter
        {
            get => licensePlateSearchFilter;
            set
            {
                // Swapping the filter refreshes every binding, since all wrapper properties now read
                // the new instance.
                if (licensePlateSearchFilter != value)
                {
                    licensePlateSearchFilter = value;
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the Filter should contain Images.
        /// </summary>
        public bool? IncludeImages
        {
            // Nullable so the checkbox binding can hold an undetermined state.
            get => licensePlateSearchFilter.IncludeImages;
            set
            {
                // Notification is raised only on a real change, so setting the same value does not
                // mark the filter as modified.
                if (licensePlateSearchFilter.IncludeImages != value)
                {
                    licensePlateSearchFilter.IncludeImages = value;

                    OnPropertyChanged("IncludeImages");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Search String for the License Plate.
        /// </summary>
        public string LprSearchString
        {
            // Plate text for the search; null and empty are passed through as they are.
            get => licensePlateSearchFilter.LicensePlate;
            set
            {
                if (licensePlateSearchFilter.LicensePlate != value)
                {
                    licensePlateSearchFilter.LicensePlate = value;

                    OnPropertyChanged("LprSearchString");
                }
            }
        }

        /// <summary>
        /// Gets or sets the isExpanded property for the License Plate Search.
        /// </summary>
        public bool IsLicensePlatesExpanded
        {
            // Panel expansion is stored in the filter object, so it is saved and restored along
            // with the search criteria.
            get => licensePlateSearchFilter.IsLicensePlatesExpanded;
            set
            {
                if (licensePlateSearchFilter.IsLicensePlatesExpanded != value)
                {
                    licensePlateSearchFilter.IsLicensePlatesExpanded = value;
                    OnPropertyChanged("IsLicensePlatesExpanded");
                }
            }
        }

        /// <summary>
        /// Gets or sets the isExpanded property for the Options selection.
        /// </summary>
        public bool IsOptionsExpanded
        {
            get => licensePlateSearchFilter.IsOptionsExpanded;
            set
            {
                if (licensePlateSearchFilter.IsOptionsExpanded != value)
                {
                    licensePlateSearchFilter.IsOptionsExpanded = value;
                    OnPropertyChanged("IsOptionsExpanded");
                }
            }
        }

        #endregion

        #region Methods
        
        public void Initialize()
        {
        }

        #endregion

        /// <summary>
        /// Notifies subscribers of changes on the specified property name parameter.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Every notification ends in the owning filter calling OnModified.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
