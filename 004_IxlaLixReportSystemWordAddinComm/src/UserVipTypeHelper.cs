/*
 * Reports whether the first stored user record has a VIP type whose expiry is not past.
 */
using IxlaLix.ReportSystem.Common;
using System;
using System.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class UserVipTypeHelper
    {            

        public static bool IsCurrentUserVip()
        {
            UserInfoRepository d = new UserInfoRepository();
            var userInfo = d.GetAllUserInfos().FirstOrDefault();
            if (userInfo == null) return false;
            if (userInfo.VipType != VipType.None)
            {
                if (userInfo.ExpireDate != null)
                {
                    // Compared with today at midnight, so an expiry dated today still passes; a
                    // VIP with no expiry date returns false.
                    return userInfo.ExpireDate >= DateTime.Now.Date;
                }
            }

            return false;
        }
    }
}
