/*
 * Carries one user's locally kept message data: a long record ID, the owning UserID, a page
 * number, and several strings that hold tables in serialized form. UpdateTime is also kept as a
 * string. The class holds data only and does nothing to the serialized text: it neither parses,
 * validates nor produces it.
 */
namespace IxlaLix.ReportSystem.Common
{
    public class LocalMessages
    {
        private long _ID;

        public long ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        private int _UserID;

        public int UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

        /// <summary>
        /// The page number is stored as assigned; this class checks no range and no starting value.
        /// </summary>
        private int _Page;

        public int Page
        {
            get { return _Page; }
            set { _Page = value; }
        }

        /// <summary>
        /// Held exactly as assigned and never parsed here, so any format change must be made in the
        /// code that writes and reads this text.
        /// </summary>
        private string _TbMessageSerialized;

        public string TbMessageSerialized
        {
            get { return _TbMessageSerialized; }
            set { _TbMessageSerialized = value; }
        }

        private string _TbNoticeSerialized;

        public string TbNoticeSerialized
        {
            get { return _TbNoticeSerialized; }
            set { _TbNoticeSerialized = value; }
        }

        private string _TbReadRecordSerialized;

        public string TbReadRecordSerialized
        {
            get { return _TbReadRecordSerialized; }
            set { _TbReadRecordSerialized = value; }
        }

        /// <summary>
        /// Kept as text rather than DateTime, so the format is whatever the caller chose, and
        /// comparing two values means parsing them first.
        /// </summary>
        private string _UpdateTime;

        public string UpdateTime
        {
            get { return _UpdateTime; }
            set { _UpdateTime = value; }
        }

        /// <summary>
        /// 所有用户的基本信息，昵称与头像等，顺序存储，UserID，UserName,RealName, Header
        /// </summary>
        private string _TbUserInfoSerialized;

        public string TbUserInfoSerialized
        {
            get { return _TbUserInfoSerialized; }
            set { _TbUserInfoSerialized = value; }
        }

        private string _TbConversationInfoSerialized;

        public string TbConversationInfoSerialized
        {
            get { return _TbConversationInfoSerialized; }
            set { _TbConversationInfoSerialized = value; }
        }
    }
}
