/*
 * Maps the RecentFiles SQLite table to a model that holds a file path key and a last access time.
 * Calling Init passes the connection pool to a nested schema updater, which holds the statement
 * that creates the table.
 */
using System.Collections.Generic;
using BLToolkit.DataAccess;
using BLToolkit.Validation;
using PRILATO.Common.Sqlite;

namespace PRILATO.Common.DBRepositories
{
    [TableName(Name = "RecentFiles")]
    public class RECENTFILE : PRILATO.Common.Sqlite.ModelBase<RECENTFILE>
    {
        public static void Init(PRILATO.Common.Sqlite.DBConnectionPool connPool)
        {
            // Passes the pool to the nested updater, which carries the table's create statement.
            DBHelper.UpdateTableSchema<RECENTFILEUpdater>(connPool);
        }
        #region 属性

        string _FilePath;
        /// <summary>
        /// The path alone is the key, so each file has at most one row; the table allows up to 200
        /// characters.
        /// </summary>
        [PrimaryKey(0)]
        [Required]
        public string FilePath
        {
            get { return _FilePath; }
            set { _FilePath = value; }
        }

        string _LastAccessTime;
        /// <summary>
        /// Stored as text of up to 36 characters and may not be null.
        /// </summary>
        [Required]
        public string LastAccessTime
        {
            get { return _LastAccessTime;}
            set { _LastAccessTime = value; }
        }
         #endregion

        #region 数据升级者
        private class RECENTFILEUpdater : DBPartUpdater<RECENTFILEUpdater>
        {
            static RECENTFILEUpdater()
            {
                // Sets an empty action list and version 0 for this updater before its single
                // create action is added.
                Actions[typeof(RECENTFILEUpdater)] = new List<UpdateAction>();
                Versions[typeof(RECENTFILEUpdater)] = 0;
                AddUpdateAction(typeof(RECENTFILEUpdater), @"
                        Create Table RecentFiles (
                        FilePath Varchar(200) primary key  ,
                        LastAccessTime  Varchar(36)  not null 
                        )");
            }
        }
        #endregion

    }
}
