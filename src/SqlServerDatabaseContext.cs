/*
 * Provides one process-wide SqlServerDatabase, created on first access, from which every
 * SqlServerData call reads its connection string and schema.
 */
using System;

using MzDataAccess;

namespace MzDataAccessSqlServer
{
    public sealed class SqlServerDatabaseContext
    {
        private SqlServerDatabaseContext()
        {
        }

        public static SqlServerDatabaseContext Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        /// <summary>
        /// Lazy in its default mode builds the context once, even when several threads read
        /// Instance at the same time.
        /// </summary>
        private static readonly Lazy<SqlServerDatabaseContext> lazy =
            new Lazy<SqlServerDatabaseContext>(() => new SqlServerDatabaseContext());

        public SqlServerDatabase Database = new SqlServerDatabase();
    }
}
