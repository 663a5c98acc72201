using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using BLToolkit.Data.DataProvider;

namespace PRILATO.Common.Sqlite
{
    /// <summary>
    /// Open connections to one SQLite file, at most MaxConnections in use at once. GetConnection makes
    /// the connection the thread's current one until it is disposed: Records, Query, Insert, Update and
    /// Delete of every model class run on the current connection. A nested GetConnection of the same
    /// pool on the same thread shares the connection already held.
    /// </summary>
    public class DBConnectionPool
    {
        /// <summary>
        /// Each thread keeps its own list of held connections, across every pool. The last entry is
        /// that thread's current connection.
        /// </summary>
        [ThreadStatic]
        private static List<DBConnection> held;

        private readonly Stack<IDbConnection> idle = new Stack<IDbConnection>();
        private readonly SemaphoreSlim slots;
        private readonly DataProviderBase provider = new SQLiteDataProvider();
        private int generation;

        internal DBConnectionPool(string filePath, int maxConnections, string password)
        {
            FilePath = filePath;
            // A zero or negative count becomes 1, because SemaphoreSlim rejects a maximum below 1.
            MaxConnections = Math.Max(1, maxConnections);
            slots = new SemaphoreSlim(MaxConnections, MaxConnections);
            // Pooling=False turns off the provider's own pooling, so connections are reused only
            // through the idle stack of this class.
            ConnectionString = "Data Source=" + filePath + ";Pooling=False" + (password != null ? ";Password=" + password : "");
        }

        public string FilePath { get; }
        public int MaxConnections { get; }
        public string ConnectionString { get; }
        internal DataProviderBase DataProvider => provider;

        private static List<DBConnection> Held => held ?? (held = new List<DBConnection>());

        /// <summary>The innermost connection the current thread holds, of any pool, or null.</summary>
        internal static DBConnection Current => held != null && held.Count > 0 ? held[held.Count - 1] : null;

        public DBConnection GetConnection()
        {
            // A nested call shares the innermost connection this thread already holds of this pool
            // and takes no slot. Without this, a thread nesting more than MaxConnections deep
            // would wait forever on slots it holds itself.
            DBConnection outer = Held.LastOrDefault(c => c.Pool == this);
            DBConnection connection;
            if (outer != null)
            {
                connection = new DBConnection(this, outer.Inner, outer.Generation, true);
            }
            else
            {
                // Waits with no timeout until another holder gives a connection back.
                slots.Wait();
                IDbConnection inner = null;
                int gen;
                lock (idle)
                {
                    // Generation is read under the same lock as the pop. A connection taken before
                    // ClearAllConnection therefore carries the old number and is disposed, not
                    // reused, when it comes back.
                    gen = generation;
                    if (idle.Count > 0)
                        inner = idle.Pop();
                }
                try
                {
                    if (inner == null)
                    {
                        inner = provider.CreateConnectionObject();
                        inner.ConnectionString = ConnectionString;
                        inner.Open();
                    }
                }
                catch
                {
                    inner?.Dispose();
                    slots.Release();
                    throw;
                }
                connection = new DBConnection(this, inner, gen, false);
            }
            Held.Add(connection);
            return connection;
        }

        internal void Release(DBConnection connection)
        {
            // Remove rather than taking the last entry, since connections may be disposed out of
            // the order they were taken.
            Held.Remove(connection);
            // A shared connection owns neither the inner connection nor a slot; the outer holder
            // gives both back.
            if (connection.Shared)
                return;
            lock (idle)
            {
                // An inner connection is reused only if it is still open and no clear has happened
                // since it was taken.
                if (connection.Generation == generation && connection.Inner.State == ConnectionState.Open)
                    idle.Push(connection.Inner);
                else
                    connection.Inner.Dispose();
            }
            slots.Release();
        }

        /// <summary>Closes every idle connection; those in use are closed when they are given back.</summary>
        public void ClearAllConnection()
        {
            lock (idle)
            {
                // Raising the generation makes connections now in use be disposed, not pooled,
                // when they are given back.
                generation++;
                while (idle.Count > 0)
                    idle.Pop().Dispose();
            }
        }
    }

    /// <summary>A connection taken from a <see cref="DBConnectionPool"/>; Dispose (or Close) gives it back.</summary>
    public sealed class DBConnection : IDbConnection
    {
        private bool released;

        internal DBConnection(DBConnectionPool pool, IDbConnection inner, int generation, bool shared)
        {
            Pool = pool;
            Inner = inner;
            Generation = generation;
            Shared = shared;
        }

        public DBConnectionPool Pool { get; }
        internal IDbConnection Inner { get; }
        internal int Generation { get; }
        internal bool Shared { get; }

        public string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { throw new NotSupportedException("A pooled connection keeps the pool's connection string."); }
        }

        public int ConnectionTimeout => Inner.ConnectionTimeout;
        public string Database => Inner.Database;
        public ConnectionState State => released ? ConnectionState.Closed : Inner.State;

        public IDbTransaction BeginTransaction() => Inner.BeginTransaction();
        public IDbTransaction BeginTransaction(IsolationLevel il) => Inner.BeginTransaction(il);
        public void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public IDbCommand CreateCommand() => Inner.CreateCommand();

        public void Open()
        {
            if (released)
                throw new InvalidOperationException("The connection was given back to its pool.");
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            // A second Dispose or Close does nothing, so the slot is released only once.
            if (released)
                return;
            released = true;
            Pool.Release(this);
        }
    }
}
