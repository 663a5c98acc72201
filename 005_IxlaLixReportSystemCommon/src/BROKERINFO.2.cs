/*
 * Maps the BrokerInfo table as a model with a required string primary key Id, a required Code, a
 * required ShortName and an optional FullName. Init passes the connection pool to
 * DBHelper.UpdateTableSchema with the nested updater. That updater sits at version 0, and its only
 * schema step adds the primary-key column "id" to BrokerInfo.
 */
using System.Collections.Generic;
using BLToolkit.Data.Linq;
using System.Data.Linq;
using System.Linq.Expressions;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Data.DataProvider;
using BLToolkit.Common;
using BLToolkit.Reflection;
using BLToolkit.Validation;

namespace IxlaLix.ReportSystem.Common
{
	/// <summary>
	/// 券商存储档案
	/// </summary>	
	[TableName(Name = "BrokerInfo")]
	public class BROKERINFO : ModelBase<BROKERINFO>
	{
		/// <summary>
		/// 初始化券商档案表。
		/// </summary>
		/// <param name="connPool">数据库连接池对象<see cref="DBConnectionPool"/></param>
		public static void Init(DBConnectionPool connPool)
		{
			DBHelper.UpdateTableSchema<BROKERINFOUpdater>(connPool);
		}

		private class BROKERINFOUpdater : DBPartUpdater<BROKERINFOUpdater>
		{
			static BROKERINFOUpdater()
			{
				// Actions and Versions are keyed by the updater's type, so each table's updater
				// keeps its own step list and version number.
				Actions[typeof(BROKERINFOUpdater)] = new List<UpdateAction>();
				Versions[typeof(BROKERINFOUpdater)] = 0;
				AddUpdateAction(typeof(BROKERINFOUpdater), SQLHelper.AddPrimaryKeyColumnSql("BrokerInfo", "id"));
			}
		}


		/// <summary>
		/// Backs Id, the primary key, so two records with the same Id map to the same row.
		/// </summary>
		private string _Id;
		/// <summary>
		/// 从系统内部统一的券商ID
		/// </summary>
		[PrimaryKey(0)]
		[Required]
		public string Id
		{
			get { return _Id; }
			set { _Id = value; }
		}


		private string _Code;
		/// <summary>
		/// 每台服务器自己指定的证券编号
		/// </summary>
		[Required]
		public string Code
		{
			get { return _Code; }
			set { _Code = value; }
		}


		private string _ShortName;
		/// <summary>
		/// 券商简称
		/// </summary>
		[Required]
		public string ShortName
		{
			get { return _ShortName; }
			set { _ShortName = value; }
		}


		/// <summary>
		/// FullName is the one field without Required, so a broker may be stored without a full
		/// name.
		/// </summary>
		private string _FullName;
		/// <summary>
		/// 券商全称
		/// </summary>
		public string FullName
		{
			get { return _FullName; }
			set { _FullName = value; }
		}


	}
}
