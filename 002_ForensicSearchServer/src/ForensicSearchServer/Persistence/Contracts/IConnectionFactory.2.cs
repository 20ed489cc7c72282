using System.Data.SqlClient;
using System.Net.NetworkInformation;
using Genetec.Sdk.Plugin;

namespace ForensicSearchServer.Persistence.Contracts
{
    /// <summary>
    /// Connection Factory
    /// </summary>
    public interface IConnectionFactory
    {
        /// <summary>
        /// Returns a new connection each call; the caller disposes it.
        /// </summary>
        SqlConnection GetNewConnection();
        /// <summary>
        /// Replaces the database settings used for later connections.
        /// </summary>
        bool UpdateInformation(DatabaseConfiguration information);
    }
}
