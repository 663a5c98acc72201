/*
 * Maps the FileInfo table to FILEINFO records holding a file path, its last modification time as
 * text, optional XBRL JSON and an integer ContentId. Init runs the nested updater's schema steps
 * on a given connection pool.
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
    [TableName(Name = "FileInfo")]
    public class FILEINFO : ModelBase<FILEINFO>
    {
        [PrimaryKey(0), Identity, Required]
        public int RowId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [Required]
        public string FilePath { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Stored as text rather than a date type, and required like FilePath.
        /// </summary>
        [Required]
        public string LastModifyTime { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string XbrlInfoJson { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// A plain int with no Required mark, so a record that never sets it holds 0.
        /// </summary>
        public int ContentId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<FILEINFOUpdater>(connPool);
        }

        class FILEINFOUpdater : DBPartUpdater<FILEINFOUpdater>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            static FILEINFOUpdater()
            {
                // Gives this updater type its own empty step list and version 0 in the shared
                // tables before version 1 is added.
                Actions[typeof(FILEINFOUpdater)] = new List<UpdateAction>();
                Versions[typeof(FILEINFOUpdater)] = 0;

                // Version 1
                AddUpdateAction(typeof(FILEINFOUpdater), @"");
            }
        }
    }
}
