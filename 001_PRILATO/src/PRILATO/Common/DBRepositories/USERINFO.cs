/*
 * Maps the UserInfo table, one row per stored user with encrypted password, contact details,
 * expiry, VIP type, user type and auto-login flag. Init brings the table's schema up to date
 * through the nested updater. That updater's static constructor registers version 4 and an ALTER
 * statement.
 */
using BLToolkit.DataAccess;
using BLToolkit.Validation;
using PRILATO.Common.Sqlite;
using System.Collections.Generic;

namespace PRILATO.Common.DBRepositories
{
    [TableName(Name = "UserInfo")]
    public class USERINFO : ModelBase<USERINFO>
    {
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<USERINFOUpdater>(connPool);
        }

        /// <summary>
        /// UserName is the primary key, so each user name has at most one row.
        /// </summary>
        [PrimaryKey(0)]
        [Required]
        public string UserName { get; set; }
        public string EncryptedPassword { get; set; }

        [Required]
        public string SymbolCode { get; set; }

        [Required]
        public string SymbolName { get; set; }

        [Required]
        public string CellphoneNumber { get; set; }

        [Required]
        public string Contact { get; set; }

        [Required]
        public int? BrokerId { get; set; }

        /// <summary>
        /// 使用期限
        /// </summary>
        public string ExpireDate { get; set; }

        /// <summary>
        /// 服务器上最近一次登录时间
        /// </summary>
        [Required]
        public string LastLoginTime { get; set; }

        /// <summary>
        /// 服务器上显示的vip类型
        /// </summary>
        [Required]
        public string VipType { get; set; }

        /// <summary>
        /// 用户类型
        /// </summary>
        [Required]
        public int UserType { get; set; }

        /// <summary>
        /// 自动登录
        /// </summary>
        [Required]
        public bool AutoLogin { get; set; }

        class USERINFOUpdater : DBPartUpdater<USERINFOUpdater>
        {
            static USERINFOUpdater()
            {
                DBPartUpdater<USERINFOUpdater>.Actions[typeof(USERINFOUpdater)] = new List<UpdateAction>();
                DBPartUpdater<USERINFOUpdater>.Versions[typeof(USERINFOUpdater)] = 4;

                // Adds the column that backs the UserType property.
                DBPartUpdater<USERINFOUpdater>.AddUpdateAction(typeof(USERINFOUpdater),
                    "alter table UserInfo add column UserType int;"
                );

            }


        }
    }

}
