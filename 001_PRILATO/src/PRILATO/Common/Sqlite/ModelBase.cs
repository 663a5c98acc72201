using System;
using System.Collections.Generic;
using BLToolkit.Data;
using BLToolkit.Data.Linq;

namespace PRILATO.Common.Sqlite
{
    /// <summary>
    /// Base of every table class (class X : ModelBase&lt;X&gt;). Its members run on the thread's current
    /// connection (see <see cref="DBConnectionPool.GetConnection"/>); without one, on a connection of
    /// the pool the class was last initialised with, opened for the call.
    /// </summary>
    public abstract class ModelBase<T> where T : ModelBase<T>
    {
        /// <summary>The table as a query; it reads the rows when it is enumerated or executed.</summary>
        public static Table<T> Records => DBHelper.GetDbManager(typeof(T)).GetTable<T>();

        /// <summary>
        /// Runs a SQL statement and maps the rows it returns to T. A statement that starts with "where"
        /// is a condition on this class's table.
        /// </summary>
        public static List<T> Query(string sql)
        {
            if (sql.TrimStart().StartsWith("where", StringComparison.OrdinalIgnoreCase))
                sql = "select * from [" + BLToolkit.Mapping.TableDescriptor.For(typeof(T)).TableName + "] " + sql;
            return DBHelper.GetDbManager(typeof(T)).ExecuteList<T>(sql);
        }

        /// <summary>Inserts this row (identity columns are left to the database); returns the rows added.</summary>
        public int Insert()
        {
            return DBHelper.GetDbManager(typeof(T)).Insert((T)this);
        }

        /// <summary>Writes every non-key column to the row with this key; returns the rows changed.</summary>
        public int Update()
        {
            return DBHelper.GetDbManager(typeof(T)).Update((T)this);
        }

        /// <summary>Deletes the row with this key; returns the rows removed.</summary>
        public int Delete()
        {
            return DBHelper.GetDbManager(typeof(T)).Delete((T)this);
        }
    }
}
