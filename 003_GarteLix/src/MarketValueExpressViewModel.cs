/*
 * Keeps one shared view model that tracks whether the current user has bought the market-value
 * express base package, and refreshes the user's VIP type and expiry after a payment. The static
 * constructor builds the only instance. That instance wires the buy and open-web commands,
 * subscribes to login-status messages and runs a first Update. Update asks the data service for
 * purchased services, and GetServiceCallback sets Bought from them. UpdateUserVIPType asks for
 * service info, and VipTypeCallback writes the new type and expiry into the global user, stores it
 * and broadcasts a UserVipTypeUpdatedMessage.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using IxlaLix.ReportSystem.Common;
using GarteLix.MSG;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using GalaSoft.MvvmLight.Messaging;
using System.Web;

namespace GarteLix
{
    /// <summary>
    /// 市值直通车页面的viewModel。
    /// </summary>
    public class MarketValueExpressViewModel : ViewModelBase
    {
        /// <summary>
        /// Created once by the static constructor and handed out by GetInstance, so every caller
        /// shares the same Bought state and message registration.
        /// </summary>
        private static MarketValueExpressViewModel instance;
        private bool bought = false;

        static MarketValueExpressViewModel()
        {
            instance = new MarketValueExpressViewModel();
        }

        private MarketValueExpressViewModel()
        {
            this.BuyCommand = new RelayCommand(Buy);
            this.OpenWebCommand = new RelayCommand(OpenWeb);
            // The handler re-queries only while a user is present, so a logout leaves Bought at
            // its last value.
            Messenger.Default.Register<LoginStatusChangedMessage>(this, OnLoginStatusChanged);

            // With no user in GlobalContext this does nothing and Bought keeps its false default
            // until a login message arrives.
            this.Update();
        }

        private void OnLoginStatusChanged(LoginStatusChangedMessage msg)
        {
            if (GlobalContext.Instance.UserInfo != null)
            {
                this.Update();
            }
        }

        public static MarketValueExpressViewModel GetInstance()
        {
            return instance;
        }

        public RelayCommand BuyCommand { get; private set; }

        public RelayCommand OpenWebCommand { get; private set; }

        /// <summary>
        /// 是否已购买市值直通车。
        /// </summary>
        public bool Bought
        {
            get
            {
                return this.bought;
            }

            set
            {
                // Skipping equal values keeps a refresh with the same answer from raising
                // PropertyChanged.
                if (this.bought == value)
                {
                    return;
                }
               
                this.bought = value;
                this.RaisePropertyChanged(() => this.Bought);
            }
        }

        /// <summary>
        /// 更新服务信息。
        /// </summary>
        public void Update()
        {
            IxlaLix.ReportSystem.Common.UserInfo userInfo = GlobalContext.Instance.UserInfo;
            if (userInfo != null)
            {
                IDataService dataService = DataServiceLocator.GetDataService();
                // The query is asynchronous; its result arrives in GetServiceCallback.
                dataService.GetUserServices2(GlobalContext.Instance.UserInfo.UserName, GetServiceCallback);
            }
        }

        public void UpdateUserVIPType()
        {
            IxlaLix.ReportSystem.Common.UserInfo userInfo = GlobalContext.Instance.UserInfo;
            if (userInfo != null)
            {
                IDataService dataService = DataServiceLocator.GetDataService();
                // The result goes to VipTypeCallback as a single service info with VIP type and
                // expiry.
                dataService.GetUserServices(GlobalContext.Instance.UserInfo.UserName, VipTypeCallback);
            }
        }

        private void VipTypeCallback(UserServiceInfo serviceInfo, Exception ex)
        {
            if (ex == null && serviceInfo != null)
            {

                //修改用户的VIP类型
                var oldVip = GlobalContext.Instance.UserInfo.VipType;
                // The old values are kept so the refresh can be judged by whether anything
                // changed.
                var oldExpireDate = GlobalContext.Instance.UserInfo.ExpireDate;
                if (serviceInfo.ExpireDate != null)
                {
                    // An expiry already in the past is ignored, which leaves the old type and date
                    // in place and so fails the change test below.
                    if (serviceInfo.ExpireDate > DateTime.Now)
                    {
                        GlobalContext.Instance.UserInfo.VipType = serviceInfo.VipType;
                        GlobalContext.Instance.UserInfo.ExpireDate = serviceInfo.ExpireDate;
                    }
                }
                else
                {
                    MessageBox.Show("获取用户的服务失败");
                    return;
                }

                // The refresh counts as failed when neither type nor expiry changed. For example,
                // if the server still reports the pre-payment date, nothing is stored or
                // broadcast.
                bool judge = (GlobalContext.Instance.UserInfo.VipType == oldVip) && (GlobalContext.Instance.UserInfo.ExpireDate == oldExpireDate);
                if (judge)
                {
                    MessageBox.Show("获取用户的服务失败");
                    return;
                }

                UserInfoRepository userInfoRepository = new UserInfoRepository();
                // The updated global user is stored through the repository before other views are
                // told.
                userInfoRepository.AddOrUpdateUserInfo(GlobalContext.Instance.UserInfo);

                Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                {
                    Messenger.Default.Send<UserVipTypeUpdatedMessage>(new UserVipTypeUpdatedMessage(serviceInfo.VipType));
                }));
            }
            else
            {
                MessageBox.Show("获取服务时失败");
            }

        }

        private void GetServiceCallback(List<PurchasedService> services, Exception ex)
        {
            if (ex == null)
            {
                // A null list without an error counts as no purchases.
                if (services == null)
                {
                    this.Bought = false;
                    return;
                }

                // True when any purchased service has the base package id; a list holding that id
                // and one other gives true.
                this.Bought = services.Any(s => s.ServiceId == GlobalConsts.SERVICEID_市值直通车基础套餐);
            }
            else
            {
                // On error Bought keeps its old value and the exception is only logged.
                App.LogHelper.LogErrMsg(ex);
            }
        }

        private void Buy()
        {
            PurchaseMarketValueExpressWindow w = new PurchaseMarketValueExpressWindow();
            // Modal; the payment flows started from this window call Update themselves.
            w.ShowDialog();
        }

        private void OpenWeb()
        {
            string url = AppConfig.URLMarketValueExpress;
            // The user name is added only for a present user with a non-empty name. Parameters are
            // joined with '&', extending a query string in the configured URL.
            if (GlobalContext.Instance.UserInfo != null && !string.IsNullOrEmpty( GlobalContext.Instance.UserInfo.UserName))
            {
                url = url + @"&UserName=" + HttpUtility.UrlEncode(GlobalContext.Instance.UserInfo.UserName);
                if (GlobalContext.Instance.LoginStatus == LoginStatus.LoggedIn)
                {
                    string pwd = null;
                    // The saved password takes precedence; the temporary one is used only when the
                    // saved one is empty.
                    if (!string.IsNullOrEmpty(GlobalContext.Instance.UserInfo.Password))
                    {
                        pwd = GlobalContext.Instance.UserInfo.Password;
                    }
                    else if (!string.IsNullOrEmpty(GlobalContext.Instance.TempPassowrd))
                    {
                        pwd = GlobalContext.Instance.TempPassowrd;
                    }

                    if (!string.IsNullOrEmpty(pwd))
                    {
                        Guid sid = new Guid();
                        IDataService ds = DataServiceLocator.GetDataService();
                        GarteLix.MSG.UserInfo ui;
                        ds.UserLoginSync(GlobalContext.Instance.UserInfo.UserName, pwd, 5, out ui, out sid);
                        // sid starts as the empty Guid, so an unchanged value means the login gave
                        // no session and the URL opens without sid.
                        if (sid != new Guid())
                        {
                            url = url + @"&sid=" + sid;
                        }
                    }
                }
            }

            try
            {
                // A failure to launch the URL is logged, not shown to the user.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex);
            }
        }
    }

}
