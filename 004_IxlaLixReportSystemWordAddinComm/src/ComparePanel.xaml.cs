/*
 * Code-behind for a panel that shows XBRL comparison differences for a Word document. ShowDiffs
 * must be called before any click is handled: it keeps its own document proxy from
 * WordHelper.DuplicateDocProxy, builds the view model from the differences and the
 * content-control-to-fact mappings, and binds it. A left click on a grid row then passes that
 * row's DiffModel to the view model, which selects the matching content control.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static XBRLKernel.XbrlComparer;
using NetOffice.WordApi;
using System.Windows.Interop;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// ComparePanel.xaml 的交互逻辑
    /// </summary>
    public partial class ComparePanel : UserControl
    {
        private ComparePanelViewModel viewModel;

        private Document wordDoc;

        public ComparePanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示差异
        /// </summary>
        public void ShowDiffs(XbrlDifferences diffs,Document wordDoc, List<CCFactMapping> ccIdFactMappings)
        {
            this.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);

            viewModel = new ComparePanelViewModel(diffs, this.wordDoc, ccIdFactMappings);

            this.DataContext = viewModel;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement currElem = sender as FrameworkElement;

            if (currElem!=null)
            {
                // If the clicked element's DataContext is not a DiffModel, the cast gives null,
                // and null is passed on.
                this.viewModel.SelectCorrespondingCC(currElem.DataContext as DiffModel);
            }
        }
    }
}
