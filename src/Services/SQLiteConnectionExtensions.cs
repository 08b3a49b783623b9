/*
 * Adds a helper to SQLite connections that runs one SQL statement and discards any rows it
 * returns.
 */
using System.Data.SQLite;

namespace TakReplay.Services
{
    static class SQLiteConnectionExtensions
    {
        public static void ExecuteStatement(this SQLiteConnection connection, string sql)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
