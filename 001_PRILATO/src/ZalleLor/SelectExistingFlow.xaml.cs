/*
 * Dialog that lets the user choose one existing flow from a list, or choose to start a new one.
 * Each QueryFlowsResponseItem is wrapped in a FlowItemModel whose Selected changes are watched.
 * Selecting an item clears every other item and the new-flow checkbox, and checking that box
 * clears all items, so at most one choice is ever active. The updatingSelection flag keeps these
 * cascaded changes from re-entering the handler. On OK the choice is exposed through
 * SelectedExistingFlowId, which is null for a new flow, and DialogResult is set to true.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;
using System.ComponentModel;

namespace ZalleLor
{
    /// <summary>
    /// SelectExistingFlow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectExistingFlow : Window
    {
        public SelectExistingFlow()
        {
            InitializeComponent();
        }

        public SelectExistingFlow(List<QueryFlowsResponseItem> flowItems)
            : this()
        {
            // A null list leaves items empty, so only the new-flow checkbox can satisfy OK.
            if (flowItems != null)
            {
                items = flowItems.Select(f => new FlowItemModel(f)).ToList();
                dg.ItemsSource = items;
                // The grid and this handler share the same wrapper instances, so a tick in the
                // grid reaches Im_PropertyChanged.
                foreach(var i in items)
                    i.PropertyChanged += Im_PropertyChanged;
            }
        }

        private List<FlowItemModel> items = new List<FlowItemModel>();
        /// <summary>
        /// Set while this code itself clears selections, so the resulting change notifications are
        /// ignored.
        /// </summary>
        bool updatingSelection = false;
        void Im_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (updatingSelection)
                return;
            if (e.PropertyName == "Selected")
            {
                FlowItemModel item = sender as FlowItemModel;
                // Only a change to true cascades; unticking an item leaves the others and the
                // checkbox alone, so having nothing chosen is possible.
                if (item.Selected)
                {
                    updatingSelection = true;
                    foreach (var i in items)
                    {
                        if (i != item)
                            i.Selected = false;
                    }
                    this.chbxNewFlow.IsChecked = false;
                    updatingSelection = false;
                }
            }
        }

        private void chbxNewFlow_Checked(object sender, RoutedEventArgs e)
        {
            updatingSelection = true;
            foreach (var i in items)
            {
                i.Selected = false;
            }
            updatingSelection = false;
        }

        private void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            // The row comes from the hyperlink's DataContext; any exception from starting the URL
            // is swallowed, so a bad link does nothing.
            FlowItemModel item = ((System.Windows.Documents.Hyperlink)e.OriginalSource).DataContext as FlowItemModel;
            try
            {
                Process.Start(item.Url);
            }
            catch
            {
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // With nothing chosen, OK is ignored and the dialog stays open.
            if (!items.Any(i => i.Selected) && chbxNewFlow.IsChecked != true)
                return;

            // The checkbox takes precedence; otherwise First cannot fail, because the guard above
            // proved an item is selected. For example, with the item whose id is "a" ticked and
            // the box clear, the result is "a".
            if (chbxNewFlow.IsChecked == true)
                SelectedExistingFlowId = null;
            else 
                SelectedExistingFlowId = items.First(i => i.Selected).Id;
            DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Also null when the dialog is cancelled, so callers must check DialogResult to tell
        /// cancel apart from a new flow.
        /// </summary>
        public string SelectedExistingFlowId { get; private set; }

        /// <summary>
        /// Read-only view over one response item plus a selection flag that the grid binds to.
        /// </summary>
        public class FlowItemModel : ObservableObject
        {
            public FlowItemModel(QueryFlowsResponseItem item)
            {
                this.item = item;
            }

            private QueryFlowsResponseItem item;
            private bool selected;
            public bool Selected 
            {
                get
                {
                    return selected;
                }
                set
                {
                    // Raises a notification only on a real change, so assigning the same value
                    // triggers no cascade.
                    if (selected == value)
                        return;
                    selected = value;
                    RaisePropertyChanged(() => Selected);
                }
            }

            public string Id
            {
                get
                {
                    return item.id;
                }
            }

            public string Title
            {
                get
                {
                    return item.reportTitle;
                }
            }
            public int ReportCount
            {
                get
                {
                    return item.reportCount;
                }
            }

            public string Stage
            {
                get
                {
                    return item.Stage;
                }
            }

            public string Operation
            {
                get
                {
                    return item.Operation;
                }
            }

            public string Url
            {
                get
                {
                    return item.Url;
                }
            }

            /// <summary>
            /// Builds a new brush on each read: red when Operation equals that exact text, green
            /// for any other value, including null.
            /// </summary>
            public SolidColorBrush OpForeground
            {
                get
                {
                    if (Operation == "退回")
                        return new SolidColorBrush(Colors.Red);
                    else
                        return new SolidColorBrush(Colors.Green);
                }
            }
        }
    }
}
