/*
 * Stores user account records in a SQLite database under the add-in's Data folder and converts
 * them to and from UserInfo objects. The static constructor builds the connection pool once and
 * hands it to USERINFO, whose Records table every method then queries while holding a connection
 * taken from that pool. Passwords are written through EncryptPassword with the user name as key
 * and read back through DecryptPassword with the same key, so a record decrypts only under the
 * name it was saved with. Dates and the VIP type are stored as strings and parsed again when
 * records are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using BLToolkit.Data.Linq;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// 用户信息DB
    /// </summary>
    public class UserInfoRepository
    {
        private static DBConnectionPool dbConnectionPool;

        static UserInfoRepository()
        {
            dbConnectionPool = DBHelper.CreateDBConnectionPool<UserDBUpdater>(System.IO.Path.Combine(DllPathHelper.GetDllLocation(), @"Data", @"userinfo.sqlite"), 10, null);
            USERINFO.Init(dbConnectionPool);
        }

        /// <summary>
        /// 覆盖或者更新用户信息
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public bool AddOrUpdateUserInfo(UserInfo userInfo)
        {
            // Stays null when the user has no expiry date, so the column is written as null and
            // GetAllUserInfos then leaves ExpireDate unset for that row.
            var expireDateStr = null as string;
            if (userInfo.ExpireDate.HasValue)
            {
                // ToString formats with the current culture and GetAllUserInfos parses with
                // DateTime.TryParse under the current culture, so the round trip relies on both
                // running under the same culture; LastLoginTime is stored the same way.
                expireDateStr = userInfo.ExpireDate.Value.ToString();
            }

            using (dbConnectionPool.GetConnection())
            {
                // Rows are matched by UserName. The update branch leaves UserName unchanged and
                // rewrites everything else. True when any row was affected.
                return USERINFO.Records.InsertOrUpdate(
                    () => new USERINFO
                    {
                        UserName = userInfo.UserName,
                        CellphoneNumber = userInfo.CellphoneNumber,
                        Contact = userInfo.Contact,
                        BrokerId = userInfo.HostingBrokerId,
                        SymbolCode = userInfo.SymbolCode,
                        VipType = ((int)userInfo.VipType).ToString(),
                        UserType = (int)userInfo.UserType,
                        SymbolName = userInfo.SymbolName,
                        ExpireDate = expireDateStr,
                        EncryptedPassword = EncryptPassword(userInfo.Password,userInfo.UserName),
                        AutoLogin = userInfo.AutoLogin,
                        LastLoginTime = userInfo.LastLoginTime.ToString(),
                    },
                    x => new USERINFO
                    {
                        CellphoneNumber = userInfo.CellphoneNumber,
                        Contact = userInfo.Contact,
                        BrokerId = userInfo.HostingBrokerId,
                        SymbolCode = userInfo.SymbolCode,
                        SymbolName = userInfo.SymbolName,
                        ExpireDate = expireDateStr,
                        EncryptedPassword = EncryptPassword(userInfo.Password,userInfo.UserName),
                        LastLoginTime = userInfo.LastLoginTime.ToString(),
                        AutoLogin = userInfo.AutoLogin,
                        VipType = ((int)userInfo.VipType).ToString(),
                        UserType = (int)userInfo.UserType
                    },
                    () => new USERINFO { UserName = userInfo.UserName }) != 0;
            }
        }



        /// <summary>
        /// Deletes by UserName alone; every other field of userInfo is ignored.
        /// </summary>
        public bool DelUserInfo(UserInfo userInfo)
        {
            return DelUserInfo(userInfo.UserName);
        }

        public bool DelUserInfo(string userName)
        {
            using (dbConnectionPool.GetConnection())
            {
                // True only when exactly one row was deleted; no match, or more than one row with
                // that name, gives false.
                return USERINFO.Records.Where(p => p.UserName == userName).Delete() == 1;
            }
        }

        public List<UserInfo> GetAllUserInfos()
        {
            using (dbConnectionPool.GetConnection())
            {
                var allUserInfos = USERINFO.Records;
                var userInfos = new List<UserInfo>();
                if (allUserInfos != null)
                {
                    foreach (var allUserInfo in allUserInfos)
                    {
                        // A row whose conversion throws, for example inside DecryptPassword, is
                        // left out of the result instead of failing the whole read.
                        try
                        {
                            var userInfo = new UserInfo()
                            {
                                UserName = allUserInfo.UserName,
                                Contact = allUserInfo.Contact,
                                SymbolCode = allUserInfo.SymbolCode,
                                SymbolName = allUserInfo.SymbolName,
                                CellphoneNumber = allUserInfo.CellphoneNumber,
                                Password = DecryptPassword(allUserInfo.EncryptedPassword, allUserInfo.UserName),
                                AutoLogin = allUserInfo.AutoLogin,
                                HostingBrokerId = allUserInfo.BrokerId,
                                UserType = (UserType)allUserInfo.UserType,
                            };
                            if (!string.IsNullOrEmpty(allUserInfo.ExpireDate))
                            {
                                DateTime expireDate;
                                // When parsing fails, TryParse leaves expireDate at
                                // DateTime.MinValue, which is still assigned, so an unreadable
                                // stored date comes back as MinValue rather than null.
                                DateTime.TryParse(allUserInfo.ExpireDate, out expireDate);
                                userInfo.ExpireDate = expireDate;
                            }
                            if (!string.IsNullOrEmpty(allUserInfo.VipType))
                            {
                                int vipType;
                                // Likewise, text that is not an integer becomes 0 cast to VipType.
                                int.TryParse(allUserInfo.VipType, out vipType);
                                userInfo.VipType = (VipType)vipType;
                            }
                            if (!string.IsNullOrEmpty(allUserInfo.LastLoginTime))
                            {
                                DateTime lastLoginTime;
                                DateTime.TryParse(allUserInfo.LastLoginTime, out lastLoginTime);
                                userInfo.LastLoginTime = lastLoginTime;
                            }
                            userInfos.Add(userInfo);
                        }
                        catch { }
                    }
                }
                return userInfos;
            }
        }

        /// <summary>
        /// 密码加密
        /// </summary>
        /// <param name="password"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string EncryptPassword(string password,string key)
        {
            // Null or empty passwords are stored unencrypted as they are; an empty one comes back
            // from DecryptPassword as null.
            if (string.IsNullOrEmpty(password)) return password;
            return EncryptHelper.AESEncrypt(password, key);
        }

        /// <summary>
        /// 密码解密
        /// </summary>
        /// <param name="encryptedPassword"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string DecryptPassword(string encryptedPassword,string key)
        {
            if (string.IsNullOrEmpty(encryptedPassword)) return null;
            return EncryptHelper.AESDecrypt(encryptedPassword, key);
        }
    }
}
