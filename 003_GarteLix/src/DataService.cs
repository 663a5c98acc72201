/*
 * Wraps a list of interchangeable user-service hosts behind callback-style calls for login,
 * registration, passwords, PIN codes, catalog queries, content, bug reports, notices and payment
 * orders. Each public method forwards to a private overload that carries a retry budget; that
 * overload builds a fresh JSON client for the current host, sends one request, and in a task
 * continuation either reports the result or, on a network error, moves to the next host and calls
 * itself again with one fewer retry. A success stores the host index in a static field, so
 * instances created later start at the host that last answered. Requests that carry a password
 * pass it through GetMD5Hash_bhService and then AESEncrypt, with the user name or phone number as
 * the second argument. Only UserLoginSync blocks; it loops over hosts instead of recursing and
 * signals failure through its out values rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using ZXing.Common;
using ZXing.QrCode;
using IxlaLix.ReportSystem.Common;
using ServiceStack;
using ServiceStack.Text;
using GarteLix.MSG;
using UserInfo = GarteLix.MSG.UserInfo;

namespace GarteLix
{
    /// <summary>
    /// Per-instance state is the host list and the current index; the only state shared between
    /// instances is LastSucceedUrlIndex. Every request reads currentUrlIndex at the moment its
    /// client is built, so a failover by one call also moves later calls on the same instance to
    /// the new host.
    /// </summary>
    class DataService : IDataService
    {
        #region 静态成员

        /// <summary>
        /// Written from task continuations after any successful call and read only by the
        /// constructor. Because it is static, an index recorded against one host list is reused as
        /// an index into the next instance's list, so it is only valid while every list passed in
        /// has more entries than this value.
        /// </summary>
        public static int LastSucceedUrlIndex = 0;

        #endregion

        string[] serverUrls;
        /// <summary>
        /// Index of the host the next client will target; advanced in a ring by SwithUrlIndex and
        /// copied to LastSucceedUrlIndex when a call succeeds.
        /// </summary>
        int currentUrlIndex = 0;

        // 同样的请求尝试的次数，如果调用失败，尝试另外ers的Url
        int retryTimes = 0;

        #region 构造函数

        /// <summary>
        /// The retry budget equals the host count, so an asynchronous call makes at most one first
        /// attempt plus one retry per host.
        /// </summary>
        public DataService(string[] serverUrls)
        {
            this.serverUrls = serverUrls;
            currentUrlIndex = LastSucceedUrlIndex; // 使用上次成功连接过的Url
            // With 3 hosts and a starting index of 2, a run of network failures tries hosts 2, 0,
            // 1 and then 2 again, so the starting host is tried twice before the error reaches the
            // callback.
            retryTimes = this.serverUrls.Length; // 尝试所有的Url
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// Recomputed on every read from currentUrlIndex, so a client built after SwithUrlIndex
        /// points at the new host, while a client already built keeps the address it was given.
        /// </summary>
        string ServiceUrl
        {
            get
            {
                return string.Format("http://{0}/bh/userservice/", serverUrls[currentUrlIndex]);
            }
        }

        /// <summary>
        /// 将服务器返回的异常，转为用户友好的异常
        /// </summary>
        /// <param name="serviceException"></param>
        /// <returns></returns>
        Exception Convert(Exception serviceException)
        {
            // Known failure types are wrapped in a new Exception whose message is meant for the
            // user, with the original kept as InnerException so callers can still reach the
            // service status or original type; any other exception is returned unchanged.
            if (serviceException is WebServiceException)
            {
                // ErrorMessage is the error text carried in the service's error response, so the
                // user sees the server's own message instead of the generic HTTP wording.
                return new Exception((serviceException as WebServiceException).ErrorMessage, serviceException);
            }
            // Network failures only reach this point once the retry budget is spent or when called
            // from outside the failover path; the message asks the user to check their connection.
            if (serviceException is System.Net.WebException)
            {
                return new Exception("网络访问错误，请检查您的网络连接是否正常。", serviceException);
            }
            // Raised when a response cannot be mapped onto the client's message types; the message
            // tells the user that client and server versions must match.
            if (serviceException is SerializationException)
            {
                return new Exception("客户端和服务器序列化异常，请确保两者版本一致", serviceException);
            }
            return serviceException;
        }

        /// <summary>
        /// A new client is built for every attempt so that it picks up the current ServiceUrl;
        /// callers wrap it in a using block and do not keep it.
        /// </summary>
        JsonServiceClient GetJsonServiceClient()
        {
            var client = new JsonServiceClient(ServiceUrl);
            client.SetCredentials("bhservice", "hibhservice");
            // Attaches the Basic authentication header to the first request instead of waiting for
            // the server to answer with an authentication challenge, saving a round trip on every
            // call.
            client.AlwaysSendBasicAuthHeader = true;

            return client;
        }

        /// <summary>
        /// Advances by one and wraps to 0 past the last entry, so with 3 hosts index 2 becomes 0.
        /// It never touches LastSucceedUrlIndex; only a successful call updates that.
        /// </summary>
        void SwithUrlIndex()
        {
            int index = this.currentUrlIndex + 1;
            if (index >= this.serverUrls.Length)
            {
                index = 0;
            }
            this.currentUrlIndex = index;
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 修改密码。除网络访问错误之外的异常，通过回调类型的参数(callback)返回。
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="currentPwd">当前密码</param>
        /// <param name="newPwd">新密码</param>
        /// <param name="callback">回调类型的参数，异步调用的结果由此回传</param>
        public void ChangePassword(string userName, string currentPwd, string newPwd, Action<Exception/*ChangePasswordANS返回结果*/> callback)
        {
            // Starts with the full retry budget taken from the constructor; the callback receives
            // null on success or the error otherwise.
            ChangePassword(userName, currentPwd, newPwd, callback, retryTimes);
        }

        /// <summary>
        /// Plaintext passwords, not their digests, are what the retry passes on, so every attempt
        /// recomputes the digests and encryption from scratch.
        /// </summary>
        void ChangePassword(string userName, string currentPwd, string newPwd, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                var transferClient = client.GetEncryptedClient("bh");
                // Both passwords go through the same digest helper before encryption, so the
                // server only receives the encrypted digests.
                var pwd = EncryptHelper.GetMD5Hash_bhService(currentPwd);
                var newPassorld = EncryptHelper.GetMD5Hash_bhService(newPwd);
                // Lowercasing happens before encryption so that the key argument is the same
                // whatever case the caller typed; the lowercased name is also what is sent and
                // what a retry receives.
                userName = userName.ToLower();
                var encryptCurPwd = EncryptHelper.AESEncrypt(pwd, userName);
                var encryptNewPwd = EncryptHelper.AESEncrypt(newPassorld, userName);

                // SendAsync returns at once, so this method returns before the server answers; the
                // outcome reaches the caller only through the callback, invoked from the
                // continuation below.
                var task = transferClient.SendAsync(new ChangePasswordREQ { UserName = userName, CurrentPassword = encryptCurPwd, NewPassword = encryptNewPwd });
                // The continuation sorts the finished task into three outcomes: success, a network
                // error with retries left (fail over), or any other error (report it).
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        // Recording the index here means the next DataService instance begins with
                        // this host instead of the one that failed.
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(null);
                    }
                    else
                    {
                        // A failed task wraps its error in an AggregateException; InnerException
                        // is the first wrapped error, and it is what both the retry test and
                        // Convert look at.
                        if (t.Exception.InnerException != null)
                        {
                            // Only a WebException with budget left triggers failover; any other
                            // error is converted and reported immediately without trying another
                            // host.
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                // The index must move before the recursive call, because that call
                                // builds its client from ServiceUrl; the recursion starts a
                                // complete new request rather than resending on this client.
                                this.SwithUrlIndex();
                                ChangePassword(userName, currentPwd, newPwd, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                // Once the budget reaches zero a network error is reported here,
                                // converted into the user-facing network message.
                                callback(Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            // With no inner exception the raw AggregateException is passed on,
                            // unconverted.
                            callback(t.Exception);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 获取用户的服务列表。除网络访问错误之外的异常，通过回调类型的参数(callback)返回。
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="callback"></param>
        public void GetUserServices(string userName, Action<UserServiceInfo, Exception> callback)
        {
            // Same failover pattern as ChangePassword, with the result delivered as the first
            // callback argument.
            GetUserServices(userName, callback, retryTimes);
        }

        void GetUserServices(string userName, Action<UserServiceInfo, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // Sent on the plain JSON client, not the encrypted one; the user name is passed
                // exactly as given, without lowercasing.
                var task = client.SendAsync<GetUsersServicesANS>(new GetUsersServicesREQ { UserName = userName });
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        // On success the callback receives the UsersService object of the response
                        // and a null exception; on failure it receives null and the error.
                        callback(t.Result.UsersService, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                GetUserServices(userName, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                callback(null, Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(null, t.Exception);
                        }
                    }
                });
            }
        }

        public void GetUserServices2(string userName, Action<List<PurchasedService>, Exception> callback)
        {
            // Returns the purchased-service list form of the user's services rather than the
            // single UsersService object from GetUserServices.
            GetUserServices2(userName, callback, retryTimes);
        }

        void GetUserServices2(string userName, Action<List<PurchasedService>, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // Uses the second request type, whose response carries a Services list, instead of
                // the GetUsersServicesREQ used above.
                var task = client.SendAsync<GetUsersServices2ANS>(new GetUsersServices2REQ { UserName = userName });
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(t.Result.Services, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                GetUserServices2(userName, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                callback(null, Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(null, t.Exception);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 查询指定用户是否已经存在。除网络访问错误之外的异常，通过回调类型的参数(callback)返回。
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="callback"></param>
        public void UserNameExists(string userName, Action<bool/*该用户名已存在*/, Exception> callback)
        {
            // The callback's bool is true when the name is already taken, per the parameter
            // comment.
            UserNameExists(userName, callback, retryTimes);
        }

        void UserNameExists(string userName, Action<bool, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // The response type is inferred from the request here, and only its Exists flag is
                // read.
                var task = client.SendAsync(new GetIsUserNameExistsREQ { UserName = userName });
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(t.Result.Exists, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                UserNameExists(userName, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                // Failure is reported as false plus an error, so a false value
                                // only means the name is free when the exception argument is null.
                                callback(false, Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(false, t.Exception);
                        }
                    }
                });
            }
        }

        public void GetAllUsersCount(Action<int, Exception> callback)
        {
            // Passes serverUrls.Length directly rather than retryTimes; the constructor sets them
            // to the same value, so the budget is the same as for the other calls.
            GetAllUsersCount(callback, serverUrls.Length);
        }

        void GetAllUsersCount(Action<int, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // The request has no fields; it asks only for the total count of users.
                var task = client.SendAsync<GetUsersCountANS>(new GetUsersCountREQ());
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(t.Result.Count, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                GetAllUsersCount(callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                // A failure reports 0, which looks like an empty user base unless
                                // the caller checks the exception argument first.
                                callback(0, Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(0, t.Exception);
                        }
                    }
                });
            }
        }

        public void GetAllBrokers(Action<List<BrokerInfo>, Exception> callback)
        {
            // Delivers the broker list in the callback, or null with the error once retries run
            // out.
            GetAllBrokers(callback, retryTimes);
        }

        private void GetAllBrokers(Action<List<BrokerInfo>, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // A parameterless request; the response type is inferred from GetAllBrokersREQ and
                // only its Brokers list is passed on.
                var task = client.SendAsync(new GetAllBrokersREQ());
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(t.Result.Brokers, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                GetAllBrokers(callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                callback(null, Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(null, t.Exception);
                        }
                    }
                });
            }
        }

        public void GetAllProducts(Action<List<Product>, Exception> callback)
        {
            // Delivers the product list in the callback, or null with the error once retries run
            // out.
            GetAllProducts(callback, retryTimes);
        }

        private void GetAllProducts(Action<List<Product>, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // A parameterless request; only the Products list of the response is passed on.
                var task = client.SendAsync(new GetAllProductsREQ());
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(t.Result.Products, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                GetAllProducts(callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                callback(null, Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(null, t.Exception);
                        }
                    }
                });
            }
        }


        public void ModifyUserInfo(UserInfo userInfo, Action<Exception/*ModifyUserInfoANS返回结果*/> callback)
        {
            // The callback receives null on success; there is no returned data beyond the absence
            // of an error.
            ModifyUserInfo(userInfo, callback, retryTimes);
        }

        void ModifyUserInfo(UserInfo userInfo, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // Sent through the encrypted client, but the UserInfo object is sent as given,
                // with no lowercasing or hashing of any field.
                var transferClient = client.GetEncryptedClient("bh");
                var task = transferClient.SendAsync(new ModifyUserInfoREQ { UserInfo = userInfo });
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                // The same UserInfo instance is resent on failover, so any change
                                // the caller makes to it before the retry runs is included in the
                                // retried request.
                                ModifyUserInfo(userInfo, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                callback(Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(t.Exception);
                        }
                    }
                });
            }
        }


        /// <summary>
        /// 发送短信验证码。除网络访问错误之外的异常，通过回调类型的参数(callback)返回。
        /// </summary>
        /// <param name="phoneNumber">手机号码</param>
        /// <param name="purpose">此短信验证码的用途</param>
        /// <param name="callback">回调委托</param>
        public void SendPinCode(string phoneNumber, PINCodePurpose purpose, Action<Exception> callback)
        {
            // The purpose value goes to the server with the phone number, so a PIN code requested
            // for one purpose is tagged with it.
            SendPinCode(phoneNumber, purpose, callback, retryTimes);
        }

        void SendPinCode(string phoneNumber, PINCodePurpose purpose, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // Unlike the password calls, this request uses the plain JSON client.
                var task = client.SendAsync(new SendPhonePINCodeREQ { PhoneNumber = phoneNumber, Purpose = purpose });
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                SendPinCode(phoneNumber, purpose, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                callback(Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(t.Exception);
                        }
                    }
                });

            }
        }

        /// <summary>
        /// 重置密码。除网络访问错误之外的异常，通过回调类型的参数(callback)返回。
        /// </summary>
        /// <param name="phoneNumber">手机号码，也就是用户名</param>
        /// <param name="pinCode">短信验证码</param>
        /// <param name="newPwd">新的用户密码</param>
        /// <param name="callback">回调委托</param>
        public void ResetPassword(string phoneNumber, string pinCode, string newPwd, Action<Exception> callback)
        {
            // The phone number doubles as the user name here, per the parameter comment.
            ResetPassword(phoneNumber, pinCode, newPwd, callback, retryTimes);
        }

        void ResetPassword(string phoneNumber, string pinCode, string newPwd, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                var transferClient = client.GetEncryptedClient("bh");
                // The new password is digested and then encrypted with the phone number as the key
                // argument.
                var newPassorld = EncryptHelper.GetMD5Hash_bhService(newPwd);
                // The phone number is not lowercased before use as the key, unlike the user name
                // in the login, registration and change-password calls.
                var encryctPwd = EncryptHelper.AESEncrypt(newPassorld, phoneNumber);

                // The PIN code is sent unencrypted in the request body, alongside the encrypted
                // password, through the encrypted client.
                var task = transferClient.SendAsync(new ResetPasswordREQ { PhoneNumber = phoneNumber, PinCode = pinCode, Password = encryctPwd });
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                ResetPassword(phoneNumber, pinCode, newPwd, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                callback(Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(t.Exception);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 检查短信验证码是否正确。除网络访问错误之外的异常，通过回调类型的参数(callback)返回。
        /// </summary>
        /// <param name="phoneNumber">手机号码</param>
        /// <param name="code">短信验证码</param>
        /// <param name="callback">回调委托</param>
        public void CheckPinCode(string phoneNumber, string code, Action<bool/* 短信验证码是否正确*/, Exception> callback)
        {
            // The callback's bool says whether the PIN code is correct, per the parameter comment.
            CheckPinCode(phoneNumber, code, callback, retryTimes);
        }

        void CheckPinCode(string phoneNumber, string code, Action<bool, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // Checked through the encrypted client, while SendPinCode, which issues the code,
                // uses the plain one.
                var transferClient = client.GetEncryptedClient("bh");
                var task = transferClient.SendAsync(new CheckPINCodeREQ { PinCode = code, PhoneNumber = phoneNumber });
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(t.Result.IsValid, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                CheckPinCode(phoneNumber, code, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                // A failed check and a wrong code both yield false; only the
                                // exception argument tells them apart.
                                callback(false, Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(false, t.Exception);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 用户注册。除网络访问错误之外的异常，通过回调类型的参数(callback)返回。
        /// </summary>
        /// <param name="userInfo">用户信息</param>
        /// <param name="pinCode">短信验证码</param>
        /// <param name="password">用户密码</param>
        /// <param name="callback">回调委托</param>
        public void UserRegister(UserInfo userInfo, string pinCode, string password, Action<Exception> callback)
        {
            // Combines the PIN code, the profile and the password in one request, so registration
            // and code verification happen in a single call.
            UserRegister(userInfo, pinCode, password, callback, retryTimes);
        }

        void UserRegister(UserInfo userInfo, string pinCode, string password, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                var transferClient = client.GetEncryptedClient("bh");
                // The lowercased name is used only as the encryption key; userInfo itself is sent
                // unchanged, with UserName in whatever case the caller gave.
                var userName = userInfo.UserName.ToLower();
                var pwd = EncryptHelper.GetMD5Hash_bhService(password);
                var encryctPwd = EncryptHelper.AESEncrypt(pwd, userName);
                // A retry passes the plaintext password again, so the digest and encryption are
                // recomputed for each attempt.
                var task = transferClient.SendAsync(new UserRegisterREQ { PINCode = pinCode, User = userInfo, Password = encryctPwd });
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                UserRegister(userInfo, pinCode, password, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                callback(Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(t.Exception);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 用户登录。除网络访问错误之外的异常，通过回调类型的参数(callback)返回。
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">用户密码</param>
        /// <param name="callback">回调委托</param>
        public void UserLogin(string userName, string password, Action<UserInfo/*用户信息*/, Guid/*验证令牌*/, Exception> callback)
        {
            // The callback receives the user profile and the Guid token on success.
            UserLogin(userName, password, callback, retryTimes);
        }

        void UserLogin(string userName, string password, Action<UserInfo/*用户信息*/, Guid/*验证令牌*/, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                var transferClient = client.GetEncryptedClient("bh");
                var pwd = EncryptHelper.GetMD5Hash_bhService(password);
                // Lowercasing precedes encryption, so the key matches the one used when
                // registering and changing the password, where the name is also lowercased.
                userName = userName.ToLower();
                var encryctPwd = EncryptHelper.AESEncrypt(pwd, userName);
                var task = transferClient.SendAsync(new LogInREQ { UserName = userName, Password = encryctPwd });
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        // Token and UserInfo both come from the same response; on success the
                        // exception argument is null.
                        callback(t.Result.UserInfo, t.Result.Token, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                UserLogin(userName, password, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                // On failure the profile is null and the token is Guid.Empty, so
                                // an empty token also marks a failed login.
                                callback(null, default(Guid), Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(null, default(Guid), t.Exception);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Blocking version of UserLogin: it runs on the caller's thread and returns results
        /// through out parameters instead of a callback.
        /// </summary>
        public void UserLoginSync(string userName, string password, int timeoutS, out UserInfo userInfo, out Guid token)
        {
            using (var client = GetJsonServiceClient())
            {
                // timeoutS is whole seconds, so 5 gives a 5-second limit per attempt; with 3 hosts
                // a full run of timeouts can block for about 15 seconds.
                client.Timeout = new TimeSpan(0, 0, timeoutS);
                // The encrypted client is made from the already configured client, after the
                // timeout has been set.
                var transferClient = client.GetEncryptedClient("bh");
                var pwd = EncryptHelper.GetMD5Hash_bhService(password);
                userName = userName.ToLower();
                var encryctPwd = EncryptHelper.AESEncrypt(pwd, userName);

                // The loop runs at most retryTimes attempts, one per host, unlike the async calls,
                // which make one more; with 3 hosts starting at 1 it tries 1, 2, 0.
                var remainRetryTimes = retryTimes;
                // Defaults are assigned before the loop so the out parameters hold null and
                // Guid.Empty on every path that does not succeed.
                userInfo = null;
                token = default(Guid);
                while (remainRetryTimes > 0)
                {
                    try
                    {
                        // Send blocks until the response arrives or an exception is thrown; the
                        // encrypted request is built once and resent unchanged on each attempt.
                        var ans = transferClient.Send(new LogInREQ { UserName = userName, Password = encryctPwd });

                        LastSucceedUrlIndex = this.currentUrlIndex;
                        userInfo = ans.UserInfo;
                        token = ans.Token;
                        return;
                    }
                    catch (Exception exc)
                    {
                        // Both the exception and its inner exception are tested, because a network
                        // failure may arrive wrapped in another exception type on this synchronous
                        // path.
                        if ((exc is System.Net.WebException || exc.InnerException is System.Net.WebException) && remainRetryTimes > 0)
                        {
                            this.SwithUrlIndex();
                            // The same client is kept, so its base address is moved to the new
                            // host instead of building a new client.
                            client.SetBaseUri(ServiceUrl);
                            remainRetryTimes--;
                        }
                        else
                        {
                            // Any other error ends the method without rethrowing, leaving userInfo
                            // null and token empty; the caller cannot see what went wrong, and
                            // running out of hosts ends the same way.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 广告内容。
        /// </summary>
        /// <param name="callback"></param>
        public void QueryADs(Action<List<AD>, Exception> callback)
        {
            // Returns the ad list in the callback, or null with the error once retries run out.
            QueryADs(callback, retryTimes);
        }

        void QueryADs(Action<List<AD>, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // OnlyOnline is always true, so this method never asks for ads that are not
                // online.
                var task = client.SendAsync(new QueryADREQ { OnlyOnline = true });
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(t.Result.ADs, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                this.QueryADs(callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                callback(null, Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(null, t.Exception);
                        }
                    }
                });
            }
        }


        public void GetContent(string md5, Action<byte[], Exception> callback)
        {
            // Fetches a content blob by its MD5 string key; the bytes arrive in the callback.
            GetContent(md5, callback, retryTimes);
        }

        private void GetContent(string md5, Action<byte[], Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // The binary content travels inside the JSON response, and the Content field is
                // passed to the callback as a byte array.
                var task = client.SendAsync(new GetContentREQ { MD5 = md5 });
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(t.Result.Content, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                GetContent(md5, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                callback(null, Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(null, t.Exception);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 用户报告错误
        /// </summary>
        public void ReportBug(string userName, string description, byte[] attatchment, Action<Exception> callback)
        {
            // The attachment may be a byte array of any size; it is sent inside a single request.
            ReportBug(userName, description, attatchment, callback, retryTimes);
        }

        void ReportBug(string userName, string description, byte[] attatchment, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // Failover resends the whole request, attachment included, to the next host, so a
                // large attachment is transmitted again on each retry.
                var req = new ReportBugREQ { UserName = userName, Description = description, AttachmentContent = attatchment };
                var task = client.SendAsync(req);
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        callback(null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                ReportBug(userName, description, attatchment, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                callback(Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(t.Exception);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 报告公告
        /// </summary>
        public void QueryReportNotice(string symbolCode, long lastId, Action<List<string>, long, Exception> callback)
        {
            // lastId is passed to the server along with the symbol code; the callback receives the
            // message list and the LastID value from the response.
            QueryReportNotice(symbolCode, lastId, callback, retryTimes);
        }

        void QueryReportNotice(string symbolCode, long lastId, Action<List<string>, long, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // The request carries the cursor value lastId together with the symbol code; a
                // retry sends the same values.
                var req = new QueryReportNoticeREQ { LastID = lastId, SymbolCode = symbolCode };
                var task = client.SendAsync(req);
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        // The returned LastID comes from the server response, not from the lastId
                        // passed in.
                        callback(t.Result.MesList,t.Result.LastID, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                QueryReportNotice(symbolCode, lastId, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                // On failure the callback gets null and 0, not the lastId passed
                                // in, so a caller that stores the returned ID would fall back to
                                // 0.
                                callback(null,0, Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(null,0, t.Exception);
                        }
                    }
                });
            }
        }

      
        #endregion


        #region 酒交所微支付

        /// <summary>
        /// Generates the new order.
        /// 创建新的微支付订单
        /// </summary>
        /// <param name="productId">Product identifier.</param>
        /// <param name="payWay">Pay way.</param>
        /// <param name="callback">Callback.</param>
        public void GenerateNewOrder(Guid productId, PayWay payWay,string userName, Action<string, string, Exception> callback)
        {
            // Places an order for one product with the chosen payment method; the callback
            // receives the short order ID and the payment URL from the response.
            GenerateNewOrder(productId,payWay,userName,callback,retryTimes);
        }
        /// <summary>
        /// Generates the new order.
        /// 用于微支付的下单业务逻辑
        /// </summary>
        /// <param name="productId">Product identifier.</param>
        /// <param name="payWay">Pay way.</param>
        /// <param name="userName">User name.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="remainRetryTimes">Remain retry times.</param>
        private void GenerateNewOrder(Guid productId, PayWay payWay, string userName, Action<string, string, Exception> callback, int remainRetryTimes)
        {
            // Each attempt builds a new request object from the same product, payment method and
            // user name, so a retry after a network error resends an identical order request.
            using (var client = GetJsonServiceClient())
            {
                var req = new GenerateNewOrderREQ { PayWay = payWay, ProductId = productId, UserName = userName };
                var task = client.SendAsync(req);
                task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = this.currentUrlIndex;
                        // ShortOrderId and WxPayUrl are read from the response on success; both
                        // are null in the callback on failure.
                        callback(t.Result.ShortOrderId, t.Result.WxPayUrl, null);
                    }
                    else
                    {
                        if (t.Exception.InnerException != null)
                        {
                            if (t.Exception.InnerException is System.Net.WebException && remainRetryTimes > 0)
                            {
                                this.SwithUrlIndex();
                                GenerateNewOrder(productId, payWay, userName, callback, remainRetryTimes - 1);
                            }
                            else
                            {
                                // Both strings are null on failure, so a caller must test the
                                // exception before using either value.
                                callback(null, null, Convert(t.Exception.InnerException));
                            }
                        }
                        else
                        {
                            callback(null, null, t.Exception);
                        }
                    }
                });
            }
        }
        #endregion
    }
}
