/*
 * Drives the purchase window for market-value express products: it loads the available products,
 * lets the user pick one and a pay way, then starts the matching payment flow. The constructor
 * starts GetAllProducts, whose callback runs on the window's dispatcher. It keeps only suitable
 * products, hooks each one's PropertyChanged and selects the first, which fills SelectedProduct
 * through P_PropertyChanged. Purchase opens an Alipay page directly. Other pay ways first request
 * a server order and continue in GetOrderIdCallback with a WeChat dialog or a bank prompt. After
 * Alipay or WeChat the window closes, and a true result from the finish dialog makes the shared
 * MarketValueExpressViewModel refresh purchases and VIP type.
 */
using IxlaLix.ReportSystem.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Windows;
using GarteLix.MSG;

namespace GarteLix
{
    public class PurchaseMarketValueExpressWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Used as owner for dialogs and message boxes, for its Dispatcher, and closed when a
        /// payment flow ends.
        /// </summary>
        private PurchaseMarketValueExpressWindow view;
        private ProductModel selectedProduct;
        private List<ProductModel> allProducts;
        /// <summary>
        /// Alipay is the default, so Purchase takes the Alipay branch unless the view changes it.
        /// </summary>
        private PayWay selectedPayWay = PayWay.Alipay;
        private bool isBusy;
        private string busyMsg;

        public PurchaseMarketValueExpressWindowViewModel(PurchaseMarketValueExpressWindow view)
        {
            this.view = view;

            this.PurchaseCommand = new RelayCommand(Purchase);

            GetAllProducts();
        }

        private void GetAllProducts()
        {
            this.BusyMsg = "加载中...";
            // Busy stays on until GetAllProductsCallback clears it, on success or failure.
            this.IsBusy = true;

            IDataService dataService = DataServiceLocator.GetDataService();
            dataService.GetAllProducts(GetAllProductsCallback);
        }

        private void GetAllProductsCallback(List<Product> products, Exception ex)
        {
            // Marshals to the window's dispatcher so bound properties and message boxes are
            // touched on the UI thread.
            view.Dispatcher.Invoke(new Action(() =>
            {
                this.IsBusy = false;
                // Cleared first so a reload does not keep a product from the old list selected.
                this.SelectedProduct = null;

                if (ex == null && products != null)
                {
                    // Only available products of the market-value express category are wrapped;
                    // three products with one unavailable give a list of two.
                    this.AllProducts = products.Where(p => p.Category == ProductCategory.MarketValueExpress && p.Available)
                        .Select(p => new ProductModel(p))
                        .ToList();

                    foreach (var item in this.AllProducts)
                    {
                        // Each wrapper reports selection changes here, which is how
                        // SelectedProduct follows the view's choice.
                        item.PropertyChanged += P_PropertyChanged;
                    }

                    if (this.AllProducts.Count > 0)
                    {
                        // Setting IsSelected raises PropertyChanged, so P_PropertyChanged makes
                        // this product the SelectedProduct.
                        this.AllProducts.First().IsSelected = true;
                    }
                }
                else if (ex != null)
                {
                    // Only an error is reported; a null list without an error leaves AllProducts
                    // as it was with no product selected.
                    MessageBox.Show(this.view, ex.Message);
                }
            }));
        }

        void P_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                // The first selected product in list order becomes SelectedProduct; with none
                // selected it becomes null.
                this.SelectedProduct = this.AllProducts.FirstOrDefault(p => p.IsSelected);
            }
        }

        private void Purchase()
        {
            // Nothing happens without a selection, e.g. when loading failed or returned no
            // products.
            if (this.SelectedProduct == null)
            {
                return;
            }

            if (this.SelectedPayWay == PayWay.Alipay)
            {
                AliPay(SelectedProduct.Product.Id);
            }
            else
            {
                this.BusyMsg = "获取订单中...";
                this.IsBusy = true;
                IDataService dataService = DataServiceLocator.GetDataService();
                // WeChat and net-bank need a server order first; the reply is handled in
                // GetOrderIdCallback.
                dataService.GenerateNewOrder(this.SelectedProduct.Product.Id, this.selectedPayWay, GlobalContext.Instance.UserInfo.UserName, GetOrderIdCallback);
            }
        }

        private void AliPay(Guid productId)
        {
            // For Alipay the order id is generated on the client and passed in the URL.
            Guid orderId = Guid.NewGuid();
            // The server base is the one the data service last reached successfully; each query
            // value is URL-encoded.
            string alipayUrl = $"{AppConfig.ServerUrls[DataService.LastSucceedUrlIndex]}/Pay/AliPayMarketValueExpress?productId={HttpUtility.UrlEncode(productId.ToString())}&UserName={HttpUtility.UrlEncode(CurrentUser.UserName)}&orderId={HttpUtility.UrlEncode(orderId.ToString())}";
            try
            {
                Process.Start(alipayUrl);
                view.Close();

                PaymentFinishForMarketValueExpress p = new PaymentFinishForMarketValueExpress();
                bool? result = p.ShowDialog();
                // Only an explicit true triggers the refresh; false or null leaves the shared view
                // model unchanged.
                if (result == true)
                {
                    MarketValueExpressViewModel.GetInstance().Update();
                    MarketValueExpressViewModel.GetInstance().UpdateUserVIPType();
                }
            }
            catch (System.ComponentModel.Win32Exception wx)
            {
                // Only this launch error code is shown; other Win32 launch errors produce no
                // message.
                if (wx.ErrorCode == -2147467259)
                {
                    MessageBox.Show(wx.Message);
                }
            }
            catch (Exception ex2)
            {
                MessageBox.Show(ex2.Message);
            }
        }

        private void GetOrderIdCallback(string shortOrderId, string wxUrl, Exception ex)
        {
            view.Dispatcher.Invoke(new Action(() =>
            {
                this.IsBusy = false;

                if (ex == null)
                {
                    // The saved pay way picks which reply value is used: the URL for WeChat, the
                    // short order id for net bank.
                    if (this.selectedPayWay == PayWay.WXPay)
                    {
                        WXPay(wxUrl);
                    }
                    else if (this.selectedPayWay == PayWay.NetBank)
                    {
                        BankPay(shortOrderId);
                    }
                }
                else
                {
                    MessageBox.Show(this.view, "无法获取订单号。");
                }
            }));
        }

        private void BankPay(string shortOrderID)
        {
            // The purchase window closes only if the prompt returns true, and this flow does not
            // refresh purchases.
            BankPayPrompt prompt = new BankPayPrompt(shortOrderID, this.SelectedProduct.Product.Price);
            prompt.Owner = this.view;
            bool? result = prompt.ShowDialog();
            if (result == true)
            {
                this.view.Close();
            }
        }

        private void WXPay(string payUrl)
        {
            WxPay wxPay = new WxPay(payUrl, this.SelectedProduct.Product.Price);
            wxPay.Owner = this.view;
            // Whatever the dialog's result, the purchase window closes and the finish dialog
            // follows, as in the Alipay flow.
            wxPay.ShowDialog();
            view.Close();

            PaymentFinishForMarketValueExpress p = new PaymentFinishForMarketValueExpress();
            bool? result = p.ShowDialog();
            if (result == true)
            {
                MarketValueExpressViewModel.GetInstance().Update();
                MarketValueExpressViewModel.GetInstance().UpdateUserVIPType();
            }
        }

        #region Public Property

        public RelayCommand PurchaseCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads the global user on each access, so AliPay uses whoever is logged in at click time.
        /// </summary>
        public IxlaLix.ReportSystem.Common.UserInfo CurrentUser
        {
            get
            {
                return GlobalContext.Instance.UserInfo;
            }
        }

        public ProductModel SelectedProduct
        {
            get
            {
                return this.selectedProduct;
            }

            set
            {
                if (this.selectedProduct == value)
                {
                    return;
                }
               
                this.selectedProduct = value;
                this.RaisePropertyChanged(() => this.SelectedProduct);
            }
        }

        public List<ProductModel> AllProducts
        {
            get
            {
                return this.allProducts;
            }

            set
            {
                if (this.allProducts == value)
                {
                    return;
                }
               
                this.allProducts = value;
                this.RaisePropertyChanged(() => this.AllProducts);
            }
        }

        public PayWay SelectedPayWay
        {
            get
            {
                return this.selectedPayWay;
            }

            set
            {
                if (this.selectedPayWay == value)
                {
                    return;
                }
               
                this.selectedPayWay = value;
                this.RaisePropertyChanged(() => this.SelectedPayWay);
            }
        }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                if (this.isBusy == value)
                {
                    return;
                }
               
                this.isBusy = value;
                this.RaisePropertyChanged(() => this.IsBusy);
            }
        }

        public string BusyMsg
        {
            get
            {
                return this.busyMsg;
            }

            set
            {
                if (this.busyMsg == value)
                {
                    return;
                }
               
                this.busyMsg = value;
                this.RaisePropertyChanged(() => this.BusyMsg);
            }
        }
        #endregion

        #region Model
        /// <summary>
        /// Wraps a Product with a bindable selection flag whose changes drive SelectedProduct in
        /// the outer view model.
        /// </summary>
        public class ProductModel : ObservableObject
        {
            private bool isSelected;

            public ProductModel(Product product)
            {
                this.Product = product;
            }

            public Product Product
            {
                get;
                private set;
            }

            public bool IsSelected
            {
                get
                {
                    return this.isSelected;
                }

                set
                {
                    if (this.isSelected == value)
                    {
                        return;
                    }
                   
                    this.isSelected = value;
                    this.RaisePropertyChanged(() => this.IsSelected);
                }
            }
        }

        #endregion
    }
}
