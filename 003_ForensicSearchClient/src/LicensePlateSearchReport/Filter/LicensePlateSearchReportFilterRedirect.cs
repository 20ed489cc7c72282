/*
 * Connects a report page's filter panel to a view model that holds a license plate filter object.
 * The constructor builds the view model and its view, and passes every view model property change
 * on as a filter modification. FilterData turns that filter object into a string and back, which
 * is how the page saves and restores it. Failures in any step are tracked and swallowed rather
 * than thrown.
 */
using System;
using System.ComponentModel;
using ForensicSearchCommon.Logging;
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Workspace;
using Genetec.Sdk.Workspace.Pages;

namespace ForensicSearchClient.LicensePlateSearchReport.Filter
{
    public class LicensePlateSearchReportFilterRedirect : ReportFilter
    {
        private readonly LoggingHandler loggingHandler = new LoggingHandler();

        #region Ctor

        public LicensePlateSearchReportFilterRedirect(Workspace workspace)
        {
            try
            {
                loggingHandler.Init();
                Log.Debug("Start license report page");
                LicensePlateSearchReportFilterViewModel = new LicensePlateSearchReportFilterViewModel();

                // Any PropertyChanged from the view model marks this filter as modified, including
                // the empty-name one raised when the whole filter object is replaced.
                LicensePlateSearchReportFilterViewModel.PropertyChanged +=
                    (s, e) => { OnModified(); };

                Content = new LicensePlateSearchReportFilterView(LicensePlateSearchReportFilterViewModel, workspace);
                // Signals a modification once, right after the view is set and before any user
                // edit.
                OnModified();
            }
            catch (Exception exception)
            {
                // A failure here can leave the view model or Content unset; the exception is
                // tracked, not rethrown.
                TrackerFactory.Instance.TrackException(exception, "Failed to start license plate report page");
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the Filter ViewModel backing up this object.
        /// </summary>
        public LicensePlateSearchReportFilterViewModel LicensePlateSearchReportFilterViewModel { get; set; }

        /// <summary>
        /// Public passthrough to the protected FilterData, used by the page's Serialize and
        /// Deserialize.
        /// </summary>
        public string FilterDataProxy
        {
            get => FilterData;
            set => FilterData = value;
        }

        protected override string FilterName => "License plates";

        /// <summary>
        /// The filter is never reported invalid, whatever its contents.
        /// </summary>
        protected override bool IsStateValid => true;

        /// <summary>
        /// FilterData property override.
        /// Serializes and deserializes a LprSearch
        /// </summary>
        protected override string FilterData
        {
            get
            {
                try
                {
                    return SerializationHelper.SerializeToString(LicensePlateSearchReportFilterViewModel
                        .LicensePlateFilter);
                }
                catch (Exception exception)
                {
                    TrackerFactory.Instance.TrackException(exception, "Failed to get license plate report filter data");
                    // An empty string round-trips: the setter treats it as no saved data and
                    // applies defaults.
                    return string.Empty;
                }
            }
            set
            {
                try
                {
                    // Null, empty or whitespace data means nothing was saved, so the current
                    // filter gets images included and the plate section expanded. These writes go
                    // straight to the filter object rather than through the view model's wrapper
                    // setters, so the view model raises no PropertyChanged for them.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        LicensePlateSearchReportFilterViewModel.LicensePlateFilter.IncludeImages = true;
                        LicensePlateSearchReportFilterViewModel.LicensePlateFilter.IsLicensePlatesExpanded = true;
                        return;
                    }

                    // A null result keeps the current filter. A different non-null instance goes
                    // through the view model setter, which raises PropertyChanged with an empty
                    // name and so marks the filter modified.
                    LicensePlateSearchReportFilterViewModel.LicensePlateFilter =
                        SerializationHelper.DeserializeFromString<ForensicSearchCommon.Filters.
                            LicensePlateSearchReportFilter>(value)
                        ?? LicensePlateSearchReportFilterViewModel.LicensePlateFilter;

                }
                catch (Exception exception)
                {
                    TrackerFactory.Instance.TrackException(exception, "Failed to set license plate report filter data");
                }
            }
        }

        protected override void Initialize()
        {
            try
            {
                LicensePlateSearchReportFilterViewModel.Initialize();
            }
            catch (Exception exception)
            {
                TrackerFactory.Instance.TrackException(exception, "Failed to initialize license plate report filter");
            }
        }
    }
}
