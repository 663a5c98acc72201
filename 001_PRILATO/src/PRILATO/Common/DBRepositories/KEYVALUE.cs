/*
 * Maps a KEYVALUE table of string pairs keyed by Key, and registers the create statement that Init
 * applies through DBHelper.UpdateTableSchema.
 */
using PRILATO.Common.Sqlite;
using BLToolkit.DataAccess;
using BLToolkit.Validation;

namespace PRILATO.Common.DBRepositories
{
    public class KEYVALUE : ModelBase<KEYVALUE>
    {
        class KEYVALUEUpdater : DBPartUpdater<KEYVALUEUpdater>
        {
            static KEYVALUEUpdater()
            {
                // Registers exactly one creation action at version 0, stored under this updater's
                // Type in the shared dictionaries.
                Actions[typeof(KEYVALUEUpdater)] = new System.Collections.Generic.List<global::PRILATO.Common.Sqlite.UpdateAction>();
                Versions[typeof(KEYVALUEUpdater)] = 0;
                AddUpdateAction(typeof(KEYVALUEUpdater), @"Create table [KEYVALUE] ([Key] varchar(20), [Value] varchar(255));");
            }
        }

        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<KEYVALUEUpdater>(connPool);
        }

        [PrimaryKey(0), Required]
        public string Key{get;set;}
        [Required]
        public string Value{get;set;}
    }
}
