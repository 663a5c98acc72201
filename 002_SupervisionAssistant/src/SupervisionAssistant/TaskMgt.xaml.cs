/*
 * Hosts the task management view: it creates a TaskMgtViewModel with this control, makes it the
 * DataContext, and calls its ListenWinMsg once the control raises Loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace SupervisionAssistant
{
    /// <summary>
    /// TaskMgt.xaml 的交互逻辑
    /// </summary>
    public partial class TaskMgt : UserControl
    {
        private TaskMgtViewModel viewModel;

        public TaskMgt()
        {
            InitializeComponent();
            viewModel = new TaskMgtViewModel(this);
            this.DataContext = viewModel;
            this.Loaded += TaskMgt_Loaded;
        }

        private void TaskMgt_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel.ListenWinMsg();
        }
    }
}
