/*
 * Holds several tables kept as serialized strings, tied to a user ID and a page number, with the
 * update time stored as text rather than a DateTime.
 */
using GalaSoft.MvvmLight;

namespace PRILATO.Common
{
    public class LocalMessages
    {
        public long ID { get; set; }

        public int UserID { get; set; }

        public int Page { get; set; }

        public string TbMessageSerialized { get; set; }
        public string TbNoticeSerialized { get; set; }
        public string TbReadRecordSerialized { get; set; }

        public string UpdateTime { get; set; }

        public string TbUserInfoSerialized { get; set; }

        public string TbConversationInfoSerialized { get; set; }
    }
}
