/*
 * A banner user control whose details button opens a TrainingAD2Window as a modal dialog, and
 * whose border click opens a promotional web page in the default handler. Its IStop flag reports
 * true only while the pointer is over the details button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace GarteLix
{
    /// <summary>
    /// BannerAD6.xaml 的互動邏輯
    /// </summary>
    public partial class BannerAD6 : UserControl, IStop
    {
        public BannerAD6()
        {
            InitializeComponent();
        }

        private void BtnShowDetails_Click(object sender, RoutedEventArgs e)
        {
            var result = new TrainingAD2Window();
            result.ShowDialog();
        }

        public bool Stopped
        {
            get
            {
                return BtnShowDetails.IsMouseOver;
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Process.Start on a URL string hands it to the shell, and any exception it throws
                // is swallowed, so a failed launch does nothing.
                System.Diagnostics.Process.Start("http://promo.example/banner");
            }
            catch
            {

            }
        }
    }
}
