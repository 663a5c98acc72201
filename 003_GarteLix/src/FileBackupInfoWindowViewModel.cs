/*
 * Backs the backup-file dialog with the file's path and backup time, plus a command that opens the
 * stored content in Word. The command sets IsBusy and runs OpenBackup on a task. A continuation
 * then clears IsBusy. OpenBackup copies the content from FileInfoRepository into a temp file and
 * starts Word. It then either opens the file and closes the dialog, or logs the failure and shows
 * a message.
 */
using IxlaLix.ReportSystem.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Log4cb;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace GarteLix
{
    /// <summary>
    /// 备份文件查看窗口的ViewModel
    /// </summary>
    public class FileBackupInfoWindowViewModel : ViewModelBase
    {
        private FileBackupInfoWindow view;
        private FileHistory fileHis;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="view">备份文件查看窗口</param>
        /// <param name="file">备份文件</param>
        public FileBackupInfoWindowViewModel(FileBackupInfoWindow view, FileHistory file)
        {
            this.view = view;
            this.fileHis = file;
            this.FilePath = file.FileFullPath;
            this.LastBackupTime = file.LastAccessTime;
            // The command takes no parameter and has no CanExecute condition.
            OpenBackupCommand = new RelayCommand(OpenBackupAsync);
        }

        /// <summary>
        /// 异步方式打开备份文件
        /// </summary>
        private void OpenBackupAsync()
        {
            this.IsBusy = true;
            var task = Task.Factory.StartNew(OpenBackup);
            // The continuation runs whether OpenBackup finishes or throws, so IsBusy is cleared in
            // both cases.
            task.ContinueWith(OnOpenBackupComplete);
        }

        private void OpenBackup()
        {
            // GetTempFileName creates an empty, uniquely named file that the stored bytes then
            // overwrite.
            var fullPath = Path.GetTempFileName();
            var fileInfoRep = new FileInfoRepository();
            var content = fileInfoRep.GetFileContent(fileHis.ContentId);
            File.WriteAllBytes(fullPath, content);
            NetOffice.WordApi.Application word = null;
            using (var timer = new ProcessTimer(App.LogHelper, "启动Word"))
            {
                word = WordHelper.StartupWord(true);
            }
            if (word != null)
            {
                word.Visible = true;
                // Suppressing alerts keeps Word prompts from stalling this background call.
                word.DisplayAlerts = NetOffice.WordApi.Enums.WdAlertLevel.wdAlertsNone;
                word.Documents.Open(fullPath, false, false, true);
                try
                {
                    // OpenBackup runs off the UI thread, so the window is closed through its
                    // Dispatcher; any failure here or in Activate is swallowed.
                    view.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            view.Close();
                        }));
                    word.Activate();
                }
                catch
                { }
            }
            else
            { 
                // LogHelper may be null, so the failure is logged only when it exists.
                if (App.LogHelper != null)
                    App.LogHelper.LogErrMsg("启动Word失败");
                view.Dispatcher.Invoke(new Action(
                    () =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, "启动Word失败，请确认你是否已经安装4.0版本以上的Word", "提示",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }));
            }
        }

        /// <summary>
        /// 在备份文件打开后做的处理
        /// </summary>
        /// <param name="task"></param>
        private void OnOpenBackupComplete(Task task)
        {
            IsBusy = false;
        }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get; private set; }


        /// <summary>
        /// 备份时间
        /// </summary>
        public DateTime LastBackupTime { get; private set; }


        private bool isBusy;

        /// <summary>
        /// 对话框是否处于忙碌状态
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // Setting the same value is ignored, so no redundant change notification is
                // raised.
                if (isBusy == value)
                    return;
                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }
        /// <summary>
        /// 打开备份命令
        /// </summary>
        public RelayCommand OpenBackupCommand { get; private set; }
    }
}
