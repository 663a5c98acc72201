/*
 * Decides VIP status from the first stored user record only; no record means not VIP.
 */
using PRILATO.Common;
using PRILATO.Common.DBRepositories;
using System.Linq;

namespace GarteLix.Addin
{
    /// <summary>
    /// 提供几个检查函数，检查当前登录的用户是否为VIP会员，并检查会员级别是否为PRO
    /// </summary>
    public class UserVipTypeHelper
    {
        /// <summary>
        /// 检查当前登录的用户是否为VIP会员
        /// </summary>
        /// <returns>是则返回true，否则返回false</returns>
        public static bool IsCurrentUserVip()
        {
            UserInfoRepository uRep = new UserInfoRepository();
            var user = uRep.GetAllUserInfos().FirstOrDefault();
            if (user == null)
                return false;

            // Needs a non-free tier and an expiry date on or after today's date, so a plan ending
            // today still counts.
            return user.VipType != VipType.Free &&
                    user.ExpireDate != null && user.ExpireDate.Value >= System.DateTime.Now.Date;
        }
    }
}
