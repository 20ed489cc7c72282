/*
 * Holds the process-wide usage tracker. It starts as the factory's default instance; Init replaces
 * it with a tracker made from the given prefix, configures it, adds global properties and records
 * a session start.
 */
namespace ForensicSearchServer
{
    using System.ComponentModel;
    using Telvonex.ApplicationTracking;
    using SDKHelper.Tracking;

    /// <summary>
    /// Application usage tracker.
    /// </summary>
    [Localizable(false)]
    internal class Tracker
    {
        /// <summary>
        /// Gets the tracker instance.
        /// </summary>
        public static ITracker Instance { get; private set; } = TrackerFactory.Instance;

        /// <summary>
        /// Initializes the tracker.
        /// </summary>
        /// <param name="prefix">Tracking prefix.</param>
        /// <param name="throwOnError">Whether errors are thrown.</param>
        public static void Init(string prefix, bool throwOnError = true)
        {
            Instance = TrackerHelper.Init(prefix);
            // throwOnError defaults to true and is passed to the helper's configuration of the new
            // instance.
            TrackerHelper.Configure(Instance, throwOnError);
            TrackerHelper.AddGlobalProperties(Instance);
            Instance.TrackEvent("Session Started");
        }
    }
}
