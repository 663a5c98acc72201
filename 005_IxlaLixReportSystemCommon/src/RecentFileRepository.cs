/*
 * Keeps a recent-files list in a SQLite user database and converts its RECENTFILE rows to and from
 * RecentFile objects. One connection pool, shared by every instance, is built and bound to the
 * table in the static constructor, so each method only borrows a connection for its query. Access
 * times are stored as text and parsed back on read.
 */
using BLToolkit.Data.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxlaLix.ReportSystem.Common
{
    #region
    public class RecentFileRepository
    {
        private static DBConnectionPool dbConnectionPool;
        /// <summary>
        /// Runs once before first use of the class; RECENTFILE.Init has to follow pool creation
        /// because every Records query below relies on that binding.
        /// </summary>
        static RecentFileRepository()
        {
            string dfProjectPath = System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(), DefineValues.UserDatabaseFileName + DefineValues.UserDatabaseSQLiteFileExtention);
            dbConnectionPool = DBHelper.CreateDBConnectionPool<UserDBUpdater>(dfProjectPath, 10, null);
            RECENTFILE.Init(dbConnectionPool);
        }

        public bool AddOrUpdateRecentFile(RecentFile recentFile)
        {
            using (DBConnection db = dbConnectionPool.GetConnection())
            {
               // The third lambda names the path as the key: an existing row gets only its
               // LastAccessTime rewritten, otherwise a row is inserted with both fields; true
               // means the affected-row count was non-zero.
               return RECENTFILE.Records.InsertOrUpdate(()=>new RECENTFILE() {FilePath=recentFile.FileFullPath, LastAccessTime = recentFile.LastAccessTime.ToString() },
                    rcf=> new RECENTFILE() { LastAccessTime = recentFile.LastAccessTime.ToString() },
                    ()=>new RECENTFILE(){FilePath =recentFile.FileFullPath })!=0;
            }
        }

        /// <summary>
        /// 更新最近文件
        /// </summary>
        /// <param name="recentFile"></param>
        /// <returns></returns>
        public bool UpdateRecentFile(RecentFile recentFile)
        {
            using (DBConnection db = dbConnectionPool.GetConnection())
            {
                // The match ignores case and a single matching path takes the casing passed in.
                var rows = RECENTFILE.Records.Where(rcf => rcf.FilePath.Equals(recentFile.FileFullPath,StringComparison.OrdinalIgnoreCase));
                // When several rows match the path, only their times are set, so each keeps its
                // own path.
                if (rows.Count() > 1)
                    return rows.Update(rcf => new RECENTFILE() { LastAccessTime = recentFile.LastAccessTime.ToString() }) != 0;
                return rows
                    .Update(rcf => new RECENTFILE() { FilePath = recentFile.FileFullPath, LastAccessTime = recentFile.LastAccessTime.ToString() }) != 0;
            }
        }

        /// <summary>
        /// 删除最近文件
        /// </summary>
        public bool DelRecentFile(RecentFile recentFile)
        {
            using (DBConnection db = dbConnectionPool.GetConnection())
            {
               // Plain equality is used here, and true comes only from exactly one deleted row;
               // zero or several both give false.
               return  RECENTFILE.Records.Delete(rcf => rcf.FilePath == recentFile.FileFullPath) == 1;
            }
        }

        /// <summary>
        /// 获取所有的最近文件列表
        /// </summary>
        /// <returns></returns>
        public List<RecentFile> GetAllRecentFiles()
        {
            using (DBConnection db = dbConnectionPool.GetConnection())
            {
                RECENTFILE[] recentFileList = RECENTFILE.Records.ToArray();
                List<RecentFile> lstRecentFile = new List<RecentFile>();
                if (recentFileList != null)
                {
                    foreach (RECENTFILE recentFiles in recentFileList)
                    {
                        try
                        {
                            // Times were written with ToString and are read with DateTime.Parse; a
                            // row whose text won't parse throws and is skipped instead of failing
                            // the whole list.
                            RecentFile rcf = new RecentFile() { FileFullPath = recentFiles.FilePath, LastAccessTime = DateTime.Parse(recentFiles.LastAccessTime) };
                            lstRecentFile.Add(rcf);
                        }
                        catch
                        { }
                    }
                }
                return lstRecentFile;
            }
        }

        /// <summary>
        /// 全部删除
        /// </summary>
        public void DeleteAllRecentFiles()
        {
            using (DBConnection db = dbConnectionPool.GetConnection())
            {
                // With no filter this removes every row in the table.
                RECENTFILE.Records.Delete();
            }
        }
    }
    #endregion
}
