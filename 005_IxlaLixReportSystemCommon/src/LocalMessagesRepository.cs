/*
 * Keeps per-user local message records in the system database through the LOCALMESSAGES model,
 * copying rows into LocalMessages objects on read and back into LOCALMESSAGES on write. A static
 * constructor builds a connection pool on the system database file in the program folder and hands
 * it to LOCALMESSAGES.Init, so the pool is ready before any instance method runs. Reads filter by
 * user ID together with a message ID or a page, or take all of a user's rows. Writes either update
 * a single item or insert-or-update a whole list keyed on ID, and ClearRecords deletes a user's
 * rows. Most methods hold a pooled connection in a using block around their query.
 */
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxlaLix.ReportSystem.Common
{
    public class LocalMessagesRepository
    {
        /// <summary>
        /// Shared by every instance of the repository and assigned only in the static constructor.
        /// </summary>
        static DBConnectionPool dbConnectionPool;

        public static object SyncRoot = new object();

        /// <summary>
        /// Runs once, before the first use of the class, and the order matters: the pool must exist
        /// before LOCALMESSAGES.Init receives it.
        /// </summary>
        static LocalMessagesRepository()
        {
            dbConnectionPool = DBHelper.CreateDBConnectionPool<SystemDBUpdater>(
                System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(), ApplicationHelper.SYSTEM_DB_FILENAME), 10, null);

            LOCALMESSAGES.Init(dbConnectionPool);
        }

        public void ClearRecords(int userID)
        {
            using (dbConnectionPool.GetConnection())
            {
                // Deletes all of the user's rows on every page, not just one page.
                LOCALMESSAGES.Query("delete from localMessages where userID = " + userID);
            }
        }

        public LocalMessages GetItem(long messageID, int userID)
        {
            using (dbConnectionPool.GetConnection())
            {
                // Both the ID and the user must match, so a message ID that belongs to another
                // user yields no row.
                var items = LOCALMESSAGES.Query(string.Format("select * from localMessages where Id = {0} and userID = {1}", messageID, userID));

                // Stays null when the query returns null or no rows, so callers must check the
                // result for null.
                LocalMessages result = null;

                if (items != null)
                {
                    var item = items.FirstOrDefault();
                    if (item != null)
                    {
                        // Copies every column except UpdateTime, which stays unset in the returned
                        // object.
                        result = new LocalMessages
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

                return result;
            }
        }

        public bool UpdateItem(LocalMessages newItem)
        {
            using (dbConnectionPool.GetConnection())
            {
                try
                {
                    // Builds a new LOCALMESSAGES from the caller's object, this time including
                    // UpdateTime, which Update then writes.
                    LOCALMESSAGES saveItem = new LOCALMESSAGES()
                    {
                        ID = newItem.ID,
                        UserID=newItem.UserID,
                        Page = newItem.Page,
                        TbMessageSerialized = newItem.TbMessageSerialized,
                        TbReadRecordSerialized=newItem.TbReadRecordSerialized,
                        TbNoticeSerialized = newItem.TbNoticeSerialized,
                        TbUserInfoSerialized = newItem.TbUserInfoSerialized,
                        TbConversationInfoSerialized = newItem.TbConversationInfoSerialized,
                        UpdateTime = newItem.UpdateTime
                    };
                
                    saveItem.Update();
                }
                catch (Exception)
                {
                    // Any exception during the copy or the save is reported only as false, and the
                    // exception itself is discarded.
                    return false;
                }
            }

            return true;
        }

        public List<LocalMessages> GetPagedResult(int userID, int page, bool unread)
        {
            using (dbConnectionPool.GetConnection())
            {
                var items = LOCALMESSAGES.Query(string.Format("select * from localMessages where page ={0} and userId ={1} ",page,userID));

                List<LocalMessages> messagesList = new List<LocalMessages>();
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // A row whose copy throws is skipped, so the list can hold fewer items
                        // than the query returned.
                        try
                        {
                            LocalMessages notice = new LocalMessages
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

                            messagesList.Add(notice);
                        }
                        catch
                        {
                        }
                    }
                }

                // Returns an empty list, never null, when nothing matches.
                return messagesList;
            }
        }
        public int GetLocalMessageCount(int userID)
        {
            // Counts every row of the user across all pages; for example, 3 rows on page 1 and 2
            // on page 2 give 5.
            return LOCALMESSAGES.Records.Where(o => o.UserID == userID).Count();
        }

        public List<LocalMessages> GetAllLocalMessagess(int userId)
        {
            using (dbConnectionPool.GetConnection())
            {
                // Unlike GetPagedResult, this reads all of the user's rows from every page, and
                // like the other reads it leaves UpdateTime out of each copy.
                var items = LOCALMESSAGES.Records.Where(o => o.UserID == userId);

                List<LocalMessages> messagesList = new List<LocalMessages>();
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        try
                        {
                            LocalMessages notice = new LocalMessages
                            {
                                ID = item.ID,
                                UserID = item.UserID,
                                Page = item.Page,
                                TbMessageSerialized = item.TbMessageSerialized,
                                TbNoticeSerialized = item.TbNoticeSerialized,
                                TbReadRecordSerialized = item.TbReadRecordSerialized,
                                TbUserInfoSerialized = item.TbUserInfoSerialized,
                                TbConversationInfoSerialized=item.TbConversationInfoSerialized

                            };

                            messagesList.Add(notice);
                        }
                        catch { }
                    }
                }

                return messagesList;
            }
        }

        public void SaveAllLocalMessagess(List<LocalMessages> items)
        {
            using (dbConnectionPool.GetConnection())
            {
                // A null list does nothing, and an empty list writes no rows.
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // The third lambda names ID as the key. When no row has this ID, the first
                        // setter inserts one with all fields, including UpdateTime. Otherwise the
                        // second setter updates the page, the user and the serialized fields,
                        // leaving UpdateTime and ID as they were.
                        LOCALMESSAGES.Records.InsertOrUpdate(() =>
                            new LOCALMESSAGES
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
                            },
                            o => new LOCALMESSAGES
                            {
                                Page = item.Page,
                                UserID = item.UserID,
                                TbNoticeSerialized = item.TbNoticeSerialized,
                                TbMessageSerialized = item.TbMessageSerialized,
                                TbReadRecordSerialized = item.TbReadRecordSerialized,
                                TbUserInfoSerialized = item.TbUserInfoSerialized,
                                TbConversationInfoSerialized = item.TbConversationInfoSerialized
                            },
                            () => new LOCALMESSAGES
                            {
                                ID = item.ID
                            });
                    }
                }
            }
        }
    }
}
