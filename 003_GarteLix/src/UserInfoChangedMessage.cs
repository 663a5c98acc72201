/*
 * A MvvmLight message that carries a UserInfo, fixed at construction, to any recipients registered
 * for this type.
 */
using GalaSoft.MvvmLight.Messaging;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    public class UserInfoChangedMessage : MessageBase
    {
        public UserInfoChangedMessage(UserInfo user)
        {
            this.UserInfo = user;
        }

        public UserInfo UserInfo { get; private set; }
    }
}
