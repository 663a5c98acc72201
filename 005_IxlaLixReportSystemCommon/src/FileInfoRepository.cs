/*
 * Keeps a history of files in a SQLite database at Data/FileHistory.db under the program location,
 * each FILEINFO row pointing by ContentId to a FILECONTENT row with the file's bytes. The static
 * constructor builds the shared pool and prepares both tables. Every public method locks SyncRoot
 * and holds a pooled connection while it works through the static Records tables. Add writes
 * content then info, the Delete overloads remove both, Clean trims older versions per path, and
 * RepairDB copies rows into a new file and swaps it in.
 */
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.Reflection.Extension;
using IxlaLix.ReportSystem.Common.Xbrl;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
namespace IxlaLix.ReportSystem.Common
{
    public class FileInfoRepository
    {
        /// <summary>
        /// Shared by all instances; only RepairDB clears its connections, just before replacing the
        /// database file.
        /// </summary>
        private static DBConnectionPool dbConnectionPool;
        /// <summary>
        /// How many newest rows per path Clean keeps; at 1, every older row for a path goes.
        /// </summary>
        public static int MaxRetainingVersions = 1;
        /// <summary>
        /// Monitor locks are reentrant, so Delete(string) and Clean can call
        /// Delete(List&lt;int&gt;) while already holding this lock.
        /// </summary>
        public static object SyncRoot = new object();

        static FileInfoRepository()
        {
            #region 初始化数据库连接池
                       
            string dbPath = System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(),"Data","FileHistory.db");

            // 10 is passed as the pool size argument; both schemas are updated before any instance
            // method can run.
            dbConnectionPool = DBHelper.CreateDBConnectionPool<FileHistoryDBUpdater>(dbPath, 10, null);

            FILECONTENT.Init(dbConnectionPool);
            FILEINFO.Init(dbConnectionPool);

            #endregion

            
        }

        /// <summary>
        /// Pages are zero-based over rows ordered newest RowId first: pageNo 2 with pageSize 20
        /// skips 40 rows and returns up to 20.
        /// </summary>
        public List<FileHistory> Get(int pageNo = 0,int pageSize = 20)
        {
            lock (SyncRoot)
            {
                using (IDbConnection conn = dbConnectionPool.GetConnection())
                {
                    var values = from v in FILEINFO.Records
                                 orderby v.RowId descending
                                 select v;
                    var items = (from v in values
                           select v).Skip(pageSize * pageNo).Take(pageSize);
                    List<FileHistory> result = new List<FileHistory>();
                    foreach (var item in items)
                    {
                        FileHistory history = new FileHistory()
                        {
                            FileFullPath = item.FilePath,
                            LastAccessTime = DateTime.Parse(item.LastModifyTime),
                            ContentId = item.ContentId
                        };
                        // Rows without JSON leave XbrlInfo unset; otherwise TryParse's output is
                        // assigned whether or not parsing succeeded.
                        if (!string.IsNullOrEmpty(item.XbrlInfoJson))
                        {
                            XBRLInfo xbrlInfo;
                            XBRLInfo.TryParse(item.XbrlInfoJson, out xbrlInfo);
                            history.XbrlInfo = xbrlInfo;
                        }
                        result.Add(history);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns the bytes of the FILECONTENT row with this RowId, or null when none exists.
        /// </summary>
        public byte[] GetFileContent(int contentId)
        {
            lock (SyncRoot)
            {
                using (IDbConnection conn = dbConnectionPool.GetConnection())
                {
                    var values = from v in FILECONTENT.Records
                                 where v.RowId == contentId
                                 select v;
                    var item = values.FirstOrDefault();

                    if (item != null)
                    {
                        return item.Content;
                    }
                    return null;
                }
            }
        }

        public bool Add(FileHistory file)
        {
            lock (SyncRoot)
            {
                using (IDbConnection conn = dbConnectionPool.GetConnection())
                {
                    var fileContent = ReadFileContent(file.FileFullPath);
                    // The content row goes in first because its generated identity becomes the new
                    // FILEINFO row's ContentId.
                    int contentId = Convert.ToInt32(FILECONTENT.Records.InsertWithIdentity(() => new FILECONTENT()
                    {
                        Content = fileContent
                    }));
                    FILEINFO fileInfo = new FILEINFO()
                    {
                        ContentId = contentId,
                        FilePath = file.FileFullPath,
                        LastModifyTime = file.LastAccessTime.ToString(),
                        XbrlInfoJson = file.XbrlInfo.ToJson()
                    };
                    // True only when the insert reports exactly one affected row.
                    return fileInfo.Insert()==1;
                }
            }
        }

        private byte[] ReadFileContent(string fileName)
        {
            // FileShare.ReadWrite lets the read work while another process still has the file open
            // for writing; the whole length is requested in one Read into an array sized from the
            // stream.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, (int)fs.Length);
                return bytes;
            }
        }

        /// <summary>
        /// Ids with no FILEINFO row are skipped; for each found row its FILECONTENT row is deleted
        /// first, then the row.
        /// </summary>
        public void Delete(List<int> ids)
        {
            lock (SyncRoot)
            {
                using (IDbConnection conn = dbConnectionPool.GetConnection())
                {
                    foreach (var id in ids)
                    {
                        var item = FILEINFO.Records.FirstOrDefault(f => f.RowId == id);
                        if(item != null)
                        {
                            FILECONTENT.Records.Delete(c=>c.RowId==item.ContentId);
                            item.Delete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches the path exactly, unlike Clean's upper-cased comparison; the RowIds go through
        /// Delete(List&lt;int&gt;) so content rows go too.
        /// </summary>
        public void Delete(string filePath)
        {
            lock (SyncRoot)
            {
                using (IDbConnection conn = dbConnectionPool.GetConnection())
                {
                    var values = from v in FILEINFO.Records

                                 where v.FilePath == filePath
                                 select v.RowId;

                    var ids = values.ToList();
                    Delete(ids);
                }
            }
        }

        public void Clean()
        {
            lock (SyncRoot)
            {
                using (IDbConnection conn = dbConnectionPool.GetConnection())
                {
                    //找到超出保留版本的文件
                    var duplicates = FILEINFO.Records.GroupBy(fh => fh.FilePath.ToUpper());

                    List<string> exceedMaxRetainingFiles = new List<string>();
                    foreach (var duplicate in duplicates)
                    {
                        if (duplicate.Count() > MaxRetainingVersions)
                            exceedMaxRetainingFiles.Add(duplicate.Key);
                    }

                    //删除超出保留版本的版本
                    List<int> idsToDelete = new List<int>();
                    foreach (var fileName in exceedMaxRetainingFiles)
                    {
                        // Newest first, so Skip keeps the newest rows: RowIds 12, 9 and 5 for one
                        // path with the limit at 1 keep 12 and mark 9 and 5.
                        var values = (from v in FILEINFO.Records
                                      where v.FilePath.ToUpper() == fileName
                                      orderby v.RowId descending
                                      select v).Skip(MaxRetainingVersions);
                        var ids = from v in values
                                  select v.RowId;
                        idsToDelete.AddRange(ids);
                    }
                    Delete(idsToDelete);
                }
            }
        }

        /// <summary>
        /// Rebuilds the history in a temporary file by copying rows one at a time, then puts it in
        /// place of Data/FileHistory.db; rows that throw are dropped.
        /// </summary>
        public void RepairDB()
        {
            int rowCount;
            lock (SyncRoot)
            {
                using (IDbConnection conn = dbConnectionPool.GetConnection())
                {
                    // Only the count is taken under the lock; the loop reads through Get and
                    // GetFileContent, which lock per row.
                    rowCount = FILEINFO.Records.Count();
                }
            }
            var tempFile = Path.GetTempFileName();
            DBConnectionPool connPool = DBHelper.CreateDBConnectionPool<FileHistoryDBUpdater>(tempFile, 1, null);
            FILECONTENT.Init(connPool);
            FILEINFO.Init(connPool);
            // Get orders newest first, so with 3 rows the loop reads pages 2, 1 and 0.
            int pageNo = rowCount - 1;
            int total = 0, success=0;
            while(pageNo >= 0)
            {
                try
                {
                    // One row per page confines a damaged row to itself, oldest first so the copies
                    // keep the rows' order. pageNo moves before the call, so a failing page is not
                    // retried.
                    var lst = Get(pageNo--, 1);
                    if (lst.Count == 0)
                    {
                        continue;
                    }
                    var item = lst.First();
                    var content = GetFileContent(item.ContentId);
                    // total counts rows read without error and success counts rows inserted, so a
                    // throw while reading changes neither.
                    total++;
                    // Writes go through the temporary pool, which had both tables created on it
                    // above.
                    using (IDbConnection conn = connPool.GetConnection())
                    {
                        int contentId = Convert.ToInt32(FILECONTENT.Records.InsertWithIdentity(() => new FILECONTENT()
                        {
                            Content = content
                        }));
                        FILEINFO fileInfo = new FILEINFO()
                        {
                            ContentId = contentId,
                            FilePath = item.FileFullPath,
                            LastModifyTime = item.LastAccessTime.ToString(),
                            XbrlInfoJson = item.XbrlInfo.ToJson()
                        };
                        if (fileInfo.Insert() == 1)
                        {
                            success++;
                        }
                    }
                }
                catch
                { }
            }
            // Equal counts, including an empty table where both stay 0, let the rebuilt file
            // overwrite the original once the live pool's connections are cleared.
            if (total == success)
            {
                var db = System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(), "Data", "FileHistory.db");
                dbConnectionPool.ClearAllConnection();
                File.Copy(tempFile, db, true);
            }
            else if (success > 0)
            {
                var db = System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(), "Data", "FileHistory.db");
                // With some rows lost, the original is kept under a name carrying the current date
                // and time before the rebuilt copy takes its place.
                var newBackdb = System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(), "Data", string.Format("FileHistory_{0:yyyyMMdd_HHmmss}.db",DateTime.Now));
                dbConnectionPool.ClearAllConnection();
                File.Move(db,newBackdb);
                File.Copy(tempFile, db);
            }
            else
            {
                // Reached when rows were read but none inserted; the original file stays in place.
                throw new Exception("修复数据库失败:文件无法读取!");
            }
        }
    }
}
