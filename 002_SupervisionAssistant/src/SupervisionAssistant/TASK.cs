/*
 * Maps one row of the Task table, which describes a file upload or download job with its local
 * path, progress, report identifiers, and the user, token and base URL it runs against. Init hands
 * a nested updater type to DBHelper.UpdateTableSchema. That updater's static constructor registers
 * the table's creation script as its single update action at version 0.
 */
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Validation;
using PRILATO.Common.Sqlite;
using System.Collections.Generic;

namespace SupervisionAssistant
{
    [TableName(Name = "Task")]
    public class TASK : ModelBase<TASK>
    {
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<TASKUpdater>(connPool);
        }
        private class TASKUpdater : DBPartUpdater<TASKUpdater>
        {
            /// <summary>
            /// The static constructor runs before the type is first used, so the action list and
            /// version are in place by the time UpdateTableSchema reads them.
            /// </summary>
            static TASKUpdater()
            {
                Actions[typeof(TASKUpdater)] = new List<UpdateAction>();
                Versions[typeof(TASKUpdater)] = 0;
                AddUpdateAction(typeof(TASKUpdater), ClassInitCode.TaskTableScript());
            }
        }
        [PrimaryKey(0)]
        [Identity]
        [Required]
        public int Id { get; set; }
        [Required]
        public string FileId { get; set; }
        [Required]
        public string CreateTime { get; set; }
        [Required]
        public int TaskType { get; set; }
        [Required]
        public string FileName { get; set; }
        [Required]
        public string LocalFullPath { get; set; }
        public string MD5 { get; set; }
        public int ProgressPercentage { get; set; }
        public string ReportSN { get; set; }
        public string ReportCode { get; set; }
        [Required]
        public string UserId { get; set; }
        [Required]
        public string Token { get; set; }
        [Required]
        public string BaseUrl { get; set; }
        [Required]
        public string EditFlag { get; set; }
    }
}
