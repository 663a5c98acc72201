/*
 * Reads and writes name/value pairs stored as OFFICEINTEROPE records in SystemDb3.db beside the
 * program. A static constructor opens the connection pool once, with SystemDBUpdater as its
 * updater type, and passes it to OFFICEINTEROPE.Init before any instance method can run. Each
 * method then holds a pooled connection for its whole body.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.Reflection;
using BLToolkit.DataAccess;

using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace IxlaLix.ReportSystem.Common
{
    public class OfficeInteropeRepository
    {
        static DBConnectionPool dbConnectionPool;
        public static object SyncRoot = new object();

        static OfficeInteropeRepository()
        {
            dbConnectionPool = DBHelper.CreateDBConnectionPool<SystemDBUpdater>(Path.Combine(ApplicationHelper.GetProgramLocation(), "SystemDb3.db"), 10, null);
            OFFICEINTEROPE.Init(dbConnectionPool);
            
        }

        public List<OfficeInterope> GetAllOfficeInteropes()
        {
            using (dbConnectionPool.GetConnection())
            {
                // If Records is null, the method returns an empty list, never null.
                var infos = OFFICEINTEROPE.Records;
                
                var resultInfo = new List<OfficeInterope>();
                if (infos != null)
                {
                    foreach (var info in infos)
                    {
                        // A record whose copy throws is skipped without notice, so the result can
                        // be shorter than the table.
                        try
                        {
                            var item = new OfficeInterope
                            {
                                VariableName = info.VariableName,
                                VariableValue = info.VariableValue
                            };
                            resultInfo.Add(item);
                        }
                        catch{

                        }
                    }
                }
                
                return resultInfo;
            }
        }

        public void SaveAllOfficeInteropes(List<OfficeInterope> brokerInfos)
        {
            using (dbConnectionPool.GetConnection())
            {
                if (brokerInfos != null)
                {
                    foreach (var bi in brokerInfos)
                    {
                        // Rows are matched by VariableName. A new name inserts both fields, while
                        // an existing one has only VariableValue replaced. If the list repeats a
                        // name, the last entry's value is the one kept.
                        OFFICEINTEROPE.Records.InsertOrUpdate(() => new OFFICEINTEROPE { VariableName = bi.VariableName, VariableValue = bi.VariableValue }, bii => new OFFICEINTEROPE { VariableValue = bi.VariableValue }, () => new OFFICEINTEROPE { VariableName = bi.VariableName });
                        
                    }
                }
            }
        }
    }

}
