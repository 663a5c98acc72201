/*
 * Maps the RecentFiles table, keyed by file path with a string access time, and applies schema
 * updates through a nested updater when Init is given a pool.
 */
using System.Collections.Generic;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Enums;
using BLToolkit.DataAccess;
using BLToolkit.Validation;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// Error : ModelBase requires TableNameAttribute for inherited class!
    /// </summary>
    [TableName(Name = "RecentFiles")]
    public class RECENTFILE : ModelBase<RECENTFILE>
    {
        /// <summary>
        /// 初始化数据库
        /// </summary>
        /// <param name="connPool"></param>
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<RECENTFILEUpdater>(connPool);
        }

        /// <summary>
        /// 用于数据库表结构变动时更新表
        /// </summary>
        private class RECENTFILEUpdater : DBPartUpdater<RECENTFILEUpdater>
        {
            static RECENTFILEUpdater()
            {
                // Registers an empty action list and version 0 under this updater's type, then
                // adds the single "Init" action.
                Actions[typeof(RECENTFILEUpdater)] = new List<UpdateAction>();
                Versions[typeof(RECENTFILEUpdater)] = 0;

                AddUpdateAction(typeof(RECENTFILEUpdater), "Init");
            }
        }

        /// <summary>
        /// FilePath alone is the primary key, so each path has at most one row.
        /// </summary>
        [PrimaryKey(0), Required]
        public string FilePath { get; set; }

        [Required]
        public string LastAccessTime { get; set; }
    }
}
