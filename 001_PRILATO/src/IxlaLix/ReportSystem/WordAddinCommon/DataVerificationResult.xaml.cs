/*
 * A WPF user control that shows data-verification results through one view model, which is created
 * in the constructor and set as the DataContext. SetData and Release pass straight through to that
 * view model. A preview mouse-wheel handler scrolls the named scrollviewer directly with a halved
 * step. A left-click handler checks the clicked element's DataContext type and hands it to the
 * matching SelectCorrespondingCC overload of the view model.
 */
using System;
using System.Linq;
using NetOffice.WordApi;
using XBRLKernel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// DataVerificationResult.xaml 的交互逻辑
    /// </summary>
    public partial class DataVerificationResult : UserControl
    {
        /// <summary>
        /// The control's one view model; data loading, release and click selection all go through
        /// this instance.
        /// </summary>
        private DataVerificationResultViewModel viewModel;

        // 去掉鼠标滚轮会串台的问题
        public DataVerificationResult()
        {
            // The view model is built first so it can be assigned as DataContext once
            // InitializeComponent has created the XAML elements.
            viewModel = new DataVerificationResultViewModel();
            InitializeComponent();
            this.DataContext = viewModel;
            //为WheelPanel加PreviewPreviewMouseWheel。
            //直接给信息列表（WheelPanel）添加MouseWheel处理鼠标滚轮（原有代码）的方式，在GroupBox间
            //滚轮滚动时，位置部分列表会有问题。改用PreviewMouseWheel代替MouseWheel事件注册，可以解决此问题
            this.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        //在此解决错乱问题
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer sv = this.scrollviewer;
            if (null == sv) return;

            // The integer division runs before Math.Abs, so an odd delta loses its remainder: a
            // Delta of 120 gives a step of 60, and a Delta of -121 gives -60 and then 60.
            double delta = Math.Abs(e.Delta / 2);
            double offset = 0;
            if (e.Delta > 0)
            {
                //e.Delta > 0就表示滚轮向上滚，这时修改滚动条位置运动方向为向上运动，防止e.Delta过大时滚动条向上滚动过快
                //当e.Delta<0就表示滚轮向下滚，这时修改滚动条位置运动方向为向下运动，防止e.Delta过大时滚动条向下滚动过快。
                offset = Math.Max(0, sv.VerticalOffset - delta);
            }
            else
            {
                // The offset is clamped to ScrollableHeight: at offset 950 with height 1000 and a
                // step of 60, it stops at 1000 rather than 1010.
                offset = Math.Min(sv.ScrollableHeight, sv.VerticalOffset + delta);
            }

            // The event is marked handled only when the position actually moves, so at either end
            // of the list it is left unhandled for normal wheel routing.
            if (offset != sv.VerticalOffset)
            {
                sv.ScrollToVerticalOffset(offset);
                e.Handled = true;
            }
        }

        internal void SetData(XbrlInstance instance, ValidationResult validationResult, Document wordDoc)
        {
            this.viewModel.SetData(instance, validationResult, wordDoc);
        }

        public void Release()
        {
            this.viewModel.Release();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Elements whose DataContext is none of the listed model types are ignored. Each
            // branch casts to the matched type, so the overload for that model is chosen at
            // compile time.
            FrameworkElement sender_FE = sender as FrameworkElement;

            if (null != sender_FE)
            {
                //选中对应的CC
                if (sender_FE.DataContext is DataVerificationResultViewModel.SummationErrorModel)
                    viewModel.SelectCorrespondingCC(sender_FE.DataContext as DataVerificationResultViewModel.SummationErrorModel);
                else if (sender_FE.DataContext is DataVerificationResultViewModel.EquationErrorModel)
                    viewModel.SelectCorrespondingCC(sender_FE.DataContext as DataVerificationResultViewModel.EquationErrorModel);
                else if (sender_FE.DataContext is DataVerificationResultViewModel.CountItemForVipModel)
                    viewModel.SelectCorrespondingCC(sender_FE.DataContext as DataVerificationResultViewModel.CountItemForVipModel);
                else if (sender_FE.DataContext is DataVerificationResultViewModel.CountItemModel)
                    viewModel.SelectCorrespondingCC(sender_FE.DataContext as DataVerificationResultViewModel.CountItemModel);
                else if (sender_FE.DataContext is DataVerificationResultViewModel.ExistenceErrorModel)
                    viewModel.SelectCorrespondingCC(sender_FE.DataContext as DataVerificationResultViewModel.ExistenceErrorModel);
                else if (sender_FE.DataContext is DataVerificationResultViewModel.StructureErrorModel)
                    viewModel.SelectCorrespondingCC(sender_FE.DataContext as DataVerificationResultViewModel.StructureErrorModel);
                else if (sender_FE.DataContext is DataVerificationResultViewModel.RepeatItemsModel)
                    viewModel.SelectCorrespondingCC(sender_FE.DataContext as DataVerificationResultViewModel.RepeatItemsModel);
                else if (sender_FE.DataContext is DataVerificationResultViewModel.AssertionResultModel)
                    viewModel.SelectCorrespondingCC(sender_FE.DataContext as DataVerificationResultViewModel.AssertionResultModel);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
