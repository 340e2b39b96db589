/*
 * Keeps configuration values in an in-memory XDocument that mirrors one XML file. Each key becomes
 * a chain of Group elements ending in a Property element, and that Property's single child holds a
 * Value or a ValueList. The constructor loads the file, or starts an empty Configuration root if
 * there is none. Reads, writes and removals lock the document and walk it with
 * PropertyElementFinder. After each write or removal a Save copies the document under the same
 * lock and writes the copy to a temporary file before it replaces the real one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore.Runtime.InteropServices;
using Torritix.Obviria.FrameworkCore.Threading;


namespace Torritix.Obviria.Configuration.Storage
{
    public sealed class XmlFileStorage : ConfigStorage
    {
        public XmlFileStorage (string filePathName)
        {
            if (filePathName == null)
                throw new ArgumentNullException ("filePathName");
            if (filePathName == String.Empty)
                throw new ArgumentException ("Path and name must not be empty", "filePathName");
            _FilePathName = filePathName;
            // The temporary file sits beside the target, so settings.xml gives settings.xml.tmp,
            // and Save can finish writing it before swapping it in.
            _TemporaryPathName = filePathName + ".tmp";
            if (File.Exists (filePathName))
            {
#pragma warning disable 618
                // DTD processing is prohibited, so a file containing a DTD fails to load. No
                // resolver is set, so nothing external is fetched. Whitespace-only nodes are
                // dropped.
                using (XmlReader reader = XmlReader.Create (filePathName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true }))
                    _Document = XDocument.Load (reader);
#pragma warning restore 618
            }
            else
            {
                // When the file is missing, nothing is written until the first set or remove
                // triggers a Save.
                _Document = new XDocument ();
                _Document.Add (new XElement ("Configuration"));
            }
        }

        /// <summary>
        /// Accepts a supported scalar, an array of one, or a Nullable of one, and returns false for
        /// everything else. For example, List&lt;int&gt; is refused, and so is int?[], because
        /// Nullable&lt;int&gt; is not itself a supported scalar.
        /// </summary>
        protected override bool CanStore <T> ()
        {
            Type type = typeof (T);
            if (IsValueTypeSupported (type))
                return true;
            if (type.IsArray && type.HasElementType && IsValueTypeSupported (type.GetElementType ()))
                return true;
// ReSharper disable RedundantNameQualifier
            if (type.GetTypeInfo ().IsGenericType && type.GetGenericTypeDefinition () == typeof (Nullable <>))
            {
                Type[] genericArguments = type.GetGenericArguments ();
                if (genericArguments.Length == 1)
                    return IsValueTypeSupported (genericArguments[0]);
            }
// ReSharper restore RedundantNameQualifier
            return false;
        }

        /// <summary>
        /// The indexes 0, 1 and 2 for TimeSpan, IntPtr and UIntPtr drive the switch in
        /// ParseValueElement, so the order of this array must match its case labels.
        /// </summary>
        private static readonly CaseMap <Type> _ValueTypeCaseMap = new CaseMap <Type> (new Type[]
        {
            typeof (TimeSpan),
            typeof (IntPtr),
            typeof (UIntPtr)
        });

        internal static bool IsValueTypeSupported (Type argType)
        {
            TypeInfo ti = argType.GetTypeInfo ();
            // IntPtr and UIntPtr pass as primitives, so every type in the case map counts as
            // supported.
            return ti.IsPrimitive ||
                   ti.IsEnum ||
                   argType == typeof (string) ||
                   argType == typeof (DateTime) ||
                   argType == typeof (TimeSpan);
        }

        protected override bool DoTryGetValue <T> (string fullKey, out T value)
        {
            Path <BackSlash> path = new Path <BackSlash> (fullKey);
            lock (_Document)
            {
                // With ensure set to false, a missing group or property yields null instead of
                // adding nodes, so a read leaves the document unchanged.
                XElement propertyElement = new PropertyElementFinder ((string[]) path, false).Execute (_Document.Root);
                if (propertyElement != null)
                {
                    // A property must hold exactly one child element. SingleOrDefault throws if
                    // there are several, and having none is reported as a
                    // StorageIntegrityException.
                    XElement valueElement = propertyElement.Elements ().SingleOrDefault ();
                    if (valueElement == null)
                        throw new StorageIntegrityException (String.Format ("Unable to find value tag for '{0}' property", path));
                    Type valueType = typeof (T);
                    switch (valueElement.Name.LocalName)
                    {
                        case "ValueList":
                            if (valueType.IsArray && valueType.HasElementType)
                            {
                                // An empty <ValueList/> is how DoSet stores a null array. An empty
                                // array is stored as <ValueList></ValueList>, which is not IsEmpty
                                // and so reads back as a zero-length array.
                                if (valueElement.IsEmpty)
                                    value = (T) (object) null;
                                else
                                {
                                    List <XElement> valueElementList = valueElement.Elements ().ToList ();
                                    Type valueElementType = valueType.GetElementType ();
                                    // The array is built with the runtime element type. For
                                    // example, T of int[] with three Value children gives a new
                                    // int[3] filled in document order.
                                    Array valueArray = Array.CreateInstance (valueElementType, valueElementList.Count);
                                    int iValueArray = 0;
                                    foreach (XElement valueElementItem in valueElementList)
                                        valueArray.SetValue (ParseValueElement <T> (valueElementItem, valueElementType, path),
                                            iValueArray++);
                                    value = (T) (object) valueArray;
                                }
                            }
                            else
                                throw new StorageIntegrityException (String.Format ("Value type at '{0}' property is expected to be an array", path));
                            break;
                        default:
                            // Any tag other than ValueList is checked and converted by
                            // ParseValueElement, which rejects names other than Value.
                            value = (T) ParseValueElement <T> (valueElement, valueType, path);
                            break;
                    }
                    return true;
                }
                // A missing property is not an error: the caller gets default(T) and false.
                value = default (T);
                return false;
            }
        }

        internal static object ParseValueElement <T> (XElement valueElement, Type valueType, Path <BackSlash> path)
        {
            // An empty <Value/>, which MakeValueElement writes for null, passes null to the
            // general conversion. <Value></Value> passes an empty string instead.
            string sValue = valueElement.IsEmpty ? null : valueElement.Value;
            string vName = valueElement.Name.LocalName;
            if (vName != "Value")
                throw new StorageIntegrityException (String.Format ("Unexpected value tag name '{0}' for '{1}' property", vName, path));
            // The case map index picks a dedicated parser for TimeSpan, IntPtr and UIntPtr. Any
            // other index uses ConvertEx.ChangeType on the element text.
            switch (_ValueTypeCaseMap [valueType])
            {
                case 0: // TimeSpan
                    return TimeSpan.Parse (valueElement.Value);
                case 1: // IntPtr
                    // The pointer text is parsed at the process word size, so in a 32-bit process
                    // a value beyond the Int32 range throws OverflowException.
                    switch (IntPtr.Size)
                    {
                        case 8:
                            return new IntPtr (Int64.Parse (valueElement.Value));
                        case 4:
                            return new IntPtr (Int32.Parse (valueElement.Value));
                        default:
                            throw new InvalidOperationException (String.Format ("Unexpected IntPtr.Size of {0}", IntPtr.Size));
                    }
                case 2: // UIntPtr
                    switch (UIntPtr.Size)
                    {
                        case 8:
                            return new UIntPtr (UInt64.Parse (valueElement.Value));
                        case 4:
                            return new UIntPtr (UInt32.Parse (valueElement.Value));
                        default:
                            throw new InvalidOperationException (String.Format ("Unexpected UIntPtr.Size of {0}", UIntPtr.Size));
                    }
                default:
                    return ConvertEx.ChangeType (sValue, valueType);
            }
        }

        protected override void DoSet <T> (string fullKey, T value)
        {
            lock (_Document)
            {
                // With ensure set to true, missing groups and the property are created, so the
                // finder returns an element to fill.
                XElement propertyElement = new PropertyElementFinder ((string[]) new Path <BackSlash> (fullKey), true).Execute (_Document.Root);
                if (typeof (T).IsArray)
                {
                    XElement valueElement = new XElement ("ValueList");
                    // A null array adds no items and leaves <ValueList/>, which DoTryGetValue
                    // reads back as null.
                    Array list = (Array) (object) value;
                    if (list != null)
                    {
                        foreach (object valueElementItem in list)
                            valueElement.Add (MakeValueElement (valueElementItem));
                        // An empty array adds no children, and setting empty text turns
                        // <ValueList/> into <ValueList></ValueList>. That way it reads back as a
                        // zero-length array rather than null.
                        if (valueElement.IsEmpty)
                            valueElement.SetValue (String.Empty);
                    }
                    // Old content is cleared first so the property keeps exactly the one child
                    // element that DoTryGetValue requires.
                    propertyElement.RemoveNodes ();
                    propertyElement.Add (valueElement);
                }
                else
                {
                    propertyElement.RemoveNodes ();
                    propertyElement.Add (MakeValueElement (value));
                }
            }
            // Save is called after the lock is released and retakes that lock only to copy the
            // document.
            TaskEx.GoOn (Save ());
        }

        internal static XElement MakeValueElement (object argValue)
        {
            switch (argValue)
            {
                // Null becomes an empty <Value/>, while an empty string gives <Value></Value>, so
                // the two read back differently.
                case null:
                    return new XElement ("Value");
                case TimeSpan span:
                    TimeSpan ts = span;
                    // The custom format carries no sign, so the minus is prefixed by hand. For
                    // example, minus one and a half hours gives "-0.01:30:00.0000000", which
                    // TimeSpan.Parse reads back.
                    return new XElement ("Value", (ts < TimeSpan.Zero ? "-" : string.Empty) + ts.ToString (@"d\.hh\:mm\:ss\.fffffff"));
                case IntPtr ptr:
                    IntPtr intPtr = ptr;
                    return new XElement ("Value", intPtr);
                case UIntPtr pointer:
                    UIntPtr uIntPtr = pointer;
                    return new XElement ("Value", uIntPtr);
                default:
                    // Strings, enums, DateTime and the other primitives use XElement's own text
                    // conversion.
                    return new XElement ("Value", argValue);
            }
        }

        protected override void DoRemove (string fullKey)
        {
            lock (_Document)
            {
                // With ensure set to false, removing an absent key adds nothing. Only the Property
                // element is removed, and Group elements left empty stay in place.
                XElement propertyElement = new PropertyElementFinder ((string[]) new Path <BackSlash> (fullKey), false).Execute (_Document.Root);
                if (propertyElement != null)
                    propertyElement.Remove ();
            }
            // A save is started even when no property was found.
            TaskEx.GoOn (Save ());
        }

        private async Task Save ()
        {
            await ThreadPoolEx.Yield ();
            try
            {
                // The counter lets at most two saves in at once: one writing and one waiting on
                // _SaveSync. A third is dropped, because the waiting save copies the document only
                // after it gets _SaveSync and so still picks up the newer change.
                if (Interlocked.Increment (ref _SaveCounter) <= 2)
                {
                    using (await _SaveSync.EnterAsync ().ConfigureAwait (false))
                    {
                        XDocument document;
                        // The copy is taken under the document lock, so other reads and writes
                        // wait only for the copy, not for the file write.
                        lock (_Document)
                            document = new XDocument (_Document);
#pragma warning disable 618
                        // Writing the temporary file first means a failed write leaves the
                        // existing file untouched.
                        using (FileStream stream = File.Open (_TemporaryPathName, FileMode.Create, FileAccess.Write, FileShare.None))
                            document.Save (stream);
#pragma warning restore 618
                        // The target is deleted before the move because File.Move does not
                        // overwrite an existing file.
                        File.Delete (_FilePathName);
                        File.Move (_TemporaryPathName, _FilePathName);
                    }
                }
            }
            finally
            {
                // Runs for dropped and failed saves as well, so the counter always returns to the
                // number of saves still active.
                Interlocked.Decrement (ref _SaveCounter);
            }
        }

        private readonly string _FilePathName;
        private readonly string _TemporaryPathName;
        private readonly XDocument _Document;

        /// <summary>
        /// Counts the calls currently inside Save and is changed only through Interlocked.
        /// </summary>
        private int _SaveCounter;
        /// <summary>
        /// Lets only one save write the files at a time.
        /// </summary>
        private readonly LockAsync _SaveSync = new LockAsync ();

        /// <summary>
        /// Walks the key's parts from the root: every part but the last names a Group child matched
        /// by its Name attribute, and the last names a Property child. For example, parts A, B and
        /// C find Group A, then Group B inside it, then Property C. With ensure set, each missing
        /// element is appended and the walk goes on; without it, the first missing element gives
        /// null. If names repeat, the first match wins.
        /// </summary>
        private struct PropertyElementFinder
        {
            public PropertyElementFinder (string[] path, bool ensure)
            {
                _Path = path;
                // _LastIndex marks the part that names the Property, so a one-part key goes
                // straight to a Property under the root.
                _LastIndex = path.Length - 1;
                _Ensure = ensure;
            }

            public XElement Execute (XElement root)
            {
                return Execute (0, root);
            }

            private XElement Execute (int index, XElement element)
            {
                string pathPart = _Path [index];
                if (index < _LastIndex)
                {
                    XElement groupElement = element.Elements ("Group").FirstOrDefault (item => (string) item.Attribute ("Name") == pathPart);
                    if (groupElement != null)
                        return Execute (index + 1, groupElement);
                    if (_Ensure)
                    {
                        groupElement = new XElement ("Group", new XAttribute ("Name", pathPart));
                        element.Add (groupElement);
                        return Execute (index + 1, groupElement);
                    }
                    return null;
                }
                else
                {
                    XElement propertyElement = element.Elements ("Property").FirstOrDefault (item => (string) item.Attribute ("Name") == pathPart);
                    if (propertyElement != null)
                        return propertyElement;
                    if (_Ensure)
                    {
                        propertyElement = new XElement ("Property", new XAttribute ("Name", pathPart));
                        element.Add (propertyElement);
                        return propertyElement;
                    }
                    return null;
                }
            }

            private readonly string[] _Path;
            private readonly int _LastIndex;
            private readonly bool _Ensure;
        }
    }
}
