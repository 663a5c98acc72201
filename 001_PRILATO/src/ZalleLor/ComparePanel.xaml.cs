/*
 * WPF control shown in the comparison task pane. ShowDiffs wraps the differences, a document proxy
 * and the content-control mappings in a ComparePanelViewModel and sets it as the DataContext.
 * Clicking a row's grid asks that view model to select the content control for the row's
 * DiffModel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using NetOffice.WordApi;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi.Enums;
using PRILATO.Common.Utils;
using XBRLKernel.XbrlComparer;
using System.Runtime.CompilerServices;
using IxlaLix.ReportSystem.WordAddinCommon;

namespace ZalleLor
{
    /// <summary>
    /// ComparePanel.xaml 的交互逻辑
    /// </summary>
    public partial class ComparePanel : UserControl
    {
        private ComparePanelViewModel viewModel;
        private Document wordDoc;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ComparePanel()
        {
            InitializeComponent();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowDiffs(XbrlDifferences diffs, Document wordDoc, List<CCFactMapping> ccIdFactMappings)
        {
            // Keeps its own proxy from WordHelper.DuplicateDocProxy and passes that proxy, not the
            // caller's, to the view model.
            this.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);
            viewModel = new ComparePanelViewModel(diffs, this.wordDoc, ccIdFactMappings);
            this.DataContext = viewModel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            // Nothing happens when the sender is not a FrameworkElement. A DataContext that is not
            // a DiffModel reaches the view model as null.
            if (fe != null)
            {
                viewModel.SelectCorrespondingCC(fe.DataContext as DiffModel);
            }
        }
    }
}
