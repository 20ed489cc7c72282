// Stand-in for the host system's SDK report queries: the report manager that hands custom queries
// to the role plug-in that serves the report and gathers its result batches, and the entity and
// thumbnail queries answered from the stand-in Engine's directory and camera archives. Not the
// host's code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Genetec.Sdk.Entities;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Queries;

namespace Genetec.Sdk
{
    public class QueryCompletedEventArgs : EventArgs
    {
        public QueryCompletedEventArgs(DataTable data, bool success, ReportError error, string errorMessage, IList<ReportQueryResults> batches)
        {
            Data = data;
            Success = success;
            Error = error;
            ErrorMessage = errorMessage;
            Batches = batches;
        }

        public DataTable Data { get; }

        public bool Success { get; }

        public ReportError Error { get; }

        public string ErrorMessage { get; }

        /// <summary>Each result batch as the role sent it, keep-alive batches included.</summary>
        public IList<ReportQueryResults> Batches { get; }

        public bool HasValidData() => Success && Data != null;
    }
}

namespace Genetec.Sdk.Queries
{
    public class ReportManager
    {
        private readonly Engine engine;
        private readonly List<Plugin.Plugin> plugins = new List<Plugin.Plugin>();
        private readonly ConcurrentDictionary<int, PendingQuery> pending = new ConcurrentDictionary<int, PendingQuery>();
        private int lastMessageId;

        internal ReportManager(Engine engine)
        {
            this.engine = engine;
        }

        public ReportQuery CreateReportQuery(ReportType reportType)
        {
            switch (reportType)
            {
                case ReportType.Custom:
                    return new CustomQuery(this);
                case ReportType.EntityConfiguration:
                    return new EntityConfigurationQuery(engine);
                case ReportType.VideoThumbnail:
                    return new Video.VideoThumbnailQuery(engine);
                default:
                    throw new NotSupportedException(reportType.ToString());
            }
        }

        public void SendQueryResult(int messageId, ReportQueryResults results)
        {
            if (pending.TryGetValue(messageId, out var query))
            {
                lock (query.Results)
                {
                    query.Results.Add(results);
                }
                (query.Query as CustomQuery)?.OnResultReceived(results);
            }
        }

        public void SendQueryCompleted(int messageId, Guid querySource, Guid resultSource, bool success, ReportError error, string errorMessage)
        {
            if (!pending.TryRemove(messageId, out var query))
            {
                return;
            }
            var data = new DataTable();
            lock (query.Results)
            {
                foreach (var table in query.Results.Where(r => r.Results != null).SelectMany(r => r.Results.Tables.Cast<DataTable>()))
                {
                    data.Merge(table);
                }
            }
            query.Completion.TrySetResult(new QueryCompletedEventArgs(data, success, error, errorMessage, query.Results.ToList()));
        }

        /// <summary>Tells the plug-in serving a running custom query that it was cancelled.</summary>
        public void CancelQuery(ReportQuery reportQuery)
        {
            foreach (var entry in pending.Where(p => p.Value.Query == reportQuery).ToList())
            {
                entry.Value.Plugin.CancelQuery(new ReportQueryCancelledEventArgs(entry.Key, reportQuery.QueryId));
            }
        }

        internal void Register(Plugin.Plugin plugin)
        {
            lock (plugins)
            {
                plugins.Add(plugin);
            }
        }

        internal void Unregister(Plugin.Plugin plugin)
        {
            lock (plugins)
            {
                plugins.Remove(plugin);
            }
        }

        internal Task<QueryCompletedEventArgs> RunCustomQuery(CustomQuery query)
        {
            Plugin.Plugin plugin;
            lock (plugins)
            {
                plugin = plugins.FirstOrDefault(p => p.SupportedCustomReports.Contains(query.CustomReportId));
            }
            if (plugin == null)
            {
                return Task.FromResult(new QueryCompletedEventArgs(new DataTable(), false, ReportError.UknownError, "No role serves this report", new List<ReportQueryResults>()));
            }
            var messageId = Interlocked.Increment(ref lastMessageId);
            var pendingQuery = new PendingQuery(query, plugin);
            pending[messageId] = pendingQuery;
            plugin.ReceiveQuery(new ReportQueryReceivedEventArgs(messageId, query, query.QuerySource));
            return pendingQuery.Completion.Task;
        }

        private sealed class PendingQuery
        {
            public PendingQuery(ReportQuery query, Plugin.Plugin plugin)
            {
                Query = query;
                Plugin = plugin;
            }

            public ReportQuery Query { get; }

            public Plugin.Plugin Plugin { get; }

            public List<ReportQueryResults> Results { get; } = new List<ReportQueryResults>();

            public TaskCompletionSource<QueryCompletedEventArgs> Completion { get; } = new TaskCompletionSource<QueryCompletedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }

    public abstract class ReportQuery
    {
        public Guid QueryId { get; } = Guid.NewGuid();

        public Guid QuerySource { get; set; } = Guid.NewGuid();

        public int QueryTimeout { get; set; } = 100000;

        public IAsyncResult BeginQuery(AsyncCallback callback, object state)
        {
            var completion = new TaskCompletionSource<QueryCompletedEventArgs>(state);
            RunAsync().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    completion.SetException(t.Exception.InnerExceptions);
                }
                else
                {
                    completion.SetResult(t.Result);
                }
                callback?.Invoke(completion.Task);
            });
            return completion.Task;
        }

        public QueryCompletedEventArgs EndQuery(IAsyncResult asyncResult)
        {
            return ((Task<QueryCompletedEventArgs>)asyncResult).GetAwaiter().GetResult();
        }

        protected abstract Task<QueryCompletedEventArgs> RunAsync();
    }

    public class CustomQuery : ReportQuery
    {
        private readonly ReportManager reportManager;

        internal CustomQuery(ReportManager reportManager)
        {
            this.reportManager = reportManager;
        }

        public Guid CustomReportId { get; set; }

        public List<Guid> QueryEntities { get; } = new List<Guid>();

        public string FilterData { get; set; }

        public TimeRange TimeRange { get; set; }

        public int MaximumResultCount { get; set; } = 1000;

        /// <summary>Host side: a result batch of this query came back from the role.</summary>
        public event EventHandler<ReportQueryResults> ResultReceived;

        internal void OnResultReceived(ReportQueryResults results) => ResultReceived?.Invoke(this, results);

        protected override Task<QueryCompletedEventArgs> RunAsync() => reportManager.RunCustomQuery(this);
    }

    public enum StringSearchMode { Contains, StartsWith }

    public class EntityConfigurationQuery : ReportQuery
    {
        private readonly Engine engine;

        internal EntityConfigurationQuery(Engine engine)
        {
            this.engine = engine;
        }

        public List<EntityType> EntityTypeFilter { get; } = new List<EntityType>();

        public string Name { get; set; }

        public StringSearchMode NameSearchMode { get; set; }

        public bool StrictResults { get; set; }

        /// <summary>1-based page of PageSize rows; PageSize 0 gives every row.</summary>
        public int Page { get; set; } = 1;

        public int PageSize { get; set; }

        protected override Task<QueryCompletedEventArgs> RunAsync()
        {
            var data = new DataTable();
            data.Columns.Add("Guid", typeof(Guid));
            var matches = engine.Entities.Where(e => EntityTypeFilter.Contains(e.EntityType)
                && (string.IsNullOrEmpty(Name) || (NameSearchMode == StringSearchMode.StartsWith
                    ? e.Name.StartsWith(Name, StringComparison.OrdinalIgnoreCase)
                    : e.Name.IndexOf(Name, StringComparison.OrdinalIgnoreCase) >= 0)));
            foreach (var entity in PageSize > 0 ? matches.Skip((Page - 1) * PageSize).Take(PageSize) : matches)
            {
                data.Rows.Add(entity.Guid);
            }
            return Task.FromResult(new QueryCompletedEventArgs(data, true, ReportError.NoError, null, new List<ReportQueryResults>()));
        }
    }

    public class TimeRange
    {
        public TimeRange(DateTime dateTime, TimeSpan timeSpan)
        {
            DateTime = dateTime;
            TimeSpan = timeSpan;
        }

        public DateTime DateTime { get; }

        public TimeSpan TimeSpan { get; }
    }

    public class QueryResultError
    {
        public string Message { get; set; }
    }

    public class ReportQueryResults
    {
        public Guid QuerySource { get; set; }

        public DataSet Results { get; set; }

        public ReportQueryType ReportQueryType { get; set; }

        public bool Succeeded { get; set; }

        public Guid ResultSource { get; set; }

        public QueryResultError Error { get; set; }
    }
}

namespace Genetec.Sdk.Queries.Video
{
    /// <summary>
    /// Thumbnails from the camera stand-in's archive: for each range, the first frames recorded in
    /// it, handed on as recorded.
    /// </summary>
    public class VideoThumbnailQuery : ReportQuery
    {
        private readonly Engine engine;
        private readonly List<Tuple<Guid, DateTime, DateTime, int, Guid>> ranges = new List<Tuple<Guid, DateTime, DateTime, int, Guid>>();

        internal VideoThumbnailQuery(Engine engine)
        {
            this.engine = engine;
        }

        public void AddTimestampRange(Guid camera, DateTime start, DateTime end, int count, int width, Guid context)
        {
            // The width argument is never stored, so frames come back at their recorded size,
            // while the SDK's query scales each thumbnail to this width.
            ranges.Add(Tuple.Create(camera, start, end, count, context));
        }

        protected override Task<QueryCompletedEventArgs> RunAsync()
        {
            var data = new DataTable();
            data.Columns.Add("Camera", typeof(Guid));
            data.Columns.Add("Timestamp", typeof(DateTime));
            data.Columns.Add("Thumbnail", typeof(byte[]));
            data.Columns.Add("Context", typeof(Guid));
            foreach (var range in ranges)
            {
                if (engine.GetEntity(range.Item1) is Camera camera)
                {
                    foreach (var frame in camera.GetFrames(range.Item2, range.Item3).Take(range.Item4))
                    {
                        data.Rows.Add(range.Item1, frame.Timestamp, frame.Image, range.Item5);
                    }
                }
            }
            return Task.FromResult(new QueryCompletedEventArgs(data, true, ReportError.NoError, null, new List<ReportQueryResults>()));
        }
    }
}
