/*
 * Records usage events as text lines in memory and copies each one to the debug log.
 * TrackerFactory holds one process-wide tracker: it starts with empty global properties, and Init
 * replaces it. Each TrackEvent overload and TrackException formats its arguments into a single
 * line and hands it to Add. Add drops the line while Enabled is false; otherwise it appends the
 * line under a lock on the list. Events takes the same lock and returns a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.ApplicationTracking
{
    /// <summary>
    /// Usage tracking. No collection service is reached from here: tracked events are kept in
    /// memory and written to the log.
    /// </summary>
    public interface ITracker
    {
        IDictionary<string, string> GlobalProperties { get; }

        IReadOnlyList<string> Events { get; }

        void TrackEvent(string name);

        void TrackEvent(string name, string metricName, double metricValue);

        void TrackEvent(string name, IDictionary<string, string> properties, IDictionary<string, double> metrics);

        void TrackException(Exception exception, string message = null);
    }

    public static class TrackerFactory
    {
        /// <summary>
        /// Off until the usage data collection setting turns it on; events are dropped while off.
        /// </summary>
        public static bool Enabled { get; set; }

        /// <summary>
        /// Init replaces this instance; lines recorded before that stay in the old tracker and are
        /// not in the new one's Events.
        /// </summary>
        public static ITracker Instance { get; private set; } = new Tracker("", "", "", "");

        public static void Init(string applicationId, string product, string machineId, Assembly assembly)
        {
            // A null assembly, or one with no version, gives an empty Version property.
            Instance = new Tracker(applicationId, product, machineId, assembly?.GetName().Version?.ToString() ?? "");
        }

        private class Tracker : ITracker
        {
            private readonly List<string> events = new List<string>();

            public Tracker(string applicationId, string product, string machineId, string version)
            {
                GlobalProperties["ApplicationId"] = applicationId;
                GlobalProperties["Product"] = product;
                GlobalProperties["MachineId"] = machineId;
                GlobalProperties["Version"] = version;
            }

            public IDictionary<string, string> GlobalProperties { get; } = new Dictionary<string, string>();

            public IReadOnlyList<string> Events
            {
                get
                {
                    lock (events)
                    {
                        return events.ToList();
                    }
                }
            }

            public void TrackEvent(string name)
            {
                Add(name);
            }

            public void TrackEvent(string name, string metricName, double metricValue)
            {
                // Formatted with the current culture: name "Search session running", metric
                // "CameraCount" and value 2 give "Search session running CameraCount=2", the exact
                // line ServerHost counts.
                Add($"{name} {metricName}={metricValue}");
            }

            public void TrackEvent(string name, IDictionary<string, string> properties, IDictionary<string, double> metrics)
            {
                // Null dictionaries count as empty. Properties come first, then metrics, each as
                // key=value, so with both empty the line is the name and a trailing space.
                var values = (properties ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)
                    .Concat((metrics ?? new Dictionary<string, double>()).Select(m => m.Key + "=" + m.Value));
                Add(name + " " + string.Join(" ", values));
            }

            public void TrackException(Exception exception, string message = null)
            {
                // A null exception or message leaves its part blank; both null give "Exception :
                // ".
                Add($"Exception {message}: {exception?.Message}");
            }

            private void Add(string trackedEvent)
            {
                if (!Enabled)
                {
                    return;
                }
                lock (events)
                {
                    events.Add(trackedEvent);
                }
                // Logged outside the lock and with no format arguments, so braces in an event text
                // are written as they are.
                Log.Debug("Tracked: " + trackedEvent);
            }
        }
    }
}
