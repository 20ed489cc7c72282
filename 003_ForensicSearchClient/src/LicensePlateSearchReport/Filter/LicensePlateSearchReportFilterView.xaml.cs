using Genetec.Sdk.Workspace;

namespace ForensicSearchClient.LicensePlateSearchReport.Filter
{
    /// <summary>
    /// Plate filter panel: plate text and options, bound to the view model.
    /// </summary>
    public partial class LicensePlateSearchReportFilterView
    {
        public LicensePlateSearchReportFilterView(LicensePlateSearchReportFilterViewModel viewModel, Workspace workspace)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
