/*
 * Message types sent through the MvvmLight messenger. One reports a user's new login status, and
 * the other signals a password change without carrying any data.
 */
using GalaSoft.MvvmLight.Messaging;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    /// <summary>
    /// 登录状态变更的消息。
    /// </summary>
    public class LoginStatusChangedMessage : MessageBase
    {
        public LoginStatusChangedMessage(UserInfo user, LoginStatus status)
        {
            this.UserInfo = user;
            this.Status = status;
        }

        public UserInfo UserInfo { get; private set; }

        public LoginStatus Status { get; private set; }
    }

    /// <summary>
    /// 修改密码的消息。
    /// </summary>
    public class PasswordChangedMessage : MessageBase
    {
        public PasswordChangedMessage() { }
    }
}
