/*
 * Keeps a fixed registry of BLToolkit data providers, Access and SQLite, built once in the static
 * constructor. GetDataProvider returns the first provider whose Name equals the requested name
 * exactly.
 */
using System.Collections.Generic;
using System.Linq;

using BLToolkit.Reflection;
using BLToolkit.DataAccess;
using BLToolkit.Data;
using BLToolkit.Data.DataProvider;

namespace IxlaLix.ReportSystem.Common
{
    public class DBDataProviderFactory
    {
        private static List<DataProviderBase> _dataProviders;

        private static DBDataProviderFactory _dbConnectionFactory = new DBDataProviderFactory();

        static DBDataProviderFactory()
        {
            _dataProviders = new List<DataProviderBase>();
            AddDataProvider(new AccessDataProvider());
            AddDataProvider(new SQLiteDataProvider());
        }

        private DBDataProviderFactory()
        {
        }

        private static void AddDataProvider(DataProviderBase dataProvider)
        {
            _dataProviders.Add(dataProvider);
        }

        public static DataProviderBase GetDataProvider(string providerName)
        {
            var provider = _dataProviders.FirstOrDefault(x => x.Name == providerName);
            if (provider == null)
            {
                // An unknown or null name falls back to the registered provider whose Name is
                // "SQLite", so callers get that provider whenever no exact match exists.
                provider = _dataProviders.FirstOrDefault(x => x.Name == "SQLite");
            }
            return provider;
        }
    }
}
