/*
 * Backs the task management view: it keeps a paged list of download and upload tasks stored
 * through TaskRepository and runs them with WebClient. A download task comes from start arguments
 * or a WM_COPYDATA message, is saved, fetched into a fresh folder under the download folder,
 * checked against its MD5 and opened with its default program; if its edit flag is "true" its path
 * goes into watchingFiles. A FileSystemWatcher change on a watched path, or a request naming a
 * download task, starts a background thread that polls until the file is closed, renames its
 * folder and, after auto-upload or user consent on the UI thread, saves and starts an upload task.
 * Uploads post the file, then post its returned id, and only the second reply brings the task to
 * 100 percent. watchingFiles and threadDic are shared by the watcher, the polling threads and the
 * download completion handler, always under a lock on watchingFiles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;
using System.Net;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web;

using System.Windows.Interop;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.CompilerServices;



using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using PRILATO.DTechPlatforms.WpfControls;
using PRILATO.Common.DBRepositories;

using PRILATO.Common.Utils;
using PRILATO.Common.Utils.IO;
using PRILATO.Common.Net;
using PRILATO.Common.Utils.Http;


using SupervisionAssistant.DBRepositories;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using SupervisionAssistant.HttpRequestModels;
using System.Diagnostics.Eventing.Reader;

namespace SupervisionAssistant
{
    public class TaskMgtViewModel : ViewModelBase
    {
        /// <summary>
        /// The view (TaskMgt); only its dispatcher is used, to ask on the UI thread.
        /// </summary>
        private DispatcherObject view;

        /// <summary>
        /// Watches the whole download folder, subfolders included, so that writes to an opened file
        /// can start the wait for its closing.
        /// </summary>
        private FileSystemWatcher fsWatcher;
        /// <summary>
        /// Maps the normalized local path of a downloaded editable file to the id of the process
        /// that opened it; the value is 0 until Process.Start returns. Also serves as the lock
        /// object for itself and threadDic.
        /// </summary>
        private Dictionary<string, int> watchingFiles;

        /// <summary>
        /// Maps a file path to the thread polling for that file to close; while a path has an
        /// entry, change events for it start no new thread. This class only adds or replaces
        /// entries.
        /// </summary>
        private Dictionary<string, Thread> threadDic;

        /// <summary>
        /// Takes the TaskModel to run and hands it to ExecuteTask.
        /// </summary>
        private RelayCommand<TaskModel> executeCommand;
        /// <summary>
        /// 执行任务
        /// </summary>
        public RelayCommand<TaskModel> ExecuteCommand
        {
            get
            {
                return executeCommand;
            }
            private set
            {
                executeCommand = value;
            }
        }

        /// <summary>
        /// Takes no parameter and reloads the list for the current PageIndex, so PageIndex must be
        /// set before it runs.
        /// </summary>
        private RelayCommand changePageIndexCommand;
        /// <summary>
        /// 改变页码
        /// </summary>
        public RelayCommand ChangePageIndexCommand
        {
            get
            {
                return changePageIndexCommand;
            }
            private set
            {
                changePageIndexCommand = value;
            }
        }
        /// <summary>
        /// One-based: the constructor starts it at 1 and LoadTasks passes PageIndex - 1 to the
        /// repository.
        /// </summary>
        private int pageIndex;
        public int PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                if (pageIndex == value)
                {
                    return;
                }
                pageIndex = value;
                this.RaisePropertyChanged(() => PageIndex);
            }
        }

        /// <summary>
        /// Count of all stored tasks, refreshed on each LoadTasks, not just those on the current
        /// page.
        /// </summary>
        private int totalCount;
        public int TotalCount
        {
            get
            {
                return totalCount;
            }
            set
            {
                if (totalCount == value)
                {
                    return;
                }
                totalCount = value;
                this.RaisePropertyChanged(() => TotalCount);
            }
        }

        /// <summary>
        /// Rows per page, 10 unless set.
        /// </summary>
        private int pageSize = 10;
        public int PageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                if (pageSize == value)
                {
                    return;
                }
                pageSize = value;
                this.RaisePropertyChanged(() => PageSize);
            }
        }

        /// <summary>
        /// The current page only; LoadTasks replaces the whole collection instead of editing it,
        /// and every lookup by LocalFullPath in this class searches just this page.
        /// </summary>
        private ObservableCollection<TaskModel> tasks;
        public ObservableCollection<TaskModel> Tasks
        {
            get
            {
                return tasks;
            }
            set
            {
                if (tasks == value)
                {
                    return;
                }
                tasks = value;
                this.RaisePropertyChanged(() => Tasks);
            }
        }

        /// <summary>
        /// Commands and the watcher are set up before any task is created, since creating a
        /// download task starts its transfer at once.
        /// </summary>
        public TaskMgtViewModel(DispatcherObject view)
        {
            watchingFiles = new Dictionary<string, int>();
            threadDic = new Dictionary<string, Thread>();
            pageIndex = 1;
            this.view = view;

            InitCommands();
            InitFileSystemWatcher();
            // Without start arguments only the list is loaded. With them, an empty downloadTaskId
            // asks for a new download; otherwise the id names an existing download task whose file
            // is uploaded once closed, and Tasks stays null until an upload task is made. Failures
            // are logged, not thrown, so the view model is still built.
            if (Program.StartArgs == null)
            {
                LoadTasks();
            }
            else
            {
                App.LogHelper.LogDebugMsg("打开下载任务", Program.StartArgs.fileId, Program.StartArgs.fileName, Program.StartArgs.downloadTaskId);

                if (string.IsNullOrEmpty(Program.StartArgs.downloadTaskId))
                {
                    try { CreateDownloadTask(Program.StartArgs); }
                    catch (Exception ex) { App.LogHelper.LogErrMsg(ex, $"在创建下载任务时发生异常"); }
                }
                else
                {
                    try { CreateUploadTask(Program.StartArgs.downloadTaskId); }
                    catch (Exception ex) { App.LogHelper.LogErrMsg(ex, $"文件打开后，创建上传任务时发生异常"); }
                }
            }
        }

        /// <summary>
        /// 初始化命令
        /// </summary>
        private void InitCommands()
        {
            ExecuteCommand = new RelayCommand<TaskModel>(ExecuteTask);
            ChangePageIndexCommand = new RelayCommand(ChangePageIndex);
        }

        /// <summary>
        /// 初始化文件系统监控对象
        /// 用于在监控的时候，创建上传任务
        /// </summary>
        private void InitFileSystemWatcher()
        {
            string downloadFolder = GetDownloadFolder();
            // GetDownloadFolder creates the folder if it is missing, so the watcher always gets an
            // existing path.
            fsWatcher = new FileSystemWatcher(downloadFolder);
            fsWatcher.IncludeSubdirectories = true;
            // Only Changed is handled; renames and deletions start nothing. FileSystemWatcher
            // raises this event on a worker thread, hence the locking in the handler.
            fsWatcher.Changed += FsWatcher_Changed;
            fsWatcher.EnableRaisingEvents = true;
            // Set after EnableRaisingEvents, so this wide filter applies from here on; the handler
            // itself decides which changes matter.
            fsWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size
                    | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime | NotifyFilters.Security;
        }

        /// <summary>
        /// 文件发生变化时的处理方法
        /// 主要是处理文件关闭时，询问是否上传文件
        /// </summary>
        private void FsWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Normalized so it matches the keys Wc_DownloadFileCompleted puts into watchingFiles.
            var fileName = PathHelper.NormalizePath(e.FullPath);
            lock (watchingFiles)
            {
                // A save raises several Changed events; the threadDic check lets only the first of
                // them start a polling thread for the path. The call runs inside the lock and
                // locks again, which works because Monitor locks are re-entrant on one thread.
                if (watchingFiles.ContainsKey(fileName) && !threadDic.ContainsKey(fileName))
                {
                    //文件被修改后关闭，创建上传任务
                    CreateUploadTaskWhenFileClosed(fileName);
                }
                App.LogHelper.LogDebugMsg("FsWatcher_Changed", e.FullPath, watchingFiles.ContainsKey(fileName), threadDic.ContainsKey(fileName));
            }
        }

        /// <summary>
        /// 创建上传任务
        /// </summary>
        /// <param name="downloadTaskId"></param>
        private void CreateUploadTask(string downloadTaskId)
        {
            TaskRepository taskRepository = new TaskRepository();
            // LocalFullPath was normalized when the download task was created, so it matches the
            // watchingFiles keys. Unlike the watcher handler, this path does not consult
            // threadDic, so a second request starts another poller and replaces the recorded
            // thread.
            var downloadTask = taskRepository.GetById(downloadTaskId);
            CreateUploadTaskWhenFileClosed(downloadTask.LocalFullPath);
        }

        /// <summary>
        /// 文件关闭后创建上传任务
        /// </summary>
        private void CreateUploadTaskWhenFileClosed(string file)
        {
            // Runs the object overload below; as a background thread it does not keep the process
            // alive at exit.
            Thread thread = new Thread(CreateUploadTaskWhenFileClosed)
            {
                Name = "WaitFileClosedToCreateUploadTask",
                IsBackground = true
            };
            // Recorded before Start so that a Changed event raised while the thread starts already
            // sees the entry.
            lock (watchingFiles)
            {
                threadDic[file] = thread;
            }
            thread.Start(file);

            // Gives up the rest of the time slice so the new thread can begin.
            Thread.Sleep(0);
            App.LogHelper.LogDebugMsg("FileMonitorViewModel.CreateUploadTaskWhenFileClosed", file);
        }

        /// <summary>
        /// 文件关闭后创建上传任务
        /// 通过独立的线程来轮询，如果文件一直被打开，就一直查询
        /// 如果文件已关闭，则询问是否创建上传任务
        /// </summary>
        private void CreateUploadTaskWhenFileClosed(object fileObj)
        {
            var file = fileObj as string;
            while (true)
            {
                // The file is gone, for example deleted or its folder already renamed, so there is
                // nothing to upload and the thread ends.
                if (File.Exists(file) == false)
                {
                    return;
                }

                // A file still open is checked again after the 500 ms sleep at the end of the
                // loop.
                if (WinAPI.IsFileOpened(file) == false)
                {
                    var filePath = PathHelper.NormalizePath(file);
                    int processId;
                    bool watched;
                    lock (watchingFiles)
                    {
                        watched = watchingFiles.TryGetValue(filePath, out processId);
                    }
                    if (watched)
                    {
                        //在偶尔的情况下，WinAPI.IsFileOpened，会认为文件已关闭，
                        //从而提示用户是否上传文件
                        //因此，在上传文件前，为了避免这个问题，先验证文件修改的主窗口是否已经关闭
                        bool isClosed = true;

                        try
                        {
                            // Looks for a child window of class _WwG under the process's main
                            // window, then for a child of that one, of the same class, titled with
                            // the file name; a nonzero handle means the window for this file is
                            // still open. Any exception, such as the process having exited, leaves
                            // isClosed true.
                            var wordWindowHandle = WinAPI.FindWindowExW(
                            Process.GetProcessById(processId).MainWindowHandle,
                            new IntPtr(0), "_WwG", "");

                            wordWindowHandle = WinAPI.FindWindowExW(
                            wordWindowHandle,
                            new IntPtr(0), "_WwG", Path.GetFileName(filePath));

                            if (wordWindowHandle != (IntPtr)0)
                            {
                                isClosed = false;
                                App.LogHelper.LogInfoMsg("WordWindow", wordWindowHandle, Path.GetFileName(filePath));
                            }
                        }
                        catch { }

                        // The file is still shown, so the close check repeats after half a second
                        // instead of moving on to the upload.
                        if (isClosed == false) //窗口没有关闭，继续处理
                        {
                            Thread.Sleep(500);
                            continue;
                        }
                    }


                    // Any exception in this block, such as the folder move failing while a handle
                    // is still held, leads to a retry 500 ms later with the whole check repeated.
                    try
                    {
                        App.LogHelper.LogDebugMsg("TaskMgtViewModel.CreateUploadTaskWhenFileClosed", file);

                        //重命名被关闭的文件
                        var fileName = Path.GetFileName(file);
                        // The folder, not the file, is renamed by appending the current ticks:
                        // folder 7.100 becomes 7.100.200 when Ticks is 200. The original path then
                        // no longer exists, which also ends any other poller for it at the
                        // File.Exists check.
                        var dir = Path.GetDirectoryName(file);
                        DirectoryInfo d = new DirectoryInfo(dir);
                        var newDir = Path.Combine(d.Parent.FullName, $"{d.Name}.{DateTime.Now.Ticks}");
                        Directory.Move(dir, newDir); //重命名原始文件夹
                        var newFile = Path.Combine(newDir, fileName);

                        string uploadFileName = newFile;//重命名后的文件全路径

                        App.LogHelper.LogDebugMsg("TaskMgtViewModel.CreateUploadTaskWhenFileClosed.Rename", file);

                        // Looked up by the old path, as the download task stored it; the upload
                        // task gets the new path.
                        var relatedDownloadTask = GetDownloadTaskByLocalFileName(file);
                        if (relatedDownloadTask != null)
                        {
                            PRILATO.Common.DBRepositories.KeyValueRepository repositoryOfKv = new PRILATO.Common.DBRepositories.KeyValueRepository();
                            // Read on this worker thread before switching to the UI thread.
                            var autoUpload = repositoryOfKv.GetValue(KeyValueKeys.AUTO_UPLOAD);

                            //询问用户是否上传文件
                            view.Dispatcher.Invoke(new Action(() =>
                            {
                                // The prompt is skipped when AUTO_UPLOAD is "true" in any letter
                                // case; otherwise the upload is created only when ShowPrompt
                                // returns true. Invoke blocks this thread until the UI thread is
                                // done, and CreateUploadTask runs there, so the task list is
                                // changed on the UI thread.
                                if (string.Equals(autoUpload, "true", StringComparison.OrdinalIgnoreCase)
                                || UploadPrompt.ShowPrompt())
                                {
                                    //点击“是”按钮后的处理
                                    CreateUploadTask(relatedDownloadTask, uploadFileName);
                                }
                            }));
                        }
                        else
                        {
                            // Without a matching download task nothing is uploaded, yet the folder
                            // is already renamed and the thread still ends.
                            App.LogHelper.LogInfoMsg("创建上传任务时未找到相关联的下载任务", file);
                        }

                    }
                    catch
                    {
                        Thread.Sleep(500);
                        continue;
                    }
                    // Reached after the rename whether or not an upload was created.
                    break; //如果创建上传任务，就跳出线程

                }
                // Polling interval while the file is open.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// 创建上传任务
        /// </summary>
        /// <param name="relatedDownloadTask"></param>
        /// <param name="uploadFileName"></param>
        private void CreateUploadTask(TASK relatedDownloadTask, string uploadFileName)
        {
            App.LogHelper.LogInfoMsg("正在创建上传任务", uploadFileName);


            // Copies server, identity, token and report fields from the download task; only
            // LocalFullPath, TaskType and progress differ, so the upload targets the same FileId.
            TASK t = new TASK()
            {
                BaseUrl = relatedDownloadTask.BaseUrl,
                CreateTime = DateTime.Now.ToString(),
                EditFlag = relatedDownloadTask.EditFlag,
                FileId = relatedDownloadTask.FileId,
                FileName = relatedDownloadTask.FileName,
                LocalFullPath = uploadFileName,
                MD5 = relatedDownloadTask.MD5,
                ProgressPercentage = 0,
                ReportCode = relatedDownloadTask.ReportCode,
                ReportSN = relatedDownloadTask.ReportSN,
                TaskType = (int)TaskType.Upload,
                Token = relatedDownloadTask.Token,
                UserId = relatedDownloadTask.UserId,
            };

            try
            {
                TaskRepository taskRepository = new TaskRepository();
                taskRepository.Insert(t);

                // Jumps to the first page and reloads so the new task can be found in Tasks by its
                // path; it is found only if the repository lists it on page 1.
                PageIndex = 1;
                LoadTasks();

                var tm = Tasks.FirstOrDefault(tm1 => tm1.Task.LocalFullPath == uploadFileName);
                ExecuteTask(tm);
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Prefers the TaskModel already on the current page and returns its in-memory TASK;
        /// otherwise queries the repository by normalized path. Returns null when neither has it.
        /// </summary>
        private TASK GetDownloadTaskByLocalFileName(string localFileName)
        {
            var filePath = PRILATO.Common.Utils.PathHelper.NormalizePath(localFileName);

            TaskModel tm = null;
            if (Tasks != null)
            {
                tm = Tasks.FirstOrDefault(t => t.Task.LocalFullPath == filePath);
            }
            TASK relatedDownloadTask = null;
            if (tm == null)
            {
                TaskRepository taskRepository = new TaskRepository();
                relatedDownloadTask = taskRepository.GetByLocalPath(filePath);
            }
            else
            {
                relatedDownloadTask = tm.Task;
            }
            return relatedDownloadTask;
        }


        /// <summary>
        /// 执行任务
        /// </summary>
        /// <param name="task"></param>
        private void ExecuteTask(TaskModel task)
        {
            // Any type other than Download is run as an upload.
            if (task.TaskType == TaskType.Download)
            {
                DownloadAsync(task);
            }
            else
            {
                UploadAsync(task);
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        private void DownloadAsync(TaskModel task)
        {
            // A new WebClient per task; the task is passed as user state, so the shared handlers
            // know which TaskModel an event belongs to.
            WebClient wc = new WebClient();

            string urlFormat = "{0}/supervision/downloadFile.action?fileIdValue={2}&tokenValue={1}&&systemId=supervision";
            string downloadUrl = string.Format(urlFormat
                , task.Task.BaseUrl.TrimEnd('/'), HttpUtility.UrlEncode(task.Task.Token), task.Task.FileId);
            // The same URL with the token masked, used only for logs.
            string logUrl = string.Format(urlFormat, task.Task.BaseUrl.TrimEnd('/'), "***", task.Task.FileId);

            // A BaseUrl that does not form an absolute URL ends the method with only a log entry;
            // the task is not marked executing.
            if (!Uri.IsWellFormedUriString(downloadUrl, UriKind.Absolute))
            {
                App.LogHelper.LogErrMsg("下载失败，由于下载地址不合法", logUrl);
                return;
            }
            var uri = new Uri(downloadUrl);
            // Host and User-Agent are set explicitly on every request this class sends.
            wc.Headers.Set(HttpRequestHeader.Host, uri.Host);
            wc.Headers.Set(HttpRequestHeader.UserAgent, "Apache-HttpClient/UNAVAILABLE (java 1.4)");
            wc.DownloadProgressChanged += Wc_DownloadProgressChanged;
            wc.DownloadFileCompleted += Wc_DownloadFileCompleted;

            // Writes straight to LocalFullPath; IsExecuting is set only once the call has started
            // without throwing.
            wc.DownloadFileAsync(new Uri(downloadUrl), task.Task.LocalFullPath, task);
            task.IsExecuting = true;

            App.LogHelper.LogDebugMsg("DownloadAsync", logUrl);
        }

        private void Wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            TaskModel task = e.UserState as TaskModel;

            string message = null;
            // Success needs an existing file whose MD5 equals the stored one, compared
            // case-insensitively; only then is progress set to 100 in both the view model and the
            // stored TASK.
            if (task != null && e.Cancelled == false && e.Error == null)
            {
                //支持断点续传,因此，只有文件完成的情况下，才算下载完成
                //只有当MD5相等时，才认为时下载完成
                if (File.Exists(task.Task.LocalFullPath))
                {
                    var md5 = MD5Helper.GetFileMD5(task.Task.LocalFullPath);
                    if (String.Equals(md5, task.Task.MD5, StringComparison.OrdinalIgnoreCase))
                    {
                        task.Task.ProgressPercentage = 100;
                        task.ProgressPercentage = 100;
                    }
                    else
                    {
                        message = "文件已损坏，请删除文件重新获取";
                        App.LogHelper.LogErrMsg("文件已损坏(MD5值不一致)", md5, task.Task.MD5);
                    }
                }
                else
                {
                    message = "文件已损坏，请删除文件重新获取";
                }
            }
            else if (e.Error != null)
            {
                message = $"文件{task.FileName}下载失败。原因:{e.Error.Message}";
                App.LogHelper.LogErrMsg(e.Error);
            }
            // Cleared on every outcome. A cancelled transfer without error leaves message null and
            // continues below like a success.
            task.IsExecuting = false;

            if (message != null)
            {
                // On failure the bar falls back to the stored progress, which is below 100 unless
                // an earlier run completed, and the stored task is not updated.
                task.ProgressPercentage = task.Task.ProgressPercentage;
                ShowMessage(message);
                return;
            }

            // Normalized to match the keys FsWatcher_Changed looks up.
            var filePath = PRILATO.Common.Utils.PathHelper.NormalizePath(task.Task.LocalFullPath);
            TaskRepository taskRepository = new TaskRepository();
            try
            {
                // Persists the 100 percent; a failure here is only logged and the file is still
                // opened.
                taskRepository.Update(task.Task);
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex);
            }
            // Only tasks whose EditFlag is "true" in any case are watched for upload after
            // editing; the 0 placeholder is replaced by the opening process id below.
            if (string.Equals(task.Task.EditFlag, "true", StringComparison.OrdinalIgnoreCase))
            {
                lock (watchingFiles)
                {
                    watchingFiles.Add(filePath, 0); //后面文件打开后会再改为具体的值
                }
                App.LogHelper.LogDebugMsg("加入监控", task.Task.LocalFullPath);
            }

            try
            {
                // Opens the file with the program associated with its type; the one-second wait
                // gives that program time to create its main window before it is brought to the
                // front.
                var process = Process.Start(task.Task.LocalFullPath);
                Thread.Sleep(1000);

                //将窗口置顶，再置为非置顶，让打开的文件窗体激活
                WinAPI.SetTopmost(process.MainWindowHandle);
                WinAPI.SetNoTopmost(process.MainWindowHandle);
                WinAPI.SetForegroundWindow(process.MainWindowHandle);

                lock (watchingFiles)
                {
                    // Only updates an entry added above, so files without the edit flag stay
                    // unwatched.
                    if (watchingFiles.ContainsKey(filePath))
                    {
                        watchingFiles[filePath] = process.Id;
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex, "打开文件失败", task.Task.LocalFullPath);
            }

        }

        /// <summary>
        /// Shows the percentage WebClient reports, 0 to 100.
        /// </summary>
        private void Wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            TaskModel task = e.UserState as TaskModel;
            if (task != null)
            {
                task.ProgressPercentage = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="task"></param>
        private void UploadAsync(TaskModel task)
        {
            WebClient wc = new WebClient();

            var uri = new Uri(string.Format("{0}/supervision/uploadFileByJson.action", task.Task.BaseUrl.TrimEnd('/')));
            wc.Headers.Set(HttpRequestHeader.Host, uri.Host);
            wc.Headers.Set(HttpRequestHeader.UserAgent, "Apache-HttpClient/UNAVAILABLE (java 1.4)");
            wc.UploadFileCompleted += Wc_UploadFileCompleted;
            wc.UploadProgressChanged += Wc_UploadProgressChanged;
            // Sends the file in a POST to uploadFileByJson; the reply is read in
            // Wc_UploadFileCompleted, which makes the second request.
            wc.UploadFileAsync(uri, "POST", task.Task.LocalFullPath, task);

            task.IsExecuting = true;
        }

        private void Wc_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            TaskModel task = e.UserState as TaskModel;
            string message = null;
            if (task != null && e.Cancelled == false && e.Error == null)
            {
                try
                {
                    // The first reply carries the server's file id, which the second request below
                    // links to the task's FileId.
                    var resultJson = System.Text.Encoding.UTF8.GetString(e.Result);
                    App.LogHelper.LogInfoMsg("上传文件响应", resultJson);

                    UploadFileANS result = JsonHelper.Deserialize<UploadFileANS>(resultJson);
                    // Here result is a string that must equal "true" in any case; in the second
                    // reply result is a bool.
                    if (String.Equals(result.result, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        // 90 marks the file as sent while the link request is pending; it is not
                        // saved to the repository yet.
                        task.Task.ProgressPercentage = 90;
                        task.ProgressPercentage = 90;

                        var uploadFileId = result.fileId;
                        try
                        {
                            var uri = new Uri(string.Format("{0}/supervision/uploadFileInfo", task.Task.BaseUrl.TrimEnd('/')));


                            WebClient wc2 = new WebClient();
                            wc2.Headers.Set(HttpRequestHeader.Host, uri.Host);
                            wc2.Headers.Set(HttpRequestHeader.UserAgent, "Apache-HttpClient/UNAVAILABLE (java 1.4)");

                            // Links the uploaded file id to the original FileId using the stored
                            // token; sent as JSON on a second WebClient, synchronously, so this
                            // handler waits for the reply.
                            UploadFileInfoREQ req = new UploadFileInfoREQ()
                            {
                                tokenValue = task.Task.Token,
                                fileId = task.Task.FileId,
                                uploadFileId = uploadFileId
                            };

                            var json = JsonHelper.Serialize(req);
                            wc2.Headers.Add("X-Requested-With", "XMLHttpRequest");


                            var resultJson2 = wc2.UploadString(uri, "POST", json);
                            UploadFileInfoANS result2 = JsonHelper.Deserialize<UploadFileInfoANS>(resultJson2);
                            // Only here does the task reach 100 and get saved; a failing save is
                            // ignored.
                            if (result2.result)
                            {
                                task.ProgressPercentage = 100;
                                task.Task.ProgressPercentage = 100;
                                try
                                {
                                    TaskRepository taskRepository = new TaskRepository();
                                    taskRepository.Update(task.Task);
                                }
                                catch { }
                            }

                            else
                            {
                                // The server's error text becomes the message shown; the stored
                                // TASK keeps 90 while the bar shows 0.
                                task.ProgressPercentage = 0;
                                message = result2.error;
                            }

                        }
                        catch (Exception ex)
                        {
                            task.ProgressPercentage = 0;
                            message = $"文件{task.FileName}上传失败。";
                            App.LogHelper.LogErrMsg(ex);
                        }
                    }
                    else
                    {
                        task.ProgressPercentage = 0;
                        message = $"文件{task.FileName}上传失败。";
                        App.LogHelper.LogErrMsg(e.Error);
                    }

                }
                catch (Exception ex)
                {
                    // Also covers a first reply that is not valid UTF-8 JSON of the expected
                    // shape.
                    task.ProgressPercentage = 0;
                    message = $"文件{task.FileName}上传失败。";
                    App.LogHelper.LogErrMsg(ex);
                }
            }

            else if (e.Error != null)
            {
                task.ProgressPercentage = 0;
                message = $"文件{task.FileName}上传失败。原因:{e.Error.Message}";
                App.LogHelper.LogErrMsg(e.Error);
            }
            // Reset on every path, including a cancelled upload, which shows no message.
            task.IsExecuting = false;

            if (message != null)
            {
                ShowMessage(message);
            }

        }

        //当文件上传已通知远程服务器时，进度条显示为90%
        //当远程释放文件保存方法返回成功时，进度条显示才为100%
        private void Wc_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            TaskModel task = e.UserState as TaskModel;
            if (task != null)
            {
                // Scaled so the transfer alone fills at most 90 percent: 50 becomes 45, 33 becomes
                // 29 after truncation, 100 becomes 90; the last 10 come from the link request.
                task.ProgressPercentage = (int)(e.ProgressPercentage * 0.9);
            }
        }

        /// <summary>
        /// 接收进程间消息
        /// </summary>
        public void ListenWinMsg()
        {
            // Needs the main window's handle to exist; without an HwndSource for it nothing is
            // hooked and only a debug line is logged.
            var helper = new WindowInteropHelper(Application.Current.MainWindow);
            var source = HwndSource.FromHwnd(helper.Handle);
            if (source != null)
            {
                source.AddHook(MainWindowProc);
            }
            else
            {
                App.LogHelper.LogDebugMsg("TaskMgtVM ListenWinMsg source==null");
            }
        }

        /// <summary>
        /// 主窗体消息处理
        /// </summary>
        private IntPtr MainWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //此消息由操作系统进行调用。(用于复制自定义的数据，在进程间传递数据。)
            if (msg == WinAPI.WM_COPYDATA)
            {
                // lParam points to a COPYDATASTRUCT from the sending process that is valid only
                // during this call, so it is copied and parsed before returning.
                Type mytype = typeof(WinAPI.COPYDATASTRUCT);
                // 将非托管内存块中的数据拷贝到托管内存的 COPYDATASTRUCT 结构中
                WinAPI.COPYDATASTRUCT cdata = (WinAPI.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, mytype);

                try
                {
                    // lpData is parsed as JSON into the same StartArgs used at start-up; a null
                    // result means the message is ignored, and the branching matches the
                    // constructor's.
                    StartArgs args = StartArgs.TryParseFromJson(cdata.lpData);
                    if (args != null)
                    {
                        if (string.IsNullOrEmpty(args.downloadTaskId))
                            CreateDownloadTask(args);
                        else
                            CreateUploadTask(args.downloadTaskId);
                    }
                }
                catch (Exception ex) { App.LogHelper.LogDebugMsg(ex, "在创建任务时发生异常"); }

                // Marked handled even when parsing or task creation failed, so WPF does not
                // process the message further.
                handled = true;
            }
            // The result value of WM_COPYDATA is zero here in every case.
            return IntPtr.Zero;
        }

        private void CreateDownloadTask(StartArgs args)
        {
            string localFullPath = null;

            var downloadFolder = GetDownloadFolder();
            // Each download gets its own folder named by file id and current ticks, e.g. fileId
            // "7" gives <download folder>\7.<ticks>\<fileName>, so repeated downloads of one file
            // do not collide and the later folder rename affects only this copy.
            var folderName = Path.Combine(downloadFolder, $"{args.fileId}.{DateTime.Now.Ticks}");
            localFullPath = Path.Combine(folderName, args.fileName);
            // Rejects a fileId or fileName that resolves outside its folder, such as a name with
            // ..\ in it. The exception goes to the caller, which logs it; no folder or task is
            // created.
            if (!IsInsideFolder(downloadFolder, folderName) || !IsInsideFolder(folderName, localFullPath))
            {
                throw new ArgumentException("下载文件路径不在下载文件夹内", nameof(args));
            }
            Directory.CreateDirectory(folderName);

            // Normalized before saving, since the watcher and the lookups compare normalized
            // paths.
            localFullPath = PathHelper.NormalizePath(localFullPath);

            TASK t = new TASK()
            {
                BaseUrl = args.serverName,
                CreateTime = DateTime.Now.ToString(),
                FileId = args.fileId,
                FileName = args.fileName,
                ProgressPercentage = 0,
                UserId = args.userId,
                TaskType = (int)TaskType.Download,
                Token = args.tokenValue,
                LocalFullPath = localFullPath,
                MD5 = args.md5,
                EditFlag = args.editFlag
            };


            TaskRepository taskRepository = new TaskRepository();
            taskRepository.Insert(t);


            // Same reload-then-find sequence as for uploads: the new task is located on page 1 by
            // its LocalFullPath and started at once.
            PageIndex = 1;
            LoadTasks();

            var tm = Tasks.FirstOrDefault(tm1 => tm1.Task.LocalFullPath == localFullPath);
            ExecuteTask(tm);

        }

        private void LoadTasks()
        {
            TaskRepository taskRepository = new TaskRepository();
            TotalCount = taskRepository.GetTotalCount();
            // PageIndex is one-based, so page 3 with PageSize 10 calls Get(2, 10).
            var list = taskRepository.Get(PageIndex - 1, PageSize);

            ObservableCollection<TaskModel> tasks = new ObservableCollection<TaskModel>();
            if (list != null)
            {
                foreach (var t in list)
                {
                    TaskModel tm = null;
                    if (Tasks != null)
                    {
                        // A TaskModel already shown for the same path is reused, so a running
                        // transfer keeps updating the object the view shows; other rows get fresh
                        // models.
                        tm = Tasks.FirstOrDefault(tm1 => tm1.Task.LocalFullPath == t.LocalFullPath);
                    }
                    if (tm != null)
                    {
                        tasks.Add(tm);
                    }
                    else
                    {
                        TaskModel model = new TaskModel(t);
                        tasks.Add(model);
                    }
                }
            }

            // The setter raises PropertyChanged because the collection instance is new.
            Tasks = tasks;
        }

        /// <summary>
        /// 改变页码
        /// </summary>
        private void ChangePageIndex()
        {
            LoadTasks();
        }


        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // One trailing separator is forced onto the base so a sibling such as C:\Docs2 does
            // not count as inside C:\Docs; GetFullPath resolves .. first, so C:\Docs\..\x fails
            // the test. Case is ignored.
            var basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private string GetDownloadFolder()
        {
            // My Documents plus a fixed subfolder, created on demand so callers can rely on it
            // existing.
            string downloadFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "督导助手下载文件");
            if (!Directory.Exists(downloadFolder))
            {
                Directory.CreateDirectory(downloadFolder);
            }
            return downloadFolder;
        }

        /// <summary>
        /// The message box is opened in a method of its own, so that the task code that calls it also
        /// runs where WPF is absent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowMessage(string message)
        {
            // The main window is the owner, so the box stays in front of it.
            MessageBox.Show(Application.Current.MainWindow, message);
        }


    }
}
