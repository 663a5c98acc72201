/*
 * Declares the table mappings for stored file contents and file records, each able to bring its
 * own table's schema up to date. FILECONTENT holds a byte array per row. FILEINFO holds a file
 * path, a last-modified time, a JSON text and an int ContentId. Both are keyed by a RowId the
 * database assigns. Each Init runs the schema steps registered by that class's nested updater.
 * Each updater registers a new action list and version 0 under its own type, then one action from
 * SqlTemplate with Hash replaced by the table name.
 */
using BLToolkit.Data;
using BLToolkit.DataAccess;
using PRILATO.Common.Sqlite;
using System.Runtime.CompilerServices;
using Validation = BLToolkit.Validation;

namespace PRILATO.Common.DBRepositories
{
    [TableName(Name = "FileContent")]
    public class FILECONTENT : ModelBase<FILECONTENT>
    {
        private int rowId;

        /// <summary>
        /// RowId is an identity primary key, so its value is assigned on insert rather than by the
        /// caller.
        /// </summary>
        [Validation.Required, Identity, PrimaryKey(0)]
        public int RowId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.rowId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.rowId = value;
            }
        }

        private byte[] content;

        public byte[] Content
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.content;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.content = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(DBConnectionPool conn)
        {
            DBHelper.UpdateTableSchema<FILECONTENTUpdater>(conn);
        }

        private class FILECONTENTUpdater : DBPartUpdater<FILECONTENTUpdater>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            static FILECONTENTUpdater()
            {
                Actions[typeof(FILECONTENTUpdater)] = new System.Collections.Generic.List<UpdateAction>();
                Versions[typeof(FILECONTENTUpdater)] = 0;
                AddUpdateAction(typeof(FILECONTENTUpdater),
                    SqlTemplate.Replace(Hash, "FileContent"));
            }
        }
    }

    [TableName(Name = "FileInfo")]
    public class FILEINFO : ModelBase<FILEINFO>
    {
        private int rowId;

        [Validation.Required, PrimaryKey(0), Identity]
        public int RowId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.rowId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.rowId = value;
            }
        }

        private string filePath;

        [Validation.Required]
        public string FilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.filePath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.filePath = value;
            }
        }

        /// <summary>
        /// LastModifyTime is kept as a string, so any time format is set by the code that writes
        /// it, not by this mapping.
        /// </summary>
        private string lastModifyTime;

        [Validation.Required]
        public string LastModifyTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.lastModifyTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.lastModifyTime = value;
            }
        }

        private string xbrlInfoJson;

        /// <summary>
        /// XbrlInfoJson may be left null, unlike FilePath and LastModifyTime, which are marked
        /// required.
        /// </summary>
        public string XbrlInfoJson
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.xbrlInfoJson;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.xbrlInfoJson = value;
            }
        }

        /// <summary>
        /// ContentId is not marked required and is 0 on a new object until set.
        /// </summary>
        private int contentId;

        public int ContentId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.contentId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.contentId = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<FILEINFOUpdater>(connPool);
        }

        private class FILEINFOUpdater : DBPartUpdater<FILEINFOUpdater>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            static FILEINFOUpdater()
            {
                Actions[typeof(FILEINFOUpdater)] = new System.Collections.Generic.List<UpdateAction>();
                Versions[typeof(FILEINFOUpdater)] = 0;
                // As with FileContent, the name given to Replace is the same as this class's
                // TableName attribute.
                AddUpdateAction(typeof(FILEINFOUpdater),
                    SqlTemplate.Replace(Hash, "FileInfo"));
            }
        }
    }

    /// <summary>
    /// Carries no update actions of its own: its list starts empty and its version is 0.
    /// </summary>
    internal class FileHistoryDBUpdater : DBUpdater
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static FileHistoryDBUpdater()
        {
            Actions[typeof(FileHistoryDBUpdater)] = new System.Collections.Generic.List<UpdateAction>();
            Versions[typeof(FileHistoryDBUpdater)] = 0;
        }
    }
}
