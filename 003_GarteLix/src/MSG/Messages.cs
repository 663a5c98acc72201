using System;
using System.Collections.Generic;
using IxlaLix.ReportSystem.Common;
using ServiceStack;

// Request and answer messages of the account service ("bh userservice"). Each request goes to
// {service}/json/reply/{RequestName}; the answer type is the one named by IReturn.
namespace GarteLix.MSG
{
    /// <summary>用户信息 (the service's form of a user).</summary>
    public class UserInfo
    {
        /// <summary>
        /// The using alias in IDataService makes UserInfo mean this type there.
        /// </summary>
        public string UserName { get; set; }
        public string PhoneNumber { get; set; }
        public string ContactPerson { get; set; }
        public string Email { get; set; }
        public string StockCode { get; set; }
        public string StockShortName { get; set; }
        public int BrokerID { get; set; }
        public UserType UserType { get; set; }
        public VipType VipType { get; set; }
        /// <summary>
        /// Null when the service sends no date.
        /// </summary>
        public DateTime? ExpireDate { get; set; }
        public DateTime? NoticeExpireDate { get; set; }
    }

    /// <summary>短信验证码的用途</summary>
    public enum PINCodePurpose
    {
        /// <summary>
        /// Register is 0 and ResetPassword is 1, so the order of the members fixes the values.
        /// </summary>
        Register,
        ResetPassword
    }

    /// <summary>支付方式</summary>
    public enum PayWay
    {
        /// <summary>
        /// Alipay and NetBank are second names for AliPay and BankPay, so there are only three
        /// values: AliPay 0, WXPay 1, BankPay 2. A shared value can format as either name.
        /// Reordering the members changes the values.
        /// </summary>
        AliPay,
        Alipay = AliPay,
        WXPay,
        BankPay,
        NetBank = BankPay
    }

    public enum ProductCategory
    {
        VIP,
        Notice,
        MarketValueExpress
    }

    public class Product
    {
        /// <summary>
        /// Id is the value GenerateNewOrderREQ.ProductId takes.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ProductCategory Category { get; set; }
        public bool Available { get; set; }
        public decimal Price { get; set; }
    }

    /// <summary>用户的会员类型及到期日</summary>
    public class UserServiceInfo
    {
        public VipType VipType { get; set; }
        public DateTime? ExpireDate { get; set; }
    }

    /// <summary>用户已购买的服务</summary>
    public class PurchasedService
    {
        public Guid ServiceId { get; set; }
        public DateTime? ExpireDate { get; set; }
    }

    /// <summary>广告</summary>
    public class AD
    {
        /// <summary>
        /// The value to send as GetContentREQ.MD5 to fetch the content bytes.
        /// </summary>
        public string ContentMD5 { get; set; }
        public string TargetUrl { get; set; }
        /// <summary>
        /// Null when the service sends no size.
        /// </summary>
        public int? Width { get; set; }
        public int? Height { get; set; }
    }

    /// <summary>
    /// Each REQ names its answer type through IReturn, which ServiceStack's client uses to pick the
    /// type to deserialize.
    /// </summary>
    public class LogInREQ : IReturn<LogInANS>
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class LogInANS
    {
        public UserInfo UserInfo { get; set; }
        public Guid Token { get; set; }
    }

    public class UserRegisterREQ : IReturn<UserRegisterANS>
    {
        public string PINCode { get; set; }
        public UserInfo User { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Empty answers carry nothing, so the call's outcome shows only as success or a thrown error.
    /// </summary>
    public class UserRegisterANS { }

    public class SendPhonePINCodeREQ : IReturn<SendPhonePINCodeANS>
    {
        public string PhoneNumber { get; set; }
        public PINCodePurpose Purpose { get; set; }
    }

    public class SendPhonePINCodeANS { }

    public class CheckPINCodeREQ : IReturn<CheckPINCodeANS>
    {
        public string PinCode { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class CheckPINCodeANS
    {
        public bool IsValid { get; set; }
    }

    public class GetIsUserNameExistsREQ : IReturn<GetIsUserNameExistsANS>
    {
        public string UserName { get; set; }
    }

    public class GetIsUserNameExistsANS
    {
        public bool Exists { get; set; }
    }

    public class ResetPasswordREQ : IReturn<ResetPasswordANS>
    {
        public string PhoneNumber { get; set; }
        public string PinCode { get; set; }
        public string Password { get; set; }
    }

    public class ResetPasswordANS { }

    public class ChangePasswordREQ : IReturn<ChangePasswordANS>
    {
        public string UserName { get; set; }
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }

    public class ChangePasswordANS { }

    public class ModifyUserInfoREQ : IReturn<ModifyUserInfoANS>
    {
        public UserInfo UserInfo { get; set; }
    }

    public class ModifyUserInfoANS { }

    public class GetUsersServicesREQ : IReturn<GetUsersServicesANS>
    {
        public string UserName { get; set; }
    }

    public class GetUsersServicesANS
    {
        public UserServiceInfo UsersService { get; set; }
    }

    public class GetUsersServices2REQ : IReturn<GetUsersServices2ANS>
    {
        public string UserName { get; set; }
    }

    public class GetUsersServices2ANS
    {
        public List<PurchasedService> Services { get; set; }
    }

    public class GetAllProductsREQ : IReturn<GetAllProductsANS> { }

    public class GetAllProductsANS
    {
        public List<Product> Products { get; set; }
    }

    public class GenerateNewOrderREQ : IReturn<GenerateNewOrderANS>
    {
        public PayWay PayWay { get; set; }
        public Guid ProductId { get; set; }
        public string UserName { get; set; }
    }

    public class GenerateNewOrderANS
    {
        public string ShortOrderId { get; set; }
        public string WxPayUrl { get; set; }
    }

    public class QueryADREQ : IReturn<QueryADANS>
    {
        public bool OnlyOnline { get; set; }
    }

    public class QueryADANS
    {
        public List<AD> ADs { get; set; }
    }

    public class GetContentREQ : IReturn<GetContentANS>
    {
        public string MD5 { get; set; }
    }

    public class GetContentANS
    {
        public byte[] Content { get; set; }
    }

    public class QueryReportNoticeREQ : IReturn<QueryReportNoticeANS>
    {
        public long LastID { get; set; }
        public string SymbolCode { get; set; }
    }

    public class QueryReportNoticeANS
    {
        public List<string> MesList { get; set; }
        public long LastID { get; set; }
    }

    public class GetAllBrokersREQ : IReturn<GetAllBrokersANS> { }

    public class GetAllBrokersANS
    {
        public List<BrokerInfo> Brokers { get; set; }
    }

    public class GetUsersCountREQ : IReturn<GetUsersCountANS> { }

    public class GetUsersCountANS
    {
        public int Count { get; set; }
    }

    public class ReportBugREQ : IReturn<ReportBugANS>
    {
        public string UserName { get; set; }
        public string Description { get; set; }
        public byte[] AttachmentContent { get; set; }
    }

    public class ReportBugANS { }
}
