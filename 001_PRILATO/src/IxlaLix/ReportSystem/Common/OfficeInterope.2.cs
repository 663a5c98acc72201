/*
 * Maps the OfficeInterope SQLite table, where each row is keyed by VariableName and carries a
 * required VariableValue. Init must run before the table is used, because it hands the nested
 * updater and the connection pool to DBHelper.UpdateTableSchema so the schema is brought up to
 * date.
 */
using BLToolkit.DataAccess;
using BLToolkit.Validation;
using PRILATO.Common.Sqlite;
using System.Collections.Generic;

namespace IxlaLix.ReportSystem.Common
{
    [TableName("OfficeInterope")]

    public class OFFICEINTEROPE : ModelBase<OFFICEINTEROPE>
    {
        /// <summary>
        /// DBConfig初始化
        /// </summary>
        /// <param name="connPool">数据连接池</param>
        public static void Init(DBConnectionPool connPool)
        {
            //更新表结构
            DBHelper.UpdateTableSchema<OFFICEINTEROPEUpdater>(connPool);
        }


        private class OFFICEINTEROPEUpdater : DBPartUpdater<OFFICEINTEROPEUpdater>
        {
            static OFFICEINTEROPEUpdater()
            {
                Actions[typeof(OFFICEINTEROPEUpdater)] = new List<UpdateAction>();
                // The updater starts at version 0 with one registered action, the "v1.0" step that
                // runs the Create SQL from resources.
                DBPartUpdater<OFFICEINTEROPEUpdater>.Versions[typeof(OFFICEINTEROPEUpdater)] = 0;
                DBPartUpdater<OFFICEINTEROPEUpdater>.AddUpdateAction(typeof(OFFICEINTEROPEUpdater), new UpdateAction("v1.0", DBHelper.GetSQL(Resource.Create)));
            }
        }
        /// <summary>
        /// 变量名称
        /// </summary>

        [PrimaryKey(0)]
        [Required]
        public string VariableName { get; set; }

        /// <summary>
        /// 变量值
        /// </summary>
        [Required]
        public string VariableValue { get; set; }
    }
}
