using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using PRILATO.Common.DBRepositories;
using PRILATO.Common.Utils;
using Xunit;

namespace SupervisionAssistant.Tests
{
    /// <summary>
    /// The program's jobs, each from its start (command line, task list, settings) through the view
    /// models to the local server and Task.db, with no window.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own server, port and
        /// data folder, stopped in Dispose.
        /// </summary>
        private readonly LocalServer server = new LocalServer();

        public void Dispose() => server.Dispose();

        /// <summary>Places a document on the supervision server, as the web system does.</summary>
        internal static void Place(string serverUrl, string fileId, string fileName, byte[] content)
        {
            using (var web = new WebClient())
                web.UploadData(serverUrl + "/supervision/file/" + fileId + "?fileName=" + Uri.EscapeDataString(fileName), "PUT", content);
        }

        internal static byte[] Fetch(string serverUrl, string fileId)
        {
            using (var web = new WebClient())
                return web.DownloadData(serverUrl + "/supervision/downloadFile.action?fileIdValue=" + fileId + "&tokenValue=t");
        }

        internal static string Md5(byte[] data) =>
            string.Concat(MD5.Create().ComputeHash(data).Select(b => b.ToString("x2")));

        /// <summary>The start argument the web page hands over: PRILATOClient: and the escaped JSON.</summary>
        internal static string WebPageArgument(string serverUrl, string fileId, string fileName, string md5, string token = "tok+1/=") =>
            "PRILATOClient:" + Uri.EscapeDataString("{\"userId\":\"u1\",\"tokenValue\":\"" + token + "\",\"fileId\":\"" + fileId
                + "\",\"serverName\":\"" + serverUrl + "/\",\"fileName\":\"" + fileName + "\",\"md5\":\"" + md5 + "\",\"editFlag\":\"false\"}");

        /// <summary>
        /// Places the original on the server, writes the edited copy in a renamed download folder and
        /// stores the upload task for it; returns the edited file.
        /// </summary>
        internal static string PlaceEditedUpload(string folder, string url, string fileId, string token, string baseUrl)
        {
            Place(url, fileId, "年报.docx", Encoding.UTF8.GetBytes("原稿"));
            // The ".1.2" suffix on the folder name is the renamed form an edited, closed
            // document's folder has.
            string file = PathHelper.NormalizePath(Path.Combine(folder, "下载", fileId + ".1.2", "年报.docx"));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "修改稿");
            new TaskRepository().Insert(new TASK { FileId = fileId, CreateTime = DateTime.Now.ToString(), TaskType = (int)TaskType.Upload, FileName = "年报.docx",
                LocalFullPath = file, UserId = "u1", Token = token, BaseUrl = baseUrl, EditFlag = "true" });
            return file;
        }

        /// <summary>Removes the test's folders from the program's download folder (in Documents).</summary>
        internal static void CleanDownloads(string fileId)
        {
            // Personal is the Documents folder; only folders named after this fileId followed by a
            // dot are deleted.
            string downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "督导助手下载文件");
            if (Directory.Exists(downloads))
                foreach (string dir in Directory.GetDirectories(downloads, fileId + ".*"))
                    Directory.Delete(dir, true);
        }

        [Fact]
        public void Job1_DownloadFromStartArguments()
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
                        // The web page may send the MD5 in upper case.
                        Program.StartArgs = Program.GetStartArgs(new[] { WebPageArgument(url, fileId, "年报.docx", Md5(content).ToUpperInvariant()) });
                        var vm = new TaskMgtViewModel(new UiContext.View());

                        TaskModel task = Assert.Single(vm.Tasks);
                        // The download runs in the background; the wait polls the stored progress
                        // until it reaches 100.
                        ui.Wait(() => new TaskRepository().GetById(task.Task.Id.ToString()).ProgressPercentage == 100, "the checked download");
                        TASK stored = new TaskRepository().GetById(task.Task.Id.ToString());
                        Assert.Equal((int)TaskType.Download, stored.TaskType);
                        Assert.Equal(content, File.ReadAllBytes(stored.LocalFullPath));
                        Assert.Equal("年报.docx", Path.GetFileName(stored.LocalFullPath));
                        // The stored token is the unescaped one, and the base URL keeps the
                        // trailing slash from serverName.
                        Assert.Equal(new[] { fileId, "u1", "tok+1/=", url + "/", "false" }, new[] { stored.FileId, stored.UserId, stored.Token, stored.BaseUrl, stored.EditFlag });
                        Assert.True(File.Exists(Path.Combine(folder, "resources", "Task.db")));
                        Assert.Empty(ui.Errors);
                    }
                }
                finally
                {
                    CleanDownloads(fileId);
                }
            }, server);
        }

        [Fact]
        public void Job2_UploadEditedFile()
        {
            Sandbox.Run((folder, url) =>
            {
                string fileId = Guid.NewGuid().ToString("N");
                // The upload task made for an edited, closed document (its folder renamed).
                string file = PlaceEditedUpload(folder, url, fileId, "tok", url + "/");

                using (var ui = new UiContext())
                {
                    // StartArgs is static; clearing it keeps an earlier test's start argument from
                    // adding a download task here.
                    Program.StartArgs = null;
                    var vm = new TaskMgtViewModel(new UiContext.View());
                    TaskModel upload = Assert.Single(vm.Tasks);
                    Assert.True(upload.CanUpload);
                    vm.ExecuteCommand.Execute(upload);

                    ui.Wait(() => new TaskRepository().GetById(upload.Task.Id.ToString()).ProgressPercentage == 100, "the finished upload");
                    // The server now holds the edited text in place of the original placed under
                    // the same fileId.
                    Assert.Equal("修改稿", Encoding.UTF8.GetString(Fetch(url, fileId)));
                    Assert.True(upload.Completed);
                    Assert.Empty(ui.Errors);
                }
            }, server);
        }

        [Fact]
        public void Job3_TaskListPages()
        {
            Sandbox.Run((folder, url) =>
            {
                var repository = new TaskRepository();
                // Twelve tasks on days 1 to 12: even days are uploads, odd days downloads, and
                // only 11 and 12 are finished.
                for (int i = 1; i <= 12; i++)
                    repository.Insert(new TASK { FileId = "f" + i, CreateTime = new DateTime(2024, 1, i).ToString(), TaskType = (int)(i % 2 == 0 ? TaskType.Upload : TaskType.Download),
                        FileName = i + ".docx", LocalFullPath = Path.Combine(folder, i + ".docx"), ProgressPercentage = i > 10 ? 100 : 0, UserId = "u", Token = "t", BaseUrl = url, EditFlag = "false" });

                {
                    Program.StartArgs = null;
                    var vm = new TaskMgtViewModel(new UiContext.View());
                    Assert.Equal(12, vm.TotalCount);
                    // Newest first, ten to a page.
                    Assert.Equal(Enumerable.Range(3, 10).Reverse().Select(i => i + ".docx"), vm.Tasks.Select(t => t.FileName));
                    TaskModel done = vm.Tasks.First(t => t.FileName == "11.docx"), upload = vm.Tasks.First(t => t.FileName == "10.docx"), download = vm.Tasks.First(t => t.FileName == "9.docx");
                    // A finished task offers neither action; an unfinished one offers only the
                    // action matching its type.
                    Assert.Equal(new[] { true, false, false }, new[] { done.Completed, done.CanDownload, done.CanUpload });
                    Assert.Equal(new[] { false, false, true }, new[] { upload.Completed, upload.CanDownload, upload.CanUpload });
                    Assert.Equal(new[] { false, true, false }, new[] { download.Completed, download.CanDownload, download.CanUpload });
                    // CreateTime is parsed back from the string stored in the task.
                    Assert.Equal(new DateTime(2024, 1, 9), download.CreateTime);

                    // Page numbers start at 1; the list changes only once the command runs.
                    vm.PageIndex = 2;
                    vm.ChangePageIndexCommand.Execute(null);
                    Assert.Equal(new[] { "2.docx", "1.docx" }, vm.Tasks.Select(t => t.FileName));
                }
            }, server);
        }

        [Fact]
        public void Job4_SettingsVersionCheckAndUpgradeAddress()
        {
            // The update server offers a newer version at /update; /update/same offers the installed one.
            Directory.CreateDirectory(Path.Combine(server.Root, "update", "same"));
            // The offered 1.0.1 is newer than the installed 1.0.0, while the copy under /same
            // offers 1.0.0.
            File.WriteAllText(Path.Combine(server.Root, "update", "_Update.cfg"), "<Update><Version>1.0.1</Version></Update>");
            File.WriteAllText(Path.Combine(server.Root, "update", "same", "_Update.cfg"), "<Update><Version>1.0.0</Version></Update>");
            Sandbox.Run((folder, url) =>
            {
                {
                    var vm = new AppSettingsViewModel(new UiContext.View());
                    Assert.Equal("1.0.0", vm.CurrentVersion);
                    Assert.Equal(url + "/update", vm.UpgradeUrl);

                    vm.CheckVersionCommand.Execute(null);
                    Assert.True(vm.HasNewVersion);
                    Assert.Equal("发现新版本", vm.VersionRemark);

                    // A new upgrade address is written to the update settings and used from then on.
                    vm.BeginEditUpgradeUrlCommand.Execute(null);
                    Assert.Equal(url + "/update", vm.EditingUpgradeUrl);
                    vm.EditingUpgradeUrl = url + "/update/same";
                    vm.SaveEditUpgradeUrlCommand.Execute(null);
                    Assert.False(vm.IsEditing);
                    // The saved address lands as a url element in the update settings file in the
                    // program's folder.
                    Assert.Contains("<url>" + url + "/update/same</url>", File.ReadAllText(Path.Combine(folder, Constants.UpgradeConfigFileName)));
                    vm.CheckVersionCommand.Execute(null);
                    Assert.False(vm.HasNewVersion);
                    Assert.Equal("已是最新版", vm.VersionRemark);

                    // No answer from the address: the check reports the failure.
                    vm.BeginEditUpgradeUrlCommand.Execute(null);
                    // Nothing is served at /nothing, so the check fails instead of reporting a
                    // version.
                    vm.EditingUpgradeUrl = url + "/nothing";
                    vm.SaveEditUpgradeUrlCommand.Execute(null);
                    vm.CheckVersionCommand.Execute(null);
                    Assert.StartsWith("检查版本失败", vm.VersionRemark);
                }
            }, server);
        }
    }
}
