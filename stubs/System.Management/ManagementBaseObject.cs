// Stand-in for WMI (System.Management): WMI objects, their properties and their methods, as the repository file holds them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementBaseObject : Component, ICloneable
    {
        private readonly List<PropertyData> properties = new List<PropertyData>();
        internal Repository Repository;
        internal XElement NamespaceElement;
        internal string NamespaceName = ManagementPath.DefaultNamespace;
        internal string ClassNameValue = string.Empty;
        internal List<string> KeyNames = new List<string>();
        internal List<XElement> MethodSources = new List<XElement>();
        internal bool HasPath;

        internal ManagementBaseObject() { }

        internal virtual List<PropertyData> PropertyList => properties;

        internal void Bind(Repository repository, XElement ns, string namespaceName, string className, List<string> keys, List<XElement> methodSources)
        {
            Repository = repository;
            NamespaceElement = ns;
            NamespaceName = namespaceName;
            ClassNameValue = className;
            KeyNames = keys;
            MethodSources = methodSources;
            HasPath = true;
        }

        public PropertyDataCollection Properties => new PropertyDataCollection(PropertyList);

        public virtual ManagementPath ClassPath =>
            new ManagementPath { Server = Environment.MachineName, NamespacePath = NamespaceName, RelativePath = ClassNameValue };

        public object this[string propertyName]
        {
            get => GetPropertyValue(propertyName);
            set => SetPropertyValue(propertyName, value);
        }

        public object GetPropertyValue(string propertyName) => Properties[propertyName].Value;

        public void SetPropertyValue(string propertyName, object propertyValue) => Properties[propertyName].Value = propertyValue;

        /// <summary>Class.Key="value",... or Class=@ for a class without keys; empty when a query left a key out.</summary>
        internal string RelativePathText
        {
            get
            {
                if (!HasPath || ClassNameValue.Length == 0)
                    return string.Empty;
                if (KeyNames.Count == 0)
                    return ClassNameValue + "=@";
                return ClassNameValue + "." + string.Join(",", KeyNames.Select(k =>
                {
                    object value = GetPropertyValue(k);
                    return k + "=" + (value is string ? "\"" + ((string)value).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : Convert.ToString(value, Globalization.CultureInfo.InvariantCulture));
                }));
            }
        }

        internal T CopyTo<T>(T target, IEnumerable<string> names) where T : ManagementBaseObject
        {
            foreach (string name in names)
            {
                PropertyData source = Properties[name];
                target.PropertyList.Add(new PropertyData(target, source.Name, source.Value, source.TypeName));
            }
            target.Repository = Repository;
            target.NamespaceElement = NamespaceElement;
            target.NamespaceName = NamespaceName;
            target.ClassNameValue = ClassNameValue;
            target.KeyNames = KeyNames;
            target.MethodSources = MethodSources;
            target.HasPath = HasPath && KeyNames.All(k => target.PropertyList.Any(p => string.Equals(p.Name, k, StringComparison.OrdinalIgnoreCase)));
            return target;
        }

        public virtual object Clone() => CopyTo(new ManagementBaseObject(), PropertyList.Select(p => p.Name).ToList());
    }

    public class ManagementObject : ManagementBaseObject
    {
        private ManagementScope scope;

        public ManagementObject() { }

        public ManagementScope Scope
        {
            get => scope ?? new ManagementScope(NamespaceName);
            set => scope = value;
        }

        public virtual ManagementPath Path
        {
            get
            {
                string relative = RelativePathText;
                return relative.Length == 0
                    ? new ManagementPath()
                    : new ManagementPath { Server = Environment.MachineName, NamespacePath = NamespaceName, RelativePath = relative };
            }
        }

        /// <summary>A query naming only some properties gives an object that holds only those.</summary>
        internal ManagementObject Project(IEnumerable<string> names)
        {
            foreach (string name in names)
                if (!PropertyList.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
                    throw new ManagementException(ManagementStatus.InvalidQuery, "Invalid query: no property " + name + " in " + ClassNameValue);
            return CopyTo(new ManagementObject(), PropertyList.Select(p => p.Name).Where(n => names.Any(w => string.Equals(w, n, StringComparison.OrdinalIgnoreCase))).ToList());
        }

        public override object Clone() => CopyTo(new ManagementObject(), PropertyList.Select(p => p.Name).ToList());

        private XElement Method(string methodName)
        {
            _ = PropertyList; // a class object reads the repository on first use
            XElement method = MethodSources.SelectMany(s => s.Elements("method"))
                .FirstOrDefault(m => string.Equals((string)m.Attribute("name"), methodName, StringComparison.OrdinalIgnoreCase));
            if (method == null)
                throw new ManagementException(ManagementStatus.InvalidMethod, "Invalid method " + methodName);
            return method;
        }

        private static bool IsReturnValue(XElement parameter) =>
            string.Equals((string)parameter.Attribute("name"), "ReturnValue", StringComparison.OrdinalIgnoreCase);

        private ManagementBaseObject Parameters(IEnumerable<XElement> declared, bool withValues)
        {
            var result = new ManagementBaseObject();
            foreach (XElement parameter in declared)
            {
                string type = (string)parameter.Attribute("type") ?? "string";
                object value = withValues ? Repository.Value(type, parameter, NamespaceElement) : null;
                result.PropertyList.Add(new PropertyData(result, (string)parameter.Attribute("name"), value, type));
            }
            result.Bind(Repository, NamespaceElement, NamespaceName, "__PARAMETERS", new List<string>(), new List<XElement>());
            result.HasPath = false;
            return result;
        }

        /// <summary>The in-parameters of a method (values null), or null when it takes none.</summary>
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            List<XElement> inputs = Method(methodName).Elements("in").ToList();
            return inputs.Count == 0 ? null : Parameters(inputs, false);
        }

        /// <summary>Answers with the out-parameters (ReturnValue among them) that the repository holds for the method.</summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options) =>
            Parameters(Method(methodName).Elements("out"), true);

        /// <summary>
        /// The parameters are in the order the repository lists its in and out elements (ReturnValue aside);
        /// each out-parameter is written to its slot of args. Returns the ReturnValue.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            object returnValue = null;
            int index = 0;
            // Values the caller puts in args for in-parameters are never read in this stub, unlike
            // System.Management, which passes them to the method; only the slots of out-parameters
            // are written.
            foreach (XElement parameter in Method(methodName).Elements().Where(e => e.Name == "in" || e.Name == "out"))
            {
                string type = (string)parameter.Attribute("type") ?? "string";
                if (parameter.Name == "out" && IsReturnValue(parameter))
                {
                    returnValue = Repository.Value(type, parameter, NamespaceElement);
                    continue;
                }
                if (parameter.Name == "out" && args != null && index < args.Length)
                    args[index] = Repository.Value(type, parameter, NamespaceElement);
                index++;
            }
            return returnValue;
        }

        public override string ToString() => Path.Path;
    }

    /// <summary>A class of the repository: its schema with the default values, its instances and its methods.</summary>
    public class ManagementClass : ManagementObject
    {
        private List<PropertyData> loaded;

        public ManagementClass() : this((ManagementScope)null, new ManagementPath(), null) { }

        public ManagementClass(string path) : this((ManagementScope)null, new ManagementPath(path), null) { }

        public ManagementClass(ManagementPath path) : this((ManagementScope)null, path, null) { }

        public ManagementClass(string path, ObjectGetOptions options) : this((ManagementScope)null, new ManagementPath(path), options) { }

        public ManagementClass(string scope, string path, ObjectGetOptions options)
            : this(new ManagementScope(scope), new ManagementPath(path), options) { }

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            ClassName = path?.ClassName ?? string.Empty;
            string ns = string.IsNullOrEmpty(path?.NamespacePath) ? scope?.NamespaceName : path.NamespacePath;
            Scope = scope ?? new ManagementScope(ns ?? ManagementPath.DefaultNamespace);
            NamespaceName = ns ?? ManagementPath.DefaultNamespace;
            ClassNameValue = ClassName;
            Options = options ?? new ObjectGetOptions();
        }

        public string ClassName { get; }

        public ObjectGetOptions Options { get; set; }

        public override ManagementPath Path =>
            new ManagementPath { Server = Environment.MachineName, NamespacePath = NamespaceName, RelativePath = ClassName };

        internal override List<PropertyData> PropertyList
        {
            get
            {
                if (loaded == null)
                {
                    loaded = base.PropertyList;
                    Repository repository = Repository.Load();
                    repository.BuildClass(this, repository.Namespace(NamespaceName), ClassName);
                    HasPath = false;
                }
                return loaded;
            }
        }

        public ManagementObjectCollection GetInstances() => GetInstances(null);

        /// <summary>
        /// The options argument is ignored in this stub, unlike System.Management, which applies
        /// the enumeration options it is given.
        /// </summary>
        public ManagementObjectCollection GetInstances(EnumerationOptions options) =>
            new ManagementObjectCollection(Repository.Query(NamespaceName, "SELECT * FROM " + ClassName));

        /// <summary>
        /// This stub builds a fresh class that reloads its properties from the repository, so
        /// property values set on this object are not carried over, unlike System.Management, whose
        /// Clone copies the object as it stands.
        /// </summary>
        public override object Clone() => new ManagementClass(Scope, Path, Options);

        public override string ToString() => Path.Path;
    }

    public class PropertyData
    {
        private readonly ManagementBaseObject owner;

        internal PropertyData(ManagementBaseObject owner, string name, object value, string typeName)
        {
            this.owner = owner;
            Name = name;
            Value = value;
            TypeName = typeName ?? "string";
        }

        internal string TypeName { get; }

        public string Name { get; }

        public object Value { get; set; }

        public CimType Type => Repository.CimTypeOf(TypeName);

        public bool IsArray => TypeName.Trim().EndsWith("[]");

        /// <summary>
        /// Always true in this stub, unlike System.Management, where IsLocal is false for a
        /// property the class inherits from a parent class.
        /// </summary>
        public bool IsLocal => true;

        /// <summary>
        /// The class name of the object that holds the property in this stub, unlike
        /// System.Management, which gives the class that declares it (an ancestor class for an
        /// inherited property).
        /// </summary>
        public string Origin => owner.ClassNameValue;
    }

    public class PropertyDataCollection : ICollection, IEnumerable
    {
        private readonly List<PropertyData> properties;

        internal PropertyDataCollection(List<PropertyData> properties)
        {
            this.properties = properties;
        }

        /// <summary>Names match without regard to case; an unknown name throws "Not found" as WMI does.</summary>
        public virtual PropertyData this[string propertyName] =>
            properties.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase))
            ?? throw new ManagementException(ManagementStatus.NotFound, "Not found");

        public int Count => properties.Count;

        public bool IsSynchronized => false;

        public object SyncRoot => this;

        public void CopyTo(Array array, int index) => ((ICollection)properties).CopyTo(array, index);

        public void CopyTo(PropertyData[] propertyArray, int index) => properties.CopyTo(propertyArray, index);

        public PropertyDataEnumerator GetEnumerator() => new PropertyDataEnumerator(properties);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public class PropertyDataEnumerator : IEnumerator
        {
            private readonly List<PropertyData> properties;
            private int index = -1;

            internal PropertyDataEnumerator(List<PropertyData> properties)
            {
                this.properties = properties;
            }

            public PropertyData Current => properties[index];

            object IEnumerator.Current => Current;

            public bool MoveNext() => ++index < properties.Count;

            public void Reset() => index = -1;
        }
    }
}
