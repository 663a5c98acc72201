/*
 * A purchase dialog whose view model routes a single purchase command by the selected PayWay,
 * which starts as PayWay.AliPay. For AliPay, a browser URL is built locally and opened, and then
 * the dialog closes and PaymentFinish opens. Other ways set IsBusy and ask the data service for an
 * order. The callback then clears IsBusy and opens WxPay or BankPayPrompt on the view's
 * dispatcher. Product and price are fixed in the constructor, and Price is the value handed to the
 * payment windows.
 */
using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxlaLix.ReportSystem.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using GarteLix.MSG;
using UserInfo = IxlaLix.ReportSystem.Common.UserInfo;

namespace GarteLix
{
    /// <summary>
    /// PurchaseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PurchaseWindow 
    {
        #region 字段
        /// <summary>
        /// 视图模型
        /// </summary>
        private PurchaseWindowViewModel viewModel;
        #endregion

        #region 构造函数
        public PurchaseWindow()
        {
            InitializeComponent();
            // Makes the application's main window the owner, so the dialog stays above it.
            this.Owner = Application.Current.MainWindow;
            viewModel = new PurchaseWindowViewModel(this);
            this.DataContext = viewModel;
        }

        #endregion

        #region 方法

        /// <summary>
        /// 打开备忘录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDescription_Click(object sender, RoutedEventArgs e)
        {
            // The description popup opens from this button and closes only when the border
            // receives a left mouse press.
            this.Popup_Description.IsOpen = true;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Popup_Description.IsOpen = false;
        }
        #endregion
    }

    /// <summary>
    /// 购买的viewmodel
    /// </summary>
    public class PurchaseWindowViewModel : ViewModelBase
    {

        #region 字段
        /// <summary>
        /// 视图
        /// </summary>
        private PurchaseWindow view;

        /// <summary>
        /// 购买产品的ID
        /// </summary>
        Guid ProductId;

        /// <summary>
        /// 价格
        /// </summary>
        private decimal price;

        /// <summary>
        /// 选择的支付方式
        /// </summary>
        private PayWay selectedPayWay = PayWay.AliPay;

        /// <summary>
        /// 是否处于忙碌状态
        /// </summary>
        private bool isBusy;
        #endregion

        #region 构造函数
        public PurchaseWindowViewModel(PurchaseWindow view)
        {
            // The product is always this constant. No setter or parameter changes ProductId.
            ProductId = GlobalConsts.PRODUCTID_创新版;
            this.view = view;
            // The constructor assigns the field directly, so no change notification is raised for
            // the initial 1500.
            price = 1500;
            PurchaseCommand = new RelayCommand(Purchase);
        }
        #endregion

        #region 属性
        /// <summary>
        /// 支付命令
        /// </summary>
        public RelayCommand PurchaseCommand { get; private set; }

        /// <summary>
        /// 当前登录的用户
        /// </summary>
        public UserInfo CurrentUser
        {
            get { return GlobalContext.Instance.UserInfo; }
        }

        /// <summary>
        /// 价格
        /// </summary>
        public decimal Price
        {
            get { return price; }
            set
            {
                // Setting an equal value returns early, so bindings are notified only on real
                // changes. The other setters follow the same pattern.
                if (price == value) return;

                price = value;
                RaisePropertyChanged(() => this.Price);
            }
        }

        /// <summary>
        /// 选择的支付方式
        /// </summary>
        public PayWay SelectedPayWay
        {
            get { return selectedPayWay; }

            set
            {
                if (selectedPayWay == value) return;

                selectedPayWay = value;
                RaisePropertyChanged(() => this.SelectedPayWay);
            }

        }

        /// <summary>
        /// 是否处于忙碌状态
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value) return;

                isBusy = value;
                RaisePropertyChanged(() => this.IsBusy);
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 支付
        /// </summary>
        private void Purchase()
        {

            // Only AliPay skips the server order request. Every other PayWay value goes through
            // GenerateNewOrder.
            if (SelectedPayWay == PayWay.AliPay)
            {
                AliPay(ProductId);
            }
            else
            {
                // IsBusy is set before the request and is cleared only inside GetOrderIdCallback.
                this.IsBusy = true;

                IDataService dataService = DataServiceLocator.GetDataService();
                dataService.GenerateNewOrder(ProductId, selectedPayWay, GlobalContext.Instance.UserInfo.UserName, GetOrderIdCallback);
            }
        }

        private void AliPay(Guid productId)
        {
            // The AliPay order id is a new Guid for each click and is never sent through the data
            // service. The URL host comes from the server at DataService.LastSucceedUrlIndex, and
            // each path part is URL-encoded.
            Guid zhifubaoOrderId = Guid.NewGuid();
            //下单
            string aliUrl = string.Format("http://{0}/{1}/{2}/{3}", AppConfig.ServerUrls[DataService.LastSucceedUrlIndex], HttpUtility.UrlEncode(productId.ToString()), HttpUtility.UrlEncode(CurrentUser.UserName), HttpUtility.UrlEncode(zhifubaoOrderId.ToString()));

            try
            {
                // The URL opens with the system's default handler. The dialog closes and
                // PaymentFinish opens only if Process.Start does not throw, so on failure the
                // purchase window stays open.
                System.Diagnostics.Process.Start(aliUrl);
                this.view.Close();
                PaymentFinish finish = new PaymentFinish();
                finish.ShowDialog();
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                // The message is shown only for this error code. Any other Win32Exception shows
                // nothing.
                if (noBrowser.ErrorCode == -2147467259)
                    MessageBox.Show(noBrowser.Message);
            }
            catch (System.Exception other)
            {
                MessageBox.Show(other.Message);
            }
        }

        /// <summary>
        /// 下单后的回调
        /// </summary>
        /// <param name="shortOrderId">订单号</param>
        /// <param name="wxUrl">二维码地址</param>
        /// <param name="ex">异常</param>
        private void GetOrderIdCallback(string shortOrderId, string wxUrl, Exception ex)
        {
            // Invoke runs the body on the view's UI thread, so the callback can be called from any
            // thread.
            view.Dispatcher.Invoke(new Action(delegate
            {
                this.IsBusy = false;
                if (ex == null)
                {
                    // If the selected way is neither WXPay nor BankPay, only IsBusy is cleared.
                    if (selectedPayWay == PayWay.WXPay)
                    {
                        WXPay(wxUrl);
                    }
                    else if (selectedPayWay == PayWay.BankPay)
                    {
                        BankPay(shortOrderId);
                    }
                }
                else
                {
                    // Any exception produces this same message, and ex is not displayed.
                    MessageBox.Show(view, "获取订单号异常!");
                }
            }));
        }

        /// <summary>
        /// 银行转账
        /// </summary>
        /// <param name="shortOrderID">订单号</param>
        private void BankPay(string shortOrderID)
        {
            BankPayPrompt window = new BankPayPrompt(shortOrderID, price) { Owner = view };
            var result = window.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true closes the purchase
            // window, while false or null leaves it open for another try.
            if (result == true)
            {
                view.Close();
            }
        }

        /// <summary>
        /// 微信支付
        /// </summary>
        /// <param name="payUrl">二维码地址</param>
        private void WXPay(string payUrl)
        {
            WxPay window = new WxPay(payUrl, price);
            window.Owner = view;
            window.ShowDialog();
            // The purchase window closes after WxPay returns, whatever its result, and then
            // PaymentFinish is shown modally.
            view.Close();
            PaymentFinish finish = new PaymentFinish();
            finish.ShowDialog();
        }
        #endregion

    }
}
