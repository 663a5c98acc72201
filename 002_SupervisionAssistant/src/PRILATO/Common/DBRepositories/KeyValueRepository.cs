/*
 * Stores and reads string settings by key in the KEYVALUE table, through one static SQLite
 * connection pool built in the static constructor. Both methods take the shared SyncRoot lock and
 * then hold a pooled connection while their query runs, so reads and writes made through this
 * class never overlap.
 */
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using System;
using System.Linq;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// 配置数据库,用于存储基本的配置信息
    /// </summary>
    public class KeyValueRepository
    {
        /// <summary>
        /// Public, so code outside this class can lock the same object and run in step with these
        /// reads and writes.
        /// </summary>
        public static Object SyncRoot = new object();

        private static PRILATO.Common.Sqlite.DBConnectionPool dbConnectionPool;

        static KeyValueRepository()
        {
            dbConnectionPool = PRILATO.Common.Sqlite.DBHelper.CreateDBConnectionPool<SystemDBUpdater>(System.IO.Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "", ""), 10, null);

            // Static constructors finish before any member is used, so the table is set up before
            // the first GetValue or SetValue.
            KEYVALUE.Init(dbConnectionPool);
        }

        public string GetValue(string key)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // FirstOrDefault gives null when no row has this key, which the method returns
                    // as null.
                    var value = KEYVALUE.Records.FirstOrDefault(K => K.Key == key);
                    if (value != null)
                    {
                        return value.Value;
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
                    // The first lambda builds the row to insert when the key is absent. The second
                    // sets only Value on an existing row. The third names Key as the field that
                    // matches rows, so a repeat call overwrites the value.
                    KEYVALUE.Records.InsertOrUpdate(() => new KEYVALUE() { Key = key, Value = value }, K => new KEYVALUE() { Value = value }, () => new KEYVALUE() { Key = key });
                }
            }
        }
    }
}
