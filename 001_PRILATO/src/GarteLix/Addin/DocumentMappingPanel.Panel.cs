using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NetOffice.WordApi;

namespace GarteLix.Addin
{
    /// <summary>
    /// The document-structure pane (DocumentMappingPanel.xaml): the tree of headings, sections and
    /// tuples of DocumentMappingPanelViewModel. Choosing a node moves Word's cursor there.
    /// </summary>
    public partial class DocumentMappingPanel : UserControl
    {
        private readonly DocumentMappingPanelViewModel viewModel;

        public DocumentMappingPanel()
        {
            InitializeComponent();
            viewModel = new DocumentMappingPanelViewModel(this);
            DataContext = viewModel;
        }

        public void Refresh(Document wordDoc) => viewModel.Refresh(wordDoc);

        public void Dispose() => viewModel.Dispose();

        /// <summary>Expands or collapses every node of the tree.</summary>
        public void ExpandAll(bool expand) => SetExpanded(viewModel.Headers, expand);

        private static void SetExpanded(IEnumerable<HeaderModel> headers, bool expand)
        {
            if (headers == null) return;
            foreach (HeaderModel h in headers)
            {
                h.IsExpanded = expand;
                SetExpanded(h.SubHeaders, expand);
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is HeaderModel header) viewModel.Navigate(header);
        }
    }
}
