/*
 * Stores replayable event records in a SQLite file, in two tables with the same schema: events and
 * initialState. The file lives in a directory read from preferences. The constructor opens or
 * creates the file and makes sure both tables exist before any read or write. Each write call
 * inserts its whole batch in one transaction. Reads return every row of a table, linking each
 * record to the earlier record with the same uid by list position. A cached row count of the
 * events table is kept in step with inserts, and SaveAs moves the open connection onto a copy of
 * the file so later writes go to the copy.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;

using TakReplay.Models;

using WinTak.Common.Preferences;

namespace TakReplay.Services
{
    internal class TakReplayDatabase
    {
        /// <summary>
        /// GetEventRecord reads columns by position from SELECT *, so these indexes must follow the
        /// column order created in BuildTable: id, uid, type, message, source, time.
        /// </summary>
        private const int DatabaseVersion = 1, 
                          ColumnIdIdx = 0, 
                          ColumnUidIdx = 1, 
                          ColumnTypeIdx =2, 
                          ColumnMessageIdx = 3, 
                          ColumnSourceIdx = 4, 
                          ColumnTimeIdx = 5, 
                          ColumnPointGeomIdx = 6;

        /// <summary>
        /// The working file name; the constructor deletes this file before opening it, so it is
        /// rebuilt on each construction.
        /// </summary>
        internal const string DefaultFileName = "current.cpr";
        private const string TableEvents = "events"; 
        private const string TableInitialState = "initialState"; 
        private const string ColumnId = "id",
                             ColumnUid = "uid", 
                             ColumnType = "type", 
                             ColumnMessage = "message",
                             ColumnSource = "source", 
                             ColumnTime = "time", 
                             ColumnPointGeom = "point_geom";

        private readonly string _basePath;
        private string _dbFilename;
        private SQLiteConnection _database;
        /// <summary>
        /// Cached row count of the events table; null until GetCount runs or the first event is
        /// inserted.
        /// </summary>
        private int? _count;

        public TakReplayDatabase(string fileName = DefaultFileName)
        {            
            // Uses the databaseDirectory preference if set, otherwise a Databases\TakReplay folder
            // under the user application data path.
            _basePath = WinTak.Common.Utils.PreferenceUtils.GetSettingsValue("tools/takreplay/databaseDirectory", Path.Combine(WinTak.Common.Preferences.Environment.UserApplicationDataPath, "Databases", "TakReplay"));

            if (!Directory.Exists(_basePath)) 
                Directory.CreateDirectory(_basePath);
            _dbFilename = fileName;
            // Only the default file is cleared; any other name is reopened with its existing rows.
            // A failed delete is ignored, so old rows can then survive.
            if (_dbFilename == DefaultFileName)
                try
                {
                    File.Delete(FilePath);
                }
                catch { }

            // Tables are built after opening; CREATE TABLE IF NOT EXISTS leaves rows already in a
            // reopened file untouched.
            _database = OpenDatabase(FilePath);

            BuildTable(TableEvents);
            BuildTable(TableInitialState);
        }

        internal string Name => _dbFilename;

        /// <summary>
        /// Follows _dbFilename, so after SaveAs it points at the copy.
        /// </summary>
        internal string FilePath => Path.Combine(_basePath, _dbFilename);

        internal void AddEvents(IEnumerable<EventRecord> events)
        {
            AddEvents(events, TableEvents);
        }

        internal void AddInitialEvents(IEnumerable<EventRecord> records)
        {
            AddEvents(records, TableInitialState);
        }

        /// <summary>
        /// Queries once and then serves the cache, which AddEvents keeps current. A null scalar
        /// returns 0 without filling the cache, so the next call queries again.
        /// </summary>
        internal int GetCount()
        {
            if (!_count.HasValue)
            {
                string sql = $"SELECT count(*) FROM {TableEvents}";
                using (var command = new SQLiteCommand(sql, _database))
                {
                    var row = command.ExecuteScalar();
                    if (row == null)
                        return 0;

                    _count = Convert.ToInt32(row);
                }
            }

            return _count.Value;
        }

        /// <summary>
        /// Looks up by id, not by position, and returns null when no row matches. Because id is
        /// an int, the interpolated SQL can only contain a number.
        /// </summary>
        internal EventRecord GetEvent(int id)
        {
            using (var cmd = new SQLiteCommand($"SELECT * FROM {TableEvents} WHERE {ColumnId} = {id}", _database))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    // id is the primary key, so at most one row can match and the first one read
                    // is returned.
                    while (reader.Read())
                    {
                        return GetEventRecord(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A null batch does nothing. If an insert throws, the transaction is disposed without
        /// Commit, so no rows of that batch are kept.
        /// </summary>
        private void AddEvents(IEnumerable<EventRecord> records, string tableName)
        {
            if (records == null)
                return;

            using (var transaction = _database.BeginTransaction())
            {
                using (var command = _database.CreateCommand())
                {
                    command.Connection = _database;
                    command.Transaction = transaction;

                    foreach (var record in records)
                    {
                        // Only the events table feeds the cached count, which starts from the
                        // rows the file already holds.
                        if (tableName == TableEvents)
                        {
                            if (!_count.HasValue)
                                _count = GetCount();

                            // Example: a reopened file with 10 rows and a batch of 3 seeds the
                            // count at 10, and it ends at 13.
                            _count++;
                        }

                        // id is autoincremented, so it is not inserted; the parameter named @id
                        // carries the record's Uid into the uid column.
                        var sql = $"INSERT INTO {tableName} ({ColumnUid}, {ColumnType}, {ColumnMessage}, {ColumnSource}, {ColumnTime}) VALUES (@id, @type, @msg, @src, @time)";
                        command.CommandText = sql;

                        // One command object is reused for every record, so the previous record's
                        // values must be cleared first.
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@id", record.Uid);
                        command.Parameters.AddWithValue("@type", record.Type);
                        command.Parameters.AddWithValue("@msg", record.Message);
                        command.Parameters.AddWithValue("@src", record.Source);
                        // Stored in the INTEGER time column; GetEventRecord parses it back as a
                        // long.
                        command.Parameters.AddWithValue("@time", record.Timestamp);

                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
            }
        }

        private IList<EventRecord> GetEvents()
        {
            return GetEvents(TableEvents);
        }

        internal IList<EventRecord> GetInitialEvents()
        {
            return GetEvents(TableInitialState);
        }

        internal Task<IList<EventRecord>> GetEventsAsync()
        {
            // Runs the full table read on a thread-pool thread over the same connection the other
            // methods use.
            return Task.Run(() =>
            {
                return GetEvents();
            }); 
        }

        /// <summary>
        /// Nulls the connection after disposing it, so a second call returns early.
        /// </summary>
        internal void Close()
        {
            if (_database == null)
                return;

            _database.Close();
            _database.Dispose();
            _database = null;
        }

        /// <summary>
        /// The copy is made in the same directory while the old connection is still open. File.Copy
        /// does not overwrite, so an existing target throws before anything is closed. The original
        /// file stays on disk unchanged, and the cached count still matches because the copy holds
        /// the same rows.
        /// </summary>
        internal void SaveAs(string name)
        {
            string path = Path.Combine(_basePath, name);
            File.Copy(FilePath, path);
            Close();

            _dbFilename = name;
            _database = OpenDatabase(path);
        }

        private static SQLiteConnection OpenDatabase(string filePath)
        {
            // Creates an empty file first when none exists, then opens a connection to it.
            if (!File.Exists(filePath)) 
                SQLiteConnection.CreateFile(filePath);

            var connection = new SQLiteConnection($"Data Source ={filePath};");
            connection.Open();

            return connection;
        }

        private void BuildTable(string tableName)
        {
            var sql = $"CREATE TABLE IF NOT EXISTS {tableName} ({ColumnId} INTEGER PRIMARY KEY AUTOINCREMENT, {ColumnUid} TEXT, {ColumnType} TEXT, {ColumnMessage} TEXT, {ColumnSource} TEXT, {ColumnTime} INTEGER)";
            _database.ExecuteStatement(sql);   
        }

        /// <summary>
        /// Rows come back in the order SQLite returns them, with no ORDER BY. Example: uids A, B, A
        /// give the third record PreviousEventIndex 0. The first record for each uid leaves
        /// PreviousEventIndex unset.
        /// </summary>
        private IList<EventRecord> GetEvents(string tableName)
        {
            var records = new List<EventRecord>();
            var uidMap = new Dictionary<string, int>();
            int index = 0;
            using (var cmd = new SQLiteCommand($"SELECT * FROM {tableName}", _database))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var record = GetEventRecord(reader);

                        if (uidMap.TryGetValue(record.Uid, out int previousIndex))
                            record.PreviousEventIndex = previousIndex;

                        records.Add(record);
                        uidMap[record.Uid] = index;
                        index++;
                    }
                }
            }

            return records;
        }

        /// <summary>
        /// The id column is not read. Null text columns become empty strings through ToString, and
        /// a time that fails to parse becomes 0.
        /// </summary>
        private EventRecord GetEventRecord(SQLiteDataReader reader)
        {
            if (reader == null)
                return null;

            string uid = reader[ColumnUidIdx].ToString();
            string type = reader[ColumnTypeIdx].ToString();
            string message = reader[ColumnMessageIdx].ToString();
            string source = reader[ColumnSourceIdx].ToString();
            
            long.TryParse(reader[ColumnTimeIdx].ToString(), out long time);

            return new EventRecord(uid, type, message, source, time);            
        }
    }
}
