/*
 * Stores opened files and their full byte contents in a SQLite history database. Each snapshot
 * gets one content row, plus one info row that points to it by ContentId. A static constructor
 * builds a shared connection pool and binds both table models to it before any instance method
 * runs. Public methods take the static SyncRoot lock and a pooled connection, so calls from
 * different instances are serialized. Add, Clean and Delete grow and prune the history. RepairDB
 * copies every record through Get and GetFileContent into a fresh database file, then swaps that
 * file in for the old one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;

namespace PRILATO.Common.DBRepositories
{
    public class FileInfoRepository
    {
        /// <summary>
        /// Shared by all instances; RepairDB clears its connections before it replaces the database
        /// file underneath it.
        /// </summary>
        private static DBConnectionPool dbConnectionPool;

        static FileInfoRepository()
        {
            // Enum.ToString yields the member's name, so this path is a folder literally named
            // ApplicationData beside the DLL, not the user's roaming profile folder.
            var dbPath = Path.Combine(DllPathHelper.GetDllLocation(), Environment.SpecialFolder.ApplicationData.ToString(), "FileHistory.db");
            dbConnectionPool = DBHelper.CreateDBConnectionPool<FileHistoryDBUpdater>(dbPath, 10, null);
            FILECONTENT.Init(dbConnectionPool);
            FILEINFO.Init(dbConnectionPool);
        }

        /// <summary>
        /// Number of newest records per file path that Clean keeps; with the default 1, only the
        /// latest snapshot of each file survives.
        /// </summary>
        public static int MaxRetainingVersions = 1;

        /// <summary>
        /// Static, so locking it serializes work across every repository instance; Monitor locks
        /// are reentrant, which lets Delete(string) call Delete(List&lt;int&gt;) while already
        /// holding it.
        /// </summary>
        public static object SyncRoot = new object();

        /// <summary>
        /// Pages run newest first by RowId: pageNo 2 with pageSize 20 skips 40 rows and returns the
        /// 41st to 60th newest.
        /// </summary>
        public List<FileHistory> Get(int pageNo = 0, int pageSize = 20)
        {
            lock (SyncRoot)
            {
                using (var DBconn = dbConnectionPool.GetConnection())
                {
                    //按照id的降序排序, 最新的信息优先显示
                    //取最近20条记录, id最大的20条记录就是近20条记录
                    var fileInfos = FILEINFO.Records.OrderByDescending(m => m.RowId).Skip(pageSize * pageNo).Take(pageSize);
                    var ret = new List<FileHistory>();
                    foreach (var fileInfo in fileInfos)
                    {
                        // LastModifyTime is written with DateTime.ToString() in Add and read back
                        // with DateTime.Parse here, so both sides rely on the same current
                        // culture.
                        var fileHistory = new FileHistory()
                        {
                            FileFullPath = fileInfo.FilePath,
                            LastAccessTime = DateTime.Parse(fileInfo.LastModifyTime),
                            ContentId=fileInfo.ContentId
                        };
                        // Records with no XBRL JSON leave XbrlInfo unset; otherwise whatever
                        // TryParse places in its out parameter is assigned.
                        if (!string.IsNullOrEmpty(fileInfo.XbrlInfoJson))
                        {
                            XBRLInfo xbrlInfo;
                            XBRLInfo.TryParse(fileInfo.XbrlInfoJson, out xbrlInfo);
                            fileHistory.XbrlInfo = xbrlInfo;
                        }
                        ret.Add(fileHistory);
                    }
                    return ret;
                }
            }
        }

        /// <summary>根据文件Id获取文件内容</summary>
        public byte[] GetFileContent(int contentId)
        {
            lock (SyncRoot)
            {
                using (var DBconn = dbConnectionPool.GetConnection())
                {
                    var fileContent = FILECONTENT.Records.FirstOrDefault(m => m.RowId == contentId);
                    if (fileContent != null)
                        return fileContent.Content;
                }
            }
            // Returns null when no content row has the given RowId.
            return null;
        }

        public bool Add(FileHistory file)
        {
            lock (SyncRoot)
            {
                using (var DBconn = dbConnectionPool.GetConnection())
                {
                    // The file is read before any row is written, so an unreadable file throws
                    // before anything is inserted.
                    var fileContent = ReadFileContent(file.FileFullPath);
                    // The content row goes in first so that its identity can be stored in the info
                    // row as ContentId.
                    var newId = FILECONTENT.Records.InsertWithIdentity(() => new FILECONTENT() {Content = fileContent});
                    var id = Convert.ToInt32(newId);
                    var fileinfo = new FILEINFO()
                                        {
                                            ContentId = id,
                                            FilePath = file.FileFullPath,
                                            LastModifyTime = file.LastAccessTime.ToString(),
                                            XbrlInfoJson = file.XbrlInfo.ToJson()
                                        };
                    // True only when exactly one info row was inserted.
                    return fileinfo.Insert() == 1;
                }
            }
        }

        /// <summary>
        /// 读取指定文件的内容
        /// </summary>
        /// <param name="fileName">文件的地址，可本地的，也可以是网络路径</param>
        /// <returns>返回这个文件的所有二进制数组</returns>
        private byte[] ReadFileContent(string fileName)
        {
            // FileShare.ReadWrite lets this open a file that another process still holds open for
            // writing.
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The buffer is sized from the stream length and filled by a single Read call; the
                // int cast limits the size to int.MaxValue bytes.
                var buffer = new byte[fs.Length];
                fs.Read(buffer, 0, (int)fs.Length);
                return buffer;
            }
        }

        public void Delete(List<int> ids)
        {
            lock (SyncRoot)
            {
                using (var DBconn = dbConnectionPool.GetConnection())
                {
                    // Ids with no matching info row are skipped; for the rest, the content row is
                    // removed before the info row that references it.
                    foreach (var id in ids)
                    {
                        var fileInfo = FILEINFO.Records.FirstOrDefault(m => m.RowId == id);
                        if (fileInfo != null)
                        {
                            //删除文件内容
                            var contentId = fileInfo.ContentId;
                            FILECONTENT.Records.Delete(m => m.RowId == contentId);
                            //删除文件记录
                            fileInfo.Delete();
                        }
                    }
                }
            }
        }

        public void Delete(string filePath)
        {
            lock (SyncRoot)
            {
                using (var DBconn = dbConnectionPool.GetConnection())
                {
                    // This matches the path with the query's own equality, whereas Clean compares
                    // upper-cased paths.
                    var ids = FILEINFO.Records.Where(m => m.FilePath == filePath).Select(m => m.RowId).ToList();
                    Delete(ids);
                }
            }   
        }

        /// <summary>
        /// 清理磁盘信息，将多余的文件删除掉，默认每个目录只保留 MaxRetainingVersions个文件
        /// </summary>
        public void Clean()
        {
            lock (SyncRoot)
            {
                using (var DBConn = dbConnectionPool.GetConnection())
                {
                    var allRecords = FILEINFO.Records.ToList();
                    // Grouping by the upper-cased full path makes paths that differ only in case
                    // count as one file.
                    var groups = allRecords.GroupBy(m => m.FilePath.ToUpper());
                    var needCleanRecords = new List<string>();
                    foreach (var group in groups)
                    {
                        if (group.Count() > MaxRetainingVersions)
                        {
                            needCleanRecords.Add(group.Key);
                        }
                    }

                    //多余的文件记录
                    var excessFileRecords = new List<int>();
                    foreach (var fileName in needCleanRecords)
                    {
                        // Example: with MaxRetainingVersions 1 and rows 3, 7 and 9 for one path,
                        // the newest, 9, is skipped, and 7 and 3 are queued for deletion.
                        var ids = allRecords.Where(m => m.FilePath.ToUpper() == fileName).OrderByDescending(m => m.RowId).Skip(MaxRetainingVersions).Select(m => m.RowId);
                        excessFileRecords.AddRange(ids);
                    }
                    Delete(excessFileRecords);
                }
            }
        }

        /// <summary>修复数据库，把记录转移到一个新的数据库中，目的是让垃圾文件空间释放</summary>
        public void RepairDB()
        {
            //1、创建新数据库
            var newDBFileName = Path.GetTempFileName();
            // A single-connection pool on a fresh temp file, created through the same helper and
            // updater type as the main database.
            var newDbConnectionPool = DBHelper.CreateDBConnectionPool<FileHistoryDBUpdater>(newDBFileName, 1, null);
            //2、转移数据到新数据库
            FILECONTENT.Init(newDbConnectionPool);
            FILEINFO.Init(newDbConnectionPool);

            int pageIndex;
            lock (SyncRoot)
            {
                using (var DBconn = dbConnectionPool.GetConnection())
                {
                    // Starting at the last one-row page means the oldest record is copied first,
                    // so the new RowIds keep the original order.
                    pageIndex = FILEINFO.Records.Count() - 1;
                }
            }
            int copiedCount = 0;
            int successCount=0;

            while (true)
            {
                try
                {
                    // Pages one row at a time, oldest first. Passing the first page ends the loop.
                    if (pageIndex < 0)
                        break;
                    // pageIndex is decremented before Get runs, so a row that throws is skipped
                    // rather than retried forever.
                    var fileHistories = Get(pageIndex--, 1);
                    if (fileHistories.Count == 0)
                        continue;
                    var history = fileHistories.First();
                    var fileContent = GetFileContent(history.ContentId);
                    // copiedCount rises only after both reads succeed, so a failure after this
                    // point leaves it ahead of successCount.
                    copiedCount++;

                    using (var conn = newDbConnectionPool.GetConnection())
                    {
                        var newId = FILECONTENT.Records.InsertWithIdentity(() => new FILECONTENT() { Content =fileContent});
                        var id = Convert.ToInt32(newId);
                        var fileinfo = new FILEINFO()
                                           {
                                               ContentId =id,
                                               FilePath = history.FileFullPath,
                                               LastModifyTime = history.LastAccessTime.ToString(),
                                               XbrlInfoJson=history.XbrlInfo.ToJson()
                                           };
                        var success = (fileinfo.Insert() == 1);
                        if (success)
                            successCount++;
                    }
                }
                catch
                {
                    continue;
                }             
            }

            // Equal counts include the empty case: with no records both counts are 0, and the old
            // file is overwritten by the empty new one.
            if (copiedCount == successCount)
            {
                var oldDBPath = Path.Combine(DllPathHelper.GetDllLocation(), Environment.SpecialFolder.ApplicationData.ToString(), "FileHistory.db");
                //3、释放老数据库的连接
                dbConnectionPool.ClearAllConnection();
                //4、复制新数据库生成老数据库
                File.Copy(newDBFileName, oldDBPath, true);
            }
            else if (successCount > 0)
            {
                // Some rows were lost, so the old file is moved to a timestamped backup before the
                // new file takes its place.
                var oldDBPath = Path.Combine(DllPathHelper.GetDllLocation(), Environment.SpecialFolder.ApplicationData.ToString(), "FileHistory.db");
                var bakDBPath = Path.Combine(DllPathHelper.GetDllLocation(), Environment.SpecialFolder.ApplicationData.ToString(), string.Format("FileHistory  备份@{0:yyyy_MM_dd_HH_mm_ss}.db", DateTime.Now));
                dbConnectionPool.ClearAllConnection();
                File.Move(oldDBPath, bakDBPath);
                File.Copy(newDBFileName, oldDBPath);
            }
            else
            {
                // Reached when rows were attempted but none was inserted; the old database file is
                // left in place.
                throw new Exception("文件修复失败");
            }
        }
    }
}
