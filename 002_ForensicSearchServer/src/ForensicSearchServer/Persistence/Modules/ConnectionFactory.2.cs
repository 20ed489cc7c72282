namespace ForensicSearchServer.Persistence.Modules
{
    using ForensicSearchServer.Persistence.Contracts;
    using Genetec.Sdk.Plugin;
    using System.Data.SqlClient;

    /// <summary>
    /// Hands out opened SQL connections from the current database configuration, which can be
    /// replaced at runtime.
    /// </summary>
    public class ConnectionFactory : IConnectionFactory
    {
        private DatabaseConfiguration dbConfiguration;

        public ConnectionFactory(DatabaseConfiguration configuration)
        {
            dbConfiguration = configuration;
        }

        public bool UpdateInformation(DatabaseConfiguration information)
        {
            dbConfiguration = information;
            return true;
        }

        /// <summary>
        /// Connections are returned already open; the caller owns and must dispose them.
        /// </summary>
        public SqlConnection GetNewConnection()
        {
            SqlConnection connection = dbConfiguration.CreateSqlConnection();
            connection.Open();
            return connection;
        }
    }
}
