// Stand-in for the host system's SDK plug-in base types: the role plug-in base that the host
// loads, starts and hands queries to, its descriptor and attributes, and the database manager
// base with its configuration, upgrade items and cleanup thresholds. Not the host's code.
using System;
using System.Collections.Generic;
using Genetec.Sdk.EventsArgs;

namespace Genetec.Sdk.Plugin
{
    public abstract class Plugin : IDisposable
    {
        private readonly List<PluginStateEntry> stateEntries = new List<PluginStateEntry>();

        public Engine Engine { get; private set; }

        public Guid PluginGuid { get; private set; }

        public virtual List<Guid> SupportedCustomReports => new List<Guid>();

        public virtual List<ReportQueryType> SupportedQueries => new List<ReportQueryType>();

        public virtual List<EventType> SupportedEventSubscription => new List<EventType>();

        /// <summary>The role's current state entries, one per name.</summary>
        public IList<PluginStateEntry> StateEntries
        {
            get
            {
                lock (stateEntries)
                {
                    return stateEntries.ToArray();
                }
            }
        }

        /// <summary>Host side: gives the plug-in its engine and role, then loads it.</summary>
        public void Initialize(Engine engine, Guid pluginGuid)
        {
            Engine = engine;
            PluginGuid = pluginGuid;
            engine.ReportManager.Register(this);
            OnPluginLoaded();
        }

        /// <summary>Host side: starts the plug-in once it is loaded.</summary>
        public void Start()
        {
            OnPluginStart();
        }

        public void Dispose()
        {
            Engine?.ReportManager.Unregister(this);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal void ReceiveQuery(ReportQueryReceivedEventArgs args) => OnQueryReceived(args);

        internal void CancelQuery(ReportQueryCancelledEventArgs args) => OnQueryCancelled(args);

        protected void ModifyPluginState(PluginStateEntry entry)
        {
            lock (stateEntries)
            {
                stateEntries.RemoveAll(e => e.Name == entry.Name);
                stateEntries.Add(entry);
            }
        }

        protected virtual void OnPluginLoaded()
        {
        }

        protected virtual void OnPluginStart()
        {
        }

        protected virtual void OnQueryReceived(ReportQueryReceivedEventArgs args)
        {
        }

        protected virtual void OnQueryCancelled(ReportQueryCancelledEventArgs args)
        {
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class PluginStateEntry
    {
        public PluginStateEntry(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }

        public string Description { get; }

        public bool IsWarning { get; set; }

        public override string ToString() => $"{Name}: {Description}{(IsWarning ? " (warning)" : string.Empty)}";
    }

    public abstract class PluginDescriptor
    {
        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract Guid PluginGuid { get; }

        public virtual System.Drawing.Bitmap SmallImage => null;

        public virtual System.Drawing.Bitmap LargeImage => null;

        public virtual bool IsSingleInstance => true;

        public virtual string SpecificDefaultConfig => null;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginPropertyAttribute : Attribute
    {
        public PluginPropertyAttribute(Type descriptorType)
        {
            DescriptorType = descriptorType;
        }

        public Type DescriptorType { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class UserCommandAttribute : Attribute
    {
        public UserCommandAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DebugMethodAttribute : Attribute
    {
        public string DisplayName { get; set; }
    }

    public class DatabaseConfiguration
    {
        public DatabaseConfiguration(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }
    }

    public abstract class DatabaseManager
    {
        public abstract string GetSpecificCreationScript(string databaseName);

        public abstract void SetDatabaseInformation(DatabaseConfiguration databaseConfiguration);

        public virtual IEnumerable<Objects.DatabaseUpgradeItem> GetDatabaseUpgradeItems() => new Objects.DatabaseUpgradeItem[0];

        public virtual IEnumerable<Objects.DatabaseCleanupThreshold> GetDatabaseCleanupThresholds() => new Objects.DatabaseCleanupThreshold[0];

        public virtual void DatabaseCleanup(string name, int retentionPeriod)
        {
        }

        /// <summary>
        /// Host side: creates the database from the creation script when the server does not hold
        /// it, applies every upgrade item in version order, then hands the database to the plug-in.
        /// </summary>
        public void Deploy(string connectionString)
        {
            var builder = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
            string database = builder.InitialCatalog;
            builder.InitialCatalog = "master";
            using (var connection = new System.Data.SqlClient.SqlConnection(builder.ConnectionString))
            {
                connection.Open();
                var exists = new System.Data.SqlClient.SqlCommand("SELECT DB_ID(@name)", connection);
                exists.Parameters.AddWithValue("@name", database);
                if (exists.ExecuteScalar() is DBNull)
                {
                    new System.Data.SqlClient.SqlCommand(GetSpecificCreationScript(database), connection).ExecuteNonQuery();
                }

                connection.ChangeDatabase(database);
                foreach (var item in System.Linq.Enumerable.OrderBy(GetDatabaseUpgradeItems(), i => i.SourceVersion))
                {
                    new System.Data.SqlClient.SqlCommand(item.UpgradeScript, connection).ExecuteNonQuery();
                }
            }

            SetDatabaseInformation(new DatabaseConfiguration(connectionString));
        }
    }
}

namespace Genetec.Sdk.Plugin.Interfaces
{
    public interface IPluginDatabaseSupport
    {
        DatabaseManager DatabaseManager { get; }
    }
}

namespace Genetec.Sdk.Plugin.Objects
{
    public class DatabaseUpgradeItem
    {
        public DatabaseUpgradeItem(int sourceVersion, int targetVersion, string upgradeScript)
        {
            SourceVersion = sourceVersion;
            TargetVersion = targetVersion;
            UpgradeScript = upgradeScript;
        }

        public int SourceVersion { get; }

        public int TargetVersion { get; }

        public string UpgradeScript { get; }
    }

    public class DatabaseCleanupThreshold
    {
        public DatabaseCleanupThreshold(string name, string displayName, bool isEnabled, int retentionPeriod)
        {
            Name = name;
            DisplayName = displayName;
            IsEnabled = isEnabled;
            RetentionPeriod = retentionPeriod;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public bool IsEnabled { get; }

        public int RetentionPeriod { get; }
    }
}
