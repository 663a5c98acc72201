/*
 * Shows a dialog owned by the main window, with a view model built from the window itself as its
 * data context. Mouse-wheel input is handled at the window level so that the named scroll viewer
 * moves by half the wheel delta per event. The cancel button just closes the dialog.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarteLix
{
    /// <summary>
    /// CompareXbrlWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CompareXbrlWindow : ExtWindow
    {
        private CompareXbrlWindowViewModel viewModel;

        public CompareXbrlWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;

            //不配置html文本框在鼠标上下滚轮时不灵敏
            this.PreviewMouseWheel += OnPreviewMouseWheel;

            viewModel = new CompareXbrlWindowViewModel(this);
            this.DataContext = viewModel;
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer v = scrollviewer;
            if (v == null) return;

            // e.Delta is halved with integer division before Abs, so a typical notch of 120
            // scrolls 60 units either way.
            double delta = Math.Abs(e.Delta / 2);//必须这样，否则一次经常走几行
            double newOffset = 0;
            if (e.Delta > 0)
            {
                newOffset = Math.Max(0, v.VerticalOffset - delta);
            }
            else
            {
                newOffset = Math.Min(v.ScrollableHeight, v.VerticalOffset + delta);
            }

            // The event is marked handled only when the offset really changes, so at the top or
            // bottom it keeps routing.
            if (newOffset != v.VerticalOffset)
            {
                v.ScrollToVerticalOffset(newOffset);
                e.Handled = true;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
