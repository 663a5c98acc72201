using GalaSoft.MvvmLight.Messaging;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    /// <summary>
    /// Carries the user's new VipType after the service reported a change.
    /// </summary>
    public class UserVipTypeUpdatedMessage : MessageBase
    {
        public UserVipTypeUpdatedMessage(VipType vipType)
        {
            this.VipType = vipType;
        }

        public VipType VipType { get; private set; }
    }
}
