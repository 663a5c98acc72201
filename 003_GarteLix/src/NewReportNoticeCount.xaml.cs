/*
 * Shows a small always-on-top badge window, kept out of the taskbar, with the number of waiting
 * notices; it stays hidden until its Count is set above zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace GarteLix
{
    /// <summary>
    /// NewReportNoticeCount.xaml 的交互逻辑
    /// </summary>
    public partial class NewReportNoticeCount : Window
    {
        private int thisCount = 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NewReportNoticeCount()
        {
            this.InitializeComponent();
            this.ShowInTaskbar = false;
            this.Topmost = true;
            WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            Left = SystemParameters.WorkArea.Width - this.Width - 20;
            // The badge sits 20 units from the right edge and 274 (88 * 3 + 10) above the work
            // area's bottom; with a work area 1040 high, Top is 766.
            Top = SystemParameters.WorkArea.Height - 88 * 3 - 10;
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return thisCount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Callers drive the badge only through this setter: a positive value writes
                // "<n>条未读" and shows the window, while zero or less only hides it and leaves the
                // old text in place.
                thisCount = value;

                if (thisCount > 0)
                {
                    this.tb_Number.Text = value.ToString() + "条未读";
                    this.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }
    }
}
