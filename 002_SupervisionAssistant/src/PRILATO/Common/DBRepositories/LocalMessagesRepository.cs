/*
 * Stores and reads per-user cached message pages in a SQLite database through the LOCALMESSAGES
 * table model. A static constructor builds one shared connection pool and hands it to the table
 * model before any instance method runs. The read methods copy stored rows into new LocalMessages
 * objects. UpdateItem and SaveAllLocalMessagess copy LocalMessages objects into LOCALMESSAGES
 * records and write them back. Most methods hold a pooled connection for their whole body through
 * a using block, and it is disposed on return or on exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRILATO.Common.DBRepositories
{
    using BLToolkit.EditableObjects;
    using global::System.IO;
    using PRILATO.Common.Sqlite;
    using PRILATO.Common.System;
    using PRILATO.Common.Utils;
    using BLToolkit.Data.Linq;
    using BLToolkit.Mapping;


    public class LocalMessagesRepository
    {
        /// <summary>
        /// Static, so every repository instance shares this one pool; it is set once in the static
        /// constructor and never replaced.
        /// </summary>
        private static DBConnectionPool dbConnectionPool;
        public static object SyncRoot = new object();
        /// <summary>
        /// Runs once, before the type is first used. The pool points at SystemData/TSConf.db beside
        /// the DLL location, and LOCALMESSAGES.Init receives it before any query below runs.
        /// </summary>
        static LocalMessagesRepository()
        {
            dbConnectionPool = DBHelper.CreateDBConnectionPool<SystemDBUpdater>(
                   Path.Combine(DllPathHelper.GetDllLocation(), "SystemData", "TSConf.db"), 10);
            LOCALMESSAGES.Init(dbConnectionPool);
        }

        public void ClearRecords(int userID)
        {
            // The using block keeps the pooled connection for the delete and disposes it when the
            // block exits.
            using (dbConnectionPool.GetConnection())
            {
                // Only this user's rows are removed, across all pages; other users' cached
                // messages stay.
                LOCALMESSAGES.Records.Where(a => a.UserID == userID).Delete();
            }
        }

        public LocalMessages GetItem(long messageID,int userID)
        {
            using (dbConnectionPool.GetConnection())
            {
                // The filter text is built from the two numbers. For example, messageID 15 and
                // userID 3 give "where ID = 15 and UserID = 3".
                List<LOCALMESSAGES> result = LOCALMESSAGES.Query(string.Format("where ID = {0} and UserID = {1}", messageID,userID));
                LocalMessages saveObj = null;
                // Returns null both when the query yields null and when no row matches; if several
                // rows match, only the first is copied.
                if (result != null)
                {
                    LOCALMESSAGES item = result.FirstOrDefault();
                    if (item != null)
                    {
                        // The copy takes the key, the page and the five serialized fields;
                        // UpdateTime is not carried over.
                        saveObj = new LocalMessages
                        {
                            ID = item.ID,
                            UserID = item.UserID,
                            Page = item.Page,
                            TbMessageSerialized = item.TbMessageSerialized,
                            TbNoticeSerialized = item.TbNoticeSerialized,
                            TbReadRecordSerialized = item.TbReadRecordSerialized,
                            TbUserInfoSerialized = item.TbUserInfoSerialized,
                            TbConversationInfoSerialized = item.TbConversationInfoSerialized,
                        };
                    }
                }
                return saveObj;
            }


        }

        public bool UpdateItem(LocalMessages newItem)
        {
            using (dbConnectionPool.GetConnection())
            {
                // Any exception from building or writing the record is caught and reported as
                // false instead of being thrown, so callers only see the boolean.
                try
                {
                    LOCALMESSAGES obj = new LOCALMESSAGES
                    {
                         ID = newItem.ID,
                         UserID = newItem.UserID,
                         Page = newItem.Page,
                         TbMessageSerialized = newItem.TbMessageSerialized,
                         TbReadRecordSerialized = newItem.TbReadRecordSerialized,
                         TbNoticeSerialized = newItem.TbNoticeSerialized,
                         TbUserInfoSerialized = newItem.TbUserInfoSerialized,
                         TbConversationInfoSerialized = newItem.TbConversationInfoSerialized,
                         UpdateTime = newItem.UpdateTime
                    };
                    // Writes the record together with its UpdateTime, a field the read methods
                    // here do not copy back.
                    obj.Update();
                }
                catch (Exception ex)
                {
                    return false;
                }

                return true;
            }
        }
        public List<LocalMessages> GetPagedResult(int userID,int page,bool unread)
        {
            using (dbConnectionPool.GetConnection())
            {
                // Selects one stored page for the user. For example, page 2 and userID 7 give
                // "where Page = 2 and UserID = 7".
                List<LOCALMESSAGES> result = LOCALMESSAGES.Query(string.Format("where Page = {0} and UserID = {1}", page, userID));
                // Starts empty, so callers get an empty list rather than null when nothing
                // matches.
                List<LocalMessages> rt = new List<LocalMessages>();
                if (result != null)
                {
                    foreach (LOCALMESSAGES item in result)
                    {
                        // A row whose copy throws is skipped silently, so the list can hold fewer
                        // items than the query returned.
                        try
                        {
                            LocalMessages saveObj = new LocalMessages
                            {
                                ID = item.ID,
                                UserID = item.UserID,
                                Page = item.Page,
                                TbMessageSerialized = item.TbMessageSerialized,
                                TbNoticeSerialized = item.TbNoticeSerialized,
                                TbReadRecordSerialized = item.TbReadRecordSerialized,
                                TbUserInfoSerialized = item.TbUserInfoSerialized,
                                TbConversationInfoSerialized = item.TbConversationInfoSerialized,
                            };
                            rt.Add(saveObj);

                        }
                        catch
                        {
                        }
                    }

                }
                return rt;
            }
        }

        public int GetLocalMessageCount(int userID)
        {
            // Counts the user's rows across every page, not only one page.
            return LOCALMESSAGES.Records.Where(a => a.UserID == userID).Count();

        }
        /// <summary>
        /// //获取所有缓存项
        /// </summary>
        /// <returns></returns>
        public List<LocalMessages> GetAllLocalMessagess(int userId)
        {
            using (dbConnectionPool.GetConnection())
            {
                // No page filter applies here, so every cached page of the user comes back. The
                // query is enumerated inside the using block while the connection is held.
                var query = LOCALMESSAGES.Records.Where(a => a.UserID == userId);
                List<LocalMessages> rt = new List<LocalMessages>();
                if (query != null)
                {
                    foreach (LOCALMESSAGES item in query)
                    {
                        // As in GetPagedResult, a row whose copy throws is left out instead of
                        // ending the whole read.
                        try
                        {
                            LocalMessages saveObj = new LocalMessages
                            {
                                ID = item.ID,
                                UserID = item.UserID,
                                Page = item.Page,
                                TbMessageSerialized = item.TbMessageSerialized,
                                TbNoticeSerialized = item.TbNoticeSerialized,
                                TbReadRecordSerialized = item.TbReadRecordSerialized,
                                TbUserInfoSerialized = item.TbUserInfoSerialized,
                                TbConversationInfoSerialized = item.TbConversationInfoSerialized,
                            };
                            rt.Add(saveObj);

                        }
                        catch
                        {
                        }
                    }

                }
                return rt;
            }


        }

        /// <summary>
        /// 批量保存本地消息记录
        /// </summary>
        /// <param name="items"></param>
        public void SaveAllLocalMessagess(List<LocalMessages> items)
        {
            using (dbConnectionPool.GetConnection())
            {
                // A null list writes nothing and raises no error.
                if (items != null)
                {
                    foreach (LocalMessages item in items)
                    {
                        // BLToolkit's InsertOrUpdate matches each item on ID, given by the last
                        // lambda. For a new ID, the first lambda inserts all fields, including
                        // UpdateTime. For an existing ID, the second lambda overwrites Page,
                        // UserID and the serialized fields, and the stored UpdateTime is kept.
                        // Each item is written as its own statement.
                        LOCALMESSAGES.Records.InsertOrUpdate(
                            () => new LOCALMESSAGES()
                            {
                                ID = item.ID,
                                UserID = item.UserID,
                                Page = item.Page,
                                TbNoticeSerialized = item.TbNoticeSerialized,
                                TbMessageSerialized = item.TbMessageSerialized,
                                TbReadRecordSerialized = item.TbReadRecordSerialized,
                                TbUserInfoSerialized = item.TbUserInfoSerialized,
                                TbConversationInfoSerialized = item.TbConversationInfoSerialized,
                                UpdateTime = item.UpdateTime,
                            },
                            i => new LOCALMESSAGES()
                            {
                                Page = item.Page,
                                UserID = item.UserID,
                                TbMessageSerialized = item.TbMessageSerialized,
                                TbNoticeSerialized = item.TbNoticeSerialized,
                                TbReadRecordSerialized = item.TbReadRecordSerialized,
                                TbUserInfoSerialized = item.TbUserInfoSerialized,
                                TbConversationInfoSerialized = item.TbConversationInfoSerialized
                            },
                            () => new LOCALMESSAGES()
                            {
                                ID = item.ID
                            });
                    }

                }
            }
            }


    }
}
