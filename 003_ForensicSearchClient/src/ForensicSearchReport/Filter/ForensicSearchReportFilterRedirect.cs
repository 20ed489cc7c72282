using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Workspace;
using Genetec.Sdk.Workspace.Pages;

namespace ForensicSearchClient.ForensicSearchReport.Filter
{
    /// <summary>
    /// Report filter that hosts the forensic search filter view and converts its view model to and
    /// from the filter string that the forensic search report's query carries to the role.
    /// </summary>
    public class ForensicSearchReportFilterRedirect : ReportFilter
    {
        public ForensicSearchReportFilterRedirect(Workspace workspace)
        {
            ForensicSearchReportFilterViewModel = new ForensicSearchReportFilterViewModel();
            ForensicSearchReportFilterViewModel.PropertyChanged += (s, e) => { OnModified(); };
            Content = new ForensicSearchReportFilterView(ForensicSearchReportFilterViewModel, workspace);
        }

        public ForensicSearchReportFilterViewModel ForensicSearchReportFilterViewModel { get; }

        protected override string FilterName => "Forensic search";

        protected override bool IsStateValid => true;

        protected override string FilterData
        {
            get => SerializationHelper.SerializeToString(ForensicSearchReportFilterViewModel.ForensicSearchFilter);
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    ForensicSearchReportFilterViewModel.ForensicSearchFilter =
                        SerializationHelper.DeserializeFromString<ForensicSearchCommon.Filters.ForensicSearchReportFilter>(value);
                }
            }
        }

        protected override void Initialize()
        {
            ForensicSearchReportFilterViewModel.Initialize();
        }
    }
}
