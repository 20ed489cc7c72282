/*
 * Shows a borderless progress window that runs the action list in order on the thread pool while
 * the marquee bar animates. The constructor starts the run and a 30-second timer for the cancel
 * button before the window is shown. The run closes the window in every outcome, which ends
 * Application.Run in Program. Program then reads DialogResult, which stays Abort unless every
 * action completes without cancellation, and errorType, which is set when a ConfigFileException
 * escapes an action.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.UI.Util;
using UpgradeTasks.Exceptions;

namespace UpgradeTasks
{
    internal partial class TaskWindow : Form
    {
        private CancellationTokenSource cts = new CancellationTokenSource();
        public ErrorType errorType;

        public TaskWindow(List<ActionDefinition> actionDefinitionList)
        {
            InitializeComponent();

            marqueeBar.ForeColor = TelvonexColors.Yellow4;
            marqueeBar.Start();

            ShowCancelButtonAsync().ContinueWith(a => LogTaskError(a));

            DialogResult = DialogResult.Abort;
            RunActionAsync(actionDefinitionList, cts.Token).ContinueWith(a => LogTaskError(a));
        }

        private void LogTaskError(Task task)
        {
            if (task.IsFaulted)
            {
                // A faulted task carries an AggregateException; only the message of its first
                // inner exception is traced.
                Trace.WriteLine(task.Exception?.InnerException.Message);
            }
        }

        private async Task RunActionAsync(List<ActionDefinition> actionDefinitionList, CancellationToken ct)
        {
            try
            {
                foreach (var actionDefinition in actionDefinitionList)
                {
                    // The label is set between awaits, which resume on the window's thread, so the
                    // control is updated directly.
                    descriptionLabel.Text = actionDefinition.Description;
                    // After a cancel the loop still starts each remaining action, passing the
                    // cancelled token.
                    await Task.Run(() => actionDefinition.Action(ct));
                }
                if (!ct.IsCancellationRequested)
                {
                    DialogResult = DialogResult.OK;

                    cancelButton.Visible = false;
                    descriptionLabel.Text = "Done";
                    // The half-second delay keeps "Done" visible before the window closes.
                    await Task.Delay(TimeSpan.FromMilliseconds(500));
                }
            }
            catch (ConfigFileException exception)
            {
                Log.Error("Failed to perform action: " + descriptionLabel.Text + "\n" + exception.Message + "\n" + exception.StackTrace);
                // Recorded before the rethrow so Program can read it after the window closes; the
                // rethrow only faults the task, which LogTaskError then traces.
                errorType = ErrorType.ConfigFileError;
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to perform action: " + descriptionLabel.Text + "\n" + ex.Message + "\n" + ex.StackTrace);
                throw;
            }
            finally
            {
                // Close runs on success, cancel and failure alike, which ends the message loop.
                Close();
            }
        }

        private async Task ShowCancelButtonAsync()
        {
            await Task.Delay(TimeSpan.FromSeconds(30));
            // The window may have closed within the 30 seconds; a disposed button is not touched.
            if (!IsDisposed)
            {
                cancelButton.Visible = true;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            cts.Cancel();
        }
    }
}
