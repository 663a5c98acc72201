using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PRILATO.Common.Sqlite
{
    /// <summary>
    /// Schema steps of one table. A table updater is nested in its model class and registers, in its
    /// static constructor, its base version (Versions) and the steps above it (AddUpdateAction): step n
    /// raises the table to base version + n. The registry is shared by every updater type.
    /// </summary>
    public class DBPartUpdater<T>
    {
        public static ConcurrentDictionary<Type, List<UpdateAction>> Actions => SchemaRegistry.Actions;
        public static ConcurrentDictionary<Type, int> Versions => SchemaRegistry.Versions;

        /// <summary>Placeholder for the table name in <see cref="SqlTemplate"/>.</summary>
        protected static string Hash = "#";

        /// <summary>First step of a table keyed on an id column; replace Hash by the table name.</summary>
        protected static string SqlTemplate = SQLHelper.AddPrimaryKeyColumnSql("#", "id");

        public static void AddUpdateAction(Type type, string sql)
        {
            var list = Actions.GetOrAdd(type, t => new List<UpdateAction>());
            int version = SchemaRegistry.VersionOf(type) + list.Count + 1;
            AddUpdateAction(type, new UpdateAction(version.ToString(), sql));
        }

        public static void AddUpdateAction(Type type, UpdateAction action)
        {
            Actions.GetOrAdd(type, t => new List<UpdateAction>()).Add(action);
        }
    }

    /// <summary>Database-level steps (not bound to a table), registered by each database updater.</summary>
    public class DBUpdater : DBPartUpdater<Database>
    {
    }

    internal static class SchemaRegistry
    {
        internal static readonly ConcurrentDictionary<Type, List<UpdateAction>> Actions = new ConcurrentDictionary<Type, List<UpdateAction>>();
        internal static readonly ConcurrentDictionary<Type, int> Versions = new ConcurrentDictionary<Type, int>();

        internal static int VersionOf(Type type)
        {
            return Versions.TryGetValue(type, out int version) ? version : 0;
        }

        internal static List<UpdateAction> ActionsOf(Type type)
        {
            return Actions.TryGetValue(type, out var list) ? list : new List<UpdateAction>();
        }
    }
}
