namespace ZalleLor
{
    /// <summary>
    /// 服务器返回的联系服务器信息类
    /// </summary>
    public partial class ContactResponse
    {
        /// <summary>
        /// 联系服务器是否成功
        /// </summary>
        public string data { get; set; }
        /// <summary>
        /// 联系服务器返回的用户信息/错误情况
        /// </summary>
        public UserInfoResponse Msg { get; set; }
    }

    /// <summary>
    /// 服务器返回的用户信息类
    /// </summary>
    public partial class UserInfoResponse
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// 用户类型
        /// </summary>
        public string userType { get; set; }
        /// <summary>
        /// 登录账户名
        /// </summary>
        public string loginName { get; set; }
        /// <summary>
        /// 所属堆栈Code
        /// </summary>
        public string stackCode { get; set; }
        /// <summary>
        /// 用户Token
        /// </summary>
        public string token { get; set; }
    }
}
