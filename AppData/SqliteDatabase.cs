/*
 * Holds a database file path and uses the SQLite ADO.NET provider to open connections and build
 * commands for the loaders.
 */
namespace App.Data
{
    using System.Data.Common;
    using System.Data.SQLite;

    internal sealed class SqliteDatabase
    {
        private string databasePath;

        internal SqliteDatabase(string databasePath)
        {
            this.databasePath = databasePath;
        }

        internal DbConnection OpenConnection()
        {
            try
            {
                // The connection string is a string table prefix followed directly by the stored
                // path.
                var connection = new SQLiteConnection(StringTable.Get(9799) + databasePath);
                connection.Open();
                return connection;
            }
            catch
            {
                // Any failure to open yields null instead of an exception, so callers must check
                // the result. A connection that does open belongs to the caller to close.
                return null;
            }
        }

        internal DbCommand CreateCommand(string sql, DbConnection conn, DbTransaction tran = null)
        {
            // The casts require SQLite objects, so any other connection type throws
            // InvalidCastException, while a null transaction passes through as null.
            return new SQLiteCommand(sql, (SQLiteConnection) conn, (SQLiteTransaction) tran);
        }
    }
}
