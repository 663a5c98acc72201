/*
 * Shows a modal list of running WINWORD processes and lets the user close or kill them all. Start
 * opens the dialog only when at least one such process exists. It first starts a background thread
 * that polls every two seconds. That thread removes exited processes from the grid's collection
 * and closes the window once the collection is empty. Closing the window sets stopEvent, which
 * ends the polling loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    public partial class RunningWordProcesses : ExtWindow
    {

        /// <summary>
        /// Holds the most recently opened dialog.
        /// </summary>
        private static RunningWordProcesses win;
        private Thread checkProcessThread;
        /// <summary>
        /// Manual-reset, so once set in OnClosed every later wait in the polling loop returns at
        /// once.
        /// </summary>
        private ManualResetEvent stopEvent;

        #region Constructors

        public RunningWordProcesses()
        {
            stopEvent = new ManualResetEvent(false);
            InitializeComponent();
        }

        #endregion Constructors

        #region Public Methods

        public static void Start()
        {
            var processes = Process.GetProcessesByName("WINWORD");
            if (processes.Length > 0)
            {
                win = new RunningWordProcesses();
                var col = new ObservableCollection<Process>(processes);
                win.DG.ItemsSource = col;
                // The thread must start before ShowDialog, because ShowDialog blocks until the
                // window closes.
                win.StartThreadToCheckProcesses();
                win.ShowDialog();
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void btn_CloseAll_Click(object sender, RoutedEventArgs e)
        {
            var col = this.DG.ItemsSource as ObservableCollection<Process>;
            if (col == null) return;
            bool flag = false;
            foreach (var item in col)
            {
                try
                {
                    // Processes with a main window are asked to close, which may let Word prompt
                    // to save, and the rest are killed. Entries leave the list only when the
                    // polling thread sees them exit.
                    if (item.MainWindowHandle.ToInt64() > 0)
                    {
                        item.CloseMainWindow();
                    }
                    else
                    {
                        item.Kill();
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one process is logged without stopping the loop, and one
                    // message is shown after all have been tried.
                    flag = true;
                    App.LogHelper.LogErrMsg(ex, "关闭WORD失败！");
                }
            }
            if (flag)
            {
                MessageBox.Show("有些WORD文档无法退出，请手动处理！");
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            this.stopEvent.Set();
            base.OnClosed(e);
        }

        private void StartThreadToCheckProcesses()
        {
            this.checkProcessThread = new Thread(CheckProcesses);
            this.checkProcessThread.Name = "RunningWordProcessCheckThread";
            this.checkProcessThread.Start();
        }

        private void CheckProcesses()
        {
            while (true)
            {
                // WaitOne returns true when stopEvent is signalled and the thread exits. It
                // returns false after a 2000 ms timeout, which triggers one poll.
                bool ret = this.stopEvent.WaitOne(2000);
                if (ret) return;
                // ItemsSource belongs to a UI-thread control, so it is read through the
                // Dispatcher.
                var processes = this.Dispatcher.Invoke(new Func<object>(() => this.DG.ItemsSource)) as ObservableCollection<Process>;
                if (processes != null)
                {
                    var processesToRemove = new List<Process>();
                    foreach (Process item in processes)
                    {
                        try
                        {
                            // If HasExited throws, the exception is swallowed and that entry
                            // simply stays in the list.
                            if (item.HasExited)
                            {
                                processesToRemove.Add(item);
                            }
                        }
                        catch { }
                    }
                    if (processesToRemove.Count > 0)
                    {
                        // The collection is bound to the grid, so removals happen on the UI
                        // thread.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (var item in processesToRemove)
                            {
                                processes.Remove(item);
                            }
                            if (processes.Count == 0)
                            {
                                // Close triggers OnClosed, which sets stopEvent, so the next
                                // WaitOne returns true and the thread ends.
                                this.Close();
                            }
                        }));
                    }
                }
            };
        }

        #endregion Private Methods

    }
}
