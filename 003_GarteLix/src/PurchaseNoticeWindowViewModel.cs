/*
 * Runs purchasing for two notice products, a one-month and a one-year plan. PurchaseCommand calls
 * Purchase, which maps the selected product to a product id. For AliPay it opens a built URL
 * through the shell. For any other PayWay it asks the data service to generate an order
 * asynchronously, and GetOrderIdCallback then returns to the UI thread to show the WxPay window.
 * Both routes close the purchase window and then show a modal PaymentFinishForNotice.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GarteLix.MSG;
using UserInfo = IxlaLix.ReportSystem.Common.UserInfo;
using IxlaLix.ReportSystem.Common;


namespace GarteLix
{

    public class PurchaseNoticeWindowViewModel : ViewModelBase
    {
        private const string AliPayUrlFormat = "";
        private const string OrderFailedMessage = "";

        PurchaseNoticeWindow view;
        /// <summary>
        /// AliPay is the default, so Purchase takes the browser route unless the user picks another
        /// PayWay.
        /// </summary>
        PayWay selectedPayWay = PayWay.AliPay;
        bool isBusy;
        ProductType selectedProduct;

        public PurchaseNoticeWindowViewModel(PurchaseNoticeWindow view)
        {
            this.view = view;
            PurchaseCommand = new RelayCommand(Purchase);
        }

        private void Purchase()
        {
            Guid productId = GetProductId();
            if (SelectedPayWay == PayWay.AliPay)
            {
                AliPay(productId);
                return;
            }
            // IsBusy is raised only on the order-service route, and GetOrderIdCallback clears it.
            // The AliPay route never sets it.
            IsBusy = true;
            IDataService dataService = DataServiceLocator.GetDataService();
            dataService.GenerateNewOrder(productId, selectedPayWay, GlobalContext.Instance.UserInfo.UserName, GetOrderIdCallback);
        }

        private void GetOrderIdCallback(string shortOrderId, string wxUrl, Exception ex)
        {
            // The callback may arrive off the UI thread. Invoke runs the body on the dispatcher,
            // because IsBusy feeds bindings and the dialogs need the UI thread.
            view.Dispatcher.Invoke(new Action(() =>
            {
                IsBusy = false;
                if (ex == null)
                {
                    WXPay(wxUrl);
                    return;
                }
                // On failure the order id and URL arguments are ignored, and the purchase window
                // stays open so the user can retry.
                MessageBox.Show(view, OrderFailedMessage);
            }));
        }

        private void AliPay(Guid productId)
        {
            // The order id is created on the client here, not by the data service.
            Guid orderId = Guid.NewGuid();
            // The server base comes from AppConfig.ServerUrls at DataService.LastSucceedUrlIndex.
            // Only the product id, user name and order id are URL-encoded.
            string url = string.Format(AliPayUrlFormat,
                AppConfig.ServerUrls[DataService.LastSucceedUrlIndex],
                HttpUtility.UrlEncode(productId.ToString()),
                HttpUtility.UrlEncode(CurrentUser.UserName),
                HttpUtility.UrlEncode(orderId.ToString()));
            try
            {
                // If Process.Start throws, the window stays open and no finish dialog appears.
                Process.Start(url);
                view.Close();
                PaymentFinishForNotice finishWindow = new PaymentFinishForNotice();
                finishWindow.ShowDialog();
            }
            catch (Win32Exception noBrowser)
            {
                if (noBrowser.ErrorCode == -2147467259)
                    MessageBox.Show(noBrowser.Message);
            }
            catch (Exception other)
            {
                MessageBox.Show(other.Message);
            }
        }

        private void WXPay(string payUrl)
        {
            // Price is read now, so it reflects the current selectedProduct: 10 for OneMonth,
            // otherwise 100.
            WxPay wxPay = new WxPay(payUrl, Price);
            wxPay.Owner = view;
            // ShowDialog blocks until WxPay closes. The purchase window then closes and the finish
            // dialog opens whatever the payment outcome.
            wxPay.ShowDialog();
            view.Close();
            PaymentFinishForNotice finishWindow = new PaymentFinishForNotice();
            finishWindow.ShowDialog();
        }

        private Guid GetProductId()
        {
            // Every value except OneMonth, including OneYear, maps to the yearly product id.
            if (SelectedProduct == ProductType.OneMonth)
                return GlobalConsts.PRODUCTID_NOTICE1MONTH;
            return GlobalConsts.PRODUCTID_NOTICE1YEAR;
        }

        public RelayCommand PurchaseCommand { get; private set; }

        public UserInfo CurrentUser
        {
            get { return GlobalContext.Instance.UserInfo; }
        }

        public decimal Price
        {
            get
            {
                if (selectedProduct == ProductType.OneMonth)
                    return 10m;
                return 100m;
            }
        }

        public PayWay SelectedPayWay
        {
            get { return selectedPayWay; }
            set
            {
                if (selectedPayWay == value)
                    return;
                selectedPayWay = value;
                RaisePropertyChanged(() => SelectedPayWay);
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public ProductType SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                if (selectedProduct == value)
                    return;
                selectedProduct = value;
                RaisePropertyChanged(() => SelectedProduct);
                // Price is derived from SelectedProduct, so it is announced too. For example,
                // switching OneMonth to OneYear moves Price from 10 to 100.
                RaisePropertyChanged(() => Price);
            }
        }

        public enum ProductType
        {
            /// <summary>
            /// Zero is the enum default, so a new view model starts on OneMonth.
            /// </summary>
            OneMonth = 0,
            OneYear = 1,
        }
    }
}
