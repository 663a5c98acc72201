/*
 * Keeps broker records in a BrokerInfo table of FileHistory.db and converts them to and from
 * BrokerInfo objects. BROKERINFO maps the table's four string columns, and its Init brings the
 * table schema up to date through a nested updater. BrokerInfoRepository's static constructor
 * creates one shared connection pool and calls that Init before any repository method runs.
 * GetAllBrokerInfos copies stored rows out, and SaveAllBrokerInfos replaces them inside one
 * transaction.
 */
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Validation = BLToolkit.Validation;

namespace PRILATO.Common.DBRepositories
{
    [TableName(Name = "BrokerInfo")]
    public class BROKERINFO : ModelBase<BROKERINFO>
    {
        private string id;

        /// <summary>
        /// Id is the single-column primary key that SaveAllBrokerInfos matches on; Id, Code and
        /// ShortName are marked required, FullName is not.
        /// </summary>
        [Validation.Required, PrimaryKey(0)]
        public string Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.id;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.id = value;
            }
        }

        private string code;

        [Validation.Required]
        public string Code
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.code;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.code = value;
            }
        }

        private string shortName;

        [Validation.Required]
        public string ShortName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.shortName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.shortName = value;
            }
        }

        private string fullName;

        public string FullName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.fullName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.fullName = value;
            }
        }

        /// <summary>
        /// Runs the nested updater's schema steps against the given pool; the repository calls it
        /// once from its static constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(DBConnectionPool connPool)
        {
            DBHelper.UpdateTableSchema<BROKERINFOUpdater>(connPool);
        }

        /// <summary>
        /// The static constructor registers a fresh action list and version 0 under this type. It
        /// then adds one action built from SqlTemplate, with Hash replaced by BrokerInfo. The list
        /// is created before AddUpdateAction is called with the same type.
        /// </summary>
        private class BROKERINFOUpdater : DBPartUpdater<BROKERINFOUpdater>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            static BROKERINFOUpdater()
            {
                Actions[typeof(BROKERINFOUpdater)] = new List<UpdateAction>();
                Versions[typeof(BROKERINFOUpdater)] = 0;
                AddUpdateAction(typeof(BROKERINFOUpdater),
                    SqlTemplate.Replace(Hash, "BrokerInfo"));
            }
        }
    }

    public class BrokerInfoRepository
    {
        private static DBConnectionPool dbConnectionPool;

        public static object SyncRoot;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static BrokerInfoRepository()
        {
            // The pool is created for FileHistory.db in a Data folder one level above the DLL's
            // folder, and the schema is then updated. An exception here surfaces as a
            // TypeInitializationException on first use of the class.
            SyncRoot = new object();
            dbConnectionPool = DBHelper.CreateDBConnectionPool<SystemDBUpdater>(
                Path.Combine(DllPathHelper.GetDllLocation(), "..", "Data", "FileHistory.db"), 10, null);
            BROKERINFO.Init(dbConnectionPool);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<BrokerInfo> GetAllBrokerInfos()
        {
            using (dbConnectionPool.GetConnection())
            {
                var ds = BROKERINFO.Records;
                List<BrokerInfo> fileInfos = new List<BrokerInfo>();
                if (ds != null)
                {
                    foreach (var item in ds)
                    {
                        // A record whose copy throws is skipped and the loop goes on, so the
                        // result can hold fewer items than the table; a null Records gives an
                        // empty list.
                        try
                        {
                            BrokerInfo fileInfo = new BrokerInfo
                            {
                                BrokerId = item.Id,
                                BrokerCode = item.Code,
                                BrokerFullName = item.FullName,
                                BrokerSimpleName = item.ShortName
                            };
                            fileInfos.Add(fileInfo);
                        }
                        catch
                        { }
                    }
                }
                return fileInfos;
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveAllBrokerInfos(List<BrokerInfo> brokerInfos)
        {
            using (var connection = dbConnectionPool.GetConnection())
            using (var transaction = connection.BeginTransaction())
            {
                // Replaces the whole list: every row is deleted before the inserts. A null or
                // empty list leaves the table empty. Nothing changes unless every row is written.
                BROKERINFO.Records.Delete();
                if (brokerInfos != null)
                {
                    foreach (BrokerInfo bi in brokerInfos)
                    {
                        // The first expression sets every column for a new row, and the second
                        // sets the non-key columns when a row with that Id exists. The third names
                        // Id as the key. Because the table was just emptied, only a repeated
                        // BrokerId in the list takes the update path, which leaves one row holding
                        // the later entry's values.
                        BROKERINFO.Records.InsertOrUpdate(
                            () => new BROKERINFO
                            {
                                Id = bi.BrokerId,
                                Code = bi.BrokerCode,
                                FullName = bi.BrokerFullName,
                                ShortName = bi.BrokerSimpleName,
                            },(record)=>new BROKERINFO
                            {
                                Code = bi.BrokerCode,
                                FullName = bi.BrokerFullName,
                                ShortName = bi.BrokerSimpleName,
                            },()=>new BROKERINFO
                            {
                                Id = bi.BrokerId
                            });
                    }
                }
                transaction.Commit();
            }
        }
       
    }
}
