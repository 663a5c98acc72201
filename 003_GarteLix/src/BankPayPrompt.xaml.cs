/*
 * A payment prompt window that binds to its own order id and amount, plus a message that carries
 * the target view to switch to.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// 银行支付提示
    /// </summary>
    public partial class BankPayPrompt : ExtWindow
    {
        public BankPayPrompt()
        {
            InitializeComponent();
        }

        public BankPayPrompt(string orderId, decimal amount)
            : this()
        {
            this.OrderId = orderId;
            this.Amount = amount;
            // The window is its own data context, so the XAML binds directly to OrderId and
            // Amount, which are set before this line.
            this.DataContext = this;
        }

        public string OrderId { get; private set; }

        public decimal Amount { get; private set; }
    }

    /// <summary>
    /// 切换视图的消息。
    /// </summary>
    class GotoViewMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public GotoViewMessage(UserWindowView view)
        {
            this.View = view;
        }

        public UserWindowView View { get; private set; }
    }
}
