// Stand-in for BLToolkit (stubs/BLToolkit): runs SQL and entity reads/writes on one connection.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BLToolkit.Data.DataProvider;
using BLToolkit.Data.Linq;
using BLToolkit.Mapping;

namespace BLToolkit.Data
{
    /// <summary>
    /// Works either on a connection handed in by the caller (left open) or, when given a provider and
    /// a connection string, on a connection opened for each call and closed after it.
    /// </summary>
    public class DbManager
    {
        private readonly IDbConnection connection;
        private readonly string connectionString;

        public DbManager(IDbConnection connection)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public DbManager(DataProviderBase dataProvider, string connectionString)
        {
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
            this.connectionString = connectionString;
        }

        public DataProviderBase DataProvider { get; }

        public Table<T> GetTable<T>()
        {
            return new Table<T>(this);
        }

        internal TResult Use<TResult>(Func<IDbConnection, TResult> work)
        {
            if (connection != null)
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return work(connection);
            }
            using (IDbConnection own = DataProvider.CreateConnectionObject())
            {
                own.ConnectionString = connectionString;
                own.Open();
                return work(own);
            }
        }

        internal static IDbCommand CreateCommand(IDbConnection conn, string sql, IList<object> parameters)
        {
            IDbCommand command = conn.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; parameters != null && i < parameters.Count; i++)
            {
                IDbDataParameter p = command.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = ColumnDescriptor.ToDbValue(parameters[i]);
                command.Parameters.Add(p);
            }
            return command;
        }

        internal static List<T> ReadList<T>(IDbConnection conn, string sql, IList<object> parameters)
        {
            var mapping = TableDescriptor.For(typeof(T));
            var result = new List<T>();
            using (IDbCommand command = CreateCommand(conn, sql, parameters))
            using (IDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result.Add((T)mapping.Read(reader));
            }
            return result;
        }

        internal static int Execute(IDbConnection conn, string sql, IList<object> parameters)
        {
            using (IDbCommand command = CreateCommand(conn, sql, parameters))
                return command.ExecuteNonQuery();
        }

        /// <summary>Runs a statement with its values as @p0, @p1, ... and returns the rows it changed.</summary>
        public int ExecuteNonQuery(string sql, params object[] parameters)
        {
            return Use(conn => Execute(conn, sql, parameters));
        }

        /// <summary>Runs a query and maps each row to T by column name.</summary>
        public List<T> ExecuteList<T>(string sql, params object[] parameters)
        {
            return Use(conn => ReadList<T>(conn, sql, parameters));
        }

        /// <summary>Inserts every mapped column of the entity except identity columns.</summary>
        public int Insert<T>(T entity)
        {
            var mapping = TableDescriptor.For(typeof(T));
            var columns = mapping.Columns.Where(c => !c.IsIdentity).ToList();
            return ExecuteNonQuery(InsertSql(mapping, columns.Select(c => c.Name).ToList()),
                columns.Select(c => c.GetDbValue(entity)).ToArray());
        }

        /// <summary>Writes every mapped column except the key to the row with the entity's key.</summary>
        public int Update<T>(T entity)
        {
            var mapping = TableDescriptor.For(typeof(T));
            var columns = mapping.Columns.Where(c => !c.IsPrimaryKey).ToList();
            var values = columns.Select(c => c.GetDbValue(entity)).ToList();
            string sql = UpdateSql(mapping, columns.Select(c => c.Name).ToList(), KeyValues(mapping, entity), values);
            return ExecuteNonQuery(sql, values.ToArray());
        }

        /// <summary>Deletes the row with the entity's key.</summary>
        public int Delete<T>(T entity)
        {
            var mapping = TableDescriptor.For(typeof(T));
            var values = new List<object>();
            string sql = "DELETE FROM " + TableDescriptor.Quote(mapping.TableName) + WhereSql(KeyValues(mapping, entity), values);
            return ExecuteNonQuery(sql, values.ToArray());
        }

        internal static IList<KeyValuePair<string, object>> KeyValues(TableDescriptor mapping, object entity)
        {
            if (mapping.PrimaryKey.Count == 0)
                throw new InvalidOperationException("Table " + mapping.TableName + " has no [PrimaryKey] member.");
            return mapping.PrimaryKey.Select(c => new KeyValuePair<string, object>(c.Name, c.GetDbValue(entity))).ToList();
        }

        internal static string InsertSql(TableDescriptor mapping, IList<string> columns)
        {
            if (columns.Count == 0)
                return "INSERT INTO " + TableDescriptor.Quote(mapping.TableName) + " DEFAULT VALUES";
            return "INSERT INTO " + TableDescriptor.Quote(mapping.TableName)
                + " (" + string.Join(", ", columns.Select(TableDescriptor.Quote)) + ") VALUES ("
                + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
        }

        /// <summary>UPDATE ... SET the columns (values already in parameters) WHERE the keys (appended to parameters).</summary>
        internal static string UpdateSql(TableDescriptor mapping, IList<string> columns, IList<KeyValuePair<string, object>> keys, List<object> parameters)
        {
            int first = parameters.Count - columns.Count;
            string set = string.Join(", ", columns.Select((c, i) => TableDescriptor.Quote(c) + " = @p" + (first + i)));
            return "UPDATE " + TableDescriptor.Quote(mapping.TableName) + " SET " + set + WhereSql(keys, parameters);
        }

        /// <summary>A WHERE clause matching every key; IS compares NULL with NULL as equal.</summary>
        internal static string WhereSql(IList<KeyValuePair<string, object>> keys, List<object> parameters)
        {
            var parts = new List<string>();
            foreach (var key in keys)
            {
                parts.Add(TableDescriptor.Quote(key.Key) + " IS @p" + parameters.Count);
                parameters.Add(key.Value);
            }
            return " WHERE " + string.Join(" AND ", parts);
        }
    }
}
