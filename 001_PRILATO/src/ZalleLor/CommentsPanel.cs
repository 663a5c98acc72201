/*
 * Task pane control that lists one document's comments through a CommentsPanelViewModel and links
 * clicks in the list to the document. ShowComments must run before the other actions, since it
 * creates the view model they use. AddNewComment adds a comment through that model and moves focus
 * into the new item's text box, while the mouse handlers mark comments as edited and navigate to
 * them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using PRILATO.Common.WordAddin;

namespace ZalleLor
{
    public partial class CommentsPanel : UserControl
    {
        /// <summary>
        /// Owned proxy, disposed when ShowComments replaces it or when Release runs.
        /// </summary>
        NetOffice.WordApi.Document wordDoc;
        CommentsPanelViewModel viewModel;

        public CommentsPanel()
        {            
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(CommentsPanel_Loaded);
        }

        void CommentsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            listBox.Focus();
        }

        public void ShowComments(NetOffice.WordApi.Document wordDoc)
        {
            // Releases the previous document's proxy before taking the new one.
            if (this.wordDoc != null)
            {
                this.wordDoc.Dispose();
            }

            this.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);            
            viewModel = new CommentsPanelViewModel(this.wordDoc);            
            this.DataContext = viewModel;
        }

        public void AddNewComment()
        {
            CommentModel comment = viewModel.AddNewComment();

            // 查找列表项中的TextBox实例，设为焦点
            listBox.UpdateLayout();
            // The UpdateLayout call above forces containers to be generated, so this lookup can
            // find the new item; if it finds none, GetChildOfType gets null and the method
            // returns.
            ListBoxItem lbi = listBox.ItemContainerGenerator.ContainerFromItem(comment) as ListBoxItem;
            ContentPresenter cp = GetChildOfType<ContentPresenter>(lbi);
            if (cp == null) return;
            DataTemplate dt = cp.ContentTemplate;

            // The text box sits inside the item's data template, so it is found by name through
            // that template and its presenter.
            TextBox txt = (TextBox)dt.FindName("txtComment", cp);
            txt.Focus();
        }

        /// <summary>
        /// Depth-first search that tests each child before its own children, returning the first
        /// match in that order; null input or no match gives null.
        /// </summary>
        public static T GetChildOfType<T>(DependencyObject depObj)
           where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        public void Release()
        {
            if (wordDoc != null)
            {
                try
                {
                    wordDoc.Dispose();
                }
                catch { }
            }
        }

        private void TextBox_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
             FrameworkElement fe = sender as FrameworkElement;
            CommentModel cm = fe.DataContext as CommentModel;
            if (cm != null)
            {
                // Mouse capture on the text box marks the comment as being edited, and losing
                // capture ends editing.
                cm.IsEditing = (bool)e.NewValue;

                // TextBox获得焦点，选中批注文档区域的内容
                if (cm.IsEditing == true)
                {
                    // The view model's handler is detached while Selected is set, so that change
                    // does not reach it, and is attached again after navigating.
                    cm.PropertyChanged -= viewModel.Comment_PropertyChanged;
                    cm.Selected = true;
                    viewModel.Navigate(cm);
                    cm.PropertyChanged += viewModel.Comment_PropertyChanged;
                }
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            CommentModel cm = fe.DataContext as CommentModel;
            // While a comment is being edited, clicking its item does not navigate.
            if (cm != null)
            {
                // 处于编辑状态下，点击列表项，不处理
                if (cm.IsEditing == false)
                    viewModel.Navigate(cm);
            }
        }

        private void RootGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.ActivateDocArea();
        }
    }
}
