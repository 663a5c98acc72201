/*
 * Keeps string values under string keys in a kv.db file in a temp folder beside the DLL, opening
 * the connection pool once in the static constructor. GetValue and SetValue both take the shared
 * SyncRoot lock and hold a pooled connection while they query or write KEYVALUE rows.
 */
using BLToolkit.Data.Linq;
using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PRILATO.Common.DBRepositories
{
	public class KeyValueRepository
	{
		public static object SyncRoot;
		private static DBConnectionPool dbConnectionPool;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static KeyValueRepository()
		{
			// SyncRoot is created before anything else, so it exists before any call can lock on
			// it.
			SyncRoot = new object();
			String dbFilePath = Path.Combine(DllPathHelper.GetDllLocation(), "temp", "kv.db");
			dbConnectionPool = DBHelper.CreateDBConnectionPool<SystemDBUpdater>(dbFilePath, 10, null);
			// KEYVALUE.Init runs only after the pool exists, because it is given that pool.
			KEYVALUE.Init(dbConnectionPool);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public String GetValue(String key)
		{
			lock (SyncRoot)
			{
				using (dbConnectionPool.GetConnection())
				{
					// Returns null both when no row has the key and when the row's Value is null.
					KEYVALUE kv = KEYVALUE.Records.FirstOrDefault(d => d.Key == key);
					if (kv != null)
						return kv.Value;
					else
						return null;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetValue(String key, String value)
		{
			lock (SyncRoot)
			{
				using (dbConnectionPool.GetConnection())
				{
					// Inserts a row with this key and value, or, if a row with the key already
					// exists, replaces only its Value.
					KEYVALUE.Records.InsertOrUpdate(() => new KEYVALUE { Key = key, Value = value }, d => new KEYVALUE { Value = value }, () => new KEYVALUE { Key = key });
				}
			}
		}
	}
}
