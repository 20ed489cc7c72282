using System;
using System.Reflection;
using Telvonex.ApplicationTracking;
using Telvonex.OptimizerCommon;

namespace SDKHelper.Tracking
{
    /// <summary>
    /// Sets up the shared usage tracker for a product prefix.
    /// </summary>
    public static class TrackerHelper
    {
        public static ITracker Init(string prefix)
        {
            TrackerFactory.Init("TRACKING_APP_ID", prefix, Environment.MachineName, Assembly.GetCallingAssembly());
            return TrackerFactory.Instance;
        }

        /// <summary>
        /// Turns tracking on or off by the usage data collection setting; a setting that cannot be
        /// read leaves tracking off, or throws when throwOnError is set.
        /// </summary>
        public static void Configure(ITracker tracker, bool throwOnError)
        {
            try
            {
                TrackerFactory.Enabled = Settings.UsageDataCollectionEnabled;
            }
            catch (Exception) when (!throwOnError)
            {
                TrackerFactory.Enabled = false;
            }
        }

        public static void AddGlobalProperties(ITracker tracker)
        {
            tracker.GlobalProperties["OS"] = Environment.OSVersion.ToString();
            tracker.GlobalProperties["Runtime"] = Environment.Version.ToString();
        }
    }
}
