/*
 * Makes the mouse wheel move this control's outer ScrollViewer even while the pointer is inside an
 * Expander, by scrolling it during the tunneling PreviewMouseWheel event. It binds to the single
 * shared temporary-template view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    /// <summary>
    /// TempReportTemplateList.xaml 的交互逻辑
    /// </summary>
    public partial class TempReportTemplateList : UserControl
    {
        public TempReportTemplateList()
        {
            InitializeComponent();
            DataContext = TempReportTemplateListPageViewModel.GetInstance();
            // 当鼠标位于 Expander 内部滚动时，外部的滚动条不滚动的问题
            this.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer sv = this.scrollviewer;
            if (sv == null)
            {
                return;
            }


            // Integer half of the delta: a notch of 120 moves 60 units, clamped to the range from
            // 0 to ScrollableHeight.
            double offset = Math.Abs(e.Delta / 2);
            double dst = 0;

            if (e.Delta > 0)
            {
                dst = Math.Max(0, sv.VerticalOffset - offset);
            }
            else
            {
                dst = Math.Min(sv.ScrollableHeight, sv.VerticalOffset + offset);
            }

            // The event is marked handled only when the offset actually moves, so scrolling past
            // an edge still reaches inner controls.
            if (dst != sv.VerticalOffset)
            {
                sv.ScrollToVerticalOffset(dst);
                e.Handled = true;
            }
        }
    }
}
