using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace IxlaLix.ReportSystem.Common.Tests
{
    public class FileTests
    {
        [Fact]
        public void RecentFiles_AreAddedTouchedRenamedAndDeleted()
        {
            // Every test runs inside Sandbox.Run's folder. Other tests find the repositories'
            // files under that folder, so a test never touches another test's data.
            Sandbox.Run(folder =>
            {
                var repository = new RecentFileRepository();
                Assert.True(repository.AddOrUpdateRecentFile(new RecentFile { FileFullPath = @"C:\r\a.docx", LastAccessTime = new DateTime(2024, 1, 1, 10, 0, 0) }));
                Assert.True(repository.AddOrUpdateRecentFile(new RecentFile { FileFullPath = @"C:\r\b.docx", LastAccessTime = new DateTime(2024, 1, 2, 10, 0, 0) }));
                // Adding an existing path replaces that entry. The count stays 2, and a.docx
                // carries the 3 January time rather than the 1 January one.
                Assert.True(repository.AddOrUpdateRecentFile(new RecentFile { FileFullPath = @"C:\r\a.docx", LastAccessTime = new DateTime(2024, 1, 3, 10, 0, 0) }));

                List<RecentFile> files = repository.GetAllRecentFiles();
                Assert.Equal(2, files.Count);
                Assert.Equal(new DateTime(2024, 1, 3, 10, 0, 0), files.Single(f => f.FileFullPath == @"C:\r\a.docx").LastAccessTime);

                // The update matches the path without regard to case and stores the casing given.
                Assert.True(repository.UpdateRecentFile(new RecentFile { FileFullPath = @"C:\R\B.DOCX", LastAccessTime = new DateTime(2024, 2, 1, 9, 0, 0) }));
                Assert.Contains(repository.GetAllRecentFiles(), f => f.FileFullPath == @"C:\R\B.DOCX" && f.LastAccessTime == new DateTime(2024, 2, 1, 9, 0, 0));
                // Updating a path that was never added returns false and does not insert it.
                Assert.False(repository.UpdateRecentFile(new RecentFile { FileFullPath = @"C:\r\none.docx", LastAccessTime = DateTime.Now }));

                Assert.True(repository.DelRecentFile(new RecentFile { FileFullPath = @"C:\r\a.docx" }));
                // A second delete of the same path finds nothing and returns false.
                Assert.False(repository.DelRecentFile(new RecentFile { FileFullPath = @"C:\r\a.docx" }));
                Assert.Single(repository.GetAllRecentFiles());

                repository.DeleteAllRecentFiles();
                Assert.Empty(repository.GetAllRecentFiles());
            });
        }

        [Fact]
        public void FileHistory_KeepsVersionsNewestFirst_CleansAndDeletes()
        {
            Sandbox.Run(folder =>
            {
                string a = Path.Combine(folder, "a.docx"), b = Path.Combine(folder, "b.docx");
                var repository = new FileInfoRepository();
                var info = new XBRLInfo { ReportCode = "GB0101", SymbolCode = "600000", ReportYear = 2023 };

                // Each Add stores the file's bytes as they are at that moment. Rewriting a.docx
                // between adds leaves two separate versions, "a-1" and "a-2".
                File.WriteAllText(a, "a-1");
                Assert.True(repository.Add(new FileHistory { FileFullPath = a, LastAccessTime = new DateTime(2024, 3, 1, 8, 0, 0), XbrlInfo = info }));
                File.WriteAllText(b, "b-1");
                Assert.True(repository.Add(new FileHistory { FileFullPath = b, LastAccessTime = new DateTime(2024, 3, 2, 8, 0, 0), XbrlInfo = info }));
                File.WriteAllText(a, "a-2");
                Assert.True(repository.Add(new FileHistory { FileFullPath = a, LastAccessTime = new DateTime(2024, 3, 3, 8, 0, 0), XbrlInfo = info }));
                // A file that cannot be read is refused before anything is stored.
                Assert.ThrowsAny<IOException>(() => repository.Add(new FileHistory { FileFullPath = Path.Combine(folder, "missing.docx"), XbrlInfo = info }));

                List<FileHistory> history = repository.Get();
                // Get lists versions newest first by LastAccessTime: 3 March (a-2), 2 March (b-1),
                // 1 March (a-1).
                Assert.Equal(new[] { "a-2", "b-1", "a-1" }, history.Select(h => Encoding.UTF8.GetString(repository.GetFileContent(h.ContentId))));
                Assert.Equal(new DateTime(2024, 3, 3, 8, 0, 0), history[0].LastAccessTime);
                Assert.Equal("GB0101", history[0].XbrlInfo.ReportCode);
                Assert.Equal(2023, history[0].XbrlInfo.ReportYear);
                // Get(1, 1) returns only the second entry of that newest-first list, b-1.
                Assert.Equal(new[] { "b-1" }, repository.Get(1, 1).Select(h => Encoding.UTF8.GetString(repository.GetFileContent(h.ContentId))));

                // One version per path is kept: the newest.
                repository.Clean();
                history = repository.Get();
                Assert.Equal(new[] { "a-2", "b-1" }, history.Select(h => Encoding.UTF8.GetString(repository.GetFileContent(h.ContentId))));

                // Deleting by path removes b's version; a's stays.
                repository.Delete(b);
                history = repository.Get();
                Assert.Single(history);
                Assert.Equal("a-2", Encoding.UTF8.GetString(repository.GetFileContent(history[0].ContentId)));
                // An unknown content id gives null rather than an exception.
                Assert.Null(repository.GetFileContent(999));
            });
        }

        [Fact]
        public void RepairDB_CopiesEveryVersionIntoAFreshDatabase()
        {
            Sandbox.Run(folder =>
            {
                string a = Path.Combine(folder, "a.docx");
                var repository = new FileInfoRepository();
                File.WriteAllText(a, "one");
                repository.Add(new FileHistory { FileFullPath = a, LastAccessTime = new DateTime(2024, 4, 1, 8, 0, 0), XbrlInfo = new XBRLInfo { SN = "1" } });
                File.WriteAllText(a, "two");
                repository.Add(new FileHistory { FileFullPath = a, LastAccessTime = new DateTime(2024, 4, 2, 8, 0, 0), XbrlInfo = new XBRLInfo { SN = "2" } });

                // RepairDB must keep both versions of a.docx and each version's own XBRL info.
                repository.RepairDB();

                List<FileHistory> history = repository.Get();
                // The order after the repair is not checked, so contents and SNs are sorted before
                // comparing.
                Assert.Equal(new[] { "one", "two" }, history.Select(h => Encoding.UTF8.GetString(repository.GetFileContent(h.ContentId))).OrderBy(s => s));
                Assert.Equal(new[] { "1", "2" }, history.Select(h => h.XbrlInfo.SN).OrderBy(s => s));
                // No FileHistory_*.db file may be left behind in the Data folder.
                Assert.Empty(Directory.GetFiles(Path.Combine(folder, "Data"), "FileHistory_*.db"));
            });
        }
    }
}
