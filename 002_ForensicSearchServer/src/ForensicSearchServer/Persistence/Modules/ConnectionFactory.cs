/*
 * Hands out opened SQL Server connections built from the current database configuration.
 * UpdateInformation can swap that configuration at any time. Each GetNewConnection call opens a
 * fresh connection, which the caller owns and must dispose.
 */
using Genetec.Sdk.Plugin;
using ForensicSearchServer.Persistence.Contracts;
using System.Data.SqlClient;

namespace ForensicSearchServer.Persistence.Modules
{
    public class ConnectionFactory : IConnectionFactory
    {
        DatabaseConfiguration dbConfiguration;

        public ConnectionFactory(DatabaseConfiguration configuration)
        {
            this.dbConfiguration = configuration;
        }

        public bool UpdateInformation(DatabaseConfiguration information)
        {
            dbConfiguration = information;
            return true;
        }

        public SqlConnection GetNewConnection()
        {
            // Uses whatever configuration is current at call time, so connections opened after
            // UpdateInformation pick up the new connection string.
            SqlConnection connection = new SqlConnection(dbConfiguration.ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
