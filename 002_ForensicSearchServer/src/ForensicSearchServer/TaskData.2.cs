using System.Threading;
using System.Threading.Tasks;

namespace ForensicSearchServer
{
    /// <summary>
    /// Pairs a camera's search task with the source that cancels it.
    /// </summary>
    public class TaskData
    {
        public TaskData(Task task, CancellationTokenSource cts)
        {
            Cts = cts;
            Task = task;
        }

        public Task Task { get; set; }
        public CancellationTokenSource Cts { get; set; }
    }
}
