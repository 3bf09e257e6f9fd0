/*
 * Declares the connection settings one database engine needs. Init takes the credentials, server,
 * schema, sid and port and returns success.
 */
namespace MzDataAccess
{
    public abstract class Database
    {
        public abstract bool Init(
            string userName,
            string password,
            string server,
            string schema = "",
            string sid = "",
            int port = 0);

        public abstract DatabaseTypes GetDatabaseType();

        public abstract string GetDatabaseSchemaName();

        public abstract string GetDatabaseConnectionString();
    }
}
