/*
 * Code-behind for a user control that shows validation results for an XBRL instance and lets the
 * user jump from a result to the place it refers to in the Word document. The control creates its
 * own view model, makes it the data context, and passes SetData and Release straight through to
 * it. A click on a result row is routed by the type of the row's data to the matching
 * SelectCorrespondingCC overload on the view model. Mouse-wheel input is intercepted to scroll the
 * inner scrollviewer in steps of half the wheel delta instead of the list's default step.
 */
using System;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using XBRLKernel;
using IxlaLix.ReportSystem.Common;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// DataVerificationResult.xaml 的交互逻辑
    /// </summary>
    public partial class DataVerificationResult : UserControl
    {
        private DataVerificationResultViewModel viewModel = null;

        public DataVerificationResult()
        {
            viewModel = new DataVerificationResultViewModel();
            InitializeComponent();
            this.DataContext = viewModel;
            // Handled on the Preview event so this runs while the event tunnels down, before the
            // list's own ScrollViewer can apply its default step.
            this.PreviewMouseWheel += new MouseWheelEventHandler(OnPreviewMouseWheel);
        }

        /// <summary>
        /// ListView的ScrollViewer在滚动一次时，滚动量是具体行高。
        /// 会导致滚动不连贯。
        /// 所以在PreviewMouseWheel里将事件取消
        /// 然后滚动ScrollViewer。每次滚动1/2行高
        /// 形成比较连贯的滚动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var i = scrollviewer;
            if (i == null) return;
            // Half the wheel delta as a positive amount, using integer division; for a standard
            // notch of 120 this is 60. The direction comes from the sign of Delta below.
            var scrollAmount = Math.Abs(e.Delta / 2);

            double newOffset = 0;
            // Clamping to 0 and ScrollableHeight keeps the offset inside the scrollable range. For
            // example, offset 30 with delta 120 moves up to max(0, 30 - 60) = 0.
            if (e.Delta > 0)
            {
                // wheel scroll up 
                newOffset = Math.Max(0, i.VerticalOffset - scrollAmount);

            }
            else
            {   // wheel scroll down 
                newOffset = Math.Min(i.ScrollableHeight, i.VerticalOffset + scrollAmount);
            }
            // At either end the offset does not change, so the event is left unhandled and
            // continues to normal wheel handling.
            if (newOffset != i.VerticalOffset)
            {
                i.ScrollToVerticalOffset(newOffset);
                // Marking it handled stops the list's own scroll, which would otherwise add its
                // full step on top of this one.
                e.Handled = true;
            }
        }

        public void SetData(XbrlInstance instance, ValidationResult validationResult, NetOffice.WordApi.Document wordDoc)
        {
            viewModel.SetData(instance, validationResult, wordDoc);
        }

        public void Release()
        {
            viewModel.Release();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Rows raise this with their data item as DataContext. Senders that are not
            // FrameworkElements, and items of any other type, are ignored.
            FrameworkElement container = sender as FrameworkElement;
            if (container != null)
            {
                // Because `is` also matches derived types, the order of these tests decides which
                // overload receives an item that would match more than one test. For example,
                // CountItemForVipModel is tested before CountItemModel.
                if (container.DataContext is DataVerificationResultViewModel.SummationErrorModel)
                {
                    this.viewModel.SelectCorrespondingCC(container.DataContext as DataVerificationResultViewModel.SummationErrorModel);
                }
                else if (container.DataContext is DataVerificationResultViewModel.EquationErrorModel)
                {
                    this.viewModel.SelectCorrespondingCC(container.DataContext as DataVerificationResultViewModel.EquationErrorModel);
                }
                else if (container.DataContext is DataVerificationResultViewModel.CountItemForVipModel)
                {
                    this.viewModel.SelectCorrespondingCC(container.DataContext as DataVerificationResultViewModel.CountItemForVipModel);
                }
                else if (container.DataContext is DataVerificationResultViewModel.CountItemModel)
                {
                    this.viewModel.SelectCorrespondingCC(container.DataContext as DataVerificationResultViewModel.CountItemModel);
                }
                else if (container.DataContext is DataVerificationResultViewModel.ExistenceErrorModel)
                {
                    this.viewModel.SelectCorrespondingCC(container.DataContext as DataVerificationResultViewModel.ExistenceErrorModel);
                }
                else if (container.DataContext is DataVerificationResultViewModel.StructureErrorModel)
                {
                    this.viewModel.SelectCorrespondingCC(container.DataContext as DataVerificationResultViewModel.StructureErrorModel);
                }
                else if (container.DataContext is DataVerificationResultViewModel.RepeatItemsModel)
                {
                    this.viewModel.SelectCorrespondingCC(container.DataContext as DataVerificationResultViewModel.RepeatItemsModel);
                }
                else if (container.DataContext is DataVerificationResultViewModel.AssertionResultModel)
                {
                    this.viewModel.SelectCorrespondingCC(container.DataContext as DataVerificationResultViewModel.AssertionResultModel);
                }

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Shows the VerifyAlert window modally, so this handler blocks until that window
            // closes.
            VerifyAlert v = new VerifyAlert();
            v.ShowDialog();
        }
    }
}
