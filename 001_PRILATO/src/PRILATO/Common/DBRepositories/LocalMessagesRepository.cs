/*
 * Stores and reads per-user message pages in a local SQLite database through the LOCALMESSAGES
 * table model. The static constructor builds one connection pool for the system database file and
 * hands it to LOCALMESSAGES before any instance method runs, so every instance shares that pool.
 * Read methods copy each LOCALMESSAGES row into a LocalMessages object, and write methods copy the
 * other way. Most methods hold a pooled connection in a using block for the length of the call.
 * Rows are identified by ID, filtered by UserID, and grouped into pages by Page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Enums;
using BLToolkit.Data.Linq;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// 邮箱数据库访问类
    /// </summary>
    public class LocalMessagesRepository
    {
        /// <summary>
        /// 数据库连接池
        /// </summary>
        private static DBConnectionPool dbConnectionPool;

        /// <summary>
        /// One lock object shared by all instances, created in the static constructor.
        /// </summary>
        public static object SyncRoot;

        /// <summary>
        /// Runs once, before the class is first used; the pool must be created before
        /// LOCALMESSAGES.Init receives it.
        /// </summary>
        static LocalMessagesRepository()
        {
            SyncRoot = new object();

            // The file name is combined twice, so the database sits inside a folder of the same
            // name under the DLL's directory: with name N the path is DllDir/N/N.
            string dbFilePath = System.IO.Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), CommonConstDefinition.SystemDbFileName, CommonConstDefinition.SystemDbFileName);
            // The generic argument selects the schema updater for the system database; 10 is
            // passed as the pool's second argument.
            dbConnectionPool = DBHelper.CreateDBConnectionPool<SystemDBUpdater>(dbFilePath, 10);
            LOCALMESSAGES.Init(dbConnectionPool);
        }

        /// <summary>
        /// 清空信息
        /// </summary>
        /// <param name="userID"></param>
        public void ClearRecords(int userID)
        {
            using(dbConnectionPool.GetConnection())
            {
                var query = LOCALMESSAGES.Query("delete from LOCALMESSAGES where UserID = " + userID);            
            }
        }

        /// <summary>
        /// 按照UID查询
        /// </summary>
        public LocalMessages GetItem(long messageID, int userID)
        {
            using(dbConnectionPool.GetConnection())
            {
                // Both keys must match, so a message ID that belongs to another user yields null
                // rather than that row.
                var query = LOCALMESSAGES.Query(string.Format("select * from LOCALMESSAGES where ID = {0} and UserID = {1}", messageID, userID));

                // Stays null when the query is null or finds no row, and that null is what the
                // caller gets.
                LocalMessages qm = null;
                if(query != null)
                {
                    var item = query.FirstOrDefault();
                    if(item != null)
                    {
                        // Copies ID, UserID, Page and the five serialized fields; UpdateTime is
                        // not among them.
                        qm = new LocalMessages 
                        { 
                            ID = item.ID, 
                            UserID = item.UserID,
                            Page = item.Page,
                            TbMessageSerialized = item.TbMessageSerialized,
                            TbNoticeSerialized = item.TbNoticeSerialized,
                            TbReadRecordSerialized = item.TbReadRecordSerialized,
                            TbUserInfoSerialized = item.TbUserInfoSerialized,
                            TbConversationInfoSerialized = item.TbConversationInfoSerialized 
                        };
                    }
                }

                return qm;
            }
        }

        public bool UpdateItem(LocalMessages newItem)
        {
            using(dbConnectionPool.GetConnection())
            {
                try
                {
                    // A fresh model object is filled from every field of newItem, including
                    // UpdateTime, and then Update is called on it.
                    LOCALMESSAGES item = new LOCALMESSAGES();
                    item.ID = newItem.ID;
                    item.UserID = newItem.UserID;
                    item.Page = newItem.Page;
                    item.TbMessageSerialized = newItem.TbMessageSerialized;
                    item.TbReadRecordSerialized = newItem.TbReadRecordSerialized;
                    item.TbNoticeSerialized = newItem.TbNoticeSerialized;
                    item.TbUserInfoSerialized = newItem.TbUserInfoSerialized;
                    item.TbConversationInfoSerialized = newItem.TbConversationInfoSerialized;
                    item.UpdateTime = newItem.UpdateTime;

                    item.Update();
                }
                catch(Exception )
                {
                    // Any exception from filling or updating is swallowed and reported as false;
                    // true comes back only when Update finished without throwing.
                    return false;
                }
            }

            return true;
        }

        public List<LocalMessages> GetPagedResult(int userID, int page, bool unread)
        {
            using(dbConnectionPool.GetConnection())
            {
                // Selects every row on one page for the user; for page 2 and user 7 the filter
                // becomes Page = 2 and UserID = 7.
                var query = LOCALMESSAGES.Query(string.Format("select * from LOCALMESSAGES where Page = {0} and UserID = {1}", page, userID));

                // The list is returned empty when the query is null or matches nothing.
                List<LocalMessages> results = new List<LocalMessages>();
                if(query != null)
                {
                    foreach(var item in query)
                    {
                        // A row that throws while being copied is skipped, and the remaining rows
                        // are still added.
                        try
                        {
                            LocalMessages qm = new LocalMessages 
                            { 
                                ID = item.ID, 
                                UserID = item.UserID,
                                Page = item.Page,
                                TbMessageSerialized = item.TbMessageSerialized,
                                TbNoticeSerialized = item.TbNoticeSerialized,
                                TbReadRecordSerialized = item.TbReadRecordSerialized,
                                TbUserInfoSerialized = item.TbUserInfoSerialized,
                                TbConversationInfoSerialized = item.TbConversationInfoSerialized 
                            };

                            results.Add(qm);
                        }
                        catch
                        {
                        }
                    }
                }

                return results;
            }
        }

        public int GetLocalMessageCount(int userID)
        {
            // Counts all of the user's rows across every page.
            return LOCALMESSAGES.Records.Where(t => t.UserID == userID).Count();
        }

        public List<LocalMessages> GetAllLocalMessagess(int userId)
        {
            using (dbConnectionPool.GetConnection())
            {
                // Copies rows the same way as GetPagedResult, but filters with a LINQ predicate on
                // Records instead of an SQL string, so it returns the user's rows from all pages.
                var query = LOCALMESSAGES.Records.Where(t => t.UserID == userId);

                List<LocalMessages> results = new List<LocalMessages>();
                if (query != null)
                {
                    foreach (var item in query)
                    {
                        try
                        {
                            LocalMessages qm = new LocalMessages
                            {
                                ID = item.ID,
                                UserID = item.UserID,
                                Page = item.Page,
                                TbMessageSerialized = item.TbMessageSerialized,
                                TbNoticeSerialized = item.TbNoticeSerialized,
                                TbReadRecordSerialized = item.TbReadRecordSerialized,
                                TbUserInfoSerialized = item.TbUserInfoSerialized,
                                TbConversationInfoSerialized = item.TbConversationInfoSerialized
                            };

                            results.Add(qm);
                        }
                        catch
                        {
                        }
                    }
                }

                return results;
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="items"></param>
        public void SaveAllLocalMessagess(List<LocalMessages> items)
        {
            using (dbConnectionPool.GetConnection())
            {
                // A null list is ignored, and an empty list writes nothing.
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // BLToolkit's InsertOrUpdate takes three lambdas: the values for a new
                        // row, the setter applied when a row with that key already exists, and the
                        // key, which here is ID alone. The update setter leaves out ID and
                        // UpdateTime, so an existing row keeps its stored UpdateTime. Each item is
                        // written as its own statement in list order, so a later duplicate ID
                        // overwrites an earlier one.
                        LOCALMESSAGES.Records.InsertOrUpdate(() => new LOCALMESSAGES()
                        {
                            ID = item.ID,
                            UserID = item.UserID,
                            Page = item.Page,
                            TbNoticeSerialized = item.TbNoticeSerialized,
                            TbMessageSerialized = item.TbMessageSerialized,
                            TbReadRecordSerialized = item.TbReadRecordSerialized,
                            TbUserInfoSerialized = item.TbUserInfoSerialized,
                            TbConversationInfoSerialized = item.TbConversationInfoSerialized,
                            UpdateTime = item.UpdateTime
                        }, x => new LOCALMESSAGES
                        {
                            Page = item.Page,
                            UserID = item.UserID,
                            TbNoticeSerialized = item.TbNoticeSerialized,
                            TbMessageSerialized = item.TbMessageSerialized,
                            TbReadRecordSerialized = item.TbReadRecordSerialized,
                            TbUserInfoSerialized = item.TbUserInfoSerialized,
                            TbConversationInfoSerialized = item.TbConversationInfoSerialized
                        }, () => new LOCALMESSAGES() 
                        { 
                            ID = item.ID 
                        });
                    }
                }
            }
        }

    }
}
