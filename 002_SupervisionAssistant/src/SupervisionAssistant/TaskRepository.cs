/*
 * Reads and writes TASK records in Task.db, which sits in the resources folder beside the DLL. The
 * static constructor builds a connection pool and passes it to TASK.Init before any query can run.
 * Each method then takes one shared lock and holds a pooled connection for a single LINQ query
 * over TASK.Records.
 */
using BLToolkit.Data.Linq;
using PRILATO.Common.Extension;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SupervisionAssistant
{
    public class TaskRepository
    {
        /// <summary>
        /// The lock is static, so it serializes every repository call in the process, reads
        /// included, across all instances.
        /// </summary>
        static object SyncRoot = new object();
        static DBConnectionPool dbConnectionPool;

        static TaskRepository()
        {
            dbConnectionPool = DBHelper.CreateDBConnectionPool<TaskDBUpdater>
                (System.IO.Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "resources", "Task.db"), 10, null);

            // TASK.Init must receive the pool before any method below queries TASK.Records.
            TASK.Init(dbConnectionPool);
        }

        public List<TASK> Get(int pageNo = 0, int pageSize = 20)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    Table<TASK> t = TASK.Records;
                    // Paging is zero-based and returns the highest Id first. For example, pageNo 2
                    // with pageSize 20 skips 40 rows and returns the next 20. ToList runs inside
                    // the using block, so the query executes while the connection is held.
                    return t.OrderByDescending(o => o.Id).Skip(pageSize * pageNo).Take(pageSize).ToList();
                }
            }
        }

        public void Insert(TASK task)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    task.Insert();
                }
            }
        }

        public void Update(TASK task)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    task.Update();
                }
            }
        }
        public TASK GetById(string recordId)
        {
            // A null, empty or non-integer id such as "12a" returns null without touching the
            // database.
            if (string.IsNullOrEmpty(recordId))
            {
                return null;
            }
            int id;
            if (!int.TryParse(recordId,out id))
            {
                return null;
            }
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    Table<TASK> t = TASK.Records;
                    return t.FirstOrDefault(o => o.Id == id);
                }
            }
        }
        public TASK GetByLocalPath(string localPath)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    Table<TASK> t = TASK.Records;
                    // Returns only the first matching row, in no defined order.
                    // GetRecordsByLocalPath returns every row with that path.
                    return t.FirstOrDefault(o => o.LocalFullPath == localPath);
                }
            }
        }
        public List<TASK> GetRecordsByLocalPath(string localPath)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    Table<TASK> t = TASK.Records;
                    return t.Where(o => o.LocalFullPath == localPath).ToList();
                }
            }
        }
        public int GetTotalCount()
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Counts all rows. Together with a page size, this gives the number of pages
                    // Get can return.
                    return TASK.Records.Count();
                }
            }
        }
    }
}
