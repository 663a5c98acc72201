/*
 * Maps the UserInfo table, one row per UserName, holding login, contact, broker and account
 * details. Init updates the table schema through the nested USERINFOUpdater, as RECENTFILE does
 * for its own table.
 */
using System.Collections.Generic;

using BLToolkit.DataAccess;
using BLToolkit.Validation;

namespace IxlaLix.ReportSystem.Common
{
    [TableName(Name = "UserInfo")]
    public class USERINFO : ModelBase<USERINFO>
    {
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<USERINFOUpdater>(connPool);
        }

        [Required, PrimaryKey(0)]
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike most columns here, EncryptedPassword carries no Required attribute, and neither
        /// does ExpireDate further down.
        /// </summary>
        public string EncryptedPassword
        {
            get;
            set;
        }

        [Required]
        public string SymbolCode
        {
            get;
            set;
        }

        [Required]
        public string SymbolName
        {
            get;
            set;
        }

        [Required]
        public string CellphoneNumber
        {
            get;
            set;
        }

        [Required]
        public string Contact
        {
            get;
            set;
        }

        [Required]
        public int? BrokerId
        {
            get;
            set;
        }

        /// <summary>
        /// ExpireDate and LastLoginTime are held as strings, so their date format is whatever the
        /// code that writes them uses.
        /// </summary>
        public string ExpireDate
        {
            get;
            set;
        }

        [Required]
        public string LastLoginTime
        {
            get;
            set;
        }

        [Required]
        public string VipType
        {
            get;
            set;
        }

        [Required]
        public int UserType
        {
            get;
            set;
        }

        [Required]
        public bool AutoLogin
        {
            get;
            set;
        }

        private class USERINFOUpdater : DBPartUpdater<USERINFOUpdater>
        {
            static USERINFOUpdater()
            {
                // Keys its action list and version 4 by its own type, then registers the Init step
                // by name.
                Actions[typeof(USERINFOUpdater)] = new List<UpdateAction>();
                Versions[typeof(USERINFOUpdater)] = 4;
                
                AddUpdateAction(typeof(USERINFOUpdater), "Init");
            }
        }
    }
}
