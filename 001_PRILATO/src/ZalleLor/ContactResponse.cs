namespace ZalleLor
{
    public class ContactResponse
    {
        public string data { get; set; }
        public UserInfoResponse Msg { get; set; }
    }

    public class UserInfoResponse
    {
        /// <summary>
        ///     用户ID
        /// </summary>
        public string userId { get; set; }

        /// <summary>
        ///     用户类型
        /// </summary>
        public string userType { get; set; }

        /// <summary>
        ///     登录账户名
        /// </summary>
        public string loginName { get; set; }

        /// <summary>
        ///     证券营业部编码
        /// </summary>
        public string stackCode { get; set; }

        /// <summary>
        ///     令牌
        /// </summary>
        public string token { get; set; }
    }
}
