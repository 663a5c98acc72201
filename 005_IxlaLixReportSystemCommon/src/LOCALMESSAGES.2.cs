/*
 * Maps rows of the LocalMessages table to one user's cached messages for a page, with messages,
 * notices, read records, user info and conversation info held as serialized text. Init passes the
 * nested updater type and a connection pool to DBHelper.UpdateTableSchema. That updater's static
 * constructor registers a single schema action, which indexes the table by user and page.
 */
using BLToolkit.DataAccess;
using System.Collections.Generic;
namespace IxlaLix.ReportSystem.Common
{
    using System.Collections.Generic;
	using BLToolkit.DataAccess;
    using BLToolkit.Validation;
    
	[TableName("LocalMessages")]
    public class LOCALMESSAGES : ModelBase<LOCALMESSAGES>
    {
        private long _id;
        private int _userid;
        private int _page;
        private string _tbmessageserialized;
        private string _tbnoticeserialized;
        private string _tbreadrecordserialized;
        private string _updatetime;
        private string _tbuserinfoserialized;
        private string _tbconversationinfoserialized;

        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<LOCALMESSAGESUpdater>(connPool);
        }

        #region Columns
        /// <summary>
        /// ID is the only column marked as primary key, at key position 0; UserID and Page are
        /// ordinary columns.
        /// </summary>
        [PrimaryKey(0)]
		[Required]
		public long ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// UserID and Page make up the composite index built by the nested updater, so filters on
        /// both columns, or on UserID alone, can use that index.
        /// </summary>
        [Required]
		public int UserID
        {
            get
            {
                return _userid;
            }
            set
            {
                _userid = value;
            }
        }

        [Required]
		public int Page
        {
            get
            {
                return _page;
            }
            set
            {
                _page = value;
            }
        }

        /// <summary>
        /// Each Tb*Serialized column stores an already serialized payload as text; this class does
        /// no conversion, so callers both write and parse the format.
        /// </summary>
        [Required]
		public string TbMessageSerialized
        {
            get
            {
                return _tbmessageserialized;
            }
            set
            {
                _tbmessageserialized = value;
            }
        }

        [Required]
		public string TbNoticeSerialized
        {
            get
            {
                return _tbnoticeserialized;
            }
            set
            {
                _tbnoticeserialized = value;
            }
        }

        [Required]
		public string TbReadRecordSerialized
        {
            get
            {
                return _tbreadrecordserialized;
            }
            set
            {
                _tbreadrecordserialized = value;
            }
        }

        /// <summary>
        /// UpdateTime is a string, so any ordering on it follows text comparison rules.
        /// </summary>
        [Required]
		public string UpdateTime
        {
            get
            {
                return _updatetime;
            }
            set
            {
                _updatetime = value;
            }
        }

        [Required]
		public string TbUserInfoSerialized
        {
            get
            {
                return _tbuserinfoserialized;
            }
            set
            {
                _tbuserinfoserialized = value;
            }
        }

        [Required]
		public string TbConversationInfoSerialized
        {
            get
            {
                return _tbconversationinfoserialized;
            }
            set
            {
                _tbconversationinfoserialized = value;
            }
        }
        #endregion


        class LOCALMESSAGESUpdater : DBPartUpdater<LOCALMESSAGESUpdater>
        {
            static LOCALMESSAGESUpdater()
            {
                // The action list and version are both keyed by this updater's type and set before
                // AddUpdateAction is called with that same type.
                Actions[typeof(LOCALMESSAGESUpdater)] = new List<UpdateAction>();
                Versions[typeof(LOCALMESSAGESUpdater)] = 0;

                AddUpdateAction(typeof(LOCALMESSAGESUpdater), @"
CREATE INDEX IX_LOCALMESSAGES_USERID_PAGE ON LOCALMESSAGES (UserID, Page);
");
            }
        }
    }
}
