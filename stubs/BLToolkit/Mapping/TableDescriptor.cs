// Stand-in for BLToolkit (stubs/BLToolkit): how an entity class maps to a table, read from its attributes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BLToolkit.DataAccess;

namespace BLToolkit.Mapping
{
    /// <summary>One mapped column: a public read/write property of the entity.</summary>
    public sealed class ColumnDescriptor
    {
        internal ColumnDescriptor(PropertyInfo property)
        {
            Property = property;
            Type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            var pk = property.GetCustomAttribute<PrimaryKeyAttribute>();
            IsPrimaryKey = pk != null;
            PrimaryKeyOrder = pk != null ? pk.Order : -1;
            IsIdentity = property.IsDefined(typeof(IdentityAttribute), true);
        }

        public PropertyInfo Property { get; }
        public string Name => Property.Name;
        /// <summary>The property type, with Nullable&lt;T&gt; unwrapped.</summary>
        public Type Type { get; }
        public bool IsPrimaryKey { get; }
        public int PrimaryKeyOrder { get; }
        public bool IsIdentity { get; }

        /// <summary>SQLite type name used when a table is created from the entity.</summary>
        public string SqlType
        {
            get
            {
                if (Type == typeof(byte[])) return "BLOB";
                if (Type == typeof(bool) || Type.IsEnum || Type == typeof(byte) || Type == typeof(short)
                    || Type == typeof(int) || Type == typeof(long)) return "INTEGER";
                if (Type == typeof(float) || Type == typeof(double) || Type == typeof(decimal)) return "REAL";
                return "TEXT";
            }
        }

        /// <summary>The member value in the form handed to a command parameter.</summary>
        public object GetDbValue(object entity)
        {
            return ToDbValue(Property.GetValue(entity, null));
        }

        public static object ToDbValue(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is Enum) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>Sets the member from a value read from the database; NULL leaves the member as it is.</summary>
        public void SetDbValue(object entity, object value)
        {
            if (value == null || value is DBNull) return;
            Property.SetValue(entity, ConvertTo(value, Type), null);
        }

        private static object ConvertTo(object value, Type type)
        {
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(string))
                return value is byte[] bytes ? System.Text.Encoding.UTF8.GetString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The table an entity class maps to: [TableName] (or the class name), every public read/write
    /// property as a column, [PrimaryKey] and [Identity] marking the key.
    /// </summary>
    public sealed class TableDescriptor
    {
        private static readonly ConcurrentDictionary<Type, TableDescriptor> cache = new ConcurrentDictionary<Type, TableDescriptor>();

        private TableDescriptor(Type type)
        {
            EntityType = type;
            var tableName = type.GetCustomAttribute<TableNameAttribute>(true);
            TableName = tableName != null && !string.IsNullOrEmpty(tableName.Name) ? tableName.Name : type.Name;
            Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                            && p.GetGetMethod() != null && p.GetSetMethod() != null)
                .OrderBy(p => p.MetadataToken)
                .Select(p => new ColumnDescriptor(p))
                .ToList();
            PrimaryKey = Columns.Where(c => c.IsPrimaryKey).OrderBy(c => c.PrimaryKeyOrder).ToList();
        }

        public static TableDescriptor For(Type type)
        {
            return cache.GetOrAdd(type, t => new TableDescriptor(t));
        }

        public Type EntityType { get; }
        public string TableName { get; }
        public IList<ColumnDescriptor> Columns { get; }
        public IList<ColumnDescriptor> PrimaryKey { get; }

        /// <summary>Finds a column by name; SQLite names compare without regard to case.</summary>
        public ColumnDescriptor Find(string name)
        {
            return Columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Builds an entity from the current row, filling the members whose column the row has.</summary>
        public object Read(IDataRecord record)
        {
            object entity = Activator.CreateInstance(EntityType, true);
            for (int i = 0; i < record.FieldCount; i++)
            {
                var column = Find(record.GetName(i));
                if (column != null)
                    column.SetDbValue(entity, record.GetValue(i));
            }
            return entity;
        }

        public static string Quote(string name)
        {
            return "[" + name + "]";
        }
    }
}
