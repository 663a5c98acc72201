using System;
using System.Linq;
using GarteLix.MSG;
using IxlaLix.ReportSystem.Common;
using Xunit;
using UserInfo = IxlaLix.ReportSystem.Common.UserInfo;

namespace GarteLix.Tests
{
    /// <summary>Jobs 1 and 2: accounts on the account server and the local user database.</summary>
    public class AccountTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own local
        /// server, and Dispose stops it when the test ends.
        /// </summary>
        private readonly LocalServer server = new LocalServer();

        public void Dispose() => server.Dispose();

        /// <summary>Registers user@example.com (phone 13800000001, password pwd1) through the service.</summary>
        internal static void Register(string serverRoot, string userName = "user@example.com", string phone = "13800000001")
        {
            IDataService ds = DataServiceLocator.GetDataService();
            // The PIN has to be sent first, because Call.Pin reads it back from what the server
            // recorded under serverRoot for this phone.
            Call.Await(cb => ds.SendPinCode(phone, PINCodePurpose.Register, cb));
            string pin = Call.Pin(serverRoot, phone);
            // Checking the right PIN does not use it up, since the registration below still takes
            // the same PIN.
            Assert.True(Call.Await<bool>(cb => ds.CheckPinCode(phone, pin, cb)));
            // The name must still be free, so this can run only once per server.
            Assert.False(Call.Await<bool>(cb => ds.UserNameExists(userName, cb)));
            var user = new MSG.UserInfo { UserName = userName, PhoneNumber = phone, ContactPerson = "张三", Email = userName, UserType = UserType.Registered, VipType = VipType.NotVip };
            Call.Await(cb => ds.UserRegister(user, pin, "pwd1", cb));
        }

        [Fact]
        public void LogIn_GoesOnline_LogOutAndSwitchAccount_KeepTheLocalUsers()
        {
            Sandbox.Run((folder, root) =>
            {
                Register(root);
                IDataService ds = DataServiceLocator.GetDataService();

                // The mixed-case name still logs in, so user names are matched without regard to
                // case.
                var login = Call.Await<Tuple<MSG.UserInfo, Guid>>(cb => ds.UserLogin("User@Example.com", "pwd1", (u, t, e) => cb(Tuple.Create(u, t), e)));
                Assert.Equal("13800000001", login.Item1.PhoneNumber);
                Assert.Equal(VipType.NotVip, login.Item1.VipType);
                Assert.NotEqual(Guid.Empty, login.Item2);
                // A wrong password comes back as a plain Exception whose message is the text the
                // user sees.
                var wrong = Assert.Throws<Exception>(() => Call.Await<Guid>(cb => ds.UserLogin("user@example.com", "bad", (u, t, e) => cb(t, e))));
                Assert.Equal("用户名或密码错误", wrong.Message);

                // the ticket login the web pages use
                MSG.UserInfo info;
                Guid ticket;
                ds.UserLoginSync("user@example.com", "pwd1", 5, out info, out ticket);
                Assert.NotEqual(Guid.Empty, ticket);

                // offline: no server answers, every host is tried and a network error comes back
                var offline = new DataService(new[] { "127.0.0.1:1", "127.0.0.1:2" });
                // Nothing listens on ports 1 and 2 of the loopback address, so both hosts fail and
                // only the network error is left.
                var down = Assert.Throws<Exception>(() => Call.Await<Guid>(cb => offline.UserLogin("user@example.com", "pwd1", (u, t, e) => cb(t, e))));
                Assert.Equal("网络访问错误，请检查您的网络连接是否正常。", down.Message);

                // the local user kept for auto-login, removed by log-out
                var repository = new UserInfoRepository();
                repository.AddOrUpdateUserInfo(new UserInfo { UserName = login.Item1.UserName, Password = "pwd1", AutoLogin = true, LastLoginTime = DateTime.Now });
                // Log-out clears every stored local user, not just the one added above.
                Assert.True(UserStatusViewModel.Instance.DeleteLocalUserInfos());
                Assert.Empty(repository.GetAllUserInfos());
            }, server);
        }
    
        [Fact]
        public void ResetAndChangePassword_AndEditUserInfo_TakeEffectOnTheServer()
        {
            Sandbox.Run((folder, root) =>
            {
                Register(root);
                IDataService ds = DataServiceLocator.GetDataService();
                // the PIN is checked and spent: a second use is refused
                Call.Await(cb => ds.SendPinCode("13800000001", PINCodePurpose.ResetPassword, cb));
                string pin = Call.Pin(root, "13800000001");
                Assert.False(Call.Await<bool>(cb => ds.CheckPinCode("13800000001", "x" + pin, cb)));
                Call.Await(cb => ds.ResetPassword("13800000001", pin, "pwd2", cb));
                Assert.Throws<Exception>(() => Call.Await(cb => ds.ResetPassword("13800000001", pin, "pwd3", cb)));
                Assert.Throws<Exception>(() => Call.Await(cb => ds.SendPinCode("13800000001", PINCodePurpose.Register, cb)));

                Assert.Throws<Exception>(() => Call.Await(cb => ds.ChangePassword("user@example.com", "pwd1", "pwd3", cb)));
                Call.Await(cb => ds.ChangePassword("User@example.com", "pwd2", "pwd3", cb));

                Call.Await(cb => ds.ModifyUserInfo(new MSG.UserInfo { UserName = "user@example.com", ContactPerson = "李四", PhoneNumber = "13800000001", StockCode = "600000" }, cb));
                Assert.Equal("李四", Call.Await<MSG.UserInfo>(cb => ds.UserLogin("user@example.com", "pwd3", (u, t, e) => cb(u, e))).ContactPerson);
                Assert.True(Call.Await<bool>(cb => ds.UserNameExists("user@example.com", cb)));
            }, server);
        }

        [Fact]
        public void TicketLogIn_WithTheFirstHostDown_SucceedsOnTheNextHost()
        {
            Sandbox.Run((folder, root) =>
            {
                Register(root);
                // The first host refuses the connection, so the ticket can only come from the
                // local server listed second.
                var failover = new DataService(new[] { "127.0.0.1:1", AppConfig.ServerUrls[0] });
                MSG.UserInfo info;
                Guid ticket;
                failover.UserLoginSync("user@example.com", "pwd1", 5, out info, out ticket);
                Assert.NotEqual(Guid.Empty, ticket);
                Assert.Equal("13800000001", info.PhoneNumber);
            }, server);
        }
    }
}
