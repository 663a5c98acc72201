/*
 * Tracks the current user's VIP type from messenger notifications and exposes whether to show a
 * prompt to open VIP, plus a command that opens the purchase window. A login change sets
 * CurrentUser and, when a user is present, copies its VipType. A VIP update message sets VipType
 * directly.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Threading;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    public class UserVipTypeInfoViewModel : ViewModelBase
    {
        public UserVipTypeInfoViewModel()
        {
            // 监听登录状态
            Messenger.Default.Register<LoginStatusChangedMessage>(this, OnLoginStatusChanged);
            // 会员开通成功消息
            Messenger.Default.Register<UserVipTypeUpdatedMessage>(this, OnVipTypeChanged);

            BuyVipCommand = new RelayCommand(BuyVip);
        }

        private void OnLoginStatusChanged(LoginStatusChangedMessage msg)
        {
            CurrentUser = msg.UserInfo;
            // For a message without user info, VipType keeps its previous value.
            if (CurrentUser != null)
            {
                this.VipType = CurrentUser.VipType;
            }
        }

        private void OnVipTypeChanged(UserVipTypeUpdatedMessage msg)
        {
            this.VipType = msg.VipType;
        }

        private void BuyVip()
        {
            PurchaseWindow w = new PurchaseWindow();
            // ShowDialog blocks until the purchase window closes; its result is not used here.
            w.ShowDialog();
        }

        /// <summary>
        /// 当前用户
        /// </summary>
        public UserInfo CurrentUser
        {
            get { return currentUser; }
            set
            {
                if (currentUser == value)
                    return;

                currentUser = value;
                RaisePropertyChanged(() => CurrentUser);
            }
        }
        private UserInfo currentUser;

        /// <summary>
        /// 会员类型
        /// </summary>
        public VipType VipType
        {
            get { return vipType; }
            set
            {
                if (vipType == value)
                    return;
                vipType = value;
                RaisePropertyChanged(() => VipType);
                // ShowTooltip has no field of its own, so a VipType change must also announce it
                // for bindings to refresh.
                RaisePropertyChanged(() => ShowTooltip);
            }
        }
        private VipType vipType;

        /// <summary>
        /// 是否显示引导开通VIP的提示
        /// </summary>
        public bool ShowTooltip
        {
            get
            {
                // True for every value other than VIP, including whatever VipType holds before any
                // message arrives.
                if (this.VipType == VipType.VIP)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 购买VIP
        /// </summary>
        public RelayCommand BuyVipCommand
        {
            get;
            private set;
        }
    }
}
