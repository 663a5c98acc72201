/*
 * Maps user accounts to the UserInfo table, keyed by UserName, with validation attributes marking
 * the required fields. Init passes the nested updater to DBHelper.UpdateTableSchema; the updater's
 * version number and action list describe the table's schema changes.
 */
using BLToolkit.DataAccess;
using BLToolkit.Validation;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;
using System.Collections.Generic;

namespace PRILATO.Common.DBRepositories
{
    [TableName(Name = "UserInfo")]
    public class USERINFO : ModelBase<USERINFO>
    {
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
        public string ExpireDate { get; set; }
        /// <summary>
        /// 最后一次登录时间
        /// </summary>
		[Required]
        public string LastLoginTime { get; set; }
		[Required]
		public string VipType { get; set; }
		[Required]
		public int UserType { get; set; }
		[Required]
		public bool AutoLogin { get; set; }

		public static void Init(DBConnectionPool connPool)
		{
			DBHelper.UpdateTableSchema<USERINFOUpdater>(connPool);
		}

		private class USERINFOUpdater : DBPartUpdater<USERINFOUpdater>
		{
			/// <summary>
			/// The action list is registered before AddUpdateAction runs, so the SecretKey column
			/// change is added to this updater's own entry.
			/// </summary>
			static USERINFOUpdater()
			{
				Actions[typeof(USERINFOUpdater)] = new List<UpdateAction>();
				// Declares schema version 4.
				Versions[typeof(USERINFOUpdater)] = 4;

				AddUpdateAction(typeof(USERINFOUpdater), "alter table UserInfo add SecretKey varchar");
			}
		}
	}
}
