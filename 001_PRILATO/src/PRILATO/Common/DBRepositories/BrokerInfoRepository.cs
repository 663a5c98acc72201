/*
 * Maps the BrokerInfo table to the BROKERINFO record and lets BrokerInfoRepository copy rows to
 * and from BrokerInfo objects. A static constructor opens a connection pool on SystemDB.db under
 * the DLL folder. It then brings the BrokerInfo schema up to date before either instance method
 * can run. GetAllBrokerInfos reads every row, and SaveAllBrokerInfos replaces the whole table with
 * a given list inside one transaction.
 */
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Validation;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// Id is the only key column; Id, Code and ShortName are marked Required, while FullName may be
    /// left unset.
    /// </summary>
    [TableName(Name = "BrokerInfo")]
    public class BROKERINFO : ModelBase<BROKERINFO>
    {
        // 券商ID
        [PrimaryKey(0), Required]
        public string Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        // 券商编码
        [Required]
        public string Code { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        // 券商简称
        [Required]
        public string ShortName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        // 券商全称
        public string FullName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(DBConnectionPool connPool)
        {
            // The nested updater is passed only as a type argument, and its static constructor
            // registers this table's update steps.
            DBHelper.UpdateTableSchema<BROKERINFOUpdater>(connPool);
        }

        class BROKERINFOUpdater : DBPartUpdater<BROKERINFOUpdater>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            static BROKERINFOUpdater()
            {
                // Actions and Versions are keyed by updater type, so this class fills only its own
                // entry, with an empty list and version 0, before its first step is added.
                Actions[typeof(BROKERINFOUpdater)] = new List<UpdateAction>();
                Versions[typeof(BROKERINFOUpdater)] = 0;

                // Version 1
                AddUpdateAction(typeof(BROKERINFOUpdater), @"");
            }
        }
    }

    public class BrokerInfoRepository
    {
        private static DBConnectionPool dbConnectionPool;
        [MethodImpl(MethodImplOptions.NoInlining)]
        static BrokerInfoRepository()
        {
            // The path is built from the DLL location, so the database sits in a DBFiles folder
            // next to the assembly rather than in the working directory.
            var dbPath = Path.Combine(DllPathHelper.GetDllLocation(), "DBFiles", "SystemDB.db");
            dbConnectionPool = DBHelper.CreateDBConnectionPool<SystemDBUpdater>(dbPath, 10, null);
            // The pool must exist before Init, which updates the BrokerInfo schema through it.
            BROKERINFO.Init(dbConnectionPool);
        }

        public static object SyncRoot = new object();

        /// <summary>
        /// 获取
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<BrokerInfo> GetAllBrokerInfos()
        {
            // A pooled connection is taken for the whole read and disposed once the list is built.
            using (dbConnectionPool.GetConnection())
            {
                var brokerInfos = BROKERINFO.Records;
                var result = new List<BrokerInfo>();
                if (brokerInfos != null)
                {
                    foreach (var broker in brokerInfos)
                    {
                        // A record whose copy throws is skipped and the rest are still returned;
                        // if Records is null the list comes back empty.
                        try
                        {
                            var brokeInfoTmp = new BrokerInfo
                            {
                                BrokerId = broker.Id,
                                BrokerCode = broker.Code,
                                BrokerFullName = broker.FullName,
                                BrokerSimpleName = broker.ShortName,
                            };
                            result.Add(brokeInfoTmp);
                        }
                        catch { }
                    }
                }
                return result;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveAllBrokerInfos(List<BrokerInfo> brokerInfos)
        {
            using (var connection = dbConnectionPool.GetConnection())
            using (var transaction = connection.BeginTransaction())
            {
                // Every existing row is removed first, so afterwards the table holds exactly the
                // given list. A null or empty list leaves it empty. Nothing changes unless every
                // row is written.
                BROKERINFO.Records.Delete();
                if (brokerInfos != null)
                {
                    foreach (var info in brokerInfos)
                    {
                        // The first expression builds the row to insert, the second sets the
                        // columns to update when the Id already exists, and the third names Id as
                        // the key. The table was just emptied, so only a repeated Id in the list
                        // reaches the update path: two entries with Id A leave one row holding the
                        // second entry's Code and names.
                        BROKERINFO.Records.InsertOrUpdate(() => new BROKERINFO
                        {
                            Id = info.BrokerId,
                            Code = info.BrokerCode,
                            FullName = info.BrokerFullName,
                            ShortName = info.BrokerSimpleName,
                        }, value => new BROKERINFO
                        {
                            Code = info.BrokerCode,
                            FullName = info.BrokerFullName,
                            ShortName = info.BrokerSimpleName,
                        }, () => new BROKERINFO
                        {
                            Id = info.BrokerId,
                        });
                    }
                }
                transaction.Commit();
            }
        }
    }
}
