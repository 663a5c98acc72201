using System;
using System.Windows;
using System.Windows.Interop;
using PRILATO.Common.Utils;

namespace SupervisionAssistant
{
    /// <summary>
    /// The main window: the task list, the settings, and the periodic forced version check. Its
    /// handle is kept in a file, so that a second launch can hand its start arguments to it.
    /// </summary>
    public partial class MainWindow : GarteLix.ExtWindow
    {
        private readonly CheckVersionTimer checkVersionTimer = new CheckVersionTimer();

        public MainWindow()
        {
            InitializeComponent();
            SourceInitialized += MainWindow_SourceInitialized;
            checkVersionTimer.StartTimer();
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            ApplicationHelper.SaveMainWindowHandle(new WindowInteropHelper(this).Handle);
        }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.ShowInstance();
        }
    }
}
