using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BLToolkit.Data;
using BLToolkit.Mapping;

namespace PRILATO.Common.Sqlite
{
    /// <summary>
    /// Opens database files and keeps their schema current. Each file holds a table
    /// [__SchemaVersion] with the version reached by each table and by the database updater.
    /// </summary>
    public static class DBHelper
    {
        private const string VersionTable = "__SchemaVersion";

        private static readonly ConcurrentDictionary<Type, DBConnectionPool> modelPools = new ConcurrentDictionary<Type, DBConnectionPool>();

        /// <summary>
        /// Opens (creating folder and file if needed) the database at <paramref name="dbFilePath"/> and
        /// applies the database-level steps of <typeparamref name="TDbUpdater"/> it has not had yet.
        /// </summary>
        public static DBConnectionPool CreateDBConnectionPool<TDbUpdater>(string dbFilePath, int maxConnections = 10, string password = null)
            where TDbUpdater : DBUpdater
        {
            // CreateDirectory makes every missing folder and does nothing when the folder exists.
            string fullPath = Path.GetFullPath(dbFilePath);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            var pool = new DBConnectionPool(fullPath, maxConnections, password);
            Type updater = typeof(TDbUpdater);
            // The updater's static constructor is run before SchemaRegistry is asked for its
            // version and steps.
            RuntimeHelpers.RunClassConstructor(updater.TypeHandle);
            using (DBConnection conn = pool.GetConnection())
            {
                EnsureVersionTable(conn);
                // Database-level steps are recorded under the updater's class name and run with no
                // table mapping.
                ApplySteps(conn, updater.Name, null, updater, GetVersion(conn, updater.Name));
            }
            return pool;
        }

        /// <summary>
        /// Brings the table of the model class that nests <typeparamref name="TPartUpdater"/> up to date:
        /// a missing table is created from the model class and marked as at the updater's last version;
        /// an existing one gets the steps above the version it has reached (the updater's base version
        /// when none is recorded). The model class then uses this pool when no connection is current.
        /// </summary>
        public static void UpdateTableSchema<TPartUpdater>(DBConnectionPool pool)
        {
            Type updater = typeof(TPartUpdater);
            // The model class is the class the updater is nested in. A top-level updater is
            // refused.
            Type model = updater.DeclaringType
                ?? throw new InvalidOperationException(updater.Name + " must be declared inside its model class.");
            RuntimeHelpers.RunClassConstructor(updater.TypeHandle);
            var mapping = TableDescriptor.For(model);
            using (DBConnection conn = pool.GetConnection())
            {
                EnsureVersionTable(conn);
                if (!TableExists(conn, mapping.TableName))
                {
                    CreateTable(conn, mapping);
                    // A new table already has every column of the model, so no step runs. It is
                    // recorded at base plus step count: base 3 with 2 steps records 5.
                    SetVersion(conn, mapping.TableName, SchemaRegistry.VersionOf(updater) + SchemaRegistry.ActionsOf(updater).Count);
                }
                else
                {
                    ApplySteps(conn, mapping.TableName, mapping, updater, GetVersion(conn, mapping.TableName));
                }
            }
            // The pool is registered only after the schema is current. A later call for the same
            // model replaces it.
            modelPools[model] = pool;
        }

        /// <summary>The SQL of a script as it is run.</summary>
        public static string GetSQL(string sql)
        {
            return sql;
        }

        /// <summary>Where a model class's members run: the current connection, else its pool.</summary>
        internal static DbManager GetDbManager(Type model)
        {
            // A connection the thread holds, of any pool, wins over the model's own pool.
            DBConnection current = DBConnectionPool.Current;
            if (current != null)
                return new DbManager(current.Inner);
            if (modelPools.TryGetValue(model, out DBConnectionPool pool))
                return new DbManager(pool.DataProvider, pool.ConnectionString);
            throw new InvalidOperationException("No connection is open for " + model.Name + ": call its Init with a pool, or use it inside pool.GetConnection().");
        }

        private static void ApplySteps(IDbConnection conn, string key, TableDescriptor mapping, Type updater, int? reached)
        {
            int baseVersion = SchemaRegistry.VersionOf(updater);
            List<UpdateAction> steps = SchemaRegistry.ActionsOf(updater);
            // With no recorded version, the table is taken to be at the base version, so every
            // step runs.
            int current = reached ?? baseVersion;
            for (int i = 0; i < steps.Count; i++)
            {
                // Step i is version base + i + 1. With base 3 and two steps, these are 4 and 5; if
                // 4 is reached, only the second runs.
                int version = baseVersion + i + 1;
                if (version <= current)
                    continue;
                RunStep(conn, mapping, steps[i]);
                // The version is saved after each step. A failing step leaves the earlier ones
                // recorded and is run again next time.
                SetVersion(conn, key, version);
                current = version;
            }
            // When nothing was recorded, the key is written even if there were no steps to run.
            if (reached == null)
                SetVersion(conn, key, current);
        }

        private static void RunStep(IDbConnection conn, TableDescriptor mapping, UpdateAction step)
        {
            // A null or blank step only advances the version.
            string sql = (step.Sql ?? string.Empty).Trim();
            if (sql.Length == 0)
                return;
            // An "Init" step creates the table if it is missing and adds the model's missing
            // columns. Nothing is dropped or changed.
            if (sql == "Init" && mapping != null)
            {
                if (!TableExists(conn, mapping.TableName))
                    CreateTable(conn, mapping);
                AddMissingColumns(conn, mapping);
                return;
            }
            Execute(conn, sql);
        }

        private static void CreateTable(IDbConnection conn, TableDescriptor mapping)
        {
            var definitions = new List<string>();
            bool identityKey = false;
            foreach (ColumnDescriptor column in mapping.Columns)
            {
                string definition = TableDescriptor.Quote(column.Name) + " " + column.SqlType;
                // AUTOINCREMENT is used only for an identity column that is the sole key, since
                // SQLite allows it only on an INTEGER PRIMARY KEY column.
                if (column.IsIdentity && mapping.PrimaryKey.Count == 1 && column.IsPrimaryKey)
                {
                    definition = TableDescriptor.Quote(column.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT";
                    identityKey = true;
                }
                definitions.Add(definition);
            }
            // Any other key becomes a table constraint. This is skipped when the identity column
            // already declares the key.
            if (!identityKey && mapping.PrimaryKey.Count > 0)
                definitions.Add("PRIMARY KEY (" + string.Join(", ", mapping.PrimaryKey.Select(c => TableDescriptor.Quote(c.Name))) + ")");
            Execute(conn, "CREATE TABLE " + TableDescriptor.Quote(mapping.TableName) + " (" + string.Join(", ", definitions) + ")");
        }

        private static void AddMissingColumns(IDbConnection conn, TableDescriptor mapping)
        {
            // SQLite column names are case-insensitive, so the comparison is too.
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (IDbCommand command = conn.CreateCommand())
            {
                command.CommandText = "PRAGMA table_info(" + TableDescriptor.Quote(mapping.TableName) + ")";
                using (IDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        existing.Add(Convert.ToString(reader["name"]));
            }
            foreach (ColumnDescriptor column in mapping.Columns.Where(c => !existing.Contains(c.Name)))
                Execute(conn, "ALTER TABLE " + TableDescriptor.Quote(mapping.TableName) + " ADD COLUMN " + TableDescriptor.Quote(column.Name) + " " + column.SqlType);
        }

        private static bool TableExists(IDbConnection conn, string table)
        {
            // NOCASE, since SQLite matches table names without regard to case.
            return Convert.ToInt64(Scalar(conn, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @p0 COLLATE NOCASE", table)) > 0;
        }

        private static void EnsureVersionTable(IDbConnection conn)
        {
            // The NOCASE key makes names that differ only in case share one row.
            Execute(conn, "CREATE TABLE IF NOT EXISTS [" + VersionTable + "] ([Name] TEXT PRIMARY KEY COLLATE NOCASE, [Version] INTEGER NOT NULL)");
        }

        private static int? GetVersion(IDbConnection conn, string key)
        {
            object value = Scalar(conn, "SELECT [Version] FROM [" + VersionTable + "] WHERE [Name] = @p0", key);
            // No row makes ExecuteScalar return null, which reads as "never recorded".
            return value == null || value is DBNull ? (int?)null : Convert.ToInt32(value);
        }

        private static void SetVersion(IDbConnection conn, string key, int version)
        {
            // INSERT OR REPLACE overwrites the row with the same name, so each key holds one
            // version.
            Execute(conn, "INSERT OR REPLACE INTO [" + VersionTable + "] ([Name], [Version]) VALUES (@p0, @p1)", key, version);
        }

        private static void Execute(IDbConnection conn, string sql, params object[] parameters)
        {
            new DbManager(conn).ExecuteNonQuery(sql, parameters);
        }

        private static object Scalar(IDbConnection conn, string sql, params object[] parameters)
        {
            using (IDbCommand command = conn.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < parameters.Length; i++)
                {
                    IDbDataParameter p = command.CreateParameter();
                    // The names @p0, @p1 and so on match the placeholders in the SQL by argument
                    // position.
                    p.ParameterName = "@p" + i;
                    p.Value = parameters[i];
                    command.Parameters.Add(p);
                }
                return command.ExecuteScalar();
            }
        }
    }
}
