/*
 * Maps the FileInfo table, one row per recorded file version, holding its path, a modification
 * time kept as text, optional JSON and the id of the row with the file's bytes. The nested updater
 * registers the table's CREATE script, and Init passes that updater type with a pool to
 * DBHelper.UpdateTableSchema; FileInfoRepository calls Init on each pool it creates.
 */
using BLToolkit.DataAccess;
using BLToolkit.Reflection;
using BLToolkit.Validation;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
namespace IxlaLix.ReportSystem.Common
{
    [TableName(Name = "FileInfo")]
    public class FILEINFO : ModelBase<FILEINFO>
    {
        private class FILEINFOUpdater : DBPartUpdater<FILEINFOUpdater>
        {
            /// <summary>
            /// Registers an empty action list and version 0 for this updater type, then appends the
            /// CREATE statement as its update action, all keyed on typeof(FILEINFOUpdater).
            /// </summary>
            static FILEINFOUpdater()
            {
                DBPartUpdater<FILEINFOUpdater>.Actions[typeof(FILEINFOUpdater)] = new System.Collections.Generic.List<UpdateAction>();
                DBPartUpdater<FILEINFOUpdater>.Versions[typeof(FILEINFOUpdater)] = 0;
                DBPartUpdater<FILEINFOUpdater>.AddUpdateAction(typeof(FILEINFOUpdater), @"CREATE TABLE [FileInfo] (
  RowId integer NOT NULL PRIMARY KEY AUTOINCREMENT,
  FilePath varchar DEFAULT NULL,
  LastModifyTime varchar DEFAULT NULL,
  XbrlInfoJson text DEFAULT NULL,
  ContentId integer DEFAULT NULL
)
");
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<FILEINFOUpdater>(connPool);
        }

        /// <summary>
        /// The autoincrement RowId gives the insertion order that the repository pages and trims
        /// by.
        /// </summary>
        [PrimaryKey(0),Identity,Required]
		public int RowId {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[Required]
		public string FilePath {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[Required]
		public string LastModifyTime {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string XbrlInfoJson {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		/// <summary>
		/// RowId of the FILECONTENT row with this version's bytes; the repository deletes both rows
		/// together.
		/// </summary>
		public int ContentId {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
	}
  
}
