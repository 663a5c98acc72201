/*
 * Shows one settings window as a modal dialog owned by the main window. A static field tracks the
 * open window and is cleared when it closes. A second request while it is open brings the existing
 * window forward instead of opening another.
 */
using PRILATO.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace SupervisionAssistant
{
    /// <summary>
    /// AppSettings.xaml 的交互逻辑
    /// </summary>
    public partial class AppSettings: GarteLix.ExtWindow
    {
        static AppSettings Instance;
        public AppSettings()
        {
            InitializeComponent();
            DataContext = new AppSettingsViewModel(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Clearing the field lets the next ShowInstance build a fresh window rather than reuse
            // a closed one.
            Instance = null;
            base.OnClosed(e);
        }
        public static void ShowInstance()
        {
            if (Instance == null)
            {
                // Instance is assigned before ShowDialog blocks, so any call made while the dialog
                // is open takes the else branch.
                Instance = new AppSettings();
                Instance.Owner = Application.Current.MainWindow;
                Instance.ShowDialog();
            }
            else
            {
                // Calling SetTopmost and then SetNoTopmost on the native handle brings the window
                // to the front without leaving it pinned on top.
                var handle = ((HwndSource)PresentationSource.FromVisual(Instance)).Handle;
                WinAPI.SetTopmost(handle);
                WinAPI.SetNoTopmost(handle);
            }
        }
    }
}
