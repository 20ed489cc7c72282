/*
 * Runs installer-phase tasks for the recording server service. Main reads the phase name from the
 * first argument and an optional "/silent" second argument, then maps the phase to an ordered list
 * of ActionDefinitions. It either runs that list directly on this thread or hands it to
 * TaskWindow, which runs it behind a progress window. The outcome becomes the process exit code: 0
 * for success, -1 for missing arguments or an unknown phase, -2 for a failed or cancelled run, and
 * the ConfigFileError value when the window reports a config file failure. The actions work on the
 * services in RecServiceNameList through ServiceManager or edit the config file through the config
 * file class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Telvonex.LoggerRegistryConfig;
using UpgradeTasks.Exceptions;
using UpgradeTasks.Util;

namespace UpgradeTasks
{
    internal static class Program
    {
        /// <summary>
        /// Display name used only in action descriptions, never for service lookups.
        /// </summary>
        private static readonly string recServer = "Genetec Server";

        /// <summary>
        /// Each read builds a new list; every service name used for start, stop and verify comes
        /// from here.
        /// </summary>
        public static List<string> RecServiceNameList
        {
            get
            {
                return new List<string>(new[]
                {
                    "GenetecServer",
                });
            }
        }

        /// <summary>
        /// Initialised first in Main, so the actions' Log calls have a configured log file.
        /// </summary>
        static LoggingHandler loggingHandler = new LoggingHandler();
        [STAThread]
        static void Main(string[] args)
        {
            loggingHandler.Init();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length == 0)
            {
                Log.Debug("No input args");
                Environment.Exit(-1);
                return;
            }

            var silent = false;
            var upgradeAction = args[0];
            if (args.Length > 1)
            {
                // Only the exact text "/silent" as the second argument suppresses the window; any
                // other value and any further arguments are ignored.
                silent = (args[1] == "/silent");
            }

            var actionList = new List<ActionDefinition>();
            // Phase names are matched case-sensitively; an unmatched name leaves the list empty,
            // which becomes exit code -1 below.
            switch (upgradeAction)
            {
                case "BeforeUpgrade":
                case "BeforeUninstall":
                    actionList.Add(new ActionDefinition(StopRecordingServices, "Stopping " + recServer));
                    // Before an upgrade or uninstall, stopping the services is followed by a fixed
                    // 5-second pause.
                    actionList.Add(new ActionDefinition(Wait, "Finishing up"));
                    break;

                case "AfterInstall":
                    actionList.Add(new ActionDefinition(StartRecordingServices, "Restarting " + recServer));
                    // After install the services are restarted first and the config file is
                    // updated second, so a config file failure comes after the restart has already
                    // happened.
                    actionList.Add(new ActionDefinition(UpdateGenetecConfigFile, "Update Genetec Configuration File " + recServer));
                    break;

                case "AfterUninstall":
                    actionList.Add(new ActionDefinition(StartRecordingServices, "Restarting " + recServer));
                    break;

                case "VerifyEnvironment":
                    actionList.Add(new ActionDefinition(VerifyEnvironment, "Verify environment"));
                    break;
            }

            int exitCode;
            if (actionList.Count == 0)
            {
                Log.Debug("Unsupported action: " + upgradeAction);
                exitCode = -1;
            }
            else if (silent)
            {
                // Silent mode has no cancel path and reports every failure, config file errors
                // included, as -2.
                exitCode = RunActionList(actionList);
            }
            else
            {
                var taskWindow = new TaskWindow(actionList);
                Application.Run(taskWindow);
                // TaskWindow starts with DialogResult Abort and sets OK only when every action has
                // finished without cancellation, so both a failure and a cancel give -2.
                exitCode = (taskWindow.DialogResult == DialogResult.OK) ? 0 : -2;
                // A config file failure overrides -2 with the numeric value of
                // ErrorType.ConfigFileError.
                if (taskWindow.errorType == ErrorType.ConfigFileError)
                {
                    exitCode = (int)taskWindow.errorType;
                }
            }

            Log.Debug($"Upgrade tasks completed (exit code: {exitCode})");

            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Runs the actions in order with no cancellation and stops at the first exception, so
        /// later actions are skipped; only the exception message is logged.
        /// </summary>
        private static int RunActionList(List<ActionDefinition> actionList)
        {
            foreach (var actionDefinition in actionList)
            {
                try
                {
                    actionDefinition.Action(CancellationToken.None);
                }
                catch (Exception ex)
                {
                    Log.Debug("Action failed: " + actionDefinition.Description + ": " + ex.Message);
                    return -2;
                }
            }
            return 0;
        }

        #region Recording Solution Service

        private static void StartRecordingServices(CancellationToken ct)
        {
            // The start step runs only if at least one listed service exists on this machine; each
            // per-service call still checks its own service.
            if (RecServiceNameList.Any(name => new ServiceManager(name).IsInstalled))
            {
                Log.Debug("Starting VMS recording service...");
                RecServiceNameList.ForEach(name => StartRecordingService(name, ct));
                Log.Debug("VMS recording service started");
            }
            else
            {
                Log.Debug("No recording service available");
            }
        }

        /// <summary>
        /// Every failure, including its own missing-file exception, is wrapped in
        /// ConfigFileException so that TaskWindow can tell config file errors apart from other
        /// errors.
        /// </summary>
        private static void UpdateGenetecConfigFile(CancellationToken ct)
        {
            try
            {
                Log.Debug("Update Genetec config file...");
                var configFilePath = GenetecConfigFile.GetLatestConfigFile();
                Log.Debug("Current Config file " + configFilePath);
                if (configFilePath == string.Empty)
                {
                    Log.Error("Could not find config file");
                    throw new ConfigFileException("No Genetec config file found");
                }
                GenetecConfigFile.UpdateConfigFile(configFilePath);
            }
            catch (Exception ex)
            {
                throw new ConfigFileException("Error updating config file", ex);
            }
        }

        /// <summary>
        /// There is no up-front installed check here; each StopRecordingService call quietly skips
        /// a service that is not installed.
        /// </summary>
        private static void StopRecordingServices(CancellationToken ct)
        {
            Log.Debug("Stopping VMS recording service...");
            RecServiceNameList.ForEach(name => StopRecordingService(name, ct));
            Log.Debug("VMS recording service stopped");
        }

        private static void StartRecordingService(string serviceName, CancellationToken ct)
        {
            // Each wait is allowed five minutes instead of the default 90 seconds.
            var serviceManager = new ServiceManager(serviceName, TimeSpan.FromMinutes(5));

            if (!serviceManager.IsInstalled)
            {
                return;
            }

            if (serviceManager.IsDisabled)
            {
                Log.Debug(serviceName + " disabled");
                return;
            }
            // A running service is stopped and started again; a stopped one is started and then
            // followed by a fixed 5-second sleep.
            if (serviceManager.IsRunning)
            {
                // Wait blocks until the async operation ends and rethrows its exceptions,
                // including a TimeoutException from ServiceManager, wrapped in an
                // AggregateException.
                serviceManager.RestartServiceAsync(ct).Wait();
            }
            else
            {
                serviceManager.StartServiceAsync(ct).Wait();
                Thread.Sleep(5000);
            }
        }

        private static void StopRecordingService(string serviceName, CancellationToken ct)
        {
            var serviceManager = new ServiceManager(serviceName, TimeSpan.FromMinutes(5));

            if (!serviceManager.IsInstalled)
            {
                return;
            }

            if (serviceManager.IsDisabled)
            {
                Log.Debug(serviceName + " disabled");
                return;
            }

            // Blocks until the service is Stopped, the token is cancelled, or the five-minute
            // limit throws.
            serviceManager.StopServiceAsync(ct).Wait();
        }

        #endregion

        private static void VerifyEnvironment(CancellationToken ct)
        {
            Log.Debug("Verifying environment...");

            // Fails when none of the listed services is installed, which is the only way this
            // phase ends with an error exit code.
            if (!RecServiceNameList.Any(name => new ServiceManager(name).IsInstalled))
            {
                throw new Exception("No recording service not installed");
            }

            Log.Debug("OK");
        }

        private static void Wait(CancellationToken ct)
        {
            // Fixed pause that ignores the token, so a cancel does not shorten it.
            Thread.Sleep(5000);
            Log.Debug("Waited for 5 seconds");
        }

        /// <summary>
        /// Kills every process with the given name; a failure on one process is logged and the rest
        /// are still tried, and finding no match is only logged.
        /// </summary>
        private static void KillProcess(string processName)
        {
            Log.Debug("Killing process \"" + processName + "\"");
            var processList = Process.GetProcessesByName(processName);
            if (processList.Length == 0)
            {
                Log.Debug("Could not find any processes with the name: " + processName);
                return;
            }
            foreach (var process in processList)
            {
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    Log.Debug("Could not kill process " + process.StartInfo.FileName + ". " + ex.Message);
                }
            }
        }
    }
}
