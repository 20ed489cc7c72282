// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController), which these
// machines do not have. It is compiled into UpgradeTasks in the namespace UpgradeTasks, so the
// name ServiceController in ServiceManager.cs resolves to this class and the program's code stays
// as it is. Each installed service is one file "<name>" in the folder named by the setting
// SERVICE_STANDIN_DIR (default: <LocalApplicationData>/service-standin), holding its start type
// and status, e.g. "Automatic Running". Start and Stop change that file, so a run can see them.
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace UpgradeTasks
{
    public class ServiceController : IDisposable
    {
        public ServiceController(string serviceName)
        {
            ServiceName = serviceName;
            Refresh();
        }

        public static string Folder =>
            Environment.GetEnvironmentVariable("SERVICE_STANDIN_DIR") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "service-standin");

        public string ServiceName { get; }

        public ServiceControllerStatus Status { get; private set; }

        public ServiceStartMode StartType { get; private set; }

        private string FilePath => Path.Combine(Folder, ServiceName);

        public static ServiceController[] GetServices()
        {
            if (!Directory.Exists(Folder))
            {
                return new ServiceController[0];
            }
            return Directory.GetFiles(Folder).Select(f => new ServiceController(Path.GetFileName(f))).ToArray();
        }

        public void Refresh()
        {
            if (!File.Exists(FilePath))
            {
                return;
            }
            var parts = File.ReadAllText(FilePath).Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            StartType = (ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), parts[0]);
            Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), parts[1]);
        }

        public void Start()
        {
            Refresh();
            if (!File.Exists(FilePath) || StartType == ServiceStartMode.Disabled)
            {
                throw new InvalidOperationException("Cannot start service " + ServiceName);
            }
            Save(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            Refresh();
            if (!File.Exists(FilePath) || Status != ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException("Cannot stop service " + ServiceName);
            }
            Save(ServiceControllerStatus.Stopped);
        }

        public void Dispose()
        {
        }

        private void Save(ServiceControllerStatus status)
        {
            File.WriteAllText(FilePath, StartType + " " + status);
            Status = status;
        }
    }
}
