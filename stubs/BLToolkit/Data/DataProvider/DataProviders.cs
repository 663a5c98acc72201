// Stand-in for BLToolkit (stubs/BLToolkit): the data providers. SQLite hands on to Microsoft.Data.Sqlite.
using System.Data;
using System.Data.OleDb;
using Microsoft.Data.Sqlite;

namespace BLToolkit.Data.DataProvider
{
    public abstract class DataProviderBase
    {
        /// <summary>The provider's name, which callers compare to pick one.</summary>
        public abstract string Name { get; }

        public abstract IDbConnection CreateConnectionObject();
    }

    public class SQLiteDataProvider : DataProviderBase
    {
        static SQLiteDataProvider()
        {
            SQLitePCL.Batteries_V2.Init();
        }

        public override string Name => "SQLite";

        public override IDbConnection CreateConnectionObject()
        {
            return new SqliteConnection();
        }
    }

    /// <summary>Microsoft Access through OLE DB (Windows only).</summary>
    public class AccessDataProvider : DataProviderBase
    {
        public override string Name => "Access";

        public override IDbConnection CreateConnectionObject()
        {
            return new OleDbConnection();
        }
    }
}
