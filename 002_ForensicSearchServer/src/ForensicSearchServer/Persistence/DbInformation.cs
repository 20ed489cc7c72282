/*
 * Holds the database name, server instance and optional SQL login for a connection, and turns them
 * into an ADO.NET connection string. Whether the login or Windows integrated security is used is
 * fixed once, in the constructor.
 */
using System.Data.SqlClient;

namespace ForensicSearchServer.Persistence
{
    public class DbInformation
    {
        public const string DBNAMEPLACEHOLDER = "DATABASE_NAME";

        /// <summary>
        /// With no login given, integrated security is always used and the user name and password
        /// stay empty.
        /// </summary>
        public DbInformation(string dbName, string dbInstance)
        {
            DatabaseName = dbName;
            DatabaseInstance = dbInstance;
            DatabaseUserName = string.Empty;
            DatabasePassword = string.Empty;
            DatabaseIntegratedSecurity = true;
        }

        /// <summary>
        /// The SQL login is used only when both user name and password are non-empty; a null or
        /// empty value in either falls back to integrated security.
        /// </summary>
        public DbInformation(string dbName, string dbInstance, string dbUserName, string dbPassword)
        {
            DatabaseName = dbName;
            DatabaseInstance = dbInstance;
            DatabaseUserName = dbUserName ?? string.Empty;
            DatabasePassword = dbPassword ?? string.Empty;
            if (!string.IsNullOrEmpty(DatabaseUserName) && !string.IsNullOrEmpty(DatabasePassword))
            {
                DatabaseIntegratedSecurity = false;
            }
            else
            {
                DatabaseIntegratedSecurity = true;
            }
        }

        public string DatabaseName { get; }

        public string DatabaseInstance { get; }

        public string DatabaseUserName { get; }

        public string DatabasePassword { get; }

        public bool DatabaseIntegratedSecurity { get; }

        /// <summary>
        /// Builds the string through SqlConnectionStringBuilder with multiple active result sets
        /// and pooling switched on.
        /// </summary>
        public string GetConnectionString()
        {
            var connectionString = new SqlConnectionStringBuilder()
            {
                InitialCatalog = DatabaseName,
                DataSource = DatabaseInstance,
                UserID = DatabaseUserName,
                Password = DatabasePassword,
                IntegratedSecurity = DatabaseIntegratedSecurity,
                MultipleActiveResultSets = true,
                Pooling = true,
            };
            return connectionString.ToString();
        }
    }
}
