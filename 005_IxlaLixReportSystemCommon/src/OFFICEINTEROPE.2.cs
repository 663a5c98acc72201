/*
 * Maps the OfficeInterope table, a set of string name/value pairs keyed by VariableName, onto the
 * OFFICEINTEROPE model. Init must be called with a connection pool before use; it passes the
 * nested updater to DBHelper.UpdateTableSchema, and the action that updater registers creates the
 * table.
 */
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Validation;

namespace IxlaLix.ReportSystem.Common
{
    [TableName(Name = "OfficeInterope")]
    public class OFFICEINTEROPE : ModelBase<OFFICEINTEROPE>
    {
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<OFFICEINTEROPEUpdater>(connPool);
        }

        string _varName;

        /// <summary>
        /// As the only primary key column, VariableName maps each name to at most one stored value.
        /// </summary>
        [Required]
        [PrimaryKey(0)]
        public string VariableName
        {
            get { return _varName; }
            set { _varName = value; }
        }

        string _varVal;
        [Required]
        public string VariableValue
        {
            get { return _varVal; }
            set { _varVal = value; }
        }


        class OFFICEINTEROPEUpdater : DBPartUpdater<OFFICEINTEROPEUpdater>
        {
            static OFFICEINTEROPEUpdater()
            {
                // Resets this updater's action list and version to 0 before registering, so the
                // CREATE TABLE script below is its only action.
                Actions[typeof(OFFICEINTEROPEUpdater)] = new System.Collections.Generic.List<UpdateAction>();
                Versions[typeof(OFFICEINTEROPEUpdater)] = 0;

                // Both columns hold up to 2000 characters, and the clustered primary key orders
                // rows by VariableName.
                AddUpdateAction(typeof(OFFICEINTEROPEUpdater),
                    @"CREATE TABLE [OfficeInterope](
                        [VariableName] [varchar](2000) NOT NULL,
	                    [VariableValue] [varchar](2000) NULL,
                         CONSTRAINT [PK_OfficeInterope] PRIMARY KEY CLUSTERED 
                        (
	                        [VariableName] ASC
                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    )");
            }
        }
    }
}
