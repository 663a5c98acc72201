namespace PRILATO.Common
{
    /// <summary>
    /// 用户类型
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// 董秘
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Description ="董秘")]
        BoardSecretary=0,

        /// <summary>
        /// 督导
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Description = "督导员")]
        Supervisor=1,

        /// <summary>
        /// 其他
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Description = "其他")]
        Other=2
    }

    /// <summary>
    /// vip类型
    /// </summary>
    public enum VipType
    {
        /// <summary>
        /// 基础版
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Description = "基础版")]
        Free =1,
        /// <summary>
        /// 创新版
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Description = "创新版")]
        Vip1 =2,
        /// <summary>
        /// VIP版
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Description = "VIP版")]
        Vip2 =4
    }

    /// <summary>
    /// 登录状态
    /// </summary>
    public enum LoginStatus
    {
        /// <summary>
        /// 登出
        /// </summary>
        LoggedOut=0,
        /// <summary>
        /// 登录
        /// </summary>
        LoggedIn=1,
        /// <summary>
        /// 未联网
        /// </summary>
        Offline=2
    }
}
