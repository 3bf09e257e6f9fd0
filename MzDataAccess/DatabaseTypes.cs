/*
 * Lists the engines a Database can report from GetDatabaseType.
 */
namespace MzDataAccess
{
    public enum DatabaseTypes
    {
        DATABASE_TYPE_MYSQL,
        DATABASE_TYPE_SQLSERVER
    }
}
