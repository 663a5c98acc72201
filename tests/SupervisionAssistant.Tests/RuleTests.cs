using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using PRILATO.Common.Utils;
using Xunit;
using static SupervisionAssistant.Tests.JobTests;

namespace SupervisionAssistant.Tests
{
    /// <summary>The rules the jobs rest on: what is refused, and what is not counted as done.</summary>
    public class RuleTests : IDisposable
    {
        private readonly LocalServer server = new LocalServer();

        public void Dispose() => server.Dispose();

        [Fact]
        public void Download_RefusesPathOutsideDownloadFolderAndDamagedFile()
        {
            Sandbox.Run((folder, url) =>
            {
                string fileId = Guid.NewGuid().ToString("N");
                byte[] content = Encoding.UTF8.GetBytes("年度报告正文");
                Place(url, fileId, "年报.docx", content);
                try
                {
                    using (var ui = new UiContext())
                    {
                        // A file name that leads out of the download folder: no task, nothing written.
                        Program.StartArgs = Program.GetStartArgs(new[] { WebPageArgument(url, fileId, "../../年报.docx", Md5(content)) });
                        new TaskMgtViewModel(new UiContext.View());
                        Assert.Equal(0, new TaskRepository().GetTotalCount());

                        // The MD5 the web page gave doesn't match the file: reported, not counted as downloaded.
                        Program.StartArgs = Program.GetStartArgs(new[] { WebPageArgument(url, fileId, "年报.docx", Md5(new byte[] { 1 })) });
                        var vm = new TaskMgtViewModel(new UiContext.View());
                        TaskModel task = Assert.Single(vm.Tasks);
                        ui.Wait(() => ui.MessageShown, "the damaged-file message");
                        // The list agrees with the stored row: not complete, and it can be downloaded again.
                        Assert.False(task.Completed);
                        Assert.True(task.CanDownload);
                        Assert.Equal(0, new TaskRepository().GetById(task.Task.Id.ToString()).ProgressPercentage);
                    }
                }
                finally
                {
                    CleanDownloads(fileId);
                }
            }, server);
        }

        [Fact]
        public void ForwardedStartWithTaskId_WaitsToUploadTheEditedFile()
        {
            Sandbox.Run((folder, url) =>
            {
                // The finished download of a document opened for editing.
                string file = PathHelper.NormalizePath(Path.Combine(folder, "下载", "f.1", "年报.docx"));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "修改稿");
                var repository = new TaskRepository();
                repository.Insert(new TASK { FileId = "f", CreateTime = DateTime.Now.ToString(), TaskType = (int)TaskType.Download, FileName = "年报.docx",
                    LocalFullPath = file, ProgressPercentage = 100, UserId = "u1", Token = "t", BaseUrl = url, EditFlag = "true" });
                string id = repository.GetByLocalPath(file).Id.ToString();

                Program.StartArgs = null;
                var vm = new TaskMgtViewModel(new UiContext.View());
                // A second start with -id hands its arguments to this one, as Program does.
                var data = new WinAPI.COPYDATASTRUCT { lpData = Program.GetStartArgs(new[] { "-id", id }).ToJson() };
                IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                Marshal.StructureToPtr(data, lParam, false);
                object[] args = { IntPtr.Zero, WinAPI.WM_COPYDATA, IntPtr.Zero, lParam, false };
                typeof(TaskMgtViewModel).GetMethod("MainWindowProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, args);

                // It waits for the document to close, to upload it (the wait needs WPF's Dispatcher.Invoke(Action), which Mono lacks).
                var waiting = (Dictionary<string, Thread>)typeof(TaskMgtViewModel).GetField("threadDic", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm);
                Assert.True(waiting.ContainsKey(file));
                Assert.Equal(1, repository.GetTotalCount());
            }, server);
        }

        [Fact]
        public void Upload_NotAcceptedByServerStaysOpen()
        {
            Sandbox.Run((folder, url) =>
            {
                string fileId = Guid.NewGuid().ToString("N");
                // The server takes the file but refuses to record it for an expired (empty) token.
                string file = PlaceEditedUpload(folder, url, fileId, "", url);

                using (var ui = new UiContext())
                {
                    Program.StartArgs = null;
                    var vm = new TaskMgtViewModel(new UiContext.View());
                    TaskModel upload = Assert.Single(vm.Tasks);
                    vm.ExecuteCommand.Execute(upload);

                    ui.Wait(() => ui.MessageShown, "the refusal message");
                    Assert.Equal(0, upload.ProgressPercentage);
                    Assert.True(upload.CanUpload);
                    Assert.Equal(0, new TaskRepository().GetById(upload.Task.Id.ToString()).ProgressPercentage);
                    Assert.Equal("原稿", Encoding.UTF8.GetString(Fetch(url, fileId)));
                }
            }, server);
        }
    }
}
