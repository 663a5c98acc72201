/*
 * Maps a KEYVALUE table of string pairs, where Key is the primary key and both Key and Value are
 * required. Init passes the pool to DBHelper.UpdateTableSchema with the nested updater, which is
 * at version 0. Its one step adds the primary-key column "id" to KEYVALUE. The class has no
 * TableName attribute, and the schema step uses the class name as the table name.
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
	/// 键值对表
	/// </summary>	
	public class KEYVALUE : ModelBase<KEYVALUE>
	{
		/// <summary>
		/// 初始化KEYVALUE表。
		/// </summary>
		/// <param name="connPool">数据库连接池对象<see cref="DBConnectionPool"/></param>
		public static void Init(DBConnectionPool connPool)
		{
			DBHelper.UpdateTableSchema<KEYVALUEUpdater>(connPool);
		}

		private class KEYVALUEUpdater : DBPartUpdater<KEYVALUEUpdater>
		{
			static KEYVALUEUpdater()
			{
				Actions[typeof(KEYVALUEUpdater)] = new List<UpdateAction>();
				Versions[typeof(KEYVALUEUpdater)] = 0;
				AddUpdateAction(typeof(KEYVALUEUpdater), SQLHelper.AddPrimaryKeyColumnSql("KEYVALUE", "id"));
			}
		}


		/// <summary>
		/// Key is the primary key, so storing a second pair with an existing Key collides with the
		/// row already there.
		/// </summary>
		private string _Key;
		/// <summary>
		/// key
		/// </summary>
		[PrimaryKey(0), Required]
		public string Key
		{
			get { return _Key; }
			set { _Key = value; }
		}


		private string _Value;
		/// <summary>
		/// value
		/// </summary>
		[Required]
		public string Value
		{
			get { return _Value; }
			set { _Value = value; }
		}

	}

}
