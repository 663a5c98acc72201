/*
 * Maps the FileContent table to FILECONTENT records, each with an integer identity key and a
 * byte-array Content. It also registers an updater whose static setup supplies the table's schema
 * steps when Init is called with a connection pool.
 */
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Validation;
using PRILATO.Common.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;


namespace PRILATO.Common.DBRepositories
{
    [TableName(Name = "FileContent")]
    public class FILECONTENT : ModelBase<FILECONTENT>
    {
        /// <summary>
        /// RowId is an identity key, so new rows get their value from the database.
        /// </summary>
        [PrimaryKey(0), Identity, Required]
        public int RowId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public byte[] Content { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(DBConnectionPool conn)
        {
            DBHelper.UpdateTableSchema<FILECONTENTUpdater>(conn);
        }

        class FILECONTENTUpdater : DBPartUpdater<FILECONTENTUpdater>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            static FILECONTENTUpdater()
            {
                // Gives this updater type its own empty step list and version 0 in the shared
                // tables before version 1 is added.
                Actions[typeof(FILECONTENTUpdater)] = new List<UpdateAction>();
                Versions[typeof(FILECONTENTUpdater)] = 0;

                //Version 1
                AddUpdateAction(typeof(FILECONTENTUpdater), @"");
            }
        }
    }
}
