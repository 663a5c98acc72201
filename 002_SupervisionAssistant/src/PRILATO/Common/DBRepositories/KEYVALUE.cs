/*
 * Defines a key/value table for settings, whose schema a nested updater class creates when Init
 * runs on a connection pool.
 */
using PRILATO.Common.Sqlite;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Validation;
using System.Collections.Generic;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// KeyValue对照表。适用于配置项管理
    /// </summary>
    public class KEYVALUE : ModelBase<KEYVALUE>
    {
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<KEYVALUEUpdater>(connPool);
        }

        [Required]
        [PrimaryKey(0)]
        public string Key { get; set; }
        [Required]
        public string Value { get; set; }

        private class KEYVALUEUpdater : DBPartUpdater<KEYVALUEUpdater>
        {
            static KEYVALUEUpdater()
            {
                // Registers an empty action list and version 0 for this updater before adding the
                // create action.
                Actions[typeof(KEYVALUEUpdater)] = new List<UpdateAction>();
                Versions[typeof(KEYVALUEUpdater)] = 0;
                // Key uses COLLATE NOCASE, so keys differing only in letter case collide on the
                // primary key.
                AddUpdateAction(typeof(KEYVALUEUpdater), $@"CREATE TABLE [{typeof(KEYVALUE).Name}] (
        Key VARCHAR NOT NULL PRIMARY KEY COLLATE NOCASE, 
        Value VARCHAR);");
            }
        }
    }
}
