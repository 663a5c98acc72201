namespace ZalleLor
{
    /// <summary>
    ///     独道登录信息
    /// </summary>
    public class DorvaVelUserInfo
    {
        public string brokerId { get; set; }
        /// <summary>
        ///     账户
        /// </summary>
        public string duuid { get; set; }

        /// <summary>
        ///     密码
        /// </summary>
        public string dupwd { get; set; }

        /// <summary>
        ///     令牌
        /// </summary>
        public string token { get; set; }
    }
}
