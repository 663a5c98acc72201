using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace IxlaLix.ReportSystem.Common.Tests
{
    public class UserAndBrokerTests
    {
        [Fact]
        public void Users_AreAddedUpdatedListedAndDeleted()
        {
            Sandbox.Run(folder =>
            {
                var repository = new UserInfoRepository();
                var alice = new UserInfo
                {
                    UserName = "alice", Password = "secret", Contact = "A", SymbolCode = "600000", SymbolName = "Bank",
                    HostingBrokerId = 7, VipType = VipType.VIP, UserType = UserType.Broker, AutoLogin = true,
                    ExpireDate = new DateTime(2030, 1, 2), LastLoginTime = new DateTime(2024, 5, 6, 7, 8, 9)
                };
                Assert.True(repository.AddOrUpdateUserInfo(alice));
                Assert.True(repository.AddOrUpdateUserInfo(new UserInfo { UserName = "bob", Contact = "B" }));
                alice.Contact = "A2";
                // Saving alice again under the same user name updates her row in place, and the
                // list still holds two users.
                Assert.True(repository.AddOrUpdateUserInfo(alice));

                List<UserInfo> users = repository.GetAllUserInfos();
                Assert.Equal(new[] { "alice", "bob" }, users.Select(u => u.UserName).OrderBy(n => n));
                UserInfo stored = users.Single(u => u.UserName == "alice");
                Assert.Equal("A2", stored.Contact);
                // The password reads back as the same value that was given.
                Assert.Equal("secret", stored.Password);
                Assert.Equal(7, stored.HostingBrokerId);
                Assert.Equal(VipType.VIP, stored.VipType);
                Assert.Equal(UserType.Broker, stored.UserType);
                Assert.True(stored.AutoLogin);
                Assert.Equal(new DateTime(2030, 1, 2), stored.ExpireDate);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), stored.LastLoginTime);
                // A user saved without a password reads back with null, not an empty string.
                Assert.Null(users.Single(u => u.UserName == "bob").Password);

                Assert.True(repository.DelUserInfo("alice"));
                // Deleting a user that is already gone returns false.
                Assert.False(repository.DelUserInfo("alice"));
                Assert.Equal(new[] { "bob" }, repository.GetAllUserInfos().Select(u => u.UserName));
            });
        }

        [Fact]
        public void SavingBrokers_ReplacesTheWholeList()
        {
            Sandbox.Run(folder =>
            {
                var repository = new BrokerInfoRepository();
                // BrokerId "2" appears twice. The later entry wins, which leaves two brokers.
                repository.SaveAllBrokerInfos(new List<BrokerInfo>
                {
                    new BrokerInfo { BrokerId = "1", BrokerCode = "B01", BrokerSimpleName = "One", BrokerFullName = "Broker One" },
                    new BrokerInfo { BrokerId = "2", BrokerCode = "B02", BrokerSimpleName = "Two" },
                    new BrokerInfo { BrokerId = "2", BrokerCode = "B02", BrokerSimpleName = "Two again" }
                });
                List<BrokerInfo> brokers = repository.GetAllBrokerInfos();
                Assert.Equal(2, brokers.Count);
                Assert.Equal("Broker One", brokers.Single(b => b.BrokerId == "1").BrokerFullName);
                Assert.Equal("Two again", brokers.Single(b => b.BrokerId == "2").BrokerSimpleName);

                // A second save drops every broker that is not in the new list.
                repository.SaveAllBrokerInfos(new List<BrokerInfo> { new BrokerInfo { BrokerId = "3", BrokerCode = "B03", BrokerSimpleName = "Three" } });
                Assert.Equal(new[] { "3" }, repository.GetAllBrokerInfos().Select(b => b.BrokerId));
            });
        }
    }
}
