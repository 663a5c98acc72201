/*
 * Defines the row type for the Task table of a SQLite-backed task store, plus the schema updaters
 * used when the database opens. TASK.Init runs the table updater against a connection pool. That
 * updater's static constructor registers, keyed by its own type, an empty action list, version
 * zero and one update action. TaskDBUpdater registers only an empty action list and version zero
 * at the database level.
 */
using BLToolkit.DataAccess;
using BLToolkit.Validation;
using PRILATO.Common.Sqlite;
using System.Collections.Generic;

namespace SupervisionAssistant
{
    [TableName(Name = "Task")]
    public class TASK : ModelBase<TASK>
    {

        /// <summary>
        /// Must run with the pool before rows are read or written; TaskRepository calls it in its
        /// static constructor right after creating the pool.
        /// </summary>
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<TASKUpdater>(connPool);
        }

        private class TASKUpdater : DBPartUpdater<TASKUpdater>
        {
            /// <summary>
            /// Each updater type keeps its own entry in the shared Actions and Versions tables,
            /// keyed by the type, so the entries must be set up before any update runs.
            /// </summary>
            static TASKUpdater()
            {
                Actions[typeof(TASKUpdater)] = new List<UpdateAction>();
                Versions[typeof(TASKUpdater)] = 0;

                // The action list is created above, before this call registers Proc_Slq for this
                // table.
                AddUpdateAction(typeof(TASKUpdater), Proc_Slq);
            }
        }

        /// <summary>
        /// 主建
        /// </summary>
        [Required]
        [Identity]
        [PrimaryKey(0)]
        public int Id { get; set; }
        /// <summary>
        /// 数据文件编号
        /// </summary>
        [Required]
        public string FileId { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [Required]
        public string CreateTime { get; set; }
        /// <summary>
        /// 任务类型:1 浏览报表 2 下载报表 3 上传报表
        /// </summary>
        [Required]
        public int TaskType { get; set; }
        /// <summary>
        /// 文件名称
        /// </summary>
        [Required]
        public string FileName { get; set; }
        /// <summary>
        /// 本地文件全路径
        /// </summary>
        [Required]
        public string LocalFullPath { get; set; }
        /// <summary>
        /// 文件摘要MD5
        /// </summary>
        public string MD5 { get; set; }
        /// <summary>
        /// 文件传输进度
        /// </summary>
        public int ProgressPercentage { get; set; }
        /// <summary>
        /// 报表实例号
        /// </summary>
        public string ReportSN { get; set; }
        /// <summary>
        /// 报表代码
        /// </summary>
        public string ReportCode { get; set; }

        /// <summary>
        /// 用户Id
        /// </summary>
        [Required]
        public string UserId { get; set; }
        /// <summary>
        /// 登录验证凭证
        /// </summary>
        [Required]
        public string Token { get; set; }
        /// <summary>
        /// 监管系统基地址
        /// </summary>
        [Required]
        public string BaseUrl { get; set; }
        /// <summary>
        /// 编辑标识
        /// </summary>
        [Required]
        public string EditFlag { get; set; }
    }

    /// <summary>
    /// The database-level updater type that TaskRepository passes when it creates the connection
    /// pool; it registers an empty action list and version zero.
    /// </summary>
    public class TaskDBUpdater:DBUpdater
    {
        static TaskDBUpdater()
        {
            Actions[typeof(TaskDBUpdater)] = new List<UpdateAction>();
            Versions[typeof(TaskDBUpdater)] = 0;
        }
    }
}
