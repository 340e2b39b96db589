// Stand-in for WMI (System.Management): the repository of instances, read from the XML file that the
// environment variable WMI_REPOSITORY names (default: WmiRepository.xml beside this assembly). The file is
// read again at each query, so a test may point the variable at its own file.
//
// <repository>
//   <namespace name="root\CIMV2">
//     <class name="Win32_BIOS">                        (superclass="..." optional; <property> children here
//       <instance>                                      declare the schema and default values)
//         <property name="Manufacturer" type="string">Generic BIOS Vendor</property>
//         <property name="HardwareID" type="string[]"><value>A</value><value>B</value></property>
//         <property name="TargetInstance" type="object"><instance class="Win32_PnPEntity">...</instance></property>
//         <property name="CSDVersion" type="string" null="true"/>   (key="true" marks a key property)
//         <method name="X"><in name="a" type="string"/><out name="ReturnValue" type="uint32">0</out></method>
//       </instance>
//     </class>
//   </namespace>
// </repository>
//
// Types are CIM names (string, boolean, uint8, sint8, uint16, sint16, uint32, sint32, uint64, sint64, real32,
// real64, char16, datetime, reference, object), an array adds "[]". Event classes hold their events as instances.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.Management
{
    internal sealed class Repository
    {
        public const string VariableName = "WMI_REPOSITORY";
        public const string DefaultFileName = "WmiRepository.xml";

        private static readonly Dictionary<string, string> SystemSuperclasses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "__InstanceCreationEvent", "__InstanceOperationEvent" },
            { "__InstanceDeletionEvent", "__InstanceOperationEvent" },
            { "__InstanceModificationEvent", "__InstanceOperationEvent" },
            { "__InstanceOperationEvent", "__Event" },
            { "__Event", string.Empty },
        };

        private readonly XElement root;

        private Repository(XElement root)
        {
            this.root = root;
        }

        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(VariableName);
                if (!string.IsNullOrEmpty(path))
                    return path;
                path = Path.Combine(Path.GetDirectoryName(typeof(Repository).Assembly.Location) ?? string.Empty, DefaultFileName);
                return File.Exists(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultFileName);
            }
        }

        public static Repository Load()
        {
            string path = FilePath;
            if (!File.Exists(path))
                throw new ManagementException(ManagementStatus.Failed, "WMI repository file not found: " + path);
            return new Repository(XDocument.Load(path).Root);
        }

        /// <summary>Runs a WQL SELECT (data or event query) in a namespace and returns the matching objects.</summary>
        public static List<ManagementBaseObject> Query(string namespaceName, string wql)
        {
            WqlQuery query = WqlQuery.Parse(wql);
            Repository repository = Load();
            XElement ns = repository.Namespace(namespaceName);
            var result = new List<ManagementBaseObject>();
            foreach (ManagementObject instance in repository.Instances(ns, query.ClassName))
            {
                if (query.Where != null && !query.Where.IsTrue(instance, repository, ns))
                    continue;
                result.Add(query.Properties == null ? instance : instance.Project(query.Properties));
            }
            return result;
        }

        public XElement Namespace(string name)
        {
            string wanted = Normalize(name);
            XElement ns = root.Elements("namespace").FirstOrDefault(n => Normalize((string)n.Attribute("name")) == wanted);
            if (ns == null)
                throw new ManagementException(ManagementStatus.InvalidNamespace, "Invalid namespace " + name);
            return ns;
        }

        private static string Normalize(string name)
        {
            string text = new ManagementPath(name ?? string.Empty).NamespacePath;
            return (text.Length == 0 ? ManagementPath.DefaultNamespace : text).Trim('\\').ToLowerInvariant();
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private XElement ClassElement(XElement ns, string className) =>
            ns.Elements("class").FirstOrDefault(c => Same((string)c.Attribute("name"), className));

        public bool ClassExists(XElement ns, string className) =>
            ClassElement(ns, className) != null || SystemSuperclasses.ContainsKey(className);

        private string Superclass(XElement ns, string className)
        {
            string super = (string)ClassElement(ns, className)?.Attribute("superclass");
            if (string.IsNullOrEmpty(super))
                SystemSuperclasses.TryGetValue(className, out super);
            return super;
        }

        public bool IsA(XElement ns, string className, string ancestor)
        {
            for (int depth = 0; !string.IsNullOrEmpty(className) && depth < 32; depth++)
            {
                if (Same(className, ancestor))
                    return true;
                className = Superclass(ns, className);
            }
            return false;
        }

        /// <summary>The instances of a class and of its subclasses.</summary>
        public IEnumerable<ManagementObject> Instances(XElement ns, string className)
        {
            if (!ClassExists(ns, className))
                throw new ManagementException(ManagementStatus.InvalidClass, "Invalid class " + className);
            foreach (XElement cls in ns.Elements("class").Where(c => IsA(ns, (string)c.Attribute("name"), className)))
                foreach (XElement instance in cls.Elements("instance"))
                    yield return Build(new ManagementObject(), ns, (string)cls.Attribute("name"), instance);
        }

        /// <summary>The class object itself: its schema with the default values.</summary>
        public T BuildClass<T>(T target, XElement ns, string className) where T : ManagementBaseObject
        {
            if (!ClassExists(ns, className))
                throw new ManagementException(ManagementStatus.NotFound, "Not found " + className);
            return Build(target, ns, (string)ClassElement(ns, className)?.Attribute("name") ?? className, null);
        }

        private T Build<T>(T target, XElement ns, string className, XElement instance) where T : ManagementBaseObject
        {
            var keys = new List<string>();
            foreach (XElement declared in Schema(ns, className, instance))
            {
                string name = (string)declared.Attribute("name");
                XElement own = instance?.Elements("property").FirstOrDefault(p => Same((string)p.Attribute("name"), name));
                XElement source = own ?? (declared.Parent.Name == "class" ? declared : null);
                string type = (string)declared.Attribute("type") ?? "string";
                target.PropertyList.Add(new PropertyData(target, name, source == null ? null : Value(type, source, ns), type));
                if ((bool?)declared.Attribute("key") == true)
                    keys.Add(name);
            }
            target.Bind(this, ns, (string)ns.Attribute("name"), className, keys,
                new[] { instance }.Concat(ClassChain(ns, className)).Where(e => e != null).ToList());
            return target;
        }

        private IEnumerable<XElement> ClassChain(XElement ns, string className)
        {
            for (int depth = 0; !string.IsNullOrEmpty(className) && depth < 32; depth++, className = Superclass(ns, className))
            {
                XElement cls = ClassElement(ns, className);
                if (cls != null)
                    yield return cls;
            }
        }

        /// <summary>The property declarations of a class: its own and its superclasses', then those its instances hold.</summary>
        private List<XElement> Schema(XElement ns, string className, XElement instance)
        {
            var result = new List<XElement>();
            var chain = ClassChain(ns, className).ToList();
            // A property named only on some instances becomes part of every object built from that
            // class chain, and reads as null on an instance that gives no value for it; in WMI the
            // class definition alone fixes the property set.
            IEnumerable<XElement> declared = chain.SelectMany(c => c.Elements("property"))
                .Concat(chain.SelectMany(c => c.Elements("instance")).SelectMany(i => i.Elements("property")))
                .Concat(instance?.Elements("property") ?? Enumerable.Empty<XElement>());
            foreach (XElement property in declared)
                if (!result.Any(p => Same((string)p.Attribute("name"), (string)property.Attribute("name"))))
                    result.Add(property);
            return result;
        }

        private ManagementBaseObject Embedded(XElement ns, XElement instance) =>
            Build(new ManagementBaseObject(), ns, (string)instance.Attribute("class") ?? string.Empty, instance);

        /// <summary>The typed value of a property or method parameter element.</summary>
        public object Value(string type, XElement element, XElement ns)
        {
            if ((bool?)element.Attribute("null") == true)
                return null;
            type = type.Trim().ToLowerInvariant();
            if (!type.EndsWith("[]"))
                return type == "object" ? (element.Element("instance") == null ? null : Embedded(ns, element.Element("instance"))) : Scalar(type, element.Value);
            string itemType = type.Substring(0, type.Length - 2);
            if (itemType == "object")
                return element.Elements("instance").Select(i => Embedded(ns, i)).ToArray();
            List<XElement> items = element.Elements("value").ToList();
            Array array = Array.CreateInstance(ClrType(itemType), items.Count);
            for (int i = 0; i < items.Count; i++)
                array.SetValue(Scalar(itemType, items[i].Value), i);
            return array;
        }

        private static object Scalar(string type, string text)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "boolean": return text.Trim() == "1" || bool.Parse(text.Trim());
                case "uint8": return byte.Parse(text.Trim(), inv);
                case "sint8": return sbyte.Parse(text.Trim(), inv);
                case "uint16": return ushort.Parse(text.Trim(), inv);
                case "sint16": return short.Parse(text.Trim(), inv);
                case "uint32": return uint.Parse(text.Trim(), inv);
                case "sint32": return int.Parse(text.Trim(), inv);
                case "uint64": return ulong.Parse(text.Trim(), inv);
                case "sint64": return long.Parse(text.Trim(), inv);
                case "real32": return float.Parse(text.Trim(), inv);
                case "real64": return double.Parse(text.Trim(), inv);
                case "char16": return text.Length == 0 ? '\0' : text[0];
                default: return text;
            }
        }

        private static Type ClrType(string type)
        {
            switch (type)
            {
                case "boolean": return typeof(bool);
                case "uint8": return typeof(byte);
                case "sint8": return typeof(sbyte);
                case "uint16": return typeof(ushort);
                case "sint16": return typeof(short);
                case "uint32": return typeof(uint);
                case "sint32": return typeof(int);
                case "uint64": return typeof(ulong);
                case "sint64": return typeof(long);
                case "real32": return typeof(float);
                case "real64": return typeof(double);
                case "char16": return typeof(char);
                case "object": return typeof(ManagementBaseObject);
                default: return typeof(string);
            }
        }

        public static CimType CimTypeOf(string type)
        {
            switch ((type ?? "string").Trim().ToLowerInvariant().Replace("[]", string.Empty))
            {
                case "boolean": return CimType.Boolean;
                case "uint8": return CimType.UInt8;
                case "sint8": return CimType.SInt8;
                case "uint16": return CimType.UInt16;
                case "sint16": return CimType.SInt16;
                case "uint32": return CimType.UInt32;
                case "sint32": return CimType.SInt32;
                case "uint64": return CimType.UInt64;
                case "sint64": return CimType.SInt64;
                case "real32": return CimType.Real32;
                case "real64": return CimType.Real64;
                case "char16": return CimType.Char16;
                case "datetime": return CimType.DateTime;
                case "reference": return CimType.Reference;
                case "object": return CimType.Object;
                default: return CimType.String;
            }
        }
    }
}
