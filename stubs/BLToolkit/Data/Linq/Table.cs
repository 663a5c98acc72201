// Stand-in for BLToolkit (stubs/BLToolkit): a table as an IQueryable<T>. A query reads the table's rows
// when it runs and applies its operators with LINQ to Objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using BLToolkit.Mapping;

namespace BLToolkit.Data.Linq
{
    internal interface ITable
    {
        /// <summary>All rows, read now, as an IQueryable of the entity type.</summary>
        IQueryable LoadRows();
    }

    public class Table<T> : IOrderedQueryable<T>, ITable
    {
        public Table(DbManager dbManager)
        {
            DbManager = dbManager ?? throw new ArgumentNullException(nameof(dbManager));
            Expression = Expression.Constant(this);
        }

        public DbManager DbManager { get; }
        public Type ElementType => typeof(T);
        public Expression Expression { get; }
        public IQueryProvider Provider => TableQueryProvider.Instance;

        internal string TableName => TableDescriptor.For(typeof(T)).TableName;

        internal List<T> ReadAll()
        {
            return DbManager.ExecuteList<T>("SELECT * FROM " + TableDescriptor.Quote(TableName));
        }

        IQueryable ITable.LoadRows()
        {
            return ReadAll().AsQueryable();
        }

        /// <summary>Deletes the rows that match <paramref name="predicate"/>; returns how many were removed.</summary>
        public int Delete(Expression<Func<T, bool>> predicate)
        {
            return this.Where(predicate).Delete();
        }

        /// <summary>
        /// Inserts the row built by <paramref name="insertSetter"/> when no row has the key values of
        /// <paramref name="keySelector"/>; otherwise sets only the members assigned in
        /// <paramref name="onDuplicateKeyUpdateSetter"/> on the row with that key. Returns the rows written.
        /// </summary>
        public int InsertOrUpdate(Expression<Func<T>> insertSetter, Expression<Func<T, T>> onDuplicateKeyUpdateSetter, Expression<Func<T>> keySelector)
        {
            return LinqExtensions.InsertOrUpdate(this, insertSetter, onDuplicateKeyUpdateSetter, keySelector);
        }

        /// <summary>Inserts the row built by <paramref name="setter"/> and returns the identity the database gave it.</summary>
        public object InsertWithIdentity(Expression<Func<T>> setter)
        {
            return LinqExtensions.InsertWithIdentity(this, setter);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ReadAll().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal sealed class TableQuery<T> : IOrderedQueryable<T>
    {
        internal TableQuery(Expression expression)
        {
            Expression = expression;
        }

        public Type ElementType => typeof(T);
        public Expression Expression { get; }
        public IQueryProvider Provider => TableQueryProvider.Instance;

        public IEnumerator<T> GetEnumerator()
        {
            return TableQueryProvider.Instance.Execute<IEnumerable<T>>(Expression).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Runs a query by putting each table's rows in its place and evaluating the rest in memory.</summary>
    internal sealed class TableQueryProvider : IQueryProvider
    {
        internal static readonly TableQueryProvider Instance = new TableQueryProvider();

        public IQueryable CreateQuery(Expression expression)
        {
            Type elementType = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(TableQuery<>).MakeGenericType(elementType),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { expression }, null);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new TableQuery<TElement>(expression);
        }

        public object Execute(Expression expression)
        {
            return Execute<object>(expression);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            Expression body = new RowLoader().Visit(expression);
            return Expression.Lambda<Func<TResult>>(Expression.Convert(body, typeof(TResult))).Compile()();
        }

        private sealed class RowLoader : ExpressionVisitor
        {
            protected override Expression VisitConstant(ConstantExpression node)
            {
                if (node.Value is ITable table)
                {
                    IQueryable rows = table.LoadRows();
                    return Expression.Constant(rows, typeof(IQueryable<>).MakeGenericType(rows.ElementType));
                }
                return node;
            }
        }
    }
}
