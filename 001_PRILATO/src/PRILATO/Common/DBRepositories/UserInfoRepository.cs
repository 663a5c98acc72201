/*
 * Stores user accounts in the USERINFO table through a connection pool that the static constructor
 * creates once. Every public method borrows a connection from that pool inside a using block, then
 * maps between UserInfo objects and USERINFO rows. On the way in, enum values become numbers,
 * dates become strings and the password is AES-encrypted with the user name as key. Reads reverse
 * these conversions and drop any row whose conversion throws.
 */
using BLToolkit.Data.Linq;
using PRILATO.Common.Consts;
using PRILATO.Common.DBRepositories;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;
using Log4cb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EncryptHelper = IxlaLix.ReportSystem.Common.EncryptHelper;

namespace PRILATO.Common.DBRepositories
{
    public class UserInfoRepository
    {
        /// <summary>
        /// Shared by all instances and filled once by the static constructor before any instance
        /// method can run.
        /// </summary>
        static DBConnectionPool dbConnectionPool;
        static UserInfoRepository()
        {
            // The database file sits in a data folder beside this assembly, so its location
            // follows DllPathHelper, including under shadow copying.
            string dbFilePath = Path.Combine(DllPathHelper.GetDllLocation(), DatabaseConsts.PRILATODataFolderName, DatabaseConsts.UserInfosDBFile);
            dbConnectionPool = DBHelper.CreateDBConnectionPool<UserDBUpdater>(dbFilePath, 10, null);
            // USERINFO must be bound to the pool before any query touches USERINFO.Records.
            USERINFO.Init(dbConnectionPool);
        }
        public bool AddOrUpdateUserInfo(UserInfo userInfo)
        {
            // A missing expiry is stored as a null column, and GetAllUserInfos treats a null or
            // empty column as no expiry.
            string expireDateStr = null;
            if (userInfo.ExpireDate.HasValue)
                expireDateStr = userInfo.ExpireDate.Value.ToString();

            using (var scope = dbConnectionPool.GetConnection())
            {
                // The first lambda gives the full row for an insert. The second gives the columns
                // changed on update. The third gives the key, UserName, used to find an existing
                // row. UserName is not in the update, so the key never changes. Dates are written
                // with ToString and read back with DateTime.TryParse, so both depend on the same
                // culture. Any nonzero affected-row count counts as success.
                return USERINFO.Records.InsertOrUpdate(() => new USERINFO()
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
                    EncryptedPassword = EncryptPassword(userInfo.Password, userInfo.UserName),
                    AutoLogin = userInfo.AutoLogin,
                    LastLoginTime = userInfo.LastLoginTime.ToString()
                },
                    uif => new USERINFO()
                    {
                        CellphoneNumber = userInfo.CellphoneNumber
                        ,
                        Contact = userInfo.Contact,
                        BrokerId = userInfo.HostingBrokerId,
                        SymbolCode = userInfo.SymbolCode,
                        SymbolName = userInfo.SymbolName,
                        ExpireDate = expireDateStr,
                        EncryptedPassword = EncryptPassword(userInfo.Password, userInfo.UserName),
                        AutoLogin = userInfo.AutoLogin,
                        LastLoginTime = userInfo.LastLoginTime.ToString(),
                        VipType = ((int)userInfo.VipType).ToString(),
                        UserType = (int)userInfo.UserType
                    }
                    ,
                    () => new USERINFO()
                    {
                        UserName = userInfo.UserName,
                    }
                    ) != 0;
            }
        }

        public bool DelUserInfo(UserInfo userInfo)
        {
            return DelUserInfo(userInfo.UserName);
        }

        public bool DelUserInfo(string userName)
        {
            using (var scope = dbConnectionPool.GetConnection())
            {
                int i = USERINFO.Records.Where(userInfo => userInfo.UserName == userName).Delete();
                // Returns true only when exactly one row matched. An unknown name gives 0 and
                // false, and duplicate names also give false even though all of them were deleted.
                return i == 1;
            }
        }

        public List<UserInfo> GetAllUserInfos()
        {
            using (var scope = dbConnectionPool.GetConnection())
            {
                var userInfoDbObjects = USERINFO.Records;
                List<UserInfo> userInfos = new List<UserInfo>();
                if (userInfoDbObjects != null)
                {
                    // Each row is converted on its own; if anything in the conversion throws, such
                    // as decrypting the password, that row is skipped and the rest are still
                    // returned.
                    foreach (var uif in userInfoDbObjects)
                    {
                        try
                        {
                            UserInfo userInfo = new UserInfo()
                            {
                                UserName = uif.UserName
                                ,
                                Contact = uif.Contact,
                                SymbolCode = uif.SymbolCode,
                                SymbolName = uif.SymbolName,
                                CellphoneNumber = uif.CellphoneNumber,
                                Password = DecryptPassword(uif.EncryptedPassword, uif.UserName),
                                AutoLogin = uif.AutoLogin,
                                HostingBrokerId = uif.BrokerId,
                                UserType = (UserType)uif.UserType
                            };
                            if (!string.IsNullOrEmpty(uif.ExpireDate))
                            {
                                var dateTime = DateTime.MinValue;
                                // DateTime.TryParse writes DateTime.MinValue on failure, so an
                                // unreadable stored expiry becomes MinValue rather than staying
                                // unset.
                                DateTime.TryParse(uif.ExpireDate, out dateTime);
                                userInfo.ExpireDate = dateTime;
                            }
                            if (!string.IsNullOrEmpty(uif.VipType))
                            {
                                int vipTypeInt = 0;
                                // A non-numeric stored value leaves 0, so the user gets
                                // (VipType)0.
                                int.TryParse(uif.VipType, out vipTypeInt);
                                userInfo.VipType = (VipType)vipTypeInt;
                            }
                            if (!string.IsNullOrEmpty(uif.LastLoginTime))
                            {
                                var dt = DateTime.Now;
                                DateTime.TryParse(uif.LastLoginTime, out dt);
                                userInfo.LastLoginTime = dt;
                            }
                            userInfos.Add(userInfo);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
                return userInfos;
            }
        }

        /// <summary>
        /// Null or empty passwords are stored as given, without encryption. The user name is the
        /// key, so a stored password can only be decrypted with the same user name.
        /// </summary>
        private string EncryptPassword(string password, string key)
        {
            if (string.IsNullOrEmpty(password))
                return password;

            return EncryptHelper.AESEncrypt(password, key);
        }

        private string DecryptPassword(string encryptedPassword, string key)
        {
            // Returns null for both null and empty input, so an empty password saved by
            // AddOrUpdateUserInfo comes back as null.
            if (string.IsNullOrEmpty(encryptedPassword))
                return null;

            return EncryptHelper.AESDecrypt(encryptedPassword, key);
        }

    }
}
