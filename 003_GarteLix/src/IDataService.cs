using System;
using System.Collections.Generic;
using IxlaLix.ReportSystem.Common;
using GarteLix.MSG;
using UserInfo = GarteLix.MSG.UserInfo;

namespace GarteLix
{
    /// <summary>
    /// 账户服务接口：登录、注册、密码、会员服务、订单、广告、公告。异步的调用通过回调返回结果和异常。
    /// </summary>
    interface IDataService
    {
        void ChangePassword(string userName, string currentPwd, string newPwd, Action<Exception> callback);
        void GetUserServices(string userName, Action<UserServiceInfo, Exception> callback);
        /// <summary>
        /// Gives each purchased service with its own expiry, where GetUserServices gives one VIP
        /// type and one date.
        /// </summary>
        void GetUserServices2(string userName, Action<List<PurchasedService>, Exception> callback);
        void UserNameExists(string userName, Action<bool, Exception> callback);
        void GetAllUsersCount(Action<int, Exception> callback);
        void GetAllBrokers(Action<List<BrokerInfo>, Exception> callback);
        void GetAllProducts(Action<List<Product>, Exception> callback);
        void ModifyUserInfo(UserInfo userInfo, Action<Exception> callback);
        void SendPinCode(string phoneNumber, PINCodePurpose purpose, Action<Exception> callback);
        void ResetPassword(string phoneNumber, string pinCode, string newPwd, Action<Exception> callback);
        void CheckPinCode(string phoneNumber, string code, Action<bool, Exception> callback);
        void UserRegister(UserInfo userInfo, string pinCode, string password, Action<Exception> callback);
        void UserLogin(string userName, string password, Action<UserInfo, Guid, Exception> callback);
        /// <summary>
        /// The one blocking call: results come back through the out parameters instead of a
        /// callback.
        /// </summary>
        void UserLoginSync(string userName, string password, int timeoutS, out UserInfo userInfo, out Guid token);
        void QueryADs(Action<List<AD>, Exception> callback);
        /// <summary>
        /// md5 is a key of the kind AD.ContentMD5 holds.
        /// </summary>
        void GetContent(string md5, Action<byte[], Exception> callback);
        void ReportBug(string userName, string description, byte[] attatchment, Action<Exception> callback);
        void QueryReportNotice(string symbolCode, long lastId, Action<List<string>, long, Exception> callback);
        void GenerateNewOrder(Guid productId, PayWay payWay, string userName, Action<string, string, Exception> callback);
    }
}
