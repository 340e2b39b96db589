/*
 * Maps configuration values onto registry values under a fixed root key. DoSet encodes each value
 * into a registry kind, DoTryGetValue decodes it back for the requested T, and DoRemove deletes
 * it; derived classes supply only the three raw registry hooks. Scalars become DWord, QWord or
 * String values, arrays become MultiString values with one string per element, and null becomes a
 * String holding a marker. The encoding in DoSet and the decoding in DoTryGetValue must stay
 * symmetric, so a change to how one type is written needs the matching change on read.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore.Storage;
//
using System;
using System.Reflection;


namespace Torritix.Obviria.Configuration.Storage
{
    public abstract class RegistryStorageBase : ConfigStorage
    {
        /// <summary>
        /// Written in place of a null scalar, a null array or a null string element; on read, a
        /// stored value equal to this text turns back into null.
        /// </summary>
        private const string NULL_VALUE = "NULL-B27CDAF2-8694-4580-90EE-C1D6FB311A96";
        /// <summary>
        /// Passed as the fallback to GetRegistryValue, so getting it back means nothing is stored
        /// at the path; DoSet never writes it.
        /// </summary>
        private const string DEFAULT_VALUE = "DEFAULT-D5A6142A-B230-413C-BEEF-6889DCB4B170";

        /// <summary>
        /// Scalar types whose registry form differs from the CLR value and so need mapping on read.
        /// The case numbers 0 to 7 in DoTryGetValue follow this order, so the list and that switch
        /// must change together.
        /// </summary>
        private static readonly CaseMap<Type> _SingleValueTypeCaseMap = new CaseMap<Type>(new Type[] { typeof(uint), typeof(ulong), typeof(IntPtr), typeof(UIntPtr), typeof(float), typeof(double), typeof(DateTime), typeof(TimeSpan) });
        /// <summary>
        /// Element types accepted when a MultiString is read into an array. The case numbers 0 to
        /// 16 in the array switch follow this order, for example float is 7 and string is 14.
        /// </summary>
        private static readonly CaseMap<Type> _ArrayValueTypeCaseMap = new CaseMap<Type>(new Type[] { typeof(bool), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(char), typeof(float),
            typeof(uint), typeof(long), typeof(ulong), typeof(double), typeof(IntPtr), typeof(UIntPtr), typeof(string), typeof(DateTime), typeof(TimeSpan) });

        /// <summary>
        /// Prefix of every composite path; each full key is appended to it by plain string
        /// concatenation.
        /// </summary>
        private readonly string _RootKey;

        protected RegistryStorageBase(string rootKey)
        {
            _RootKey = (string)new FrameworkCore.IO.Path<BackSlash>(rootKey).TrimEnd();
        }

        protected abstract object GetRegistryValue(string compositePath, object defaultValue);
        /// <summary>
        /// Numbers match Microsoft.Win32.RegistryValueKind, so derived classes can cast the kind
        /// directly.
        /// </summary>
        protected enum LocalRegistryValueKind { None = -1, Unknown = 0, String = 1, ExpandString = 2, Binary = 3, DWord = 4, MultiString = 7, QWord = 11 }
        protected abstract void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType);
        protected abstract void DeleteRegistryValue(string compositePath);

        protected sealed override bool CanStore<T>()
        {
            // Accepts T when T is supported itself, is an array of a supported element, or is
            // Nullable of a supported type. So int, int[] and int? pass; decimal fails because it
            // is not primitive; int?[] and List<int> fail because none of the three checks covers
            // them.
            var concreateType = typeof(T);
            if (IsSupported<T>(concreateType) || 
                (concreateType.IsArray && concreateType.HasElementType && IsSupported<T>(concreateType.GetElementType())) ||
                (concreateType.GetTypeInfo().IsGenericType && concreateType.GetGenericTypeDefinition() == typeof(Nullable<>) && concreateType.GetGenericArguments() is var typeArguments && typeArguments.Length == 1 && IsSupported<T>(typeArguments[0])))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        internal static bool IsSupported<T>(Type argType)
        {
            // Primitive covers bool, char, the integer types, float, double, IntPtr and UIntPtr;
            // enums, string, DateTime and TimeSpan are added explicitly.
            var typeInfo = argType.GetTypeInfo();
            return typeInfo.IsPrimitive || typeInfo.IsEnum || argType == typeof(string) || argType == typeof(DateTime) || argType == typeof(TimeSpan);
        }


        protected sealed override bool DoTryGetValue<T>(string fullKey, out T value)
        {
            var compositePath = _RootKey + fullKey;
            // With DEFAULT_VALUE as the fallback, an equal result means the path holds nothing;
            // the method then reports false and leaves value at default(T).
            var regValue = GetRegistryValue(compositePath, DEFAULT_VALUE);

            if(regValue.Equals(DEFAULT_VALUE))
            {
                value = default(T);
                return false;
            }
            else
            {
                var valueType = typeof(T);
                // Arrays come back from a MultiString, or from a String marker when the stored
                // array was null.
                if (valueType.IsArray && valueType.HasElementType)
                {
                    var elementalType = valueType.GetElementType();
                    switch (regValue)
                    {
                        case string stringValue:
                            // A plain string where an array was expected is accepted only as the
                            // null marker, which gives a null array.
                            if(stringValue == NULL_VALUE)
                            {
                                value = default(T);
                            }
                            else
                            {
                                throw new StorageIntegrityException($"Unexpected string value '{stringValue}' for the array of '{elementalType.FullName}' types");
                            }
                            break;
                        case string[] stringArrValue:
                            // An empty MultiString gives a zero-length array without choosing a
                            // converter.
                            var mappedArray = Array.CreateInstance(elementalType, stringArrValue.Length);
                            if(stringArrValue.Length > 0)
                            {
                                Func<string, object> typeConv;
                                // Enum items are written by name, so they are parsed as the string case is.
                                switch (_ArrayValueTypeCaseMap[elementalType.IsEnum ? typeof(string) : elementalType])
                                {
                                    case 0:
                                        typeConv = (item) => bool.Parse(item);
                                        break;
                                    case 1:
                                        typeConv = (item) => byte.Parse(item);
                                        break;
                                    case 2:
                                        typeConv = (item) => sbyte.Parse(item);
                                        break;
                                    case 3:
                                        typeConv = (item) => short.Parse(item);
                                        break;
                                    case 4:
                                        typeConv = (item) => ushort.Parse(item);
                                        break;
                                    case 5:
                                        typeConv = (item) => int.Parse(item);
                                        break;
                                    case 6:
                                        typeConv = (item) => char.Parse(item);
                                        break;
                                    case 7:
                                        typeConv = (item) => float.Parse(item);
                                        break;
                                    case 8:
                                        typeConv = (item) => uint.Parse(item);
                                        break;
                                    case 9:
                                        typeConv = (item) => long.Parse(item);
                                        break;
                                    case 10:
                                        typeConv = (item) => ulong.Parse(item);
                                        break;
                                    case 11:
                                        typeConv = (item) => double.Parse(item);
                                        break;
                                    case 12:
                                        // Pointer-sized elements are parsed as 64-bit numbers; new
                                        // IntPtr(long) then throws in a 32-bit process when the
                                        // number does not fit.
                                        typeConv = (item) => new IntPtr(long.Parse(item));
                                        break;
                                    case 13:
                                        typeConv = (item) => new UIntPtr(ulong.Parse(item));
                                        break;
                                    case 14:
                                        // Strings and enums go through ConvertEx. Only string elements
                                        // may hold null, which is written as the NULL marker. A real
                                        // string equal to the marker would read back as null.
                                        typeConv = (item) => item == NULL_VALUE ? (object)null : ConvertEx.ChangeType(item, elementalType);
                                        break;
                                    case 15:
                                        typeConv = (item) => DateTime.Parse(item);
                                        break;
                                    case 16:
                                        typeConv = (item) => TimeSpan.Parse(item);
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException("elementType");
                                }
                                // Elements are converted one by one; a parse failure on any
                                // element throws, and no value is returned.
                                for (int i = 0; i < stringArrValue.Length; i++)
                                {
                                    mappedArray.SetValue(typeConv(stringArrValue[i]), i);
                                }
                            }
                            // Casting through object works because mappedArray was created with
                            // T's element type.
                            value = (T)(object)mappedArray;
                            break;
                        default:
                            throw new StorageIntegrityException($"Unexpected '{regValue.GetType().FullName}' registry type");
                    }
                }
                else
                {
                    object regMappedValue;
                    // The lookup uses the underlying type of a nullable T, so uint? is decoded
                    // like uint. For the null marker it uses T itself, and a nullable type such as
                    // uint? is not in the list. The default branch then turns the marker into null
                    // instead of casting the marker string to a number.
                    switch (_SingleValueTypeCaseMap[regValue.Equals(NULL_VALUE) ? valueType : (Nullable.GetUnderlyingType(valueType) ?? valueType)])
                    {
                        case 0:
                            // uint was written as its bit pattern in an int DWord, so 4294967295
                            // is stored as -1 and the unchecked cast restores it.
                            regMappedValue = unchecked((uint)(int)regValue);
                            break;
                        case 1:
                            regMappedValue = unchecked((ulong)(long)regValue);
                            break;
                        case 2:
                            // The registry kind for IntPtr was chosen by pointer size when
                            // written: a QWord read as long in a 64-bit process, a DWord read as
                            // int in a 32-bit one.
                            switch (IntPtr.Size)
                            {
                                case sizeof(long):
                                    regMappedValue = new IntPtr((long)regValue);
                                    break;
                                case sizeof(int):
                                    regMappedValue = new IntPtr((int)regValue);
                                    break;
                                default:
                                    throw new InvalidOperationException($"Unexpected IntPtr.Size of {UIntPtr.Size}");
                            }
                            break;
                        case 3:
                            switch (UIntPtr.Size)
                            {
                                case sizeof(ulong):
                                    regMappedValue = new UIntPtr((ulong)(long)regValue);
                                    break;
                                case sizeof(uint):
                                    regMappedValue = new UIntPtr((uint)(int)regValue);
                                    break;
                                default:
                                    throw new InvalidOperationException($"Unexpected UIntPtr.Size of {UIntPtr.Size}");
                            }
                            break;
                        case 4:
                            // float was stored as the int holding its IEEE bits. 1.5f is stored as
                            // 1069547520, and turning those bytes back gives 1.5.
                            regMappedValue = BitConverter.ToSingle(BitConverter.GetBytes((int)regValue), 0);
                            break;
                        case 5:
                            // double is reversed the same way, from the long bit pattern held in a
                            // QWord.
                            regMappedValue = BitConverter.ToDouble(BitConverter.GetBytes((long)regValue), 0);
                            break;
                        case 6:
                            // DateTime and TimeSpan come back from String values written in
                            // DoSet's formats.
                            regMappedValue = DateTime.Parse((string)regValue);
                            break;
                        case 7:
                            regMappedValue = TimeSpan.Parse((string)regValue);
                            break;
                        default:
                            // Other scalars, such as int, bool, long, string and enum names, pass
                            // through unchanged here and are converted to T by
                            // ConvertEx.ChangeType below.
                            regMappedValue = regValue.Equals(NULL_VALUE) ? null : regValue;
                            break;
                    }
                    value = (T)(object)ConvertEx.ChangeType(regMappedValue, typeof(T));
                }
                return true;
            }
        }

        protected sealed override void DoSet<T>(string fullKey, T value)
        {
            // Reached from ConfigStorage.Set after CanStore has accepted T, so T is a supported
            // scalar, a nullable of one or an array of one.
            var compositePath = _RootKey + fullKey;
            var valueType = typeof(T);
            // Boxing makes a nullable T that has a value match the underlying type's pattern
            // below, and a nullable with no value become null.
            var objValue = (object)value;

            if (valueType.IsArray && valueType.HasElementType) //MultiString
            {
                if (objValue != null)
                {
                    var sourceArray = (Array)objValue;
                    var targetArray = new string[sourceArray.Length];

                    for(int i = 0; i < sourceArray.Length; i++)
                    {
                        // Each element becomes one string of the MultiString; null string elements
                        // become the marker.
                        switch (sourceArray.GetValue(i))
                        {
                            case null:
                                targetArray[i] = NULL_VALUE;
                                break;
                            case DateTime dtValue:
                                // The "s" pattern writes a sortable date and time to whole
                                // seconds, which DateTime.Parse reads back.
                                targetArray[i] = dtValue.ToString("s");
                                break;
                            case TimeSpan tsValue:
                                // The custom TimeSpan format has no sign, so a minus is added
                                // explicitly: minus 1 hour 30 minutes is written as
                                // "-0.01:30:00.0000000", which TimeSpan.Parse accepts.
                                targetArray[i] = (tsValue < TimeSpan.Zero ? "-" : string.Empty) + tsValue.ToString("d\\.hh\\:mm\\:ss\\.fffffff");
                                break;
                            default:
                                // Other elements, including numbers and enum names, are written
                                // with Convert.ToString and parsed back by the array switch in
                                // DoTryGetValue.
                                targetArray[i] = System.Convert.ToString(sourceArray.GetValue(i));
                                break;
                        }
                    }
                    SetRegistryValue(compositePath, targetArray, LocalRegistryValueKind.MultiString);
                }
                else
                {
                    // A null array is written as a String holding the null marker, which the read
                    // side maps back to a null array.
                    SetRegistryValue(compositePath, NULL_VALUE, LocalRegistryValueKind.String);
                }
            }
            else
            {
                LocalRegistryValueKind valueKind;
                object regValue;
                switch (objValue)
                {
                    case null:
                        valueKind = LocalRegistryValueKind.String;
                        regValue = NULL_VALUE;
                        break;
                    case bool boolValue:
                    case byte byteValue:
                    case sbyte sbyteValue:
                    case short shortValue:
                    case ushort ushortValue:
                    case int intValue:
                    case char charValue:
                        // bool, the small integer types and char are passed to the registry as
                        // DWord with no conversion here.
                        valueKind = LocalRegistryValueKind.DWord;
                        regValue = objValue;
                        break;
                    case float floatValue:
                        valueKind = LocalRegistryValueKind.DWord;
                        // float and uint keep their 32-bit patterns in an int DWord, so negative
                        // and large values survive; the read side reverses this.
                        regValue = BitConverter.ToInt32(BitConverter.GetBytes((float)objValue), 0);
                        break;
                    case uint uintValue:
                        valueKind = LocalRegistryValueKind.DWord;
                        regValue = unchecked((int)(uint)objValue);
                        break;
                    case long longValue: //Int64
                        // 64-bit values go to QWord; ulong and double are reinterpreted as long
                        // bit patterns in the same way.
                        valueKind = LocalRegistryValueKind.QWord;
                        regValue = objValue;
                        break;
                    case ulong ulongValue:
                        valueKind = LocalRegistryValueKind.QWord;
                        regValue = unchecked((long)(ulong)objValue);
                        break;
                    case double doubleValue:
                        valueKind = LocalRegistryValueKind.QWord;
                        regValue = BitConverter.ToInt64(BitConverter.GetBytes((double)objValue), 0);
                        break;
                    case IntPtr intPtrValue:
                        // Pointer-sized values pick QWord or DWord by the process pointer size,
                        // the same choice the read side makes.
                        switch (IntPtr.Size)
                        {
                            case sizeof(long):
                                valueKind = LocalRegistryValueKind.QWord;
                                regValue = ((IntPtr)objValue).ToInt64();
                                break;
                            case sizeof(int):
                                valueKind = LocalRegistryValueKind.DWord;
                                regValue = ((IntPtr)objValue).ToInt32();
                                break;
                            default:
                                throw new InvalidOperationException($"Unexpected IntPtr.Size of {IntPtr.Size}");
                        }
                        break;
                    case UIntPtr uintPtrValue:
                        switch (UIntPtr.Size)
                        {
                            case sizeof(ulong):
                                valueKind = LocalRegistryValueKind.QWord;
                                regValue = unchecked((long)((UIntPtr)objValue).ToUInt64());
                                break;
                            case sizeof(uint):
                                valueKind = LocalRegistryValueKind.DWord;
                                regValue = unchecked((int)((UIntPtr)objValue).ToUInt32());
                                break;
                            default:
                                throw new InvalidOperationException($"Unexpected UIntPtr.Size of {UIntPtr.Size}");
                        }
                        break;
                    case string stringValue:
                        valueKind = LocalRegistryValueKind.String;
                        regValue = objValue;
                        break;
                    case DateTime dateTimeValue:
                        valueKind = LocalRegistryValueKind.String;
                        // DateTime, TimeSpan and enums are stored as text, so they read back
                        // through parsing or ConvertEx rather than bit patterns.
                        regValue = dateTimeValue.ToString("s");
                        break;
                    case TimeSpan timeSpanValue:
                        valueKind = LocalRegistryValueKind.String;
                        regValue = (timeSpanValue < TimeSpan.Zero ? "-" : string.Empty) + timeSpanValue.ToString("d\\.hh\\:mm\\:ss\\.fffffff");
                        break;
                    case Enum enumValue:
                        valueKind = LocalRegistryValueKind.String;
                        // Enums are stored by name, as enum array elements are.
                        regValue = enumValue.ToString();
                        break;
                    default:
                        // Any other runtime type is refused with StorageIntegrityException.
                        throw new StorageIntegrityException($"Unexpected value type '{valueType.FullName}'");
                }
                SetRegistryValue(compositePath, regValue, valueKind);
            }
        }

        protected sealed override void DoRemove(string fullKey)
        {
            // Reached from ConfigStorage.Set when the value is default, so a later read finds
            // nothing and reports false.
            var compositePath = _RootKey + fullKey;
            DeleteRegistryValue(compositePath);
        }
    }
}
