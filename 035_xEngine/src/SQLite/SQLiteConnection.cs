namespace xEngine.Framework.SQLite
{
    /// <summary>
    /// A connection to an SQLite database file: the sqlite-net connection (Table, Query, Execute,
    /// ExecuteScalar, Insert, Update, Delete, CreateTable) plus the thread-safety query of the
    /// SQLite library.
    /// </summary>
    public class SQLiteConnection : global::SQLite.SQLiteConnection
    {
        public SQLiteConnection(string databasePath, bool storeDateTimeAsTicks = true)
            : base(databasePath, storeDateTimeAsTicks)
        {
        }

        /// <summary>
        /// The threading mode the SQLite library was built with (0 = single-thread, 1 = serialized,
        /// 2 = multi-thread).
        /// </summary>
        public int SQLiteThreadSafe()
        {
            return SQLitePCL.raw.sqlite3_threadsafe();
        }
    }
}
