/*
 * Loads and saves broker records between the BrokerInfo table in ClientData.db and BrokerInfo
 * objects. The static constructor builds one connection pool for the whole process and initializes
 * the table schema before any instance method runs. GetAllBrokerInfos copies each row's Code, Id,
 * FullName and ShortName into BrokerCode, BrokerId, BrokerFullName and BrokerSimpleName.
 * SaveAllBrokerInfos does the reverse, rewriting the whole table inside one transaction.
 */
using System.Collections.Generic;
using System.IO;
using BLToolkit.Data.Linq;

namespace IxlaLix.ReportSystem.Common
{
    public class BrokerInfoRepository 
    {
        static DBConnectionPool dbConnectionPool;
        public static object SyncRoot = new object();

        static BrokerInfoRepository()
        {
            // The database file is ClientData.db, in ClientConfig.DatabaseFolder under the
            // program's location.
            dbConnectionPool = DBHelper.CreateDBConnectionPool<SystemDBUpdater>(Path.Combine(ApplicationHelper.GetProgramLocation(), ClientConfig.DatabaseFolder, "ClientData.db"), 10, null);
            BROKERINFO.Init(dbConnectionPool);
        }

        public List<BrokerInfo> GetAllBrokerInfos()
        {
            // A pooled connection is held while the rows are read and mapped, and released when
            // the list is returned.
            using (dbConnectionPool.GetConnection())
            {
                var query = BROKERINFO.Records;
                List<BrokerInfo> brokers = new List<BrokerInfo>();
                if (query != null)
                {
                    foreach (var item in query)
                    {
                        // A row that throws while being mapped is skipped, and the remaining rows
                        // are still returned.
                        try
                        {
                            BrokerInfo bi = new BrokerInfo
                            {
                                BrokerCode = item.Code,
                                BrokerId = item.Id,
                                BrokerFullName = item.FullName,
                                BrokerSimpleName = item.ShortName
                            };

                            brokers.Add(bi);
                        }
                        catch { }
                    }
                }
                // If the table has no rows, or Records is null, the result is an empty list rather
                // than null.
                return brokers;
            }
        }

        public void SaveAllBrokerInfos(List<BrokerInfo> brokerInfos)
        {
            using (var connection = dbConnectionPool.GetConnection())
            using (var transaction = connection.BeginTransaction())
            {
                // All rows go first, so the list replaces the whole table; a null list leaves it
                // empty. Nothing changes unless every row is written.
                BROKERINFO.Records.Delete();
                if (brokerInfos != null)
                {
                    foreach (BrokerInfo bi in brokerInfos)
                    {
                        // The arguments are the insert values, the values used when the key
                        // already exists, and the key. The table was just emptied, so the update
                        // path is reached only when two entries share a BrokerId. In that case the
                        // later entry's Code and names overwrite the earlier one's.
                        BROKERINFO.Records.InsertOrUpdate(() => new BROKERINFO
                        {
                            Id = bi.BrokerId,
                            Code = bi.BrokerCode,
                            FullName = bi.BrokerFullName,
                            ShortName = bi.BrokerSimpleName
                        }, p => new BROKERINFO
                        {
                            Code = bi.BrokerCode,
                            FullName = bi.BrokerFullName,
                            ShortName = bi.BrokerSimpleName
                        }, () => new BROKERINFO
                        {
                            Id = bi.BrokerId
                        });
                    }
                }
                // Commit must happen before the using block disposes the transaction, since an
                // uncommitted transaction is not kept.
                transaction.Commit();
            }
        }
    }
}
