using System.Collections.Generic;
using System.Linq;
using OfficeInteropeLibrary;
using Xunit;

namespace IxlaLix.ReportSystem.Common.Tests
{
    public class MessageAndInteropTests
    {
        /// <summary>
        /// Only id, user, page and message text vary. The other serialized columns get fixed short
        /// values, so rows differ only in what the tests check.
        /// </summary>
        private static LocalMessages Message(long id, int user, int page, string text)
        {
            return new LocalMessages
            {
                ID = id, UserID = user, Page = page, TbMessageSerialized = text, TbNoticeSerialized = "n",
                TbReadRecordSerialized = "r", TbUserInfoSerialized = "u", TbConversationInfoSerialized = "c"
            };
        }

        [Fact]
        public void LocalMessages_AreCachedPerUserAndPage()
        {
            Sandbox.Run(folder =>
            {
                var repository = new LocalMessagesRepository();
                repository.SaveAllLocalMessagess(new List<LocalMessages> { Message(1, 10, 1, "m1"), Message(2, 10, 2, "m2"), Message(3, 20, 1, "m3") });

                // Only user 10's page 1 row comes back, not user 20's page 1 row.
                Assert.Equal(new[] { "m1" }, repository.GetPagedResult(10, 1, false).Select(m => m.TbMessageSerialized));
                Assert.Equal(2, repository.GetItem(2, 10).Page);
                // GetItem matches both id and user. Id 3 belongs to user 20, so asking for it
                // under user 10 gives null.
                Assert.Null(repository.GetItem(3, 10));
                Assert.Equal(2, repository.GetAllLocalMessagess(10).Count);
                Assert.Equal(2, repository.GetLocalMessageCount(10));

                LocalMessages changed = Message(1, 10, 1, "m1 read");
                Assert.True(repository.UpdateItem(changed));
                Assert.Equal("m1 read", repository.GetItem(1, 10).TbMessageSerialized);

                // ClearRecords removes only the given user's rows, and user 20 keeps its one row.
                repository.ClearRecords(10);
                Assert.Equal(0, repository.GetLocalMessageCount(10));
                Assert.Equal(1, repository.GetLocalMessageCount(20));
            });
        }

        [Fact]
        public void InsertOrUpdate_OnAnExistingKey_ChangesOnlyTheUpdateColumns()
        {
            Sandbox.Run(folder =>
            {
                var repository = new LocalMessagesRepository();
                repository.SaveAllLocalMessagess(new List<LocalMessages> { Message(5, 10, 1, "first") });
                LocalMessages withTime = Message(5, 10, 1, "first");
                withTime.UpdateTime = "2024-01-01";
                // UpdateItem does write UpdateTime, which gives the later save a stored value it
                // must leave alone.
                repository.UpdateItem(withTime);

                // The save's update part sets page, user and the serialized columns, not UpdateTime.
                LocalMessages again = Message(5, 11, 3, "second");
                again.UpdateTime = "2099-12-31";
                repository.SaveAllLocalMessagess(new List<LocalMessages> { again });

                // The row is read straight from the table records because the save moved it from
                // user 10 to user 11.
                LOCALMESSAGES row = LOCALMESSAGES.Records.Single(m => m.ID == 5);
                Assert.Equal(3, row.Page);
                Assert.Equal(11, row.UserID);
                Assert.Equal("second", row.TbMessageSerialized);
                Assert.Equal("2024-01-01", row.UpdateTime);
            });
        }

        [Fact]
        public void VariableTransport_PassesValuesThroughTheInteropTable()
        {
            Sandbox.Run(folder =>
            {
                // A variable name that was never set reads back as null.
                Assert.Null(VariableTransport.GetValue("ActiveReport"));
                Assert.True(VariableTransport.SetValue("ActiveReport", "GB0101"));
                Assert.True(VariableTransport.SetValue("Other", "x"));
                // Setting an existing name overwrites its value, so the table ends with two names,
                // not three.
                Assert.True(VariableTransport.SetValue("ActiveReport", "GB0301"));

                Assert.Equal("GB0301", VariableTransport.GetValue("ActiveReport"));
                var all = new OfficeInteropeRepository().GetAllOfficeInteropes();
                Assert.Equal(new[] { "ActiveReport", "Other" }, all.Select(o => o.VariableName).OrderBy(n => n));
            });
        }
    }
}
