/*
 * Code-behind for a WPF window whose button passes a target, decrypted at runtime, to
 * Process.Start.
 */
using System.Windows;
using System.Windows.Controls;
using XBRLKernel;

namespace GarteLix.Addin
{
    /// <summary>
    /// PdfHotfixPrompt.xaml 的交互逻辑
    /// </summary>
    public partial class PdfHotfixPrompt : Window
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PdfHotfixPrompt()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Button点击事件
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string url = StringCipher.Decrypt("vdTnfF7uQUrlRcE2rVWxw4RPI2xpzTQ/cneOHYDM46e51g7nKI/lsWxZnrtINstG");

            try
            {
                // Any exception from starting the process is swallowed, so a failed launch leaves
                // the window as it was and shows no message.
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
        }
    }
}
