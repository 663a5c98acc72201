/*
 * Stores recently opened files in the RECENTFILE table of prilato.db, turning RecentFile objects
 * (full path plus access time) into rows that keep the time as text. The static constructor builds
 * one shared connection pool and prepares the table before any method runs. Each public method
 * then takes a connection from that pool for its query. Times are written with DateTime.ToString
 * and read back with DateTime.Parse, both in the current culture.
 */
using BLToolkit.Data.Linq;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// 最近文件库访问、管理类
    /// </summary>
    public class RecentFileRepository
    {
        /// <summary>
        /// 数据库连接池
        /// </summary>
        private static DBConnectionPool dbConnectionPool;

        /// <summary>
        /// Runs once, before the first use of the class. It opens the pool on prilato.db under the
        /// DLL's folder and then prepares the RECENTFILE table, so the pool must exist before Init
        /// runs.
        /// </summary>
        static RecentFileRepository()
        {
            string dbPath = Path.Combine(DllPathHelper.GetDllLocation(), "带看数据库", "prilato.db");
            dbConnectionPool = DBHelper.CreateDBConnectionPool<UserDBUpdater>(dbPath, 10, null);

            RECENTFILE.Init(dbConnectionPool);
        }

        /// <summary>
        /// 保存/更新数据库中最近文件信息
        /// </summary>
        /// <param name="recentFile"></param>
        /// <returns></returns>
        public bool AddOrUpdateRecentFile(RecentFile recentFile)
        {
            using (dbConnectionPool.GetConnection())
            {
                // The first lambda is the row to insert, the second the update to apply when a row
                // already exists, and the third picks FilePath as the key, so an existing path
                // gets only its LastAccessTime changed.
                int k = RECENTFILE.Records
                    .InsertOrUpdate(
                        () => new RECENTFILE
                        {
                            FilePath = recentFile.FileFullPath,
                            LastAccessTime = recentFile.LastAccessTime.ToString(),
                        }
                        , t => new RECENTFILE
                        {
                            LastAccessTime = recentFile.LastAccessTime.ToString(),
                        }
                        , () => new RECENTFILE
                        {
                            FilePath = recentFile.FileFullPath,
                        });

                // Non-zero affected rows count as success.
                return k != 0;
            }
        }

        public bool UpdateRecentFile(RecentFile recentFile)
        {
            using (dbConnectionPool.GetConnection())
            {
                // Paths match ignoring case, and a single matching path is rewritten to the casing
                // passed in.
                var rows = RECENTFILE.Records
                .Where(t => string.Equals(t.FilePath, recentFile.FileFullPath, StringComparison.OrdinalIgnoreCase));
                // With several rows differing only in case, such as "C:\a.txt" and "c:\A.txt",
                // each one gets the new time and keeps its own path casing; Count() is a separate
                // query run before the update.
                if (rows.Count() > 1)
                    return rows.Update(t => new RECENTFILE() { LastAccessTime = recentFile.LastAccessTime.ToString() }) != 0;
                int k = rows
                .Update(t => new RECENTFILE()
                {
                    FilePath = recentFile.FileFullPath,
                    LastAccessTime = recentFile.LastAccessTime.ToString(),
                });

                // Zero means no stored path matched, so nothing was changed and the result is
                // false.
                return k != 0;
            }
        }

        public bool DelRecentFile(RecentFile recentFile)
        {
            using (dbConnectionPool.GetConnection())
            {
                // Uses plain equality, not the case-insensitive match of UpdateRecentFile.
                int k = RECENTFILE.Records
                 .Delete(t => t.FilePath == recentFile.FileFullPath);

                // True only when exactly one row was removed; zero or several removed rows both
                // give false.
                return k == 1;
            }
        }

        /// <summary>
        /// 获取所有最近文件信息
        /// </summary>
        /// <returns></returns>
        public List<RecentFile> GetAllRecentFiles()
        {
            using (dbConnectionPool.GetConnection())
            {
                var dbRecentFiles = RECENTFILE.Records;
                var allRecentFiles = new List<RecentFile>();
                if (dbRecentFiles != null)
                {
                    // Enumerating runs the query, still inside the connection's using block.
                    foreach (var recent in dbRecentFiles)
                    {
                        try
                        {
                            var recentFile = new RecentFile();
                            recentFile.FileFullPath = recent.FilePath;
                            // Text that DateTime.Parse cannot read throws, and the empty catch
                            // drops that row, so the list can be shorter than the table.
                            recentFile.LastAccessTime = DateTime.Parse(recent.LastAccessTime);
                            allRecentFiles.Add(recentFile);
                        }
                        catch { }
                    }
                }

                return allRecentFiles;
            }
        }

        public void DeleteAllRecentFiles()
        {
            using (dbConnectionPool.GetConnection())
            {
                // With no predicate every row is deleted.
                RECENTFILE.Records.Delete();
            }
        }
    }
}
