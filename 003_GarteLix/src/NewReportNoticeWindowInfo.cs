/*
 * Pairs one notice popup with its stack position and colour slot. Setting NPNW closes any popup
 * already held. Setting Index moves the held popup to that place in the stack. Setting Color
 * paints the popup's root grid, so NPNW has to be assigned before Color, because that setter reads
 * the popup without a null check.
 */
using System.Windows.Media;
using System.Runtime.CompilerServices;

namespace GarteLix
{
    /// <summary>
    /// 弹出公告窗口信息
    /// </summary>
    public class NewReportNoticeWindowInfo
    {
        private int thisIndex = 0;
        private int thisColor = 0;
        private NewReportNoticeWindow thisNPNW = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NewReportNoticeWindowInfo()
        {
        }

        public int Index
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.thisIndex;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Each index step lifts the popup 44 units (88 / 2 in integer math) above a base
                // 10 units over the work area's bottom; with a height of 1040, index 2 gives Top
                // 942. Nothing moves while no popup is held.
                this.thisIndex = value;

                if (thisNPNW != null)
                {
                    thisNPNW.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    thisNPNW.Left = System.Windows.SystemParameters.WorkArea.Width - thisNPNW.Width - 20;
                    thisNPNW.Top = System.Windows.SystemParameters.WorkArea.Height - 88 / 2 * value - 10;
                }
            }
        }

        public int Color
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.thisColor;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.thisColor = value;
                // Slots 1 to 5 map to five fixed colours; 0 or any other value leaves opaque
                // black.
                SolidColorBrush thisBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0));
                switch (value)
                {
                    case 1:
                        thisBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 95, 65, 75));
                        break;
                    case 2:
                        thisBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 102, 68, 154));
                        break;
                    case 3:
                        thisBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 236, 105, 1));
                        break;
                    case 4:
                        thisBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 129, 174, 69));
                        break;
                    case 5:
                        thisBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 238, 131, 125));
                        break;
                }

                thisNPNW.Grid_Parent.Background = thisBrush;
            }
        }

        public NewReportNoticeWindow NPNW
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.thisNPNW;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The previous popup is closed before the new one is stored, and errors from that
                // close are ignored; assigning the same window again would therefore close it.
                if (thisNPNW != null)
                {
                    try { thisNPNW.Close(); }
                    catch { }
                }

                this.thisNPNW = value;
            }
        }
    }
}
