/*
 * Dialog owned by the main window that shows one backup's details. Given a FileHistory, it binds a
 * FileBackupInfoWindowViewModel that also holds this window.
 */
using IxlaLix.ReportSystem.Common;
using Log4cb;
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// FileBackupInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FileBackupInfoWindow : ExtWindow
    {
        private FileBackupInfoWindowViewModel viewModel;

        /// <summary>
        /// 初始化
        /// </summary>
        public FileBackupInfoWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }


        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="file">备份文件</param>
        public FileBackupInfoWindow(FileHistory file)
            : this()
        {
            InitializeComponent();
            // The view model gets this window so its background open can close it after Word
            // starts.
            viewModel = new FileBackupInfoWindowViewModel(this, file);
            this.DataContext = viewModel;
        }
    }
}
