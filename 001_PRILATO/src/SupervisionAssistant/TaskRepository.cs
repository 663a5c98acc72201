/*
 * Gives locked access to TASK rows in a TaskCenter.db file under a SupervisionAssistant folder
 * beside the assembly. The static constructor creates the connection pool and runs the table
 * updater once, before any repository method can run. Every method then takes one shared lock and
 * holds a pooled connection only while its query runs. Each method fully reads its results before
 * the connection is released.
 */
using PRILATO.Common.Model;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SupervisionAssistant
{
    public class TaskRepository
    {
        /// <summary>
        /// Static, so it is shared by all instances: only one repository call in the process
        /// touches the database at a time.
        /// </summary>
        private static object SyncRoot = new object();

        private static DBConnectionPool dbConnectionPool;

        static TaskRepository()
        {
            string path = Path.Combine(DllPathHelper.GetDllLocation(), "SupervisionAssistant", "TaskCenter.db");
            dbConnectionPool = DBHelper.CreateDBConnectionPool<TaskDBUpdater>(path, 10, null);
            TASK.Init(dbConnectionPool);
        }

        public List<TASK> Get(int pageNo = 0, int pageSize = 20)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Newest first by Id; pageNo starts at zero, so pageNo 2 with pageSize 20
                    // skips 40 rows and returns rows 41 to 60. ToList runs the query while the
                    // connection is still held.
                    List<TASK> list = TASK.Records.OrderByDescending(r => r.Id).Skip(pageSize * pageNo).Take(pageSize).ToList();

                    return list;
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
            // A null, empty or non-numeric id returns null without opening a connection.
            if (string.IsNullOrEmpty(recordId))
                return null;
            int id = 0;
            if (!int.TryParse(recordId, out id))
                return null;
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Returns null when no row has this id.
                    var task = TASK.Records.FirstOrDefault(r => r.Id == id);
                    return task;
                }
            }
        }

        public TASK GetByLocalPath(string localPath)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Takes one match with no ordering applied; GetRecordsByLocalPath returns
                    // every task that shares the path.
                    var task = TASK.Records.FirstOrDefault(r => r.LocalFullPath == localPath);
                    return task;
                }
            }
        }

        public List<TASK> GetRecordsByLocalPath(string localPath)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    var list = TASK.Records.Where(r => r.LocalFullPath == localPath).ToList();
                    return list;
                }
            }
        }

        /// <summary>
        /// 获取符合条件的数据总数
        /// </summary>
        /// <returns></returns>
        public int GetTotalCount()
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Counts every row with no filter, which gives the total behind Get's paging.
                    int total = TASK.Records.Count();
                    return total;
                }
            }
        }
    }
}
