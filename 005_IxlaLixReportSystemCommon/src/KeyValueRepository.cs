/*
 * Stores string values by key in a SQLite file in the program's Plugins folder. A static
 * constructor runs once before first use: it builds the shared connection pool and prepares the
 * KEYVALUE table. Each read or write then takes the process-wide SyncRoot lock and holds a pooled
 * connection while its query runs.
 */
using System.Linq;
using BLToolkit.Data;
using IxlaLix.ReportSystem.Common.Models;

namespace IxlaLix.ReportSystem.Common
{
    public class KeyValueRepository
    {
        public static object SyncRoot = new object();

        static DBConnectionPool dbConnectionPool;
        static KeyValueRepository()
        {
            dbConnectionPool = DBHelper.CreateDBConnectionPool<SystemDBUpdater>(
                System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(), "Plugins", "local.sqlite"),
                10, null
                );
            KEYVALUE.Init(dbConnectionPool);
        }

        public string GetValue(string key)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // A missing key returns null, which callers cannot tell apart from a stored
                    // null value.
                    var data = KEYVALUE.Records.FirstOrDefault(x => x.Key == key);
                    if (data != null)
                    {
                        return data.Value;
                    }
                    return null;
                }
            }
        }

        public void SetValue(string key, string value)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Inserts the key and value when no row has this key, and otherwise overwrites
                    // only Value, so setting the same key twice leaves one row.
                    KEYVALUE.Records.InsertOrUpdate(
                        () => new KEYVALUE
                        {
                            Key = key,
                            Value = value
                        },
                        x => new KEYVALUE { Value = value },
                        () => new KEYVALUE
                        {
                            Key = key
                        }
                        );
                }
            }
        }
    }
}
