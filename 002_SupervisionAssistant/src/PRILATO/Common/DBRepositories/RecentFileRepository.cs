/*
 * Keeps a recent-files list in a database file under the DLL's data directory, in a RECENTFILE
 * table matched by file path. A static constructor creates the shared connection pool and
 * initialises the table once, before any method runs. Each method then holds a pooled connection
 * for the length of its query. Access times are stored as strings and parsed back when read.
 */
using PRILATO.Common.Sqlite;
using BLToolkit.Data;
using BLToolkit.Data.Linq;

namespace PRILATO.Common.DBRepositories
{
	using global::System.Collections.Generic;
	using global::System.Linq;
	using PRILATO.Common.Sqlite;
	using PRILATO.Common.UI.RecentFile.Model;
	using PRILATO.Common.Utils;
	using System;
	using System.IO;

	public class RecentFileRepository
	{
		/// <summary>
		/// Shared by every instance and created only in the static constructor.
		/// </summary>
		static DBConnectionPool dbConnectionPool;
		static RecentFileRepository()
		{
			string dbPath = Path.Combine(DllPathHelper.GetDllLocation(), Constants.DATA_DIR, Constants.DATABASE_NAME);
			dbConnectionPool = DBHelper.CreateDBConnectionPool<UserDBUpdater>(dbPath, 10, null);
			RECENTFILE.Init(dbConnectionPool);
		}

		public bool AddOrUpdateRecentFile(RecentFile recentFile)
		{
			using (dbConnectionPool.GetConnection())
			{
				// The third lambda names FilePath as the match key: with no matching row the first
				// lambda inserts, otherwise only LastAccessTime is rewritten. Returns true when
				// any row was affected.
				return RECENTFILE.Records
					.InsertOrUpdate(() => new RECENTFILE
					{
						FilePath = recentFile.FileFullPath,
						LastAccessTime = recentFile.LastAccessTime.ToString()
					}, r => new RECENTFILE { LastAccessTime = recentFile.LastAccessTime.ToString() },
					() => new RECENTFILE { FilePath = recentFile.FileFullPath }) != 0;
			}
		}

		public bool UpdateRecentFile(RecentFile recentFile)
		{
			using (dbConnectionPool.GetConnection())
			{
				// Matching ignores case, and a single matching path then takes the caller's casing.
				var rows = RECENTFILE.Records
					.Where(r => r.FilePath.Equals(recentFile.FileFullPath, StringComparison.OrdinalIgnoreCase));
				// When several stored paths differ only in case, each keeps its own path and only
				// the time changes.
				if (rows.Count() > 1)
					return rows.Update(r => new RECENTFILE { LastAccessTime = recentFile.LastAccessTime.ToString() }) != 0;
				return rows
					.Update(r => new RECENTFILE
					{
						FilePath = recentFile.FileFullPath,
						LastAccessTime = recentFile.LastAccessTime.ToString()
					}) != 0;
			}
		}

		public bool DelRecentFile(RecentFile recentFile)
		{
			using (dbConnectionPool.GetConnection())
			{
				// Unlike UpdateRecentFile, this match is case-sensitive, and it returns true only
				// when exactly one row was removed.
				return (RECENTFILE.Records
					.Delete(r => r.FilePath == recentFile.FileFullPath) == 1);
			}
		}

		public List<RecentFile> GetAllRecentFiles()
		{
			using (dbConnectionPool.GetConnection())
			{
				var record = RECENTFILE.Records;
				var fileList = new List<RecentFile>();
				// Null Records yields an empty list.
				if (record != null)
				{
					foreach (var r in record)
					{
						try
						{
							// A row whose stored time fails DateTime.Parse is skipped silently
							// instead of failing the whole list.
							var file = new RecentFile() { FileFullPath = r.FilePath, LastAccessTime = DateTime.Parse(r.LastAccessTime) };
							fileList.Add(file);
						}
						catch { }
					}
				}

				return fileList;
			}
		}

		public void DeleteAllRecentFiles()
		{
			using (dbConnectionPool.GetConnection())
			{
				RECENTFILE.Records.Delete();
			}
		}
	}

	public class SystemDBUpdater : DBUpdater
	{
		static SystemDBUpdater()
		{
			Actions[typeof(SystemDBUpdater)] = new List<UpdateAction>();
			Versions[typeof(SystemDBUpdater)] = 1;
		}
	}

	/// <summary>
	/// Declares schema version 2 with no update actions; the pool above is created with this type.
	/// </summary>
	public class UserDBUpdater : DBUpdater
	{
		static UserDBUpdater()
		{
			Actions[typeof(UserDBUpdater)] = new List<UpdateAction>();
			Versions[typeof(UserDBUpdater)] = 2;
		}
	}
}
