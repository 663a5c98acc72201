/*
 * Maps rows of the LocalMessages SQLite table, where each row holds a user's message page as
 * serialized string fields. Init passes the nested updater to DBHelper.UpdateTableSchema to bring
 * the table's schema up to date. The updater's static constructor registers an empty action list
 * and version 0 under its own type. It then queues an ALTER TABLE that adds the
 * TbConversationInfoSerialized column.
 */
using System;
using System.Collections.Generic;
using BLToolkit.Data;
using PRILATO.Common.Sqlite;
using BLToolkit.Mapping;
using BLToolkit.DataAccess;
using BLToolkit.Validation;
using Newtonsoft.Json;
using PRILATO.Common.Utils;
namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// 本地消息数据表
    /// </summary>
    [TableName("LocalMessages")]
    public class LOCALMESSAGES : ModelBase<LOCALMESSAGES>
    {
        public static void Init(DBConnectionPool connPool)
        {
            // Call this before querying the table, so that an older database gains the added
            // column that the mapped properties expect.
            DBHelper.UpdateTableSchema<LOCALMESSAGESUpdater>(connPool);
        }

        [Required]
        [PrimaryKey(0)]
        public long ID { get; set; } //ID

        [Required]
        public int UserID { get; set; } //用户ID

        [Required]
        public int Page { get; set; } //消息页数

        [Required]
        public String TbMessageSerialized { get; set; } //List<TbMessage>序列化后的字符串

        [Required]
        public String TbNoticeSerialized { get; set; } //List<TbNotice>序列化后的字符串

        [Required]
        public String TbReadRecordSerialized { get; set; } //List<TbReadRecord>序列化后的字符串

        [Required]
        public String UpdateTime { get; set; }

        //以下字段是新增的
        [Required]
        public String TbUserInfoSerialized { get; set; }//序列化后的TbUserInfo列表

        [Required]
        public String TbConversationInfoSerialized { get; set; }//序列化后的ConversationInfo列表

        /// <summary>
        /// Nested, so this schema update applies only to the LocalMessages table.
        /// </summary>
        class LOCALMESSAGESUpdater : DBPartUpdater<LOCALMESSAGESUpdater>
        {
            static LOCALMESSAGESUpdater()
            {
                // The list must exist under this type before AddUpdateAction runs, because the
                // actions and version are keyed by updater type.
                Actions[typeof(LOCALMESSAGESUpdater)] = new List<UpdateAction>();
                Versions[typeof(LOCALMESSAGESUpdater)] = 0;

                // Existing rows get the DEFAULT value for the new text column, so they keep a
                // value for this Required property.
                AddUpdateAction(typeof(LOCALMESSAGESUpdater), "alter table LocalMessages ADD TbConversationInfoSerialized text DEFAULT ''");

            }
        }
    }
}
