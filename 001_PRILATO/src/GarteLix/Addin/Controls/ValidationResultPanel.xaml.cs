/*
 * Code-behind for a WPF panel that lists validation results and lets the user jump from a result
 * row to the matching place in the Word document. The constructor creates a
 * DataVerificationResultViewModel bound as DataContext, and ShowValidationResult and Release pass
 * straight through to it. A preview mouse-wheel handler scrolls the inner scroll viewer itself. A
 * row click finds the row model type behind the clicked element and asks it to select its element
 * in the document, with SelectionChangeHandler.TurnOff raised for the duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NetOffice.WordApi;
using static GarteLix.Addin.RibbonHandlers.ExportReport;
using static GarteLix.Addin.RibbonHandlers.XbrlValidation;
using XBRLKernel;
using GalaSoft.MvvmLight.Threading;
using System.Windows.Threading;
using static GarteLix.Addin.SelectionChangeHandler;
using ValidationResult = GarteLix.Addin.RibbonHandlers.XbrlValidation.ValidationResult;

namespace GarteLix.Addin.Controls
{
    public partial class ValidationResultPanel : UserControl
    {
        /// <summary>
        /// Created once in the constructor and shared by the data binding and the pass-through
        /// methods, so it is never null after construction.
        /// </summary>
        DataVerificationResultViewModel viewModel;

        public ValidationResultPanel()
        {
            InitializeComponent();            
            // The view model receives this panel, so it is built after InitializeComponent has
            // created the named XAML elements.
            viewModel = new DataVerificationResultViewModel(this);
            this.DataContext = viewModel;
            this.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        private void OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // The scrollviewer element comes from the XAML; if it is absent the wheel event is
            // left untouched for default handling.
            var scrollViewer = scrollviewer;
            if (scrollViewer == null)
            {
                return;
            }

            // e.Delta / 2 is integer division before the conversion to double, so a usual notch of
            // 120 scrolls 60 units; for example Delta -120 at offset 100 gives
            // Min(ScrollableHeight, 160).
            double scrollAmount = Math.Abs(e.Delta / 2);
            double newOffset = 0;

            if (e.Delta > 0)
            {
                // Wheel up moves toward the top and is clamped at zero so the offset never goes
                // negative.
                newOffset = Math.Max(0, scrollViewer.VerticalOffset - scrollAmount);
            }
            else
            {
                newOffset = Math.Min(scrollViewer.ScrollableHeight, scrollViewer.VerticalOffset + scrollAmount);
            }

            // 仅当偏移量有变化时才进行滚动和事件标记
            if (newOffset != scrollViewer.VerticalOffset)
            {
                // Marking the event handled only when the view actually moved leaves it unhandled
                // at the top or bottom edge, so other handlers still receive it.
                scrollViewer.ScrollToVerticalOffset(newOffset);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Word document, instance, fact mapping and result are forwarded as-is; all display state
        /// lives in the view model.
        /// </summary>
        internal void ShowValidationResult(ValidationResult validationResult, XbrlInstance xbrlInstance, List<FactDocMappingInfo> factMap, Document wordDoc)
        {
            viewModel.ShowValidationResult(validationResult, xbrlInstance, factMap, wordDoc);
          
        }

        /// <summary>
        /// 单击表格行则文档选中错误元素
        /// </summary>       
        /// <param name="sender"></param>       
        /// <param name="e"></param>        
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement sendFrameworkElement = sender as FrameworkElement;
            if (sendFrameworkElement != null)
            {
                // The flag is raised before any row model moves the Word selection and is cleared
                // in the finally block, so it is reset after every early return and also when a
                // selection call throws.
                SelectionChangeHandler.TurnOff = true;
                try
                {
                    // The type checks run in this order and stop at the first match; a row whose
                    // DataContext matches none of these types does nothing.
                    var summationItem = sendFrameworkElement.DataContext as DataVerificationResultViewModel.SummationErrorModel;
                    if (summationItem != null)
                    {
                        summationItem.SelectNext();
                        return;
                    }
                    var countItem = sendFrameworkElement.DataContext as DataVerificationResultViewModel.CountItemModel;
                    if (countItem != null)
                    {
                        countItem.SelectNext();
                        return;
                    }

                    var equationErrorInfoItem = sendFrameworkElement.DataContext as DataVerificationResultViewModel.EquationErrorModel;
                    if (equationErrorInfoItem != null)
                    {
                        equationErrorInfoItem.SelectNext();
                        return;
                    }
                    var countItemForVip = sendFrameworkElement.DataContext as DataVerificationResultViewModel.CountItemForVipModel;
                    if (countItemForVip != null)
                    {
                        countItemForVip.SelectNext();
                        return;
                    }
                    var existenceError = sendFrameworkElement.DataContext as DataVerificationResultViewModel.ExistenceErrorModel;
                    if (existenceError != null)
                    {
                        existenceError.SelectNext();
                        return;
                    }
                    var structureError = sendFrameworkElement.DataContext as DataVerificationResultViewModel.StructureErrorModel;
                    if (structureError != null)
                    {
                        structureError.SelectNext();
                        return;
                    }
                    var repeatItemsError = sendFrameworkElement.DataContext as DataVerificationResultViewModel.RepeatItemsModel;
                    if (repeatItemsError != null)
                    {
                        repeatItemsError.SelectNext();
                        return;
                    }

                    var assertionItem = sendFrameworkElement.DataContext as DataVerificationResultViewModel.AssertionResultModel;
                    if (assertionItem != null)
                    {
                        assertionItem.SelectNext();
                        return;
                    }
                    var inputErrorItem = sendFrameworkElement.DataContext as DataVerificationResultViewModel.InputErrorModel;
                    if (inputErrorItem != null)
                    {
                        // Unlike the other row models, input errors are handled through Select
                        // rather than SelectNext.
                        inputErrorItem.Select();
                        return;
                    }

                }
                finally
                {
                    SelectionChangeHandler.TurnOff = false;
                }

            }
        }

        /// <summary>
        /// 报错之前调用，关掉正文不必要的句柄
        /// </summary>
        public void Release()
        {
            // Forwards to the view model, which owns the document-related state built by
            // ShowValidationResult.
            viewModel.Release();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
