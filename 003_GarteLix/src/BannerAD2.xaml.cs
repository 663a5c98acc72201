/*
 * Banner ad whose buy button opens PurchaseNoticeWindow as a dialog, but only after several
 * checks. Unregistered users and users already at VipV3_Pdf get a message instead. A user whose
 * stored free-upgrade end date is still ahead must confirm first. As an IStop, it pauses Banner
 * rotation while the mouse is over the buy button.
 */
using IxlaLix.ReportSystem.Common;
using OfficeInteropeLibrary;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// BannerAD2.xaml 的交互逻辑
    /// </summary>
    public partial class BannerAD2 : UserControl, IStop
    {
        public BannerAD2()
        {
            InitializeComponent();
        }

        private void BtnBuy_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalContext.Instance.UserInfo.UserType != UserType.Registered)
            {
                MessageBox.Show(Application.Current.MainWindow, "请登录您的水滨铁塔账户");
                return;
            }
            if (GlobalContext.Instance.UserInfo.VipType == VipType.VipV3_Pdf)
            {
                MessageBox.Show(Application.Current.MainWindow, "您已经是最高级用户了");
                return;
            }
            // A missing or unparseable value skips the confirmation and goes straight to the
            // purchase window.
            var lastTimeString = VariableTransport.GetValue("StandardChargeEndTime");
            DateTime lastTime;
            if (!string.IsNullOrEmpty(lastTimeString) && DateTime.TryParse(lastTimeString, out lastTime))
            {
                // Compares dates only, so an end date of today counts as expired; e.g. ending on
                // the 10th prompts on the 9th but not on the 10th.
                if (lastTime.Date > DateTime.Now.Date)
                {
                    var result = MessageBox.Show(Application.Current.MainWindow, string.Format("您已经参与免费升级基础版活动，有效期至{0}，在此之前您仍然可以享受免费流程，您确定现在要购买么？", lastTime), "提示",
                        MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                    // Anything but OK, including closing the box, cancels the purchase.
                    if (result != MessageBoxResult.OK)
                        return;
                }
            }
            var notice = new PurchaseNoticeWindow();
            notice.ShowDialog();
        }

        public bool Stopped
        {
            get
            {
                return BtnBuy.IsMouseOver;
            }
        }
    }
}
