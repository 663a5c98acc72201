// Stand-in for BLToolkit (stubs/BLToolkit): the data-changing LINQ operations. The rows a query picks are
// found in memory, then changed with parameterised SQL on their primary key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using BLToolkit.Mapping;

namespace BLToolkit.Data.Linq
{
    public static class LinqExtensions
    {
        /// <summary>Deletes the rows the query selects; returns how many rows were removed.</summary>
        public static int Delete<T>(this IQueryable<T> source)
        {
            Table<T> table = FindTable(source);
            var mapping = TableDescriptor.For(typeof(T));
            List<T> rows = source.ToList();
            return table.DbManager.Use(conn =>
            {
                int count = 0;
                foreach (T row in rows)
                {
                    var parameters = new List<object>();
                    string sql = "DELETE FROM " + TableDescriptor.Quote(mapping.TableName)
                        + DbManager.WhereSql(DbManager.KeyValues(mapping, row), parameters);
                    count += DbManager.Execute(conn, sql, parameters);
                }
                return count;
            });
        }

        /// <summary>
        /// Sets the members assigned in <paramref name="setter"/> (t => new T { A = ..., B = ... }) on every
        /// row the query selects. Rows are matched by the key they had before the update.
        /// </summary>
        public static int Update<T>(this IQueryable<T> source, Expression<Func<T, T>> setter)
        {
            Table<T> table = FindTable(source);
            var mapping = TableDescriptor.For(typeof(T));
            List<T> rows = source.ToList();
            return table.DbManager.Use(conn =>
            {
                int count = 0;
                foreach (T row in rows)
                    count += UpdateRow(conn, mapping, setter, row, DbManager.KeyValues(mapping, row));
                return count;
            });
        }

        /// <summary>See <see cref="Table{T}.InsertOrUpdate"/>.</summary>
        internal static int InsertOrUpdate<T>(Table<T> table, Expression<Func<T>> insertSetter,
            Expression<Func<T, T>> onDuplicateKeyUpdateSetter, Expression<Func<T>> keySelector)
        {
            var mapping = TableDescriptor.For(typeof(T));
            var keys = Assignments(mapping, keySelector, default(T));
            return table.DbManager.Use(conn =>
            {
                var parameters = new List<object>();
                string select = "SELECT * FROM " + TableDescriptor.Quote(mapping.TableName) + DbManager.WhereSql(keys, parameters);
                List<T> existing = DbManager.ReadList<T>(conn, select, parameters);
                if (existing.Count > 0)
                    return UpdateRow(conn, mapping, onDuplicateKeyUpdateSetter, existing[0], keys);
                return InsertRow(conn, mapping, insertSetter);
            });
        }

        /// <summary>See <see cref="Table{T}.InsertWithIdentity"/>.</summary>
        internal static object InsertWithIdentity<T>(Table<T> table, Expression<Func<T>> setter)
        {
            var mapping = TableDescriptor.For(typeof(T));
            return table.DbManager.Use(conn =>
            {
                InsertRow(conn, mapping, setter);
                // Always SQLite's last_insert_rowid() here; BLToolkit takes the identity query
                // from its data provider.
                using (var command = DbManager.CreateCommand(conn, "SELECT last_insert_rowid()", null))
                    return command.ExecuteScalar();
            });
        }

        private static int InsertRow<T>(System.Data.IDbConnection conn, TableDescriptor mapping, Expression<Func<T>> setter)
        {
            var values = Assignments(mapping, setter, default(T));
            return DbManager.Execute(conn, DbManager.InsertSql(mapping, values.Select(v => v.Key).ToList()),
                values.Select(v => v.Value).ToList());
        }

        private static int UpdateRow<T>(System.Data.IDbConnection conn, TableDescriptor mapping, Expression<Func<T, T>> setter,
            T row, IList<KeyValuePair<string, object>> keys)
        {
            var values = Assignments(mapping, setter, row);
            if (values.Count == 0)
                return 0;
            var parameters = values.Select(v => v.Value).ToList();
            string sql = DbManager.UpdateSql(mapping, values.Select(v => v.Key).ToList(), keys, parameters);
            return DbManager.Execute(conn, sql, parameters);
        }

        /// <summary>
        /// The member assignments of a "new T { A = ..., B = ... }" body, each value computed now (with the
        /// lambda's parameter, if any, bound to <paramref name="row"/>), as column name and database value.
        /// </summary>
        private static IList<KeyValuePair<string, object>> Assignments<T>(TableDescriptor mapping, LambdaExpression setter, T row)
        {
            var init = setter.Body as MemberInitExpression;
            if (init == null)
            {
                if (setter.Body is NewExpression)
                    return new List<KeyValuePair<string, object>>();
                throw new NotSupportedException("A setter must be written as new T { Member = value, ... }.");
            }
            var result = new List<KeyValuePair<string, object>>();
            foreach (MemberAssignment assignment in init.Bindings.OfType<MemberAssignment>())
            {
                ColumnDescriptor column = mapping.Find(assignment.Member.Name);
                if (column == null)
                    throw new NotSupportedException(assignment.Member.Name + " is not a mapped column of " + mapping.TableName + ".");
                var valueLambda = Expression.Lambda(Expression.Convert(assignment.Expression, typeof(object)), setter.Parameters);
                object value = setter.Parameters.Count == 0 ? valueLambda.Compile().DynamicInvoke() : valueLambda.Compile().DynamicInvoke(row);
                result.Add(new KeyValuePair<string, object>(column.Name, ColumnDescriptor.ToDbValue(value)));
            }
            return result;
        }

        private static Table<T> FindTable<T>(IQueryable<T> source)
        {
            if (source is Table<T> table)
                return table;
            var finder = new TableFinder<T>();
            finder.Visit(source.Expression);
            return finder.Table ?? throw new NotSupportedException("The query does not read from a Table<" + typeof(T).Name + ">.");
        }

        private sealed class TableFinder<T> : ExpressionVisitor
        {
            public Table<T> Table;

            protected override Expression VisitConstant(ConstantExpression node)
            {
                if (Table == null && node.Value is Table<T> table)
                    Table = table;
                return node;
            }
        }
    }
}
