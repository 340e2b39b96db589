/*
 * Defines immutable-style record types for system-information results: timestamped device, service
 * and startup-program changes, grouped hardware, software and performance change sets, alert tips
 * and alerts, a full snapshot, and an options record for XML diagnostic logging. Each record
 * receives all its values in its constructor, stores them in internal fields and exposes them
 * through read-only properties. Every record implements F# structural equality and hashing, and
 * four of them (ServiceChange, StartupChange, AlertTip, XMLDiagLoggerFilter) also implement
 * ordering. Outer records reach their nested records through those records' own Equals and
 * GetHashCode overloads. AlertTip delegates its ordering and hashing to the three static helpers
 * at the top of the class, which read its internal fields directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using datastore;
using reaver;


/// <summary>
/// The Module flag marks this static class as an F# module, so the nested classes below are its
/// record types and the helper methods are module-level functions.
/// </summary>
[CompilationMapping(SourceConstructFlags.Module)]
public static class SystemInformationRecords
{
    /// <summary>
    /// Orders two alert tips field by field with ordinal string comparison, in the sequence key,
    /// text, title, type, extendedText, and returns the first nonzero result. Both arguments must
    /// be non-null, because their fields are read without a check; AlertTip.CompareTo handles the
    /// null cases before calling here. The unit argument is never read. For example, tips with
    /// equal keys and texts "a" and "b" stop at the text step with a negative result, and the later
    /// fields are never examined.
    /// </summary>
    internal static int CompareAlertTipsGeneric(AlertTip tip, AlertTip obj, Unit unitVar)
    {
        // Key decides first. Ordinal comparison ranks by UTF-16 code unit, so "Zeta" sorts before
        // "alpha", and a null key sorts before any non-null key.
        int num1 = string.CompareOrdinal(tip.key, obj.key);
        // Any nonzero result ends the comparison at once. Only a tie on this field falls through
        // to the next one, and the same pattern repeats below.
        if (num1 < 0)
            return num1;
        if (num1 > 0)
            return num1;
        // Text is only consulted when the keys are ordinally identical.
        int num2 = string.CompareOrdinal(tip.text, obj.text);
        if (num2 < 0)
            return num2;
        if (num2 > 0)
            return num2;
        // Title is the third tiebreaker, after key and text.
        int num3 = string.CompareOrdinal(tip.title, obj.title);
        if (num3 < 0)
            return num3;
        if (num3 > 0)
            return num3;
        // Type is compared as plain text, so type values sort alphabetically by code unit, not by
        // any meaning they carry.
        int num4 = string.CompareOrdinal(tip.type, obj.type);
        if (num4 < 0)
            return num4;
        if (num4 > 0)
            return num4;
        // The last field's result is returned as is, so zero here means all five strings matched
        // ordinally.
        return string.CompareOrdinal(tip.extendedText, obj.extendedText);
    }

    /// <summary>
    /// Performs the same five-field ordinal ordering as CompareAlertTipsGeneric, in the same field
    /// sequence. AlertTip's comparer-taking CompareTo calls this method, and no comparer reaches
    /// it, so a caller-supplied IComparer never changes how alert tips are ordered. Both tips must
    /// be non-null.
    /// </summary>
    internal static int CompareAlertTipsOrdinal(AlertTip tip, AlertTip objTemp, Unit unitVar)
    {
        int num1 = string.CompareOrdinal(tip.key, objTemp.key);
        if (num1 < 0)
            return num1;
        if (num1 > 0)
            return num1;
        int num2 = string.CompareOrdinal(tip.text, objTemp.text);
        if (num2 < 0)
            return num2;
        if (num2 > 0)
            return num2;
        int num3 = string.CompareOrdinal(tip.title, objTemp.title);
        if (num3 < 0)
            return num3;
        if (num3 > 0)
            return num3;
        int num4 = string.CompareOrdinal(tip.type, objTemp.type);
        if (num4 < 0)
            return num4;
        if (num4 > 0)
            return num4;
        return string.CompareOrdinal(tip.extendedText, objTemp.extendedText);
    }

    /// <summary>
    /// Hashes an alert tip by folding its five string fields into one int, starting from
    /// extendedText and ending with key, which is the reverse of the comparison order. At each step
    /// the running value is shifted left by 6 and right by 2, and those two values, the field's
    /// hash and a fixed constant are added together. For example, with a running value of 4 and a
    /// field hash of 10, the step adds 256 + 1 + 10 to the constant. Changing the field order
    /// changes every resulting hash.
    /// </summary>
    internal static int GetAlertTipHashCode(AlertTip tip, Unit unitVar)
    {
        // The running value starts at zero, so the first step reduces to the constant plus
        // extendedText's hash.
        int num = 0;
        // The same constant is added at every step. The additions are unchecked int arithmetic, so
        // overflow wraps silently instead of throwing.
        int hashCode1 = -1640531527;
        string text = tip.extendedText;
        int hashCode2;
        // A null string contributes 0 instead of throwing, so tips with missing fields can still
        // be hashed.
        if (text != null)
            hashCode2 = text.GetHashCode();
        else
            hashCode2 = 0;
        // Mixes the previous value into the new one. The right shift is arithmetic, so a negative
        // running value keeps its sign bits.
        num = hashCode1 + (hashCode2 + ((num << 6) + (num >> 2)));
        int hashCode3 = -1640531527;
        text = tip.type;
        int hashCode4;
        if (text != null)
            hashCode4 = text.GetHashCode();
        else
            hashCode4 = 0;
        // Type is folded in second. Its contribution is mixed with everything hashed before it.
        num = hashCode3 + (hashCode4 + ((num << 6) + (num >> 2)));
        int hashCode5 = -1640531527;
        text = tip.title;
        int hashCode6;
        if (text != null)
            hashCode6 = text.GetHashCode();
        else
            hashCode6 = 0;
        // Title is folded in third, after extendedText and type.
        num = hashCode5 + (hashCode6 + ((num << 6) + (num >> 2)));
        int hashCode7 = -1640531527;
        text = tip.text;
        int hashCode8;
        if (text != null)
            hashCode8 = text.GetHashCode();
        else
            hashCode8 = 0;
        // Text is folded in fourth. Only key remains after it.
        num = hashCode7 + (hashCode8 + ((num << 6) + (num >> 2)));
        int hashCode9 = -1640531527;
        text = tip.key;
        int hashCode10;
        if (text != null)
            hashCode10 = text.GetHashCode();
        else
            hashCode10 = 0;
        // Key is folded in last, so its hash is added without further shifting. string.GetHashCode
        // is not guaranteed stable across processes or runtimes, so the result should not be
        // stored.
        num = hashCode9 + (hashCode10 + ((num << 6) + (num >> 2)));
        return num;
    }

    /// <summary>
    /// Record pairing a device value with a DateTime stamp. Equality and hashing cover both fields,
    /// but the record does not implement IComparable, so it cannot be ordered by the F# generic
    /// comparer. Both fields are set only in the constructor.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DeviceChange : IEquatable<DeviceChange>, IStructuralEquatable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DeviceAndTestRecords.Device device;
        /// <summary>
        /// Holds the timestamp given at construction. No time zone handling is done here: the
        /// DateTime is stored and compared as given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime diffDateTime;

        /// <summary>
        /// The Field index in CompilationMapping gives each property's position in the record (0
        /// for Device, 1 for DiffDateTime). F# reflection and printing use it to recover the field
        /// order.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public DeviceAndTestRecords.Device Device { get { return this.device; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public DateTime DiffDateTime { get { return this.diffDateTime; } }

        /**Constructor */
        public DeviceChange(DeviceAndTestRecords.Device device, DateTime diffDateTime)
        {
            // Arguments are stored as given, without null checks. A null device is only noticed
            // later, when hashing or equality call into it and throw.
            this.device = device;
            this.diffDateTime = diffDateTime;
        }

        public override string ToString()
        {
            // Formats the record with F# structured printing using "%+A". Nested values such as
            // the device appear in the text, so the output grows with the size of the device
            // value.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DeviceChange, string>>(new PrintfFormat<FSharpFunc<DeviceChange, string>, Unit, string, string, DeviceChange>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // DiffDateTime is mixed in first and Device last, the reverse of constructor
                // order. Device is hashed through its own comparer-taking overload, so a null
                // Device throws NullReferenceException here.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, this.DiffDateTime) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this.Device.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            // Uses F# generic equality as the comparer so that the parameterless hash agrees with
            // the parameterless Equals. Dictionaries and hash sets rely on that agreement.
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Returns false for null and for objects of any other type. Device is compared before the
        /// timestamp, and the comparison stops at the first mismatch, so the timestamp is never
        /// checked when the devices differ.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                DeviceChange deviceChanging = obj as DeviceChange;
                if (deviceChanging != null && this.Device.Equals(deviceChanging.Device, comp))
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime>(comp, this.DiffDateTime, deviceChanging.DiffDateTime);
                else
                    return false;
            }
            else
                return obj == null;
        }
        /// <summary>
        /// The typed overload uses Device's own typed Equals and F# equivalence-relation equality
        /// for the DateTime. A null argument returns false.
        /// </summary>
        public bool Equals(DeviceChange obj)
        {
            if (this != null)
            {
                if (obj != null && this.Device.Equals(obj.Device))
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime>(this.DiffDateTime, obj.DiffDateTime);
                else
                    return false;
            }
            else
                return obj == null;
        }
        /// <summary>
        /// Routes any object through the typed overload after an as-cast, so a non-DeviceChange or
        /// null argument yields false without throwing.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            DeviceChange deviceChanging = obj as DeviceChange;
            if (deviceChanging != null)
                return this.Equals(deviceChanging);
            else
                return false;
        }
    }

    /// <summary>
    /// Record joining two DeviceChange values, one marked new and one marked old, each with its own
    /// timestamp. Nothing in the type requires the two devices to be related or the timestamps to
    /// be ordered. Equality and hashing are structural, and no ordering is defined.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DeviceDiff : IEquatable<DeviceDiff>, IStructuralEquatable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DeviceChange newDevice;
        /// <summary>
        /// Old side of the pair. Like the new side, it must be non-null for hashing and equality to
        /// work.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DeviceChange oldDevice;

        /// <summary>
        /// Field index 0 makes NewDevice the first record field, even though it is hashed last.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public DeviceChange NewDevice { get { return this.newDevice; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public DeviceChange OldDevice { get { return this.oldDevice; } }

        /**Constructor */
        public DeviceDiff(DeviceChange newDevice, DeviceChange oldDevice)
        {
            // Both sides are stored without checks. Passing null for either side makes later
            // hashing and equality throw.
            this.newDevice = newDevice;
            this.oldDevice = oldDevice;
        }

        public override string ToString()
        {
            // The printed form nests both DeviceChange records, and each of them includes its
            // device.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DeviceDiff, string>>(new PrintfFormat<FSharpFunc<DeviceDiff, string>, Unit, string, string, DeviceDiff>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // OldDevice is hashed first and NewDevice second through DeviceChange's
                // comparer-taking overload, so both must be non-null.
                num = -1640531527 + (this.OldDevice.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this.NewDevice.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                DeviceDiff deviceDiff = obj as DeviceDiff;
                // NewDevice is checked first, then OldDevice. A diff with its two sides swapped is
                // unequal unless both sides are equal to each other.
                if (deviceDiff != null && this.NewDevice.Equals(deviceDiff.NewDevice, comp))
                    return this.OldDevice.Equals(deviceDiff.OldDevice, comp);
                else
                    return false;
            }
            else
                return obj == null;
        }
        public bool Equals(DeviceDiff obj)
        {
            if (this != null)
            {
                // The typed path calls DeviceChange's typed Equals on each side, in the same
                // new-then-old order.
                if (obj != null && this.NewDevice.Equals(obj.NewDevice))
                    return this.OldDevice.Equals(obj.OldDevice);
                else
                    return false;
            }
            else
                return obj == null;
        }
        public sealed override bool Equals(object obj)
        {
            // Any argument that is not a DeviceDiff, including null, yields false.
            DeviceDiff deviceDiff = obj as DeviceDiff;
            if (deviceDiff != null)
                return this.Equals(deviceDiff);
            else
                return false;
        }
    }

    /// <summary>
    /// Record describing a service by name, with an optional description and a timestamp. It has
    /// full structural equality, hashing and ordering, so instances can be sorted or used as keys
    /// in F# maps and sets.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ServiceChange : IEquatable<ServiceChange>, IStructuralEquatable,
        IComparable<ServiceChange>, IComparable, IStructuralComparable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string serviceName;
        /// <summary>
        /// An absent description is the F# None case, which is represented as null at runtime. A
        /// null here therefore means "no description", not an uninitialised field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> description;
        /// <summary>
        /// Timestamp, used as the final tiebreaker when sorting.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime diffDateTime;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string ServiceName { get { return this.serviceName; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<string> Description { get { return this.description; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public DateTime DiffDateTime { get { return this.diffDateTime; } }

        /**Constructor */
        public ServiceChange(string serviceName, FSharpOption<string> description, DateTime diffDateTime)
        {
            // Values are stored without validation. A null service name is allowed and sorts
            // before every non-null name.
            this.serviceName = serviceName;
            this.description = description;
            this.diffDateTime = diffDateTime;
        }

        public override string ToString()
        {
            // The "%+A" format prints the option as None or Some followed by the text.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ServiceChange, string>>(new PrintfFormat<FSharpFunc<ServiceChange, string>, Unit, string, string, ServiceChange>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by service name (ordinal), then description, then timestamp, and returns the
        /// first nonzero result. A null argument returns 1, so non-null records sort after null.
        /// </summary>
        public int CompareTo(ServiceChange obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // Ordinal comparison is case-sensitive: "Spooler" sorts before "spooler"
                    // because uppercase letters have lower code units.
                    int num1 = string.CompareOrdinal(this.ServiceName, obj.ServiceName);
                    if (num1 < 0)
                        return num1;
                    if (num1 > 0)
                        return num1;
                    // F# generic comparison places None before any Some, and orders two Some
                    // values by their strings.
                    int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(
                        LanguagePrimitives.GenericComparer, this.Description, obj.Description);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    // The timestamp only matters when name and description tie. Earlier times sort
                    // first.
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTime>(
                        LanguagePrimitives.GenericComparer, this.DiffDateTime, obj.DiffDateTime);
                }
                else
                    return 1;
            }
            else if (obj != null)
                return -1;
            else
                return 0;
        }
        /// <summary>
        /// The direct cast throws InvalidCastException for an argument of another type. A null
        /// argument casts to null and therefore compares as greater.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((ServiceChange) obj);
        }
        /// <summary>
        /// Used by F# structural comparison. The caller's comparer is passed to the description and
        /// timestamp comparisons, but the service name is always compared ordinally.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            // The cast happens before the null check, so a wrong-typed argument throws before any
            // comparison is made.
            ServiceChange serviceChangeTemplate = (ServiceChange) obj;
            if (this != null)
            {
                if (obj != null)
                {
                    int num1 = string.CompareOrdinal(this.ServiceName, serviceChangeTemplate.ServiceName);
                    if (num1 < 0)
                        return num1;
                    if (num1 > 0)
                        return num1;
                    int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.Description, serviceChangeTemplate.Description);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTime>(comp, this.DiffDateTime, serviceChangeTemplate.DiffDateTime);
                }
                else
                    return 1;
            }
            else if (obj != null)
                return -1;
            else
                return 0;
        }
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Hash order is timestamp, description, then name, the reverse of the comparison
                // order.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, this.DiffDateTime) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.Description) + ((num << 6) + (num >> 2)));
                // A null name contributes 0. String hashes are not guaranteed stable across
                // processes, so the result suits in-memory lookup only.
                num = -1640531527 + ((this.ServiceName == null ? 0 : this.ServiceName.GetHashCode()) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                ServiceChange serviceChange = obj as ServiceChange;
                // Names must match exactly and case-sensitively under string.Equals, and the
                // remaining fields are only checked when the names match.
                if (serviceChange != null && string.Equals(this.ServiceName, serviceChange.ServiceName) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.Description, serviceChange.Description))
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime>(comp, this.DiffDateTime, serviceChange.DiffDateTime);
                else
                    return false;
            }
            else
                return obj == null;
        }
        public bool Equals(ServiceChange obj)
        {
            if (this != null)
            {
                // The typed overload uses F# equivalence-relation equality for the option and the
                // date instead of a supplied comparer.
                if (obj != null && string.Equals(this.ServiceName, obj.ServiceName) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.Description, obj.Description))
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime>(this.DiffDateTime, obj.DiffDateTime);
                else
                    return false;
            }
            else
                return obj == null;
        }
        public sealed override bool Equals(object obj)
        {
            // A null argument or one of another type returns false without reaching the field
            // checks.
            ServiceChange serviceChange = obj as ServiceChange;
            if (serviceChange != null)
                return this.Equals(serviceChange);
            else
                return false;
        }
    }

    /// <summary>
    /// Record describing a startup program by name and status text, with a timestamp. Like
    /// ServiceChange, it supports equality, hashing and ordering, and every field takes part in all
    /// three.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class StartupChange : IEquatable<StartupChange>, IStructuralEquatable,
        IComparable<StartupChange>, IComparable, IStructuralComparable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string programName;
        /// <summary>
        /// Status is free text. No set of allowed values is enforced here.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string programStatus;
        /// <summary>
        /// Timestamp, compared last when ordering.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime diffDateTime;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string ProgramName { get { return this.programName; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string ProgramStatus { get { return this.programStatus; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public DateTime DiffDateTime { get { return this.diffDateTime; } }

        /**Constructor */
        public StartupChange(string programName, string programStatus, DateTime diffDateTime)
        {
            // No arguments are validated. Null names or statuses are accepted and handled by the
            // ordinal comparisons and null-safe hashing below.
            this.programName = programName;
            this.programStatus = programStatus;
            this.diffDateTime = diffDateTime;
        }

        public override string ToString()
        {
            // The formatted text includes all three fields.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<StartupChange, string>>(new PrintfFormat<FSharpFunc<StartupChange, string>, Unit, string, string, StartupChange>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by program name, then status, both ordinal, then timestamp. A null argument
        /// returns 1.
        /// </summary>
        public int CompareTo(StartupChange obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int num1 = string.CompareOrdinal(this.ProgramName, obj.ProgramName);
                    if (num1 < 0)
                        return num1;
                    if (num1 > 0)
                        return num1;
                    // Status values order by code unit, so "Disabled" sorts before "Enabled"
                    // regardless of what either means.
                    int num2 = string.CompareOrdinal(this.ProgramStatus, obj.ProgramStatus);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    // The timestamp is compared with the F# generic comparer, which orders
                    // DateTime by its ticks.
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTime>(LanguagePrimitives.GenericComparer, this.DiffDateTime, obj.DiffDateTime);
                }
                else
                    return 1;
            }
            else if (obj != null)
                return -1;
            else
                return 0;
        }
        /// <summary>
        /// A direct cast: an argument of another type throws InvalidCastException instead of
        /// returning a value.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((StartupChange) obj);
        }
        /// <summary>
        /// The supplied comparer affects only the timestamp step. Both string fields always use
        /// ordinal comparison.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            // The argument is cast before the null check, so type errors surface first.
            StartupChange startupChange = (StartupChange) obj;
            if (this != null)
            {
                if (obj != null)
                {
                    int num1 = string.CompareOrdinal(this.ProgramName, startupChange.ProgramName);
                    if (num1 < 0)
                        return num1;
                    if (num1 > 0)
                        return num1;
                    int num2 = string.CompareOrdinal(this.ProgramStatus, startupChange.ProgramStatus);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTime>(comp, this.DiffDateTime, startupChange.DiffDateTime);
                }
                else
                    return 1;
            }
            else if (obj != null)
                return -1;
            else
                return 0;
        }
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // The timestamp is hashed first and the name last. Null strings contribute 0.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, this.DiffDateTime) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((this.ProgramStatus == null ? 0 : this.ProgramStatus.GetHashCode()) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((this.ProgramName == null ? 0 : this.ProgramName.GetHashCode()) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                StartupChange startupChange = obj as StartupChange;
                // string.Equals is ordinal and case-sensitive, so "Enabled" and "enabled" make two
                // records unequal.
                if (startupChange != null && string.Equals(this.ProgramName, startupChange.ProgramName) && (string.Equals(this.ProgramStatus, startupChange.ProgramStatus)))
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime>(comp, this.DiffDateTime, startupChange.DiffDateTime);
                return false;
            }
            return obj == null;
        }
        public bool Equals(StartupChange obj)
        {
            if (this != null)
            {
                // The typed overload checks the same fields in the same order and uses
                // equivalence-relation equality for the date.
                if (obj != null && string.Equals(this.ProgramName, obj.ProgramName) && (string.Equals(this.ProgramStatus, obj.ProgramStatus)))
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime>(this.DiffDateTime, obj.DiffDateTime);
                else
                    return false;
            }
            else
                return obj == null;
        }
        public sealed override bool Equals(object obj)
        {
            // Anything that is not a StartupChange, including null, returns false.
            StartupChange startupChange1 = obj as StartupChange;
            if (startupChange1 != null)
                return this.Equals(startupChange1);
            else
                return false;
        }
    }

    /// <summary>
    /// Groups three sequences of hardware changes: added and removed devices as DeviceChange, and
    /// changed devices as DeviceDiff before-and-after pairs. Equality and hashing follow F# generic
    /// rules for sequences, so the outcome depends on each sequence's runtime type. No ordering is
    /// defined.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class HardwareChanges : IEquatable<HardwareChanges>, IStructuralEquatable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<DeviceChange> hardwareAdded;
        /// <summary>
        /// Devices reported as removed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<DeviceChange> hardwareRemoved;
        /// <summary>
        /// Devices present before and after with differences, each as a new/old pair.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<DeviceDiff> hardwareChanged;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public IEnumerable<DeviceChange> HardwareAdded { get { return this.hardwareAdded; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public IEnumerable<DeviceChange> HardwareRemoved { get { return this.hardwareRemoved; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public IEnumerable<DeviceDiff> HardwareChanged { get { return this.hardwareChanged; } }

        /**Constructor */
        public HardwareChanges(IEnumerable<DeviceChange> hardwareAdded, IEnumerable<DeviceChange> hardwareRemoved, IEnumerable<DeviceDiff> hardwareChanged)
        {
            // Sequences are stored as given. A lazy sequence is kept as is and is enumerated by
            // whoever reads the property.
            this.hardwareAdded = hardwareAdded;
            this.hardwareRemoved = hardwareRemoved;
            this.hardwareChanged = hardwareChanged;
        }

        public override string ToString()
        {
            // Printing enumerates each sequence to show its contents, so a lazy sequence is
            // evaluated during ToString.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HardwareChanges, string>>(new PrintfFormat<FSharpFunc<HardwareChanges, string>, Unit, string, string, HardwareChanges>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // F# generic hashing hashes arrays by content. Other sequences fall back to their
                // own GetHashCode unless they implement IStructuralEquatable, as F# lists do. A
                // null sequence hashes without throwing.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<DeviceDiff>>(comp, this.HardwareChanged) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<DeviceChange>>(comp, this.HardwareRemoved) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<DeviceChange>>(comp, this.HardwareAdded) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                HardwareChanges hardwareChanges = obj as HardwareChanges;
                if (hardwareChanges == null)
                    return false;
                // Fields are compared in declaration order and stop at the first mismatch. Two
                // null sequences count as equal, and null against non-null is unequal. Sequences
                // that are neither arrays nor structurally equatable are compared with their own
                // Equals, usually by reference.
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<DeviceChange>>(comp, this.HardwareAdded, hardwareChanges.HardwareAdded))
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<DeviceChange>>(comp, this.HardwareRemoved, hardwareChanges.HardwareRemoved))
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<DeviceDiff>>(comp, this.HardwareChanged, hardwareChanges.HardwareChanged);
                    else
                        return false;
                else
                    return false;
            }
            else
                return obj == null;
        }
        public bool Equals(HardwareChanges obj)
        {
            if (this != null)
            {
                // The typed path applies the same rules through equivalence-relation equality,
                // without a caller comparer.
                if (obj != null)
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<DeviceChange>>(this.HardwareAdded, obj.HardwareAdded))
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<DeviceChange>>(this.HardwareRemoved, obj.HardwareRemoved))
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<DeviceDiff>>(this.HardwareChanged, obj.HardwareChanged);
                        else
                            return false;
                    else
                        return false;
                else
                    return false;
            }
            else
                return obj == null;
        }
        public sealed override bool Equals(object obj)
        {
            // Only a HardwareChanges argument reaches the typed check. Anything else returns
            // false.
            HardwareChanges hardwareChanges = obj as HardwareChanges;
            if (hardwareChanges != null)
                return this.Equals(hardwareChanges);
            else
                return false;
        }
    }

    /// <summary>
    /// Same shape as HardwareChanges, with three sequences for added, removed and changed software
    /// entries, which also use the device record types. Because each Equals casts to its own type,
    /// a SoftwareChanges never equals a HardwareChanges even when their contents match.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class SoftwareChanges : IEquatable<SoftwareChanges>, IStructuralEquatable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<DeviceChange> softwareAdded;
        /// <summary>
        /// Entries reported as removed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<DeviceChange> softwareRemoved;
        /// <summary>
        /// Entries that changed, as new/old pairs.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<DeviceDiff> softwareChanged;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public IEnumerable<DeviceChange> SoftwareAdded { get { return this.softwareAdded; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public IEnumerable<DeviceChange> SoftwareRemoved { get { return this.softwareRemoved; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public IEnumerable<DeviceDiff> SoftwareChanged { get { return this.softwareChanged; } }

        /**Constructor */
        public SoftwareChanges(IEnumerable<DeviceChange> softwareAdded, IEnumerable<DeviceChange> softwareRemoved, IEnumerable<DeviceDiff> softwareChanged)
        {
            // Stored without copying or validation.
            this.softwareAdded = softwareAdded;
            this.softwareRemoved = softwareRemoved;
            this.softwareChanged = softwareChanged;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SoftwareChanges, string>>(new PrintfFormat<FSharpFunc<SoftwareChanges, string>, Unit, string, string, SoftwareChanges>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Hashes in the order changed, removed, added, so the same three sequences
                // assigned to different fields give a different hash.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<DeviceDiff>>(comp, this.SoftwareChanged) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<DeviceChange>>(comp, this.SoftwareRemoved) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<DeviceChange>>(comp, this.SoftwareAdded) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                SoftwareChanges softwareChanges = obj as SoftwareChanges;
                if (softwareChanges == null)
                    return false;
                // Added entries are compared first, then removed, then changed, stopping at the
                // first mismatch.
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<DeviceChange>>(comp, this.SoftwareAdded, softwareChanges.SoftwareAdded))
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<DeviceChange>>(comp, this.SoftwareRemoved, softwareChanges.SoftwareRemoved))
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<DeviceDiff>>(comp, this.SoftwareChanged, softwareChanges.SoftwareChanged);
                    else
                        return false;
                else
                    return false;
            }
            else
                return obj == null;
        }
        public bool Equals(SoftwareChanges obj)
        {
            if (this != null)
            {
                // Equivalence-relation equality with the same field order as the comparer-taking
                // overload.
                if (obj != null)
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<DeviceChange>>(this.SoftwareAdded, obj.SoftwareAdded))
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<DeviceChange>>(this.SoftwareRemoved, obj.SoftwareRemoved))
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<DeviceDiff>>(this.SoftwareChanged, obj.SoftwareChanged);
                        else
                            return false;
                    else
                        return false;
                else
                    return false;
            }
            else
                return obj == null;
        }
        public sealed override bool Equals(object obj)
        {
            // Non-matching or null arguments return false.
            SoftwareChanges softwareChangeToChecking = obj as SoftwareChanges;
            if (softwareChangeToChecking != null)
                return this.Equals(softwareChangeToChecking);
            else
                return false;
        }
    }

    /// <summary>
    /// Collects five sequences about services and startup programs: services added, removed and
    /// changed, and startup programs added and removed. Unlike the hardware and software groups,
    /// this one has no sequence of changed startup programs. The sequences follow the same F#
    /// generic equality and hashing rules as the other change groups.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PerformanceChanges : IEquatable<PerformanceChanges>, IStructuralEquatable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<ServiceChange> servicesAdded;
        /// <summary>
        /// Services reported as removed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<ServiceChange> servicesRemoved;
        /// <summary>
        /// Services reported as changed. These are single ServiceChange records, not new/old pairs.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<ServiceChange> servicesChanged;
        /// <summary>
        /// Startup programs reported as added.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<StartupChange> startupProgramsAdded;
        /// <summary>
        /// Startup programs reported as removed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<StartupChange> startupProgramsRemoved;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public IEnumerable<ServiceChange> ServicesAdded { get { return this.servicesAdded; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public IEnumerable<ServiceChange> ServicesRemoved { get { return this.servicesRemoved; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public IEnumerable<ServiceChange> ServicesChanged { get { return this.servicesChanged; } }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public IEnumerable<StartupChange> StartupProgramsAdded { get { return this.startupProgramsAdded; } }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public IEnumerable<StartupChange> StartupProgramsRemoved { get { return this.startupProgramsRemoved; } }

        /**Constructor */
        public PerformanceChanges(IEnumerable<ServiceChange> servicesAdded, IEnumerable<ServiceChange> servicesRemoved, IEnumerable<ServiceChange> servicesChanged, IEnumerable<StartupChange> startupProgramsAdded, IEnumerable<StartupChange> startupProgramsRemoved)
        {
            // All five sequences are stored as passed in. Null is accepted and treated by equality
            // as matching only another null.
            this.servicesAdded = servicesAdded;
            this.servicesRemoved = servicesRemoved;
            this.servicesChanged = servicesChanged;
            this.startupProgramsAdded = startupProgramsAdded;
            this.startupProgramsRemoved = startupProgramsRemoved;
        }

        public override string ToString()
        {
            // Printing evaluates all five sequences.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PerformanceChanges, string>>(new PrintfFormat<FSharpFunc<PerformanceChanges, string>, Unit, string, string, PerformanceChanges>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Hashing runs from the last declared field back to the first, so
                // StartupProgramsRemoved is mixed in earliest.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<StartupChange>>(comp, this.StartupProgramsRemoved) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<StartupChange>>(comp, this.StartupProgramsAdded) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<ServiceChange>>(comp, this.ServicesChanged) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<ServiceChange>>(comp, this.ServicesRemoved) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<ServiceChange>>(comp, this.ServicesAdded) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                PerformanceChanges performanceChanges = obj as PerformanceChanges;
                if (performanceChanges == null)
                    return false;
                // Checked in declaration order, from ServicesAdded to StartupProgramsRemoved. Any
                // mismatch short-circuits to false.
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<ServiceChange>>(comp, this.ServicesAdded, performanceChanges.ServicesAdded))
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<ServiceChange>>(comp, this.ServicesRemoved, performanceChanges.ServicesRemoved))
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<ServiceChange>>(comp, this.ServicesChanged, performanceChanges.ServicesChanged))
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<StartupChange>>(comp, this.StartupProgramsAdded, performanceChanges.StartupProgramsAdded))
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<StartupChange>>(comp, this.StartupProgramsRemoved, performanceChanges.StartupProgramsRemoved);
                            else
                                return false;
                        else
                            return false;
                    else
                        return false;
                else
                    return false;
            }
            else
                return obj == null;
        }
        public bool Equals(PerformanceChanges obj)
        {
            if (this != null)
            {
                // Same order through equivalence-relation equality.
                if (obj != null)
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<ServiceChange>>(this.ServicesAdded, obj.ServicesAdded))
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<ServiceChange>>(this.ServicesRemoved, obj.ServicesRemoved))
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<ServiceChange>>(this.ServicesChanged, obj.ServicesChanged))
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<StartupChange>>(this.StartupProgramsAdded, obj.StartupProgramsAdded))
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<StartupChange>>(this.StartupProgramsRemoved, obj.StartupProgramsRemoved);
                                else
                                    return false;
                            else
                                return false;
                        else
                            return false;
                    else
                        return false;
                else
                    return false;
            }
            else
                return obj == null;
        }
        public sealed override bool Equals(object obj)
        {
            // Non-PerformanceChanges arguments return false.
            PerformanceChanges performanceChanges = obj as PerformanceChanges;
            if (performanceChanges != null)
                return this.Equals(performanceChanges);
            else
                return false;
        }
    }

    /// <summary>
    /// Top-level change set combining performance, software and hardware groups. Its hash and
    /// equality call each member's own overloads directly, so all three members must be non-null,
    /// or those calls throw NullReferenceException.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class SystemChanges : IEquatable<SystemChanges>, IStructuralEquatable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal PerformanceChanges performanceChanges;
        /// <summary>
        /// Software group, the second record field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal SoftwareChanges softwareChanges;
        /// <summary>
        /// Hardware group, the third record field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal HardwareChanges hardwareChanges;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public PerformanceChanges PerformanceChanges { get { return this.performanceChanges; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public SoftwareChanges SoftwareChanges { get { return this.softwareChanges; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public HardwareChanges HardwareChanges { get { return this.hardwareChanges; } }

        /**Constructor */
        public SystemChanges(PerformanceChanges performanceChanges, SoftwareChanges softwareChanges, HardwareChanges hardwareChanges)
        {
            // The three groups are stored without checks. Null members only fail later, in hashing
            // or equality.
            this.performanceChanges = performanceChanges;
            this.softwareChanges = softwareChanges;
            this.hardwareChanges = hardwareChanges;
        }

        public override string ToString()
        {
            // The printed form nests all three groups and their sequences.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SystemChanges, string>>(new PrintfFormat<FSharpFunc<SystemChanges, string>, Unit, string, string, SystemChanges>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // The hardware group is mixed in first and performance last. Each group's
                // comparer-taking hash is used, so the supplied comparer reaches the nested
                // sequences.
                num = -1640531527 + (this.HardwareChanges.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this.SoftwareChanges.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this.PerformanceChanges.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                SystemChanges systemChanges = obj as SystemChanges;
                // Performance is compared first, then software, then hardware, each with the
                // caller's comparer. An unequal performance group skips the other two checks.
                if (systemChanges != null && this.PerformanceChanges.Equals(
                    systemChanges.PerformanceChanges, comp) &&
                    this.SoftwareChanges.Equals(systemChanges.SoftwareChanges, comp))
                    return this.HardwareChanges.Equals(systemChanges.HardwareChanges, comp);
                return false;
            }
            return obj == null;
        }
        public bool Equals(SystemChanges obj)
        {
            if (this != null)
            {
                // The typed overload uses the groups' typed Equals in the same order.
                if (obj != null && this.PerformanceChanges.Equals(obj.PerformanceChanges) &&
                    this.SoftwareChanges.Equals(obj.SoftwareChanges))
                    return this.HardwareChanges.Equals(obj.HardwareChanges);
                else
                    return false;
            }
            else
                return obj == null;
        }
        public sealed override bool Equals(object obj)
        {
            // Any other type or null returns false.
            SystemChanges systemChangeToChecking = obj as SystemChanges;
            if (systemChangeToChecking != null)
                return this.Equals(systemChangeToChecking);
            else
                return false;
        }
    }

    /// <summary>
    /// Record holding a keyed alert tip with text, title, type and extended text, all plain
    /// strings. Ordering and hashing go through the module helpers, and equality compares the same
    /// five fields ordinally, so equal tips always compare as 0 and hash alike.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class AlertTip : IEquatable<AlertTip>, IStructuralEquatable,
        IComparable<AlertTip>, IComparable, IStructuralComparable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string key;
        /// <summary>
        /// Main text, the second sort key.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string text;
        /// <summary>
        /// Title, the third sort key.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string title;
        /// <summary>
        /// Type text, the fourth sort key.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string type;
        /// <summary>
        /// Extended text, compared last and hashed first.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string extendedText;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Key { get { return this.key; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Text { get { return this.text; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Title { get { return this.title; } }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string Type { get { return this.type; } }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string ExtendedText { get { return this.extendedText; } }

        /**Constructor */
        public AlertTip(string key, string text, string title, string type, string extendedText)
        {
            // All five strings are stored without checks. Nulls are allowed, sort before non-null
            // strings and hash as 0.
            this.key = key;
            this.text = text;
            this.title = title;
            this.type = type;
            this.extendedText = extendedText;
        }

        public override string ToString()
        {
            // Prints all five fields by name.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AlertTip, string>>(new PrintfFormat<FSharpFunc<AlertTip, string>, Unit, string, string, AlertTip>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Handles the null cases here so that the helper only sees two real tips. A null argument
        /// returns 1.
        /// </summary>
        public int CompareTo(AlertTip obj)
        {
            if (this != null)
            {
                // The null passed as the unit argument is how the F# unit value is represented,
                // and the helper ignores it.
                if (obj != null)
                    return CompareAlertTipsGeneric(this, obj, null);
                else
                    return 1;
            }
            else if (obj != null)
                return -1;
            else
                return 0;
        }
        /// <summary>
        /// The direct cast throws InvalidCastException when the argument is not an AlertTip.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((AlertTip) obj);
        }
        /// <summary>
        /// The supplied comparer is never passed on. Ordering stays ordinal on all five fields
        /// whatever comparer the caller gives.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            AlertTip other = (AlertTip) obj;
            if (this != null)
            {
                if (obj != null)
                    return CompareAlertTipsOrdinal(this, other, null);
                else
                    return 1;
            }
            else if (obj != null)
                return -1;
            else
                return 0;
        }
        /// <summary>
        /// The comparer is ignored here as well, which keeps the hash consistent with the ordinal
        /// string equality used by Equals.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
                return GetAlertTipHashCode(this, null);
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                AlertTip alertTip = obj as AlertTip;
                // Fields are checked in key, text, title, type, extendedText order, ordinally and
                // case-sensitively, stopping at the first difference.
                if (alertTip != null && string.Equals(this.Key, alertTip.Key) && (string.Equals(this.Text, alertTip.Text) && (string.Equals(this.Title, alertTip.Title) && (string.Equals(this.Type, alertTip.Type)))))
                    return string.Equals(this.ExtendedText, alertTip.ExtendedText);
                return false;
            }
            return obj == null;
        }
        public bool Equals(AlertTip obj)
        {
            if (this != null)
            {
                // The typed overload performs the same five ordinal checks.
                if (obj != null && string.Equals(this.Key, obj.Key) && (string.Equals(this.Text, obj.Text) && (string.Equals(this.Title, obj.Title) && (string.Equals(this.Type, obj.Type)))))
                    return string.Equals(this.ExtendedText, obj.ExtendedText);
                else
                    return false;
            }
            else
                return obj == null;
        }
        public sealed override bool Equals(object obj)
        {
            // A null or differently typed argument returns false.
            AlertTip objTemp = obj as AlertTip;
            if (objTemp != null)
                return this.Equals(objTemp);
            else
                return false;
        }
    }

    /// <summary>
    /// Record tying an alert log entry to its key/value details and its list of alert tips.
    /// Equality and hashing are structural through F# generic rules, and no ordering is defined.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class SystemAlert : IEquatable<SystemAlert>, IStructuralEquatable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal AlertResultLog alert;
        /// <summary>
        /// Key/value pairs as System.Tuple, which compares its two strings structurally. The
        /// enclosing sequence type still decides whether elements are compared at all.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<Tuple<string, string>> alertKeyValues;
        /// <summary>
        /// Tips attached to this alert.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<AlertTip> alertTips;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public AlertResultLog Alert { get { return this.alert; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public IEnumerable<Tuple<string, string>> AlertKeyValues { get { return this.alertKeyValues; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public IEnumerable<AlertTip> AlertTips { get { return this.alertTips; } }

        /**Constructor */
        public SystemAlert(AlertResultLog alert, IEnumerable<Tuple<string, string>> alertKeyValues, IEnumerable<AlertTip> alertTips)
        {
            // All three values are stored without validation.
            this.alert = alert;
            this.alertKeyValues = alertKeyValues;
            this.alertTips = alertTips;
        }

        public override string ToString()
        {
            // Printing evaluates both sequences and prints the alert log value in full.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SystemAlert, string>>(new PrintfFormat<FSharpFunc<SystemAlert, string>, Unit, string, string, SystemAlert>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Tips are hashed first, then key/values, then the alert log, each through F#
                // generic hashing with the given comparer.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<AlertTip>>(comp, this.AlertTips) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<Tuple<string, string>>>(comp, this.AlertKeyValues) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<AlertResultLog>(comp, this.Alert) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                SystemAlert systemAlert = obj as SystemAlert;
                // The alert log is compared first, then the key/value sequence, then the tips.
                // Sequences that are neither arrays nor structurally equatable compare with their
                // own Equals.
                if (systemAlert != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<AlertResultLog>(comp, this.Alert, systemAlert.Alert) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<Tuple<string, string>>>(comp, this.AlertKeyValues, systemAlert.AlertKeyValues))
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<AlertTip>>(comp, this.AlertTips, systemAlert.AlertTips);
                else
                    return false;
            }
            else
                return obj == null;
        }
        public bool Equals(SystemAlert obj)
        {
            if (this != null)
            {
                // The same order through equivalence-relation equality.
                if (obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<AlertResultLog>(this.Alert, obj.Alert) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<Tuple<string, string>>>(this.AlertKeyValues, obj.AlertKeyValues))
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<AlertTip>>(this.AlertTips, obj.AlertTips);
                else
                    return false;
            }
            else
                return obj == null;
        }
        public sealed override bool Equals(object obj)
        {
            // Non-SystemAlert or null arguments return false.
            SystemAlert systemAlert = obj as SystemAlert;
            if (systemAlert != null)
                return this.Equals(systemAlert);
            else
                return false;
        }
    }

    /// <summary>
    /// Options record for XML diagnostic logging: an optional base filter file name, an optional
    /// sysinfo filter file name, a required output file name and a flag for internal properties. It
    /// supports equality, hashing and ordering, with every field taking part in each.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class XMLDiagLoggerFilter : IEquatable<XMLDiagLoggerFilter>, IStructuralEquatable,
        IComparable<XMLDiagLoggerFilter>, IComparable, IStructuralComparable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> fileNameBaseFilter;
        /// <summary>
        /// Optional second filter file name. None is stored as null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> fileNameSysinfoFilter;
        /// <summary>
        /// Output file name, a plain string compared ordinally.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string fileNameOutputXML;
        /// <summary>
        /// Flag ordered false before true when sorting.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool includeInternalProperties;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpOption<string> FileNameBaseFilter { get { return this.fileNameBaseFilter; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<string> FileNameSysinfoFilter { get { return this.fileNameSysinfoFilter; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string FileNameOutputXML { get { return this.fileNameOutputXML; } }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public bool IncludeInternalProperties { get { return this.includeInternalProperties; } }

        /**Constructor */
        public XMLDiagLoggerFilter(FSharpOption<string> fileNameBaseFilter, FSharpOption<string> fileNameSysinfoFilter, string fileNameOutputXML, bool includeInternalProperties)
        {
            // Values are stored as given. An empty or null output name is not rejected here.
            this.fileNameBaseFilter = fileNameBaseFilter;
            this.fileNameSysinfoFilter = fileNameSysinfoFilter;
            this.fileNameOutputXML = fileNameOutputXML;
            this.includeInternalProperties = includeInternalProperties;
        }

        public override string ToString()
        {
            // Prints each option as None or Some with its value.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<XMLDiagLoggerFilter, string>>(new PrintfFormat<FSharpFunc<XMLDiagLoggerFilter, string>, Unit, string, string, XMLDiagLoggerFilter>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by base filter, then sysinfo filter, then output name, then the flag. A null
        /// argument returns 1.
        /// </summary>
        public int CompareTo(XMLDiagLoggerFilter obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // None sorts before Some, so a filter with no base file sorts ahead of one
                    // that names a file.
                    int num1 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.FileNameBaseFilter, obj.FileNameBaseFilter);
                    if (num1 < 0)
                        return num1;
                    if (num1 > 0)
                        return num1;
                    int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.FileNameSysinfoFilter, obj.FileNameSysinfoFilter);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    // The output file name is compared ordinally, so file names differing only in
                    // case sort apart.
                    int num3 = string.CompareOrdinal(this.FileNameOutputXML, obj.FileNameOutputXML);
                    if (num3 < 0)
                        return num3;
                    if (num3 > 0)
                        return num3;
                    bool flag1 = this.IncludeInternalProperties;
                    bool flag2 = obj.IncludeInternalProperties;
                    // Booleans are mapped to 0 and 1 before comparing. For example, a false flag
                    // against a true flag returns -1, and equal flags return 0.
                    if ((flag1 ? 1 : 0) < (flag2 ? 1 : 0))
                        return -1;
                    else
                        return (flag1 ? 1 : 0) > (flag2 ? 1 : 0) ? 1 : 0;
                }
                else
                    return 1;
            }
            else if (obj != null)
                return -1;
            else
                return 0;
        }
        public int CompareTo(object obj)
        {
            // A direct cast, so a wrong type throws InvalidCastException.
            return this.CompareTo((XMLDiagLoggerFilter) obj);
        }
        public int CompareTo(object obj, IComparer comp)
        {
            // The cast precedes the null check. The supplied comparer is then used for both
            // options, while the file name stays ordinal and the flag uses the same 0/1 rule.
            XMLDiagLoggerFilter diagLoggerFilter = (XMLDiagLoggerFilter) obj;
            if (this != null)
            {
                if (obj != null)
                {
                    int num1 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.FileNameBaseFilter, diagLoggerFilter.FileNameBaseFilter);
                    if (num1 < 0)
                        return num1;
                    if (num1 > 0)
                        return num1;
                    int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.FileNameSysinfoFilter, diagLoggerFilter.FileNameSysinfoFilter);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    int num3 = string.CompareOrdinal(this.FileNameOutputXML, diagLoggerFilter.FileNameOutputXML);
                    if (num3 < 0)
                        return num3;
                    if (num3 > 0)
                        return num3;
                    bool flag1 = this.IncludeInternalProperties;
                    bool flag2 = diagLoggerFilter.IncludeInternalProperties;
                    if ((flag1 ? 1 : 0) < (flag2 ? 1 : 0))
                        return -1;
                    else
                        return (flag1 ? 1 : 0) > (flag2 ? 1 : 0) ? 1 : 0;
                }
                else
                    return 1;
            }
            else if (obj != null)
                return -1;
            else
                return 0;
        }
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // The flag is hashed first as 1 or 0, then the output name, then the two options.
                num = -1640531527 + ((this.IncludeInternalProperties ? 1 : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((this.FileNameOutputXML == null ? 0 : this.FileNameOutputXML.GetHashCode()) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.FileNameSysinfoFilter) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.FileNameBaseFilter) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                XMLDiagLoggerFilter diagLoggerFilter = obj as XMLDiagLoggerFilter;
                // The filters are compared before the file name and the flag, and the comparison
                // stops at the first mismatch. The flag is compared last with ==.
                if (diagLoggerFilter != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.FileNameBaseFilter, diagLoggerFilter.FileNameBaseFilter) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.FileNameSysinfoFilter, diagLoggerFilter.FileNameSysinfoFilter) && (string.Equals(this.FileNameOutputXML, diagLoggerFilter.FileNameOutputXML)))
                    return this.IncludeInternalProperties == diagLoggerFilter.IncludeInternalProperties;
                else
                    return false;
            }
            else
                return obj == null;
        }
        public bool Equals(XMLDiagLoggerFilter obj)
        {
            if (this != null)
            {
                // The typed overload applies equivalence-relation equality to the options.
                if (obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.FileNameBaseFilter, obj.FileNameBaseFilter) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.FileNameSysinfoFilter, obj.FileNameSysinfoFilter) && (string.Equals(this.FileNameOutputXML, obj.FileNameOutputXML)))
                    return this.IncludeInternalProperties == obj.IncludeInternalProperties;
                else
                    return false;
            }
            else
                return obj == null;
        }
        public sealed override bool Equals(object obj)
        {
            // Null or another type returns false.
            XMLDiagLoggerFilter xmlDiagLoggerFilter = obj as XMLDiagLoggerFilter;
            if (xmlDiagLoggerFilter != null)
                return this.Equals(xmlDiagLoggerFilter);
            else
                return false;
        }
    }

    /// <summary>
    /// Snapshot record with an optional device tree, a sequence of alerts and an optional long
    /// value. Equality and hashing are structural, and there is no ordering. The alert elements are
    /// compared through whatever equality their runtime types provide.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class FullSysInfo : IEquatable<FullSysInfo>, IStructuralEquatable
    {
        /**internal Members for F# */
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<DeviceAndTestRecords.Device> deviceTree;
        /// <summary>
        /// Alerts as an interface sequence. Element equality depends on the concrete types behind
        /// IAlert.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<IAlert> alerts;
        /// <summary>
        /// Optional long value. None is stored as null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<long> enumTTL;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpOption<DeviceAndTestRecords.Device> DeviceTree { get { return this.deviceTree; } }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public IEnumerable<IAlert> Alerts { get { return this.alerts; } }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpOption<long> EnumTTL { get { return this.enumTTL; } }

        /**Constructor */
        public FullSysInfo(FSharpOption<DeviceAndTestRecords.Device> deviceTree, IEnumerable<IAlert> alerts, FSharpOption<long> enumTTL)
        {
            // Stored without validation. Absent options are null and a null alert sequence is
            // accepted.
            this.deviceTree = deviceTree;
            this.alerts = alerts;
            this.enumTTL = enumTTL;
        }

        public override string ToString()
        {
            // Printing walks the device tree and the alert sequence, so large trees produce long
            // text.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FullSysInfo, string>>(new PrintfFormat<FSharpFunc<FullSysInfo, string>, Unit, string, string, FullSysInfo>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Hashes the optional long first, then the alerts, then the device tree, using F#
                // generic hashing with the supplied comparer.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<long>>(comp, this.EnumTTL) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<IAlert>>(comp, this.Alerts) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<DeviceAndTestRecords.Device>>(comp, this.DeviceTree) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
                return 0;
        }
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                FullSysInfo fullSysInfo = obj as FullSysInfo;
                // The device tree is compared first, then the alerts, then the optional long,
                // stopping at the first mismatch.
                if (fullSysInfo != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<DeviceAndTestRecords.Device>>(comp, this.DeviceTree, fullSysInfo.DeviceTree) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<IAlert>>(comp, this.Alerts, fullSysInfo.Alerts))
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<long>>(comp, this.EnumTTL, fullSysInfo.EnumTTL);
                else
                    return false;
            }
            else
                return obj == null;
        }
        public bool Equals(FullSysInfo obj)
        {
            if (this != null)
            {
                // The same order using equivalence-relation equality.
                if (obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<DeviceAndTestRecords.Device>>(this.DeviceTree, obj.DeviceTree) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IEnumerable<IAlert>>(this.Alerts, obj.Alerts))
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<long>>(this.EnumTTL, obj.EnumTTL);
                else
                    return false;
            }
            else
                return obj == null;
        }
        public sealed override bool Equals(object obj)
        {
            // Any non-FullSysInfo argument, including null, yields false.
            FullSysInfo fullSysInfo = obj as FullSysInfo;
            if (fullSysInfo != null)
                return this.Equals(fullSysInfo);
            else
                return false;
        }
    }
}
