using System.Collections.Generic;
using ForensicSearchClient.ConfigPages;
using ForensicSearchClient.ForensicSearchReport.Filter;
using ForensicSearchClient.LicensePlateSearchReport;
using ForensicSearchClient.Service;
using Genetec.Sdk.Workspace;
using Genetec.Sdk.Workspace.Modules;

namespace ForensicSearchClient
{
    /// <summary>
    /// Start of the client plug-in: the workspace loads it and it registers the service first (the
    /// forensic filter view asks for it), then the camera selection page of the role, the licence
    /// plate search page and the forensic search report filter.
    /// </summary>
    public class ForensicSearchClientModule : Module
    {
        private readonly List<Component> components = new List<Component>();
        private ForensicSearchClientService service;

        public override void Load()
        {
            service = new ForensicSearchClientService();
            Workspace.Services.Register(service);
            components.Add(new CameraPluginConfigPage());
            components.Add(new LicensePlateSearchReportPageDescriptor());
            components.Add(new ForensicSearchReportFilterRedirect(Workspace));
            components.ForEach(Workspace.Components.Register);
        }

        public override void Unload()
        {
            components.ForEach(Workspace.Components.Unregister);
            components.Clear();
            Workspace.Services.Unregister(service);
            service.Dispose();
        }
    }
}
