// Stand-in for WMI (System.Management): runs WQL SELECT queries against the repository file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Management
{
    public class ManagementObjectSearcher : Component
    {
        private ManagementScope scope;
        private ObjectQuery query;
        private EnumerationOptions options;

        public ManagementObjectSearcher() : this((ManagementScope)null, null, null) { }

        public ManagementObjectSearcher(string queryString) : this((ManagementScope)null, new ObjectQuery(queryString), null) { }

        public ManagementObjectSearcher(ObjectQuery query) : this((ManagementScope)null, query, null) { }

        public ManagementObjectSearcher(string scope, string queryString) : this(new ManagementScope(scope), new ObjectQuery(queryString), null) { }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(scope, query, null) { }

        public ManagementObjectSearcher(string scope, string queryString, EnumerationOptions options)
            : this(new ManagementScope(scope), new ObjectQuery(queryString), options) { }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query, EnumerationOptions options)
        {
            Scope = scope;
            Query = query;
            Options = options;
        }

        public ManagementScope Scope
        {
            get => scope;
            set => scope = value ?? new ManagementScope();
        }

        public ObjectQuery Query
        {
            get => query;
            set => query = value ?? new ObjectQuery();
        }

        /// <summary>
        /// Options is stored, but Get never reads it, whereas System.Management uses these options
        /// to shape the enumeration.
        /// </summary>
        public EnumerationOptions Options
        {
            get => options;
            set => options = value ?? new EnumerationOptions();
        }

        /// <summary>Reads the repository file and returns the objects the query selects.</summary>
        public ManagementObjectCollection Get() => new ManagementObjectCollection(Repository.Query(Scope.NamespaceName, Query.QueryString));
    }

    /// <summary>
    /// The collection holds objects that were already read, so an invalid class or query throws
    /// from Get itself; with the default options, System.Management reports such errors only when
    /// the collection is first enumerated.
    /// </summary>
    public class ManagementObjectCollection : ICollection, IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public int Count => objects.Count;

        public bool IsSynchronized => false;

        public object SyncRoot => this;

        public void CopyTo(Array array, int index) => ((ICollection)objects).CopyTo(array, index);

        public void CopyTo(ManagementBaseObject[] objectCollection, int index) => objects.CopyTo(objectCollection, index);

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(objects);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementBaseObject> objects;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementBaseObject> objects)
            {
                this.objects = objects;
            }

            public ManagementBaseObject Current => objects[index];

            object IEnumerator.Current => Current;

            public bool MoveNext() => ++index < objects.Count;

            public void Reset() => index = -1;

            public void Dispose() { }
        }
    }
}
