namespace ZalleLor
{
    /// <summary>
    /// 免登录的用户信息类
    /// </summary>
    public partial class DorvaVelUserInfo
    {
        /// <summary>
        /// 用户账号
        /// </summary>
        public string duuid { get; set; }
        /// <summary>
        /// 用户密码
        /// </summary>
        public string dupwd { get; set; }
        /// <summary>
        /// 用户令牌
        /// </summary>
        public string token { get; set; }
    }
}
