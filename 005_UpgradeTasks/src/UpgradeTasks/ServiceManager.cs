/*
 * Wraps a ServiceController for one named Windows service and adds state checks, a WMI query, an
 * sc.exe recovery setting, and async start, stop and restart. IsInstalled scans the full service
 * list on each read. IsDisabled and IsRunning refresh the controller before reading it, so they
 * never report stale state. The async operations issue a command only from states where it
 * applies, then poll through WaitForServiceStatusAsync until the target state, a cancel or the
 * timeout. The timeout is 90 seconds unless the constructor is given one.
 */
using System;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace UpgradeTasks
{
    /// <summary>
    /// Controlling Windows Services
    /// </summary>
    public class ServiceManager : IDisposable
    {
        private readonly string serviceName;
        private readonly ServiceController serviceController;
        private readonly TimeSpan timeout = TimeSpan.FromSeconds(90);

        public ServiceManager(string serviceName, TimeSpan? timeout = default)
        {
            this.serviceName = serviceName;
            // The controller is created even for a service that does not exist; the state
            // properties check IsInstalled before reading it.
            serviceController = new ServiceController(serviceName);
            if (timeout.HasValue)
            {
                this.timeout = timeout.Value;
            }
        }

        public bool IsInstalled =>
            ServiceController.GetServices().Any(s => s.ServiceName == serviceName);

        public bool IsDisabled
        {
            get
            {
                // A service that is not installed reports false instead of being read through the
                // controller.
                if (IsInstalled)
                {
                    serviceController.Refresh();
                    if (serviceController.StartType == ServiceStartMode.Disabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsRunning
        {
            get
            {
                if (IsInstalled)
                {
                    serviceController.Refresh();
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string LogOnAs
        {
            get
            {
                // Backslashes and single quotes are escaped so the name fits inside the quoted key
                // of the WMI object path; for example, O'X becomes O\'X.
                var escapedName = serviceName.Replace("\\", "\\\\").Replace("'", "\\'");
                var mo = new ManagementObject($"Win32_Service.Name='{escapedName}'");
                // Get loads the instance's properties before StartName, the log-on account, is
                // read.
                mo.Get();
                return mo["StartName"].ToString();
            }
        }

        public void EnableRecovery()
        {
            using System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "sc";
            p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            // Sets the service to restart 60000 ms after a failure with reset= 0; double quotes
            // inside the name are escaped for the command line.
            p.StartInfo.Arguments = $"failure \"{serviceName.Replace("\"", "\\\"")}\" reset= 0 actions= restart/60000";
            p.Start();
            p.WaitForExit();
            // Exit codes 0 and 5 both count as success; any other code throws.
            if (p.ExitCode != 0 && p.ExitCode != 5)
            {
                throw new Exception("Exit code was non-zero: " + p.ExitCode);
            }
        }

        public async Task StartServiceAsync(CancellationToken ct)
        {
            serviceController.Refresh();
            // A service that is still stopping is first waited on until Stopped, then started;
            // a cancel during that wait leaves it as it is.
            if (serviceController.Status == ServiceControllerStatus.StopPending)
            {
                await WaitForServiceStatusAsync(ServiceControllerStatus.Stopped, timeout, ct);
                if (ct.IsCancellationRequested)
                {
                    return;
                }
                serviceController.Start();
            }
            else if (serviceController.Status != ServiceControllerStatus.StartPending &&
                serviceController.Status != ServiceControllerStatus.Running)
            {
                serviceController.Start();
            }
            // Every branch ends here: the wait returns normally on a cancel and throws
            // TimeoutException if Running is not reached in time.
            await WaitForServiceStatusAsync(ServiceControllerStatus.Running, timeout, ct);
        }

        public async Task StopServiceAsync(CancellationToken ct)
        {
            serviceController.Refresh();
            // Stop is issued only from Running. StartPending first waits for Running (a cancel
            // during that wait leaves the service as it is), and any other state just waits for
            // Stopped.
            if (serviceController.Status == ServiceControllerStatus.Running)
            {
                serviceController.Stop();
            }
            else if (serviceController.Status == ServiceControllerStatus.StartPending)
            {
                await WaitForServiceStatusAsync(ServiceControllerStatus.Running, timeout, ct);
                if (ct.IsCancellationRequested)
                {
                    return;
                }
                serviceController.Stop();
            }
            // Every branch ends here, so a service that is already stopping or stopped only has
            // its Stopped state confirmed.
            await WaitForServiceStatusAsync(ServiceControllerStatus.Stopped, timeout, ct);
        }

        public async Task RestartServiceAsync(CancellationToken ct)
        {
            // The stop wait finishes, or is cancelled, before StartServiceAsync reads the
            // refreshed status it branches on.
            await StopServiceAsync(ct);
            await StartServiceAsync(ct);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed controller is released; a call with disposing false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                serviceController.Dispose();
            }
        }

        /// <summary>
        /// The poll runs on a thread-pool thread so callers can await it; the timeout parameter
        /// here shadows the field.
        /// </summary>
        private Task WaitForServiceStatusAsync(ServiceControllerStatus status, TimeSpan timeout, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                // The deadline is fixed once at the start; with 90 seconds and 100 ms polls, that
                // is roughly 900 checks.
                var timeoutTime = DateTime.Now + timeout;
                do
                {
                    // Each pass sleeps 100 ms on the token's wait handle; a cancel wakes it at
                    // once and ends the wait with no exception and no state check.
                    if (ct.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(100)))
                    {
                        return;
                    }
                    serviceController.Refresh();
                } while (serviceController.Status != status && DateTime.Now < timeoutTime);
                // The state is checked again after the loop, so reaching it on the final poll is
                // not reported as a timeout.
                if (serviceController.Status != status)
                {
                    throw new System.TimeoutException();
                }
            });
        }
    }
}
