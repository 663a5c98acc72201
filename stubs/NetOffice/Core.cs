// Stand-in for Word's object model (NetOffice): the COMObject base every wrapper derives from.
// Nothing here talks to COM. Each Word entity (application, document, content control, ...) is one
// object; Dispose only releases the child list, the entity stays usable until Word itself drops it
// (document closed, control deleted, application quit), which is when IsDisposed turns true.
using System;
using System.Collections.Generic;

namespace NetOffice
{
    /// <summary>A wrapped Office object.</summary>
    public interface ICOMObject : IDisposable
    {
        bool IsDisposed { get; }
    }

    /// <summary>The child table of a wrapped object.</summary>
    public interface ICOMObjectTable
    {
        void AddChildObject(ICOMObject childObject);
        bool RemoveChildObject(ICOMObject childObject);
    }

    /// <summary>The proxy factory; counts the wrappers alive.</summary>
    public class Core
    {
        public static Core Default { get; } = new Core();

        private int _proxyCount;

        public int ProxyCount => _proxyCount;

        internal void Created() => System.Threading.Interlocked.Increment(ref _proxyCount);

        internal void Released() => System.Threading.Interlocked.Decrement(ref _proxyCount);
    }

#pragma warning disable CS0660, CS0661 // == compares on the "server" like NetOffice's operator; Equals stays by reference.
    public class COMObject : ICOMObject, ICOMObjectTable
    {
        private readonly List<ICOMObject> _children = new List<ICOMObject>();
        private bool _released;
        private bool _disposingChildren;

        public COMObject(COMObject parentObject)
        {
            ParentObject = parentObject;
            Factory.Created();
        }

        public COMObject ParentObject { get; set; }

        public Core Factory => Core.Default;

        /// <summary>True once the Word entity behind this object is gone.</summary>
        public bool IsDisposed { get; protected internal set; }

        public bool IsCurrentlyDisposing { get; private set; }

        public virtual void Dispose() => Dispose(true);

        public virtual void Dispose(bool disposeEventBinding)
        {
            IsCurrentlyDisposing = true;
            try
            {
                DisposeChildInstances();
                if (!_released)
                {
                    _released = true;
                    Factory.Released();
                }
            }
            finally
            {
                IsCurrentlyDisposing = false;
            }
        }

        public virtual void DisposeChildInstances() => DisposeChildInstances(true);

        public virtual void DisposeChildInstances(bool disposeEventBinding)
        {
            if (_disposingChildren)
                return;
            _disposingChildren = true;
            try
            {
                ICOMObject[] children;
                lock (_children)
                {
                    children = _children.ToArray();
                    _children.Clear();
                }
                foreach (var child in children)
                    child.Dispose();
            }
            finally
            {
                _disposingChildren = false;
            }
        }

        public void AddChildObject(ICOMObject childObject)
        {
            lock (_children)
                _children.Add(childObject);
        }

        public bool RemoveChildObject(ICOMObject childObject)
        {
            lock (_children)
                return _children.Remove(childObject);
        }

        /// <summary>True when both wrap the same Word entity.</summary>
        public virtual bool EqualsOnServer(ICOMObject obj) => ReferenceEquals(this, obj);

        public override int GetHashCode() => base.GetHashCode();

        public static bool operator ==(COMObject objectA, COMObject objectB)
        {
            if (ReferenceEquals(objectA, objectB))
                return true;
            if (ReferenceEquals(objectA, null) || ReferenceEquals(objectB, null))
                return false;
            return objectA.EqualsOnServer(objectB);
        }

        public static bool operator !=(COMObject objectA, COMObject objectB) => !(objectA == objectB);
    }
#pragma warning restore CS0660, CS0661
}

namespace NetOffice.Exceptions
{
    /// <summary>Raised for a failed call into Office.</summary>
    public class NetOfficeCOMException : Exception
    {
        public NetOfficeCOMException(string message) : base(message)
        {
        }
    }
}

namespace NetOffice.Utils
{
    // Imported by callers; nothing of it is used.
    internal static class NamespaceMarker
    {
    }
}
