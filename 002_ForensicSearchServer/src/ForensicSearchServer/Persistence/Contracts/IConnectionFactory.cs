namespace ForensicSearchServer.Persistence.Contracts
{
    using System.Data.SqlClient;
    using Genetec.Sdk.Plugin;

    /// <summary>
    /// Creates a new connection to database via given DatabaseConfiguration
    /// </summary>
    public interface IConnectionFactory
    {
        /// <summary>
        /// Creates a new connection to database
        /// </summary>
        /// <returns>SqlConnection</returns>
        SqlConnection GetNewConnection();

        /// <summary>
        /// Updates database details to be used with GetNewConnection
        /// </summary>
        /// <param name="information">Server name where the database is located and the database catalog name</param>
        /// <returns><value>True</value> if value changed. <value>False</value> if an existing value wasn't changed</returns>
        bool UpdateInformation(DatabaseConfiguration information);
    }
}
