/*
 * Shows the comment list of a Word document in a WPF user control bound to a
 * CommentsPanelViewModel. ShowComments must run first: it keeps a duplicated document proxy,
 * builds the view model from it and makes it the DataContext, which the other methods and event
 * handlers then rely on. AddNewComment asks the view model for a new comment and moves keyboard
 * focus into that comment's text box by walking the generated item's visual tree. Mouse handlers
 * in the item template switch a comment into editing, navigate the document to it, or reactivate
 * the document area, and Release disposes the held proxy.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public partial class CommentsPanel : UserControl
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CommentsPanel()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(CommentsPanel_Loaded);
        }

        /// <summary>
        /// The panel owns this proxy: it is disposed when ShowComments replaces it and in Release.
        /// </summary>
        NetOffice.WordApi.Document wordDoc = null;
        CommentsPanelViewModel viewModel;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void CommentsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            //获取输入焦点，不然上下按键不灵敏，同时可以逐个输入可以选中batchItem
            listBox.Focus();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowComments(NetOffice.WordApi.Document wordDoc)
        {
            // The previous proxy is disposed before a new one is stored, so repeated calls leave
            // only one proxy held here.
            if (this.wordDoc != null)
            {
                this.wordDoc.Dispose();
            }
            this.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);
            viewModel = new CommentsPanelViewModel(this.wordDoc);
            this.DataContext = viewModel;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddNewComment()
        {
            // UpdateLayout forces the ListBox to generate the container for the just-added model;
            // without it ContainerFromItem can return null and no text box would get focus.
            var model = viewModel.AddNewComment();
            listBox.UpdateLayout();
            ListBoxItem item = listBox.ItemContainerGenerator.ContainerFromItem(model) as ListBoxItem;
            ContentPresenter presenter = GetChildOfType<ContentPresenter>(item);

            if (presenter == null)
                return;

            // The text box lives inside the item's DataTemplate, so it is looked up by name
            // through the template against the presenter that applied it; the template must
            // contain an element named "textBox".
            DataTemplate template = presenter.ContentTemplate;
            TextBox box = (TextBox)template.FindName("textBox", presenter);
            box.Focus();
        }
        /// <summary>
        /// Depth-first search: each child is tested, then its own subtree, before the next sibling,
        /// so the first match in that order is returned; null input or no match returns null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Release()
        {
            if (wordDoc != null)
            {
                // Errors from disposing the proxy are swallowed, so Release does not throw from
                // here.
                try
                {
                    wordDoc.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// 进入编辑/或者按了esc后离开编辑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void TextBox_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement elem = sender as FrameworkElement;
            var model = elem.DataContext as CommentModel;
            if (model != null)
            {
                // Mouse capture starting sets IsEditing to true, and capture ending sets it back
                // to false.
                model.IsEditing = (bool)e.NewValue;
                if (model.IsEditing)
                {
                    // While the comment is selected and navigated to, the view model's
                    // Comment_PropertyChanged handler is detached so the change to Selected does
                    // not reach it, then it is attached again.
                    model.PropertyChanged -= viewModel.Comment_PropertyChanged;
                    model.Selected = true;
                    viewModel.Navigate(model);
                    model.PropertyChanged += viewModel.Comment_PropertyChanged;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement elem = sender as FrameworkElement;
            var model = elem.DataContext as CommentModel;
            if (model != null)
            {
                // Only comments that are not being edited are navigated to here; an editing
                // comment was already navigated to when its text box captured the mouse.
                if (!model.IsEditing)
                {
                    viewModel.Navigate(model);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RootGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the root grid call the view model's ActivateDocArea.
            viewModel.ActivateDocArea();
        }
    }
}
