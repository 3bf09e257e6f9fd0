/*
 * Holds the SQL Server connection string and schema name that the data classes read through the
 * shared context. Init builds the connection string, tests it by opening and closing a connection,
 * and stores it only after that test; the schema name is recorded while building, before the test
 * runs.
 */
using System.Data;
using System.Data.SqlClient;

using MzDataAccess;

namespace MzDataAccessSqlServer
{
    public class SqlServerDatabase :
        Database
    {
        /// <summary>
        /// Returns false if the connection is not open after Open; a failure inside Open raises an
        /// exception instead of returning false.
        /// </summary>
        public override bool Init(
            string userName,
            string password,
            string server,
            string schema = "",
            string sid = "",
            int port = 0)
        {
            string connectionString = BuildSqlServerConnectionString(userName, password, server,
                schema, port);

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                if (connection.State != ConnectionState.Open)
                {
                    return false;
                }
            }

            ConnectionString = connectionString;
            return true;
        }

        public override DatabaseTypes GetDatabaseType()
        {
            return DatabaseTypes.DATABASE_TYPE_SQLSERVER;
        }

        private string BuildSqlServerConnectionString(
            string username,
            string password,
            string server,
            string schema,
            int port)
        {
            // The schema value serves both as the database name (InitialCatalog) and as the prefix
            // the data classes put before table names.
            SqlServerDatabaseSchemaName = schema;

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            if (server != null &&
                server != string.Empty)
            {
                // A positive port is appended after a comma, so server db1 and port 1433 give
                // db1,1433; a port of 0 or less leaves the server as given.
                builder.DataSource = port > 0 ? server + "," + port : server;
            }

            builder.InitialCatalog = schema ?? string.Empty;
            builder.UserID = username ?? string.Empty;
            builder.Password = password ?? string.Empty;
            return builder.ConnectionString;
        }

        public override string GetDatabaseSchemaName()
        {
            return SqlServerDatabaseSchemaName;
        }

        public override string GetDatabaseConnectionString()
        {
            return ConnectionString;
        }

        private string SqlServerDatabaseSchemaName = string.Empty;
        private string ConnectionString = string.Empty;
    }
}
