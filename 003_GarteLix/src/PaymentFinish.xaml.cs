/*
 * A payment-completion window, owned by the application's main window, that cancels every close
 * attempt until one of its two buttons is clicked. The finish button sets the shared canClose flag
 * and asks the data service for the user's service info. VipTypeCallback compares the returned VIP
 * type and expiry with the values held in GlobalContext. When they differ, it saves the user to
 * UserInfoRepository and broadcasts a UserVipTypeUpdatedMessage on the window's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using IxlaLix.ReportSystem.Common;
using System.ComponentModel;
using System.Windows.Interop;
using UpgradeUtils;
using Qiniu.RS.URLUti;
using Microsoft.Win32;
using GalaSoft.MvvmLight.Messaging;

namespace GarteLix
{
    /// <summary>
    /// PaymentFinish.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentFinish : Window
    {
        /// <summary>
        /// PaymentFinish_Closing cancels closing while this is false, so only the two button
        /// handlers can dismiss the window.
        /// </summary>
        bool canClose = false;
        public PaymentFinish()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.Closing += new CancelEventHandler(PaymentFinish_Closing);
        }

        void PaymentFinish_Closing(object sender, CancelEventArgs e)
        {
            if (!this.canClose)
            {
                e.Cancel = true;
            }
        }

        private void btn_Finish_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close below; otherwise the Closing handler would cancel it.
            this.canClose = true;
            //获取并同步用户的VipType
            try
            {
                var dataservice = DataServiceLocator.GetDataService();
                dataservice.GetUserServices(GlobalContext.Instance.UserInfo.UserName, this.VipTypeCallback);
            }
            catch
            {
                // Only exceptions raised while getting the service or issuing the call land here;
                // failures reported later arrive as ex in VipTypeCallback.
                MessageBox.Show("您的支付可能已经完成，但在更新您的账户信息时发生一个错误，请稍后重试。");
            }
            // Reached whether or not the request threw.
            this.Close();
        }


        //付款完成后修改本地用户VipType
        void VipTypeCallback(GarteLix.MSG.UserServiceInfo serviceInfo, Exception ex)
        {
           
                if (ex == null && serviceInfo != null )
                {
                    // Snapshot the current values so the check below can tell whether the server
                    // changed anything.
                    var vipType = GlobalContext.Instance.UserInfo.VipType;
                    var expireDate = GlobalContext.Instance.UserInfo.ExpireDate;
                    if (serviceInfo.ExpireDate != null)
                    {
                        // A past expiry is not copied. For example, if the server returns an
                        // expiry of yesterday, both fields keep their snapshot values and the
                        // equality check below shows the error.
                        if (serviceInfo.ExpireDate.Value > DateTime.Now)
                        {
                            GlobalContext.Instance.UserInfo.VipType = serviceInfo.VipType;
                            GlobalContext.Instance.UserInfo.ExpireDate = serviceInfo.ExpireDate.Value;
                        }
                    }
                    else
                    {
                        MessageBox.Show("您的支付可能已经完成，但在更新您的账户信息时发生一个错误，请稍后重试。");
                        return;
                    }
                    // An unchanged VIP type and expiry is treated as a failed update, even when
                    // the server simply returned the same values.
                    if (GlobalContext.Instance.UserInfo.VipType == vipType && GlobalContext.Instance.UserInfo.ExpireDate == expireDate)
                    {
                        MessageBox.Show("您的支付可能已经完成，但在更新您的账户信息时发生一个错误，请稍后重试。");
                        return;
                    }
                    var userInfoDB = new UserInfoRepository();
                    userInfoDB.AddOrUpdateUserInfo(GlobalContext.Instance.UserInfo);
                  
                    // Sent through the dispatcher so that message subscribers run on the UI
                    // thread.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Messenger.Default.Send<UserVipTypeUpdatedMessage>(new UserVipTypeUpdatedMessage(serviceInfo.VipType));
                    }));
                }
                else
                {
                    MessageBox.Show("您的支付可能已经完成，但在更新您的账户信息时发生一个错误，请稍后重试。");
                }
         
        }

        private void btn_Problem_Click(object sender, RoutedEventArgs e)
        {
            this.canClose = true;
            this.Close();
        }
    }
}
