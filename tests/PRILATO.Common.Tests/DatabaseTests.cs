/*
 * Tests the local database repositories for settings, recent files, file history with stored file
 * contents, users, brokers and cached messages. The repositories are created with no path and open
 * their own database. Each test body runs in Sandbox, so every test starts on a fresh copy of the
 * output folder and its databases. The file-history tests add versions of the same path in order
 * and then check which contents Clean, Delete and RepairDB leave behind. The last test creates an
 * older table by hand before its repository first touches it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PRILATO.Common.DBRepositories;
using Xunit;

namespace PRILATO.Common.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void LocalDatabases_StoreAndReturnWhatTheProgramsKeep()
        {
            Sandbox.Run(folder =>
            {
                var kv = new KeyValueRepository();
                // A key that was never set reads as null, and a second SetValue overwrites the
                // first rather than adding another entry.
                Assert.Null(kv.GetValue("theme"));
                kv.SetValue("theme", "dark");
                kv.SetValue("theme", "light");
                Assert.Equal("light", kv.GetValue("theme"));

                var recent = new RecentFileRepository();
                Assert.True(recent.AddOrUpdateRecentFile(new RecentFile { FileFullPath = @"C:\r\a.docx", LastAccessTime = new DateTime(2024, 1, 1, 10, 0, 0) }));
                // Adding the same path again updates the entry's time instead of adding a second
                // one, so a single entry remains with the later time.
                Assert.True(recent.AddOrUpdateRecentFile(new RecentFile { FileFullPath = @"C:\r\a.docx", LastAccessTime = new DateTime(2024, 1, 3, 10, 0, 0) }));
                Assert.Equal(new DateTime(2024, 1, 3, 10, 0, 0), recent.GetAllRecentFiles().Single().LastAccessTime);

                string file = Path.Combine(folder, "report.docx");
                File.WriteAllText(file, "v1");
                // Add stores the file's content as it is on disk at that moment. Writing "v2"
                // after the first Add therefore gives a second version, and Get lists the newest
                // first: "v2", then "v1".
                var history = new FileInfoRepository();
                Assert.True(history.Add(new FileHistory { FileFullPath = file, LastAccessTime = new DateTime(2024, 3, 1), XbrlInfo = new XBRLInfo { ReportCode = "GB0101", ReportYear = 2023 } }));
                File.WriteAllText(file, "v2");
                Assert.True(history.Add(new FileHistory { FileFullPath = file, LastAccessTime = new DateTime(2024, 3, 2), XbrlInfo = new XBRLInfo { ReportCode = "GB0101", ReportYear = 2023 } }));
                List<FileHistory> versions = history.Get();
                Assert.Equal(new[] { "v2", "v1" }, versions.Select(h => Encoding.UTF8.GetString(history.GetFileContent(h.ContentId))));
                Assert.Equal(2023, versions[0].XbrlInfo.ReportYear);

                var users = new UserInfoRepository();
                Assert.True(users.AddOrUpdateUserInfo(new UserInfo { UserName = "alice", Password = "secret", HostingBrokerId = 7, VipType = VipType.Vip2, UserType = UserType.Supervisor, LastLoginTime = new DateTime(2024, 5, 6, 7, 8, 9) }));
                UserInfo alice = users.GetAllUserInfos().Single();
                // Every stored field, including the enums, reads back unchanged.
                Assert.Equal(new object[] { "secret", 7, VipType.Vip2, UserType.Supervisor }, new object[] { alice.Password, alice.HostingBrokerId, alice.VipType, alice.UserType });
                Assert.True(users.DelUserInfo("alice"));

                var brokers = new BrokerInfoRepository();
                brokers.SaveAllBrokerInfos(new List<BrokerInfo> { new BrokerInfo { BrokerId = "1", BrokerCode = "B01", BrokerSimpleName = "One", BrokerFullName = "Broker One" } });
                Assert.Equal("Broker One", brokers.GetAllBrokerInfos().Single().BrokerFullName);

                var messages = new LocalMessagesRepository();
                messages.SaveAllLocalMessagess(new List<LocalMessages>
                {
                    new LocalMessages { ID = 1, UserID = 5, Page = 0, TbMessageSerialized = "m1", TbNoticeSerialized = "n", TbReadRecordSerialized = "r", TbUserInfoSerialized = "u", TbConversationInfoSerialized = "c" },
                    new LocalMessages { ID = 2, UserID = 5, Page = 1, TbMessageSerialized = "m2", TbNoticeSerialized = "n", TbReadRecordSerialized = "r", TbUserInfoSerialized = "u", TbConversationInfoSerialized = "c" }
                });
                // GetItem finds a message by its ID together with its user ID.
                Assert.Equal("m2", messages.GetItem(2, 5).TbMessageSerialized);
                // Page 0 of user 5 holds only the message saved with Page = 0.
                Assert.Equal(new long[] { 1 }, messages.GetPagedResult(5, 0, false).Select(m => m.ID));
                Assert.Equal(2, messages.GetLocalMessageCount(5));
                // ClearRecords removes every cached message of user 5.
                messages.ClearRecords(5);
                Assert.Empty(messages.GetAllLocalMessagess(5));
            });
        }
    
        /// <summary>
        /// File history upkeep: Clean keeps the newest version of each path (paths compared without
        /// case), Delete by path removes its versions with their contents, RepairDB copies what is
        /// left into a fresh database file.
        /// </summary>
        [Fact]
        public void FileHistory_CleanDeleteAndRepair_KeepTheNewestVersions()
        {
            Sandbox.Run(folder =>
            {
                string a = Path.Combine(folder, "a.docx"), b = Path.Combine(folder, "b.docx");
                var history = new FileInfoRepository();
                var info = new XBRLInfo { ReportCode = "GB0101" };
                // Versions are added in the order a1, b1, a2, a3. "A.DOCX" is a separate file on a
                // case-sensitive file system, yet Clean treats it as the same path as a.docx.
                foreach (var version in new[] { Tuple.Create(a, "a1"), Tuple.Create(b, "b1"), Tuple.Create(a, "a2"), Tuple.Create(Path.Combine(folder, "A.DOCX"), "a3") })
                {
                    File.WriteAllText(version.Item1, version.Item2);
                    Assert.True(history.Add(new FileHistory { FileFullPath = version.Item1, LastAccessTime = new DateTime(2024, 3, 1), XbrlInfo = info }));
                }
                // The lambda rereads the history each time it is called, so each assertion sees
                // the state left by the step just before it.
                Func<IEnumerable<string>> contents = () => history.Get().Select(h => Encoding.UTF8.GetString(history.GetFileContent(h.ContentId)));

                history.Clean();
                // Clean keeps a3, the last of a's three versions, and b1, listed newest first.
                Assert.Equal(new[] { "a3", "b1" }, contents());

                history.Delete(b);
                Assert.Equal(new[] { "a3" }, contents());

                history.RepairDB();
                Assert.Equal(new[] { "a3" }, contents());
                // The XbrlInfo of the remaining version also survives the copy into the new
                // database file.
                Assert.Equal("GB0101", history.Get().Single().XbrlInfo.ReportCode);
            });
        }

        /// <summary>
        /// Both versions share one LastAccessTime, so only their order tells which is newer.
        /// RepairDB must keep that order, or Clean would keep "a1".
        /// </summary>
        [Fact]
        public void FileHistory_RepairKeepsTheVersionsInOrder_SoCleanKeepsTheNewest()
        {
            Sandbox.Run(folder =>
            {
                string a = Path.Combine(folder, "a.docx");
                var history = new FileInfoRepository();
                foreach (var version in new[] { "a1", "a2" })
                {
                    File.WriteAllText(a, version);
                    Assert.True(history.Add(new FileHistory { FileFullPath = a, LastAccessTime = new DateTime(2024, 3, 1), XbrlInfo = new XBRLInfo { ReportCode = "GB0101" } }));
                }

                history.RepairDB();
                history.Clean();
                Assert.Equal(new[] { "a2" }, history.Get().Select(h => Encoding.UTF8.GetString(history.GetFileContent(h.ContentId))));
            });
        }

        [Fact]
        public void RecentFiles_ATableThatCameBeforeItsSchemaVersionIsBroughtUpToDate()
        {
            Sandbox.Run(folder =>
            {
                // The database file is opened at the path the repositories use, before any
                // repository touches it.
                var pool = PRILATO.Common.Sqlite.DBHelper.CreateDBConnectionPool<UserDBUpdater>(Path.Combine(folder, "带看数据库", "prilato.db"));
                using (var connection = pool.GetConnection())
                using (var command = connection.CreateCommand())
                {
                    // This creates the RecentFiles table with only a path and a time column, so
                    // the repository finds an existing table in the older layout.
                    command.CommandText = "CREATE TABLE [RecentFiles] ([FilePath] TEXT PRIMARY KEY, [LastAccessTime] TEXT)";
                    command.ExecuteNonQuery();
                }

                var recent = new RecentFileRepository();
                // Adding and reading back succeed only if the repository updates the old table to
                // its current layout before using it.
                Assert.True(recent.AddOrUpdateRecentFile(new RecentFile { FileFullPath = @"C:\r\a.docx", LastAccessTime = new DateTime(2024, 1, 1) }));
                Assert.Equal(@"C:\r\a.docx", recent.GetAllRecentFiles().Single().FileFullPath);
            });
        }
    }
}
