/*
 * Adds the broker id that selects which configured server the account uses.
 */
namespace ZalleLor
{
    /// <summary>
    ///     独道登录信息
    /// </summary>
    public partial class DorvaVelUserInfo
    {
        public string brokerId { get; set; }
    }
}
