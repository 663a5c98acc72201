using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BLToolkit.Data.Linq;

namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// Saved logins, one row per user name, in the user database beside the recent files. Passwords
    /// are stored AES-encrypted with the user name as key.
    /// </summary>
    public class UserInfoRepository
    {
        /// <summary>
        /// Shared by every instance; it is opened once, in the static constructor.
        /// </summary>
        static DBConnectionPool dbConnectionPool;

        /// <summary>
        /// Runs once, before the class is first used. If it throws, the type stays unusable
        /// (TypeInitializationException) for the rest of the process.
        /// </summary>
        static UserInfoRepository()
        {
            string dbFilePath = Path.Combine(ApplicationHelper.GetProgramLocation(), DefineValues.UserDatabaseFileName + DefineValues.UserDatabaseSQLiteFileExtention);
            dbConnectionPool = DBHelper.CreateDBConnectionPool<UserDBUpdater>(dbFilePath, 10, null);
            // Must come after the pool exists and before any use of USERINFO.Records.
            USERINFO.Init(dbConnectionPool);
        }

        /// <summary>
        /// Inserts the user, or for a known user name overwrites every other column.
        /// </summary>
        public bool AddOrUpdateUserInfo(UserInfo userInfo)
        {
            // Written in the current culture's default format and read back with
            // DateTime.TryParse. A text that no longer parses is left unset rather than failing
            // the read.
            string expireDateStr = null;
            if (userInfo.ExpireDate.HasValue)
                expireDateStr = userInfo.ExpireDate.Value.ToString();
            // The user name is the key, so a renamed user's stored password no longer decrypts. A
            // null or empty password is stored unencrypted, as it is.
            string encryptedPassword = EncryptPassword(userInfo.Password, userInfo.UserName);

            using (dbConnectionPool.GetConnection())
            {
                // The first setter is the insert and the second the update, which leaves out
                // UserName because the third selector matches on it. The result is true when a row
                // was inserted or changed.
                return USERINFO.Records.InsertOrUpdate(() => new USERINFO
                {
                    UserName = userInfo.UserName,
                    CellphoneNumber = userInfo.CellphoneNumber,
                    Contact = userInfo.Contact,
                    BrokerId = userInfo.HostingBrokerId,
                    SymbolCode = userInfo.SymbolCode,
                    SymbolName = userInfo.SymbolName,
                    VipType = ((int)userInfo.VipType).ToString(),
                    UserType = (int)userInfo.UserType,
                    ExpireDate = expireDateStr,
                    EncryptedPassword = encryptedPassword,
                    AutoLogin = userInfo.AutoLogin,
                    LastLoginTime = userInfo.LastLoginTime.ToString()
                }, u => new USERINFO
                {
                    CellphoneNumber = userInfo.CellphoneNumber,
                    Contact = userInfo.Contact,
                    BrokerId = userInfo.HostingBrokerId,
                    SymbolCode = userInfo.SymbolCode,
                    SymbolName = userInfo.SymbolName,
                    VipType = ((int)userInfo.VipType).ToString(),
                    UserType = (int)userInfo.UserType,
                    ExpireDate = expireDateStr,
                    EncryptedPassword = encryptedPassword,
                    AutoLogin = userInfo.AutoLogin,
                    LastLoginTime = userInfo.LastLoginTime.ToString()
                }, () => new USERINFO
                {
                    UserName = userInfo.UserName
                }) != 0;
            }
        }

        public bool DelUserInfo(UserInfo userInfo)
        {
            return DelUserInfo(userInfo.UserName);
        }

        /// <summary>True only when exactly one row was removed.</summary>
        public bool DelUserInfo(string userName)
        {
            using (dbConnectionPool.GetConnection())
            {
                // False for no match, and also when more than one row had this user name, although
                // those rows are still deleted.
                return USERINFO.Records.Where(u => u.UserName == userName).Delete() == 1;
            }
        }

        /// <summary>
        /// Every saved user. A row that cannot be read back (for example a password that does not
        /// decrypt) is left out.
        /// </summary>
        public List<UserInfo> GetAllUserInfos()
        {
            using (dbConnectionPool.GetConnection())
            {
                var userInfos = new List<UserInfo>();
                // Read while the pooled connection is held; the list is complete before the
                // connection is given back.
                foreach (var u in USERINFO.Records)
                {
                    // Any exception while building one user, such as from DecryptPassword, skips
                    // that user only.
                    try
                    {
                        var userInfo = new UserInfo
                        {
                            UserName = u.UserName,
                            Password = DecryptPassword(u.EncryptedPassword, u.UserName),
                            Contact = u.Contact,
                            SymbolCode = u.SymbolCode,
                            SymbolName = u.SymbolName,
                            CellphoneNumber = u.CellphoneNumber,
                            HostingBrokerId = u.BrokerId,
                            AutoLogin = u.AutoLogin,
                            UserType = (UserType)u.UserType
                        };
                        DateTime date;
                        if (!string.IsNullOrEmpty(u.ExpireDate) && DateTime.TryParse(u.ExpireDate, out date))
                            userInfo.ExpireDate = date;
                        // A VipType that is not a number leaves the property at its default.
                        int vipType;
                        if (int.TryParse(u.VipType, out vipType))
                            userInfo.VipType = (VipType)vipType;
                        if (!string.IsNullOrEmpty(u.LastLoginTime) && DateTime.TryParse(u.LastLoginTime, out date))
                            userInfo.LastLoginTime = date;
                        userInfos.Add(userInfo);
                    }
                    catch
                    {
                    }
                }
                return userInfos;
            }
        }

        private static string EncryptPassword(string password, string key)
        {
            if (string.IsNullOrEmpty(password))
                return password;
            return EncryptHelper.AESEncrypt(password, key);
        }

        private static string DecryptPassword(string encryptedPassword, string key)
        {
            // An empty stored password reads back as null, not as an empty string.
            if (string.IsNullOrEmpty(encryptedPassword))
                return null;
            return EncryptHelper.AESDecrypt(encryptedPassword, key);
        }
    }
}
