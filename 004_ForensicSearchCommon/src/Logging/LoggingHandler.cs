/*
 * Sets up file logging and then usage tracking in separate try blocks, so a failure in one does
 * not stop the other. Tracking identifies the machine by the first processor ID read through WMI.
 */
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon;
using System;
using System.Management;
using System.Reflection;

namespace ForensicSearchCommon.Logging
{
    public class LoggingHandler
    {
        private static System.IO.DirectoryInfo ComponentsLogDirectory
        {
            get
            {
                var logFolder = new System.IO.DirectoryInfo(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                // CreateSubdirectory creates any missing nested folders and returns the directory,
                // so the path exists on each access.
                return logFolder.CreateSubdirectory(@"Northwind Vision\Components\DebugLogs");
            }
        }

        public void Init()
        {
            try
            {
                Log.Init(string.Empty, string.Empty);
                Log.Settings = new LogSettings(ComponentsLogDirectory.FullName + @"\Northwind Security Center.log", true);
                Log.Debug("Logging initialized");
            }
            catch (Exception e)
            {
                // Trace is used here because Log may not be usable after a failed setup.
                System.Diagnostics.Trace.WriteLine("Logging initialization failed: " + e);
            }

            try
            {
                TrackerFactory.Enabled = Settings.UsageDataCollectionEnabled;
                // The internal application id is chosen only when the user's domain name starts
                // with "NORTHWIND"; any other domain gets the default id.
                TrackerFactory.Init(Environment.UserDomainName.StartsWith("NORTHWIND") ? "TRACKING_APP_ID_INTERNAL" : "TRACKING_APP_ID", "GFS", GetCpuIdentification(), Assembly.GetExecutingAssembly());
                TrackerFactory.Instance.TrackEvent("Session Started");
            }
            catch (Exception e)
            {
                Log.Error("Failed to initialize tracking" + e);
            }
        }

        private string GetCpuIdentification()
        {
            string cpuInfo = string.Empty;
            using ManagementClass mc = new ManagementClass("win32_processor");
            using ManagementObjectCollection instances = mc.GetInstances();
            foreach (ManagementObject mo in instances)
            {
                using (mo)
                {
                    // The check is always true on the first pass, and the break follows, so only
                    // the first processor is read.
                    if (cpuInfo == string.Empty)
                    {
                        cpuInfo = mo.Properties["processorID"].Value.ToString();
                        break;
                    }
                }
            }

            // Returns an empty string when WMI reports no processor instances.
            return cpuInfo;
        }
    }
}
