/*
 * Defines three closed sets of incoming message values for PC settings operations, scheduled-scan
 * checks and system-history queries, each as a sealed class marked with FSharp.Core union mapping
 * attributes. Every case is a shared static instance created once in a static field and handed out
 * by a static property, so callers pick a case rather than construct one. A case is identified by
 * an integer tag, and equality, hashing and ordering all go through that tag, not object identity.
 * ToString and the debugger view format a value with FSharp.Core's structured %A printing. The
 * classes hold no mutable state, so the shared instances can be used from any thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace SydeVel
{
    public static partial class MessageTypeHelpers
    {
        public static partial class Validated
        {
            public static partial class Incoming
            {
                /// <summary>
                /// Module container for the settings operation type; it holds no members of its own
                /// beyond the nested union class.
                /// </summary>
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
                public static class PcDrSettings
                {
                    /// <summary>
                    /// Two-case union with Get at tag 0 and Set at tag 1. Callers obtain a case
                    /// through the static Get or Set properties and branch on IsGet, IsSet or Tag.
                    /// Two values are equal exactly when their tags match, and ordering follows tag
                    /// order, so Get sorts before Set.
                    /// </summary>
                    [Serializable]
                    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
                    [DebuggerDisplay("{__DebugDisplay(),nq}")]
                    [CompilationMapping(SourceConstructFlags.SumType)]
                    public sealed class PcDrSettingsOperation : IEquatable<PcDrSettingsOperation>, IStructuralEquatable, IComparable<PcDrSettingsOperation>, IComparable, IStructuralComparable
                    {
                        /// <summary>
                        /// The only instance data. Equality, hashing and ordering all read it, so
                        /// it alone decides which case a value is.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal readonly int _tag;

                        /// <summary>
                        /// Shared instance for the Get case, built once when the class is first
                        /// used; the Get property always returns this same object.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal static readonly MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation _unique_Get = new MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation(0);

                        /// <summary>
                        /// Shared instance for the Set case with tag 1, returned by the Set
                        /// property.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal static readonly MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation _unique_Set = new MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation(1);

                        /// <summary>
                        /// Internal, so code outside this assembly can only reach the two shared
                        /// instances. Another instance made inside the assembly with the same tag
                        /// still compares equal, because equality goes by tag rather than by
                        /// reference.
                        /// </summary>
                        [DebuggerNonUserCode]
                        internal PcDrSettingsOperation(int _tag)
                        {
                            this._tag = _tag;
                        }

                        /// <summary>
                        /// Returns the shared tag-0 instance. Repeated reads give the same
                        /// reference, so both reference checks and tag checks hold.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public static MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation Get
                        {
                            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                            get
                            {
                                return _unique_Get;
                            }
                        }

                        /// <summary>
                        /// Case test by tag rather than by reference, so it also holds for any
                        /// other instance carrying tag 0.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public bool IsGet
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return Tag == 0;
                            }
                        }

                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public static MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation Set
                        {
                            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                            get
                            {
                                return _unique_Set;
                            }
                        }

                        /// <summary>
                        /// Case test for tag 1, the Set case.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public bool IsSet
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return Tag == 1;
                            }
                        }

                        /// <summary>
                        /// Exposes the case number 0 or 1 for callers that branch on the case
                        /// directly rather than through IsGet or IsSet.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public int Tag
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return _tag;
                            }
                        }

                        /// <summary>
                        /// Feeds the DebuggerDisplay attribute above, formatting this value with
                        /// the %+0.8A printf spec from FSharp.Core so the debugger shows the case
                        /// name.
                        /// </summary>
                        [SpecialName]
                        [DebuggerNonUserCode]
                        internal object __DebugDisplay()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation, string>, Unit, string, string>("%+0.8A")).Invoke(this);
                        }

                        /// <summary>
                        /// Formats through FSharp.Core structured printing with %+A, so the result
                        /// is the case name rather than the type name.
                        /// </summary>
                        public override string ToString()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation, string>, Unit, string, string, MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation>("%+A")).Invoke(this);
                        }

                        /// <summary>
                        /// Orders by tag. A reference match returns 0 at once; a null argument
                        /// returns 1, so any value sorts after null. Otherwise the result is the
                        /// tag difference, for example Set (1) compared to Get (0) gives 1 - 0 = 1.
                        /// With tags only 0 or 1 the subtraction cannot overflow.
                        /// </summary>
                        public int CompareTo(MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation obj)
                        {
                            return this == obj ? 0 : (object.ReferenceEquals(obj, null) ? 1 : _tag - obj._tag);
                        }

                        /// <summary>
                        /// Casts the argument, so a non-null object of another type throws
                        /// InvalidCastException, while null passes through the cast and yields 1.
                        /// </summary>
                        public int CompareTo(object obj)
                        {
                            return CompareTo((MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation)obj);
                        }

                        /// <summary>
                        /// The comparer argument is not used; the result matches the typed
                        /// CompareTo. The cast runs before the reference checks, so a wrong type
                        /// throws even when it would otherwise reach the null branch.
                        /// </summary>
                        public int CompareTo(object obj, IComparer comp)
                        {
                            MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation x = (MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation)obj;
                            return object.ReferenceEquals(this, obj) ? 0 : (object.ReferenceEquals(obj, null) ? 1 : _tag - x._tag);
                        }

                        /// <summary>
                        /// Hashes to the tag, so Get hashes to 0 and Set to 1; this agrees with
                        /// tag-based equality, so equal values always share a hash.
                        /// </summary>
                        public int GetHashCode(IEqualityComparer comp)
                        {
                            return _tag;
                        }

                        /// <summary>
                        /// Delegates to the structural overload, which ignores its comparer, so the
                        /// hash is the tag either way.
                        /// </summary>
                        public override int GetHashCode()
                        {
                            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                        }

                        /// <summary>
                        /// Structural equality ignores the comparer and compares tags. A null
                        /// argument or one of another type gives false instead of throwing.
                        /// </summary>
                        public bool Equals(object obj, IEqualityComparer comp)
                        {
                            MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation x = obj as MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation;
                            if (x != null)
                            {
                                return _tag == x._tag;
                            }
                            return false;
                        }

                        /// <summary>
                        /// Reference match short-circuits to true; otherwise null gives false and
                        /// two non-null values are equal when their tags match.
                        /// </summary>
                        public bool Equals(PcDrSettingsOperation obj)
                        {
                            return this == obj || (!object.ReferenceEquals(obj, null) && _tag == obj._tag);
                        }

                        /// <summary>
                        /// Uses a safe "as" cast, so null or a foreign type returns false before
                        /// the typed Equals runs.
                        /// </summary>
                        public override bool Equals(object obj)
                        {
                            MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation x = obj as MessageTypeHelpers.Validated.Incoming.PcDrSettings.PcDrSettingsOperation;
                            if (x != null)
                            {
                                return Equals(x);
                            }
                            return false;
                        }
                    }
                }

                /// <summary>
                /// Module container for the single-case scheduled-scan check type.
                /// </summary>
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
                public static class ScheduledScan
                {
                    /// <summary>
                    /// Single-case union with no data: every non-null Check equals every other, has
                    /// hash 0 and compares as 0, so all instances behave as one value reachable
                    /// through Instance.
                    /// </summary>
                    [Serializable]
                    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
                    [DebuggerDisplay("{__DebugDisplay(),nq}")]
                    [CompilationMapping(SourceConstructFlags.SumType)]
                    public sealed class Check : IEquatable<Check>, IStructuralEquatable, IComparable<Check>, IComparable, IStructuralComparable
                    {
                        /// <summary>
                        /// The one shared Check value, created when the class is first used and
                        /// returned by Instance.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal static readonly MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check _unique_Check = new MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check();

                        /// <summary>
                        /// Takes no tag because there is only one case; internal, so outside code
                        /// must use Instance.
                        /// </summary>
                        [DebuggerNonUserCode]
                        internal Check()
                        {
                        }

                        /// <summary>
                        /// Returns the shared singleton; this is the only public way to obtain a
                        /// Check.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public static MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check Instance
                        {
                            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                            get
                            {
                                return _unique_Check;
                            }
                        }

                        /// <summary>
                        /// Always 0, as the type has only one case and stores no tag field.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public int Tag
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return 0;
                            }
                        }

                        /// <summary>
                        /// Supplies the text shown by the DebuggerDisplay attribute, using the
                        /// %+0.8A printf spec.
                        /// </summary>
                        [SpecialName]
                        [DebuggerNonUserCode]
                        internal object __DebugDisplay()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check, string>, Unit, string, string>("%+0.8A")).Invoke(this);
                        }

                        /// <summary>
                        /// Structured %+A formatting, which prints the case name.
                        /// </summary>
                        public override string ToString()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check, string>, Unit, string, string, MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check>("%+A")).Invoke(this);
                        }

                        /// <summary>
                        /// With only one case, any non-null argument compares equal (0) and null
                        /// sorts before this value (result 1).
                        /// </summary>
                        public int CompareTo(MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check obj)
                        {
                            return object.ReferenceEquals(obj, null) ? 1 : 0;
                        }

                        /// <summary>
                        /// The cast throws InvalidCastException for a non-null object of another
                        /// type; null passes the cast and gives 1.
                        /// </summary>
                        public int CompareTo(object obj)
                        {
                            return CompareTo((MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check)obj);
                        }

                        /// <summary>
                        /// Same rule as the typed overload with the comparer unused; the null test
                        /// is done on the already-cast value.
                        /// </summary>
                        public int CompareTo(object obj, IComparer comp)
                        {
                            MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check x = (MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check)obj;
                            return object.ReferenceEquals(x, null) ? 1 : 0;
                        }

                        /// <summary>
                        /// Constant hash 0, consistent with every non-null Check being equal.
                        /// </summary>
                        public int GetHashCode(IEqualityComparer comp)
                        {
                            return 0;
                        }

                        public override int GetHashCode()
                        {
                            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                        }

                        /// <summary>
                        /// A type test alone decides equality, since there is no data to compare;
                        /// null fails the test and gives false.
                        /// </summary>
                        public bool Equals(object obj, IEqualityComparer comp)
                        {
                            return obj is MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check;
                        }

                        /// <summary>
                        /// Any non-null Check is equal to this one, whichever instance it is.
                        /// </summary>
                        public bool Equals(Check obj)
                        {
                            return !object.ReferenceEquals(obj, null);
                        }

                        /// <summary>
                        /// Safe cast first, so null or another type returns false without reaching
                        /// the typed Equals.
                        /// </summary>
                        public override bool Equals(object obj)
                        {
                            MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check x = obj as MessageTypeHelpers.Validated.Incoming.ScheduledScan.Check;
                            if (x != null)
                            {
                                return Equals(x);
                            }
                            return false;
                        }
                    }
                }

                /// <summary>
                /// Module container for the system-history query union.
                /// </summary>
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
                public static class SystemHistory
                {
                    /// <summary>
                    /// Four-case union for history queries: GetHardwareScans (tag 0),
                    /// HardwareScansDetails (1), GetSystemChanges (2) and GetAppCrash (3). Each
                    /// case is a shared instance, and equality, hashing and ordering go by tag, so
                    /// sorted queries follow that tag order.
                    /// </summary>
                    [Serializable]
                    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
                    [DebuggerDisplay("{__DebugDisplay(),nq}")]
                    [CompilationMapping(SourceConstructFlags.SumType)]
                    public sealed class SystemHistoryQuery : IEquatable<SystemHistoryQuery>, IStructuralEquatable, IComparable<SystemHistoryQuery>, IComparable, IStructuralComparable
                    {
                        /// <summary>
                        /// Sole instance field; its value 0 to 3 fixes the case and drives every
                        /// comparison below.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal readonly int _tag;

                        /// <summary>
                        /// Shared instance for tag 0; the matching static property returns this
                        /// same object each time.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal static readonly MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery _unique_GetHardwareScans = new MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery(0);

                        /// <summary>
                        /// Shared instance for tag 1.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal static readonly MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery _unique_HardwareScansDetails = new MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery(1);

                        /// <summary>
                        /// Shared instance for tag 2.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal static readonly MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery _unique_GetSystemChanges = new MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery(2);

                        /// <summary>
                        /// Shared instance for tag 3, the last case and the highest in sort order.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal static readonly MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery _unique_GetAppCrash = new MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery(3);

                        /// <summary>
                        /// Internal constructor storing the tag; public callers only reach the four
                        /// shared instances through the static properties.
                        /// </summary>
                        [DebuggerNonUserCode]
                        internal SystemHistoryQuery(int _tag)
                        {
                            this._tag = _tag;
                        }

                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public static MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery GetHardwareScans
                        {
                            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                            get
                            {
                                return _unique_GetHardwareScans;
                            }
                        }

                        /// <summary>
                        /// Tag test, so it is true for any instance with tag 0, not only the shared
                        /// one.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public bool IsGetHardwareScans
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return Tag == 0;
                            }
                        }

                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public static MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery HardwareScansDetails
                        {
                            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                            get
                            {
                                return _unique_HardwareScansDetails;
                            }
                        }

                        /// <summary>
                        /// Tag test for case 1.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public bool IsHardwareScansDetails
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return Tag == 1;
                            }
                        }

                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public static MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery GetSystemChanges
                        {
                            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
                            get
                            {
                                return _unique_GetSystemChanges;
                            }
                        }

                        /// <summary>
                        /// Tag test for case 2.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public bool IsGetSystemChanges
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return Tag == 2;
                            }
                        }

                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public static MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery GetAppCrash
                        {
                            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
                            get
                            {
                                return _unique_GetAppCrash;
                            }
                        }

                        /// <summary>
                        /// Tag test for case 3.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public bool IsGetAppCrash
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return Tag == 3;
                            }
                        }

                        /// <summary>
                        /// Case number 0 to 3, for callers that switch on the case instead of
                        /// chaining the Is properties.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public int Tag
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return _tag;
                            }
                        }

                        /// <summary>
                        /// Backs the DebuggerDisplay attribute with the %+0.8A printf spec.
                        /// </summary>
                        [SpecialName]
                        [DebuggerNonUserCode]
                        internal object __DebugDisplay()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery, string>, Unit, string, string>("%+0.8A")).Invoke(this);
                        }

                        /// <summary>
                        /// Prints the case name through FSharp.Core structured formatting.
                        /// </summary>
                        public override string ToString()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery, string>, Unit, string, string, MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery>("%+A")).Invoke(this);
                        }

                        /// <summary>
                        /// Same scheme as the settings operation: a reference match gives 0 and
                        /// null gives 1; otherwise the tag difference is returned. For example,
                        /// GetSystemChanges (2) compared with GetHardwareScans (0) gives 2, and
                        /// GetHardwareScans against GetAppCrash gives 0 - 3 = -3. Tags stay within
                        /// 0 to 3, so the difference cannot overflow.
                        /// </summary>
                        public int CompareTo(MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery obj)
                        {
                            return this == obj ? 0 : (object.ReferenceEquals(obj, null) ? 1 : _tag - obj._tag);
                        }

                        /// <summary>
                        /// The cast throws for a non-null argument of another type; null gives 1.
                        /// </summary>
                        public int CompareTo(object obj)
                        {
                            return CompareTo((MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery)obj);
                        }

                        /// <summary>
                        /// Comparer unused; the cast comes first, so a foreign type throws before
                        /// the reference checks run.
                        /// </summary>
                        public int CompareTo(object obj, IComparer comp)
                        {
                            MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery x = (MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery)obj;
                            return object.ReferenceEquals(this, obj) ? 0 : (object.ReferenceEquals(obj, null) ? 1 : _tag - x._tag);
                        }

                        /// <summary>
                        /// The hash is the tag, 0 to 3, matching tag-based equality.
                        /// </summary>
                        public int GetHashCode(IEqualityComparer comp)
                        {
                            return _tag;
                        }

                        public override int GetHashCode()
                        {
                            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                        }

                        /// <summary>
                        /// Compares tags and ignores the comparer; null or another type gives
                        /// false.
                        /// </summary>
                        public bool Equals(object obj, IEqualityComparer comp)
                        {
                            MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery x = obj as MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery;
                            if (x != null)
                            {
                                return _tag == x._tag;
                            }
                            return false;
                        }

                        /// <summary>
                        /// Reference match returns true at once; otherwise a non-null argument with
                        /// the same tag is equal.
                        /// </summary>
                        public bool Equals(SystemHistoryQuery obj)
                        {
                            return this == obj || (!object.ReferenceEquals(obj, null) && _tag == obj._tag);
                        }

                        /// <summary>
                        /// The safe cast turns null or a foreign type into false before the typed
                        /// Equals is called.
                        /// </summary>
                        public override bool Equals(object obj)
                        {
                            MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery x = obj as MessageTypeHelpers.Validated.Incoming.SystemHistory.SystemHistoryQuery;
                            if (x != null)
                            {
                                return Equals(x);
                            }
                            return false;
                        }
                    }
                }
            }
        }
    }
}
