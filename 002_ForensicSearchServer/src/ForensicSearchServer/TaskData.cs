/*
 * Pairs a camera's background search task with the cancellation source that stops it, so the owner
 * can cancel the search and then await its end.
 */
namespace ForensicSearchServer
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Class to store task and cancelationToken.
    /// </summary>
    public class TaskData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskData"/> class.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="cts">Cancelation.</param>
        public TaskData(Task task, CancellationTokenSource cts)
        {
            this.Cts = cts;
            this.Task = task;
        }

        /// <summary>
        /// Gets or sets Task.
        /// </summary>
        public Task Task { get; set; }

        /// <summary>
        /// Gets or sets Cts.
        /// </summary>
        public CancellationTokenSource Cts { get; set; }
    }
}
