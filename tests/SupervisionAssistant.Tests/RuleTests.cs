using System;
using System.IO;
using System.Text;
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
                        Sandbox.Wait(() => ui.MessageShown, "the damaged-file message");
                        Assert.False(task.IsExecuting);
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

                    Sandbox.Wait(() => ui.MessageShown, "the refusal message");
                    Assert.Equal(0, upload.ProgressPercentage);
                    Assert.True(upload.CanUpload);
                    Assert.Equal(0, new TaskRepository().GetById(upload.Task.Id.ToString()).ProgressPercentage);
                    Assert.Equal("原稿", Encoding.UTF8.GetString(Fetch(url, fileId)));
                }
            }, server);
        }
    }
}
