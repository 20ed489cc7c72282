/*
 * Sets up file logging and usage tracking for the process. Init runs the two steps in separate try
 * blocks, so a tracking failure leaves logging in place. Logs go to a fixed file name in a
 * DebugLogs folder under the common application data directory. Tracking is initialised with an
 * application id, a product code and the first processor's id.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon;

namespace UpgradeTasks.Util
{
    public class LoggingHandler
    {
        static DirectoryInfo ComponentsLogDirectory
        {
            get
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                // CreateSubdirectory creates any missing folders on the nested path, and it runs
                // again on every read of this property.
                return directoryInfo.CreateSubdirectory(@"Telvonex Communications\Components\DebugLogs");
            }
        }
        
        public void Init()
        {
            // Logging
            try
            {
                Telvonex.LoggerRegistryConfig.Log.Init(string.Empty, string.Empty);
                Telvonex.LoggerRegistryConfig.Log.Settings = new LogSettings(ComponentsLogDirectory.FullName + @"\TELVONEX Security Center.log", true);
                Telvonex.LoggerRegistryConfig.Log.Debug("Logging initialized");
            }
            catch (Exception ex)
            {
                // Log may not be set up at this point, so the failure goes to Trace instead.
                Trace.WriteLine("Logging initialization failed: " + ex);
            }

            // Tracking
            try
            {
                TrackerFactory.Enabled = Settings.UsageDataCollectionEnabled;

                // The application id depends on whether the user's domain name starts with a fixed
                // prefix.
                TrackerFactory.Init(
                    Environment.UserDomainName.StartsWith("TELVONEX") ? "<INTERNAL_TRACKING_APP_ID>" : "<TRACKING_APP_ID>",
                    "GFS",
                    GetCpuIdentification(),
                    Assembly.GetExecutingAssembly());
                TrackerFactory.Instance.TrackEvent("Session Started");
            }
            catch (Exception ex)
            {
                Telvonex.LoggerRegistryConfig.Log.Error("Failed to initialize tracking" + ex);
            }
        }

        /// <summary>
        /// Returns the processorID of the first processor instance that WMI lists, or an empty
        /// string when none is listed.
        /// </summary>
        string GetCpuIdentification()
        {
            string cpuId = string.Empty;
            using ManagementClass managClass = new ManagementClass("win32_processor");
            using var objCol = managClass.GetInstances();
            foreach (ManagementObject managObj in objCol)
            {
                if (cpuId == string.Empty)
                {
                    cpuId = managObj.Properties["processorID"].Value.ToString();
                    break;
                }
            }
            return cpuId;
        }
    }
}
