using System.Collections.Generic;
using BLToolkit.DataAccess;
using BLToolkit.Validation;

namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// The bytes of one stored file version; FILEINFO.ContentId holds its RowId.
    /// </summary>
    [TableName(Name = "FileContent")]
    public class FILECONTENT : ModelBase<FILECONTENT>
    {
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<FILECONTENTUpdater>(connPool);
        }

        [PrimaryKey(0), Identity, Required]
        public int RowId { get; set; }

        public byte[] Content { get; set; }

        private class FILECONTENTUpdater : DBPartUpdater<FILECONTENTUpdater>
        {
            static FILECONTENTUpdater()
            {
                Actions[typeof(FILECONTENTUpdater)] = new List<UpdateAction>();
                Versions[typeof(FILECONTENTUpdater)] = 0;

                AddUpdateAction(typeof(FILECONTENTUpdater), "Init");
            }
        }
    }

    /// <summary>
    /// Database-level updater of the file history database, with no steps of its own.
    /// </summary>
    public class FileHistoryDBUpdater : DBUpdater
    {
        static FileHistoryDBUpdater()
        {
            Actions[typeof(FileHistoryDBUpdater)] = new List<UpdateAction>();
            Versions[typeof(FileHistoryDBUpdater)] = 0;
        }
    }
}
