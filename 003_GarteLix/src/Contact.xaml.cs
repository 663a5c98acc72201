/*
 * Provides a support contact dialog owned by the main window. One button opens a chat link
 * addressed to an account picked at random from a fixed pair. The other button either launches the
 * mail client for the support address or copies that address to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GarteLix
{
    /// <summary>
    /// Contact.xaml 的交互逻辑
    /// </summary>
    public partial class Contact : ExtWindow
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Contact()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BtnQQ_Click(object sender, object e)
        {
            string[] message = new string[]
            {
                "WPSReportQQ",
                "WPSReportQQ03"
            };
            // Random.Next excludes its upper bound, so with two entries the index is 0 or 1.
            int count = new System.Random().Next(0, message.Count());
            string qq = "mqqwpa://im/chat?chat_type=wpa&uin=" + message[count] + "&version=1&src_type=web&web_src=oicqzone.com";
            try
            {
                // If the link cannot be launched, the exception is swallowed and the click has no
                // visible effect.
                System.Diagnostics.Process.Start(qq);
            }
            catch
            { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BtnEmail_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only OK attempts the mail launch. Cancel, or closing the box, takes the else branch
            // and copies the address instead.
            if (MessageBox.Show(this, "邮件客户端将自动打开，如邮件客户端无法打开，鼠标左键点击\r\n\r\n        是：自动打开邮件客户端\r\n        否：将邮箱地址复制到粘贴板\r\n        取消：取消\r\n", "2019电子报备在线帮助", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                try
                {
                    System.Diagnostics.Process.Start("mailto:support@report.example");
                }
                catch
                {
                    // If no handler for mailto links can be started, it falls back to the same
                    // clipboard copy as the else branch.
                    Clipboard.Clear();
                    Clipboard.SetText("support@report.example");
                }
            }
            else
            {
                Clipboard.Clear();
                Clipboard.SetText("support@report.example");
            }
        }
    }
}
