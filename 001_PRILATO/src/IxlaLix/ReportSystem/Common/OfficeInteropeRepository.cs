/*
 * Loads and saves name/value pairs in the OfficeInterope table of the System.sqlite database under
 * Data\DB beside the DLL. The static constructor builds the connection pool and runs the table's
 * schema update once, before either method can use the pool. Each method holds a pooled connection
 * for its whole body and copies values between the table record type and the plain OfficeInterope
 * class.
 */
using BLToolkit.Data.Linq;
using PRILATO.Common.DBRepositories;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;
using System;
using System.Collections.Generic;

namespace IxlaLix.ReportSystem.Common
{
    public class OfficeInteropeRepository
    {
        private static DBConnectionPool dbConnectionPool;
        public static Object SyncRoot = new object();

        static OfficeInteropeRepository()
        {
            string dbFilePath = System.IO.Path.Combine(DllPathHelper.GetDllLocation(), @"Data\DB\System.sqlite");

            dbConnectionPool = DBHelper.CreateDBConnectionPool<SystemDBUpdater>(dbFilePath);
            OFFICEINTEROPE.Init(dbConnectionPool);

        }


        public List<OfficeInterope> GetAllOfficeInteropes()
        {
            // The connection is only held for the scope; disposing it at the end returns it to the
            // pool.
            using (var _ = dbConnectionPool.GetConnection())
            {
                var records = OFFICEINTEROPE.Records;
                var result = new List<OfficeInterope>();
                // With no records, an empty list is returned rather than null.
                if (records != null)
                {
                    foreach (var item in records)
                    {
                        // An exception while copying one record drops just that record; the rest
                        // are still returned.
                        try
                        {
                            OfficeInterope businessModel = new OfficeInterope()
                            {
                                VariableName = item.VariableName,
                                VariableValue = item.VariableValue,
                            };
                            result.Add(businessModel);
                        }
                        catch
                        {
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// 保存所有的Office互操作变量
        /// </summary>
        /// <param name="brokerInfos"></param>
        public void SaveAllOfficeInteropes(List<OfficeInterope> brokerInfos)
        {
            using (var _ = dbConnectionPool.GetConnection())
            {
                // A null list writes nothing.
                if (brokerInfos != null)
                {
                    foreach (var file in brokerInfos)
                    {
                        // The first lambda builds the full row to insert, the second sets only
                        // VariableValue on an existing row, and the third matches rows by
                        // VariableName, so a repeated name in the list leaves the later entry's
                        // value.
                        OFFICEINTEROPE.Records.InsertOrUpdate(() => new OFFICEINTEROPE()
                        {
                            VariableName = file.VariableName,
                            VariableValue = file.VariableValue,
                        },
                        record => new OFFICEINTEROPE()
                        {
                            VariableValue = file.VariableValue,
                        },
                        () => new OFFICEINTEROPE()
                        {
                            VariableName = file.VariableName,
                        });
                    }
                }
            }
        }
    }
}
