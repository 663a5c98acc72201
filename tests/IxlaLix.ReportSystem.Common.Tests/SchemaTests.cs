using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using PRILATO.Common.Sqlite;
using Xunit;

namespace IxlaLix.ReportSystem.Common.Tests
{
    public class SchemaTests
    {
        /// <summary>
        /// Pooling is off, so disposing the connection closes the file before the code under test
        /// opens it.
        /// </summary>
        private static void RunSql(string file, string sql, params object[] values)
        {
            // The SQLite native provider has to be set up before this helper opens its first
            // connection.
            SQLitePCL.Batteries_V2.Init();
            using (var connection = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    command.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void AnOlderUserTable_GainsTheNewerColumns()
        {
            Sandbox.Run(folder =>
            {
                // The user table as an older version created it: no UserType and AutoLogin columns.
                string db = Path.Combine(folder, DefineValues.UserDatabaseFileName + DefineValues.UserDatabaseSQLiteFileExtention);
                RunSql(db, @"CREATE TABLE [UserInfo] ([UserName] varchar PRIMARY KEY, [EncryptedPassword] varchar, [SymbolCode] varchar,
                    [SymbolName] varchar, [CellphoneNumber] varchar, [Contact] varchar, [BrokerId] integer, [ExpireDate] varchar,
                    [LastLoginTime] varchar, [VipType] varchar)");
                RunSql(db, "INSERT INTO [UserInfo] ([UserName], [Contact], [VipType]) VALUES (@p0, @p1, @p2)", "old", "kept", "1");

                // Opening the repository over the older table must keep its existing row while
                // adding the columns.
                var repository = new UserInfoRepository();
                UserInfo old = repository.GetAllUserInfos().Single();
                Assert.Equal("kept", old.Contact);
                // The stored text "1" reads back as VipType.VIP.
                Assert.Equal(VipType.VIP, old.VipType);

                // Storing UserType and AutoLogin only works once the upgrade has added those
                // columns.
                Assert.True(repository.AddOrUpdateUserInfo(new UserInfo { UserName = "new", UserType = UserType.Fund, AutoLogin = true }));
                UserInfo added = repository.GetAllUserInfos().Single(u => u.UserName == "new");
                Assert.Equal(UserType.Fund, added.UserType);
                Assert.True(added.AutoLogin);
            });
        }

        [Fact]
        public void AStepAlreadyApplied_IsNotRunAgain()
        {
            Sandbox.Run(folder =>
            {
                // A LocalMessages table from before the index step; its CREATE INDEX fails if run twice.
                string db = Path.Combine(folder, ApplicationHelper.SYSTEM_DB_FILENAME);
                RunSql(db, @"CREATE TABLE [LocalMessages] ([ID] integer PRIMARY KEY, [UserID] integer, [Page] integer, [TbMessageSerialized] text,
                    [TbNoticeSerialized] text, [TbReadRecordSerialized] text, [UpdateTime] text, [TbUserInfoSerialized] text,
                    [TbConversationInfoSerialized] text)");

                // This first repository call runs the upgrade steps, and these create the index.
                Assert.Equal(0, new LocalMessagesRepository().GetLocalMessageCount(1));
                // A second initialisation over the same file. Getting past it shows the index step
                // was recorded and skipped.
                LOCALMESSAGES.Init(DBHelper.CreateDBConnectionPool<SystemDBUpdater>(db, 1, null));

                using (var connection = new SqliteConnection("Data Source=" + db + ";Pooling=False"))
                {
                    connection.Open();
                    var command = connection.CreateCommand();
                    command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'index' AND name = 'IX_LOCALMESSAGES_USERID_PAGE'";
                    // SQLite returns COUNT(*) as a long, hence 1L.
                    Assert.Equal(1L, command.ExecuteScalar());
                }
            });
        }
    }
}
