/*
 * Keeps a history of opened files in a SQLite database at db/fileHistory.db beside the DLL. Each
 * file's bytes go in a FILECONTENT row, and its path, time and XBRL metadata go in a FILEINFO row
 * linked through ContentId. The static constructor builds one shared connection pool and
 * initializes both tables on it before any method runs. Every data method except RepairDB holds
 * the static SyncRoot lock and a pooled connection around its queries. Add, Delete and Clean write
 * and prune entries, Get and GetFileContent read them back, and RepairDB copies each readable
 * entry into a fresh database and swaps it in.
 */
using PRILATO.Common.DataMigration;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;
using PRILATO.Common.Xbrl;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRILATO.Common.DBRepositories
{
    public class FileInfoRepository
    {
        private static DBConnectionPool dbConnectionPool;
        /// <summary>
        /// Number of newest entries per path that Clean keeps; the static constructor sets it to 1.
        /// </summary>
        public static int MaxRetainingVersions;
        /// <summary>
        /// The lock is re-entrant, which lets Delete(string) and Clean call Delete(List&lt;int&gt;)
        /// while already holding it.
        /// </summary>
        public static object SyncRoot;

        static FileInfoRepository()
        {
            MaxRetainingVersions = 1;
            SyncRoot = new object();
            dbConnectionPool = DBHelper.CreateDBConnectionPool<FileHistoryDBUpdater>(Path.Combine(DllPathHelper.GetDllLocation(), "db", "fileHistory.db"), 10, null);
            FILECONTENT.Init(dbConnectionPool);
            FILEINFO.Init(dbConnectionPool);
        }

        /// <summary>
        /// 获取文件记录
        /// </summary>
        /// <param name="pageNo">从0开始</param>
        /// <param name="pageSize">一页条数</param>
        /// <returns></returns>
        public List<FileHistory> Get(int pageNo = 0, int pageSize = 20)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Pages run newest first by RowId; for example, pageNo 2 with pageSize 20
                    // skips 40 rows and takes the next 20.
                    var infos = FILEINFO.Records.OrderByDescending(r => r.RowId).Skip(pageSize * pageNo).Take(pageSize);
                    var result = new List<FileHistory>();
                    foreach (var fileinfo in infos)
                    {
                        FileHistory file = new FileHistory()
                        {
                            FileFullPath = fileinfo.FilePath,
                            LastAccessTime = DateTime.Parse(fileinfo.LastModifyTime),
                            ContentId = fileinfo.ContentId
                        };
                        if (!string.IsNullOrEmpty(fileinfo.XbrlInfoJson))
                        {
                            XBRLInfo xbrlInfo;
                            // The result of TryParse is not checked, and whatever it leaves in
                            // xbrlInfo is assigned; a null or empty Json leaves XbrlInfo unset.
                            XBRLInfo.TryParse(fileinfo.XbrlInfoJson, out xbrlInfo);
                            file.XbrlInfo = xbrlInfo;
                        }
                        result.Add(file);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// 获取文件内容
        /// </summary>
        /// <param name="contentId">文档内容编号</param>
        /// <returns>文档内容</returns>
        public byte[] GetFileContent(int contentId)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Returns null when no content row has this RowId.
                    var file = FILECONTENT.Records.FirstOrDefault(d => d.RowId == contentId);
                    if (file != null)
                    {
                        return file.Content;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// 添加文件记录
        /// </summary>
        /// <param name="file">文件记录</param>
        public bool Add(FileHistory file)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Reads the file's current bytes from disk at its path, not anything held in
                    // the FileHistory object.
                    var fileContent = ReadFileContent(file.FileFullPath);
                    // The content row is inserted first because its generated identity becomes the
                    // ContentId that links the info row to it.
                    int contentId = Convert.ToInt32(FILECONTENT.Records.InsertWithIdentity(() => new FILECONTENT()
                    {
                        Content = fileContent,
                    }));
                    var fileHistory = new FILEINFO()
                    {
                        ContentId = contentId,
                        FilePath = file.FileFullPath,
                        LastModifyTime = file.LastAccessTime.ToString(),
                        XbrlInfoJson = file.XbrlInfo.ToJson(),
                    };
                    // True only when exactly one info row was written.
                    return fileHistory.Insert() == 1;
                }
            }
        }

        private byte[] ReadFileContent(string fileName)
        {
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing.
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, (int)fs.Length);
                return buffer;
            }
        }

        /// <summary>
        /// 删除文件记录
        /// </summary>
        /// <param name="ids">id</param>
        public void Delete(List<int> ids)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Ids with no matching info row are skipped, and an empty list does nothing.
                    foreach (var id in ids)
                    {
                        var fileHistory = FILEINFO.Records.FirstOrDefault(f => f.RowId == id);
                        if (fileHistory != null)
                        {
                            // Removes the linked content row first, while fileHistory still
                            // supplies its ContentId.
                            var fileContent = FILECONTENT.Records.Where(d => d.RowId == fileHistory.ContentId).Delete();
                            fileHistory.Delete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除文件记录
        /// </summary>
        /// <param name="filePath">文件路径</param>
        public void Delete(string filePath)
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Matches the path exactly, whereas Clean compares paths ignoring case.
                    var ids = FILEINFO.Records.Where(r => r.FilePath == filePath).Select(r => r.RowId).ToList();
                    Delete(ids);
                }
            }
        }

        public void Clean()
        {
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    var infos = FILEINFO.Records.ToList();
                    // Groups paths case-insensitively through ToUpper, so "c:\a.xml" and
                    // "C:\A.XML" count as one file.
                    var filenames = infos.GroupBy(r => r.FilePath.ToUpper());
                    List<string> filteredNames = new List<string>();
                    foreach (var filePath in filenames)
                    {
                        if (filePath.Count() > MaxRetainingVersions)
                        {
                            filteredNames.Add(filePath.Key);
                        }
                    }
                    List<int> ids = new List<int>();
                    foreach (var fileName in filteredNames)
                    {
                        // Example with MaxRetainingVersions 1 and rows 3, 5 and 9 for one path:
                        // sorted 9, 5, 3, row 9 is kept and rows 5 and 3 go to Delete, which also
                        // removes their content rows.
                        var rowIds = infos.Where(r => r.FilePath.ToUpper() == fileName)
                            .OrderByDescending(r => r.RowId)
                            .Skip(MaxRetainingVersions)
                            .Select(r => r.RowId);
                        ids.AddRange(rowIds);
                    }
                    Delete(ids);
                }
            }
        }

        /// <summary>
        /// 修复记录库
        /// </summary>
        public void RepairDB()
        {
            string path2 = Path.GetTempFileName();
            // The temporary file is opened as a second database with the same updater type, and
            // both tables are initialized against it.
            var dbConnectionPool2 = DBHelper.CreateDBConnectionPool<FileHistoryDBUpdater>(path2, 1, null);
            FILECONTENT.Init(dbConnectionPool2);
            FILEINFO.Init(dbConnectionPool2);

            int skip;
            lock (SyncRoot)
            {
                using (dbConnectionPool.GetConnection())
                {
                    // Starting at the last offset of the newest-first ordering makes the first
                    // page the oldest entry; with 3 entries the offsets read are 2, 1, 0.
                    skip = FILEINFO.Records.Count() - 1;
                }
            }
            int count = 0;
            int fixedCount = 0;
            while (skip >= 0)
            {
                try
                {
                    // Reads pages of one row each, oldest first so the copies keep the entries'
                    // order, and a single unreadable entry loses only that entry.
                    // The offset is advanced before the row is read, so a failure anywhere in the
                    // step moves on to the next entry.
                    // count holds entries attempted; fixedCount holds entries written
                    // to the new database.
                    count++;
                    var histories = Get(skip--, 1);
                    if (histories.Count == 0) { count--; continue; }
                    var file = histories.First();
                    // Content is fetched by the old ContentId, while the copy gets a new ContentId
                    // from its own insert.
                    var fileContent = GetFileContent(file.ContentId);
                    using (dbConnectionPool2.GetConnection())
                    {
                        int contentId = Convert.ToInt32(FILECONTENT.Records.InsertWithIdentity(() => new FILECONTENT()
                        {
                            Content = fileContent,
                        }));
                        var fileHistory = new FILEINFO()
                        {
                            ContentId = contentId,
                            FilePath = file.FileFullPath,
                            LastModifyTime = file.LastAccessTime.ToString(),
                            XbrlInfoJson = file.XbrlInfo.ToJson(),
                        };
                        if (fileHistory.Insert() == 1) fixedCount++;
                    }
                }
                catch
                {

                }
            }
            // Every attempted entry was written, so the pool's connections are cleared and the
            // copy overwrites the live file.
            if (count == fixedCount)
            {
                string path = Path.Combine(DllPathHelper.GetDllLocation(), "db", "fileHistory.db");
                dbConnectionPool.ClearAllConnection();
                File.Copy(path2, path, true);
            }
            else if (fixedCount > 0)
            {
                string path = Path.Combine(DllPathHelper.GetDllLocation(), "db", "fileHistory.db");
                // When some entries were lost, the old file is kept under a timestamped name
                // instead of being overwritten.
                string path3 = Path.Combine(DllPathHelper.GetDllLocation(), "db", $"fileHistory_{DateTime.Now:yyyyMMddHHmmss}.db");
                dbConnectionPool.ClearAllConnection();
                File.Move(path, path3);
                File.Copy(path2, path);
            }
            else
            {
                // Nothing could be copied, so the live database file is left in place.
                throw new Exception("没有恢复任何数据。");
            }
        }
    }
}
