/*
 * A view model that lets the user pick a PDF file and then parses it on a background thread with
 * ShareHolderParser. The parser's progress is shown through Percentage. The text result is written
 * to a temp .xls file, which is opened through the shell, and then the window is closed. File and
 * IsBusy both drive ParsePDFCommand's CanExecute, so parsing needs a chosen file and cannot start
 * again while a run is in progress. Every change to bound state from the worker goes through the
 * view's Dispatcher.
 */
using System;
using System.IO;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Threading;

namespace GarteLix.Modules.Tool
{
    public class PdfToExcelWindowViewModel: GalaSoft.MvvmLight.ViewModelBase
    {
        PdfToExcelWindow view;
        
        public PdfToExcelWindow View
        {
            get { return view; }
        }

        double? percentage;
        public double? Percentage
        {
            get
            {
                return percentage;
            }
            set
            {
                if (percentage == value)
                    return;
                percentage = value;
                RaisePropertyChanged(() => Percentage);
            }
        }
      
        string file;
        public string File
        {
            get
            {
                return file;
            }
            set
            {
                if (file == value)
                    return;
                file = value;
                RaisePropertyChanged(() => File);
                ParsePDFCommand.RaiseCanExecuteChanged();
            }
        }

        bool isBusy;
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            // Only the command's CanExecute is refreshed here. No PropertyChanged is raised for
            // IsBusy.
            set
            {
                isBusy = value;
                ParsePDFCommand.RaiseCanExecuteChanged();
            }
        }

        public PdfToExcelWindowViewModel(PdfToExcelWindow view)
        {
            this.view = view;

            SelectFileCommand = new RelayCommand(SelectFile);
            ParsePDFCommand = new RelayCommand(ParsePDFAsync, CanParsePDF);
        }

        void SelectFile()
        {
            var ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "PDF文件(*.pdf)|*.pdf";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                File = ofd.FileName;
                // Percentage is reset to 0 on each new selection, so the progress display starts
                // over for the new file.
                Percentage = 0;
            }
        }

        void ParsePDFAsync()
        {
            // IsBusy is set on the UI thread before the worker starts, so ParsePDFCommand is
            // disabled before a second click could start another run.
            IsBusy = true;
            ThreadStart waiter = new ThreadStart(ParsePDF);
            Thread threadWaiter = new Thread(waiter);
            threadWaiter.Start();
            Thread.Sleep(0);
        }

        /// <summary>
        /// Runs on the worker thread. A parser or I/O exception is shown in a message box. The
        /// finally block clears IsBusy whether the run succeeded or failed, so the command becomes
        /// available again.
        /// </summary>
        void ParsePDF()
        {            
            try
            {
                using (var parser = new ShareHolderParser(File))
                {
                    parser.ProcessStatusChanged += Parser_ProcessStatusChanged;
                    parser.StartParse();

                    string tempPath = Path.GetTempPath();
                    // The GUID in the name keeps repeated exports from overwriting each other or
                    // clashing with a file still open in another program.
                    string tempFile = Path.Combine(tempPath, string.Format("示例股东信息_{0}.xls", Guid.NewGuid()));
                    // The file is written in the system's default ANSI code page, not UTF-8.
                    System.IO.File.WriteAllText(tempFile, parser.Result, System.Text.Encoding.Default);

                    System.Diagnostics.Process.Start(tempFile);

                    view.Dispatcher.Invoke(new Action(() =>
                    {                        
                        View.Close();
                    }));
                }
            }
            catch (Exception ex)
            {
                view.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(ex.Message);
                }));
            }
            finally
            {
                // IsBusy is set through the Dispatcher because its setter calls
                // RaiseCanExecuteChanged, which must run on the UI thread.
                view.Dispatcher.Invoke(new Action(() =>
                {
                    IsBusy = false;
                }));
            }
        }

        /// <summary>
        /// Raised by the parser on the worker thread. Invoke blocks the worker until the UI thread
        /// has applied the new percentage.
        /// </summary>
        void Parser_ProcessStatusChanged(ShareHolderParser.ProcessStatus obj)
        {
            view.Dispatcher.Invoke(new Action(() =>
            {              
                Percentage = obj.ParsedPercentage;
            }));
        }

        public RelayCommand SelectFileCommand { get; private set; }
        public RelayCommand ParsePDFCommand { get; private set; }

        /// <summary>
        /// Returns true only when a file path is set and no parse is running. For example, with no
        /// file chosen or during a run, it returns false.
        /// </summary>
        bool CanParsePDF()
        {
            if(string.IsNullOrEmpty(File))
            {
                return false;
            }
            if(IsBusy)
            {
                return false;
            }
            return true;
        }
    }
}
