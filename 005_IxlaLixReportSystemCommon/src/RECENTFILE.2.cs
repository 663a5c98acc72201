/*
 * Maps the RecentFiles table, keyed by FilePath, with LastAccessTime kept as text. Init brings the
 * table's schema up to date through the nested updater.
 */
using System.Collections.Generic;

using BLToolkit.DataAccess;
using BLToolkit.Validation;

namespace IxlaLix.ReportSystem.Common
{
    [TableName(Name = "RecentFiles")]
    public class RECENTFILE : ModelBase<RECENTFILE>
    {
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<RECENTFILEUpdater>(connPool);
        }

        [Required, PrimaryKey(0)]
        public string FilePath
        {
            get;
            set;
        }

        [Required]
        public string LastAccessTime
        {
            get;
            set;
        }

        private class RECENTFILEUpdater : DBPartUpdater<RECENTFILEUpdater>
        {
            static RECENTFILEUpdater()
            {
                // Registers a fresh action list and version 0 under this updater's own type, then
                // adds the Init step by name.
                Actions[typeof(RECENTFILEUpdater)] = new List<UpdateAction>();
                Versions[typeof(RECENTFILEUpdater)] = 0;
                
                AddUpdateAction(typeof(RECENTFILEUpdater), "Init");
            }
            
        }
    }
}
