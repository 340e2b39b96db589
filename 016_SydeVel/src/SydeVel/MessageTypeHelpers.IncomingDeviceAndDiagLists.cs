/*
 * Gives two nested command types in the validated incoming-message helpers value semantics.
 * HwDeviceCommand gets structural equality, ordering, hashing and printing over its cases.
 * HwDiagList defines the GetDiagsInfoStatus record and the HwDiagCommand union, with its case
 * constructors, case tests and tag. Every comparison or equality on HwDeviceCommand first
 * separates cases by a tag computed with type tests, and only GetSysInfo instances go on to
 * compare their two fields, item1 before item2. Hash codes are built from the same fields that
 * equality reads, and values print through the F# "%+A" formatter.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using PhobosInterface;
namespace SydeVel
{
    public static partial class MessageTypeHelpers
    {
        public static partial class Validated
        {
            public static partial class Incoming
            {
                public static partial class HwDeviceList
                {
                    public abstract partial class HwDeviceCommand : IEquatable<HwDeviceCommand>, IStructuralEquatable, IComparable<HwDeviceCommand>, IComparable, IStructuralComparable
                    {
                        /// <summary>
                        /// Formats the value with F# structured printing ("%+A"), which shows the
                        /// case name and its fields; the text is for reading and logging, not for
                        /// parsing back.
                        /// </summary>
                        public override string ToString()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HwDeviceCommand, string>>(new PrintfFormat<FSharpFunc<HwDeviceCommand, string>, Unit, string, string, HwDeviceCommand>("%+A")).Invoke(this);
                        }

                        /// <summary>
                        /// Delegates to the IComparer overload with F# GenericComparer, so the
                        /// payload is ordered by F# structural comparison rules.
                        /// </summary>
                        public int CompareTo(HwDeviceCommand obj)
                        {
                            return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
                        }

                        /// <summary>
                        /// The cast throws InvalidCastException when obj is a non-null value of
                        /// another type; a null obj passes the cast and ends as 1 in the comparer
                        /// overload, so null sorts before every instance.
                        /// </summary>
                        public int CompareTo(object obj)
                        {
                            return CompareTo((HwDeviceCommand)obj);
                        }

                        /// <summary>
                        /// Orders by case first, then by fields. For example, a GetSysInfo (tag 0)
                        /// against a _GetSysInfoStatus (tag 1) gives 0 - 1 = -1, so GetSysInfo
                        /// values sort first; two GetSysInfo values are ordered by item1 and, only
                        /// on a tie, by item2.
                        /// </summary>
                        public int CompareTo(object obj, IComparer comp)
                        {
                            HwDeviceCommand other = (HwDeviceCommand)obj;
                            // Any instance is greater than null, as the IComparable convention
                            // requires.
                            if (other == null)
                            {
                                return 1;
                            }

                            // The tag is 1 for _GetSysInfoStatus and 0 for anything else; it is
                            // worked out here by a type test rather than read from a stored field.
                            int thisTag = this is _GetSysInfoStatus ? 1 : 0;
                            int otherTag = other is _GetSysInfoStatus ? 1 : 0;
                            if (thisTag != otherTag)
                            {
                                return thisTag - otherTag;
                            }

                            GetSysInfo thisInfo = this as GetSysInfo;
                            // Both tags already match here, and a case without fields has nothing
                            // more to compare, so such values count as equal.
                            if (thisInfo == null)
                            {
                                return 0;
                            }

                            // The direct cast relies on the tag check above having placed other in
                            // the same case as this.
                            GetSysInfo otherInfo = (GetSysInfo)other;
                            int result = comp.Compare(thisInfo.item1, otherInfo.item1);
                            if (result != 0)
                            {
                                return result;
                            }

                            // With item1 tied, item2 decides; under F# option comparison None
                            // sorts before any Some, and two Some values compare their strings
                            // through comp.
                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, thisInfo.item2, otherInfo.item2);
                        }

                        /// <summary>
                        /// Folds the fields in reverse declaration order, item2 then item1, each
                        /// time adding the field hash to a shift-mix of the running value. Starting
                        /// from hash 0, step one gives -1640531527 + h2, and step two adds h1 to
                        /// that result shifted left by 6 plus shifted right by 2. Cases without
                        /// fields hash to their tag: 1 for _GetSysInfoStatus, 0 otherwise.
                        /// </summary>
                        public int GetHashCode(IEqualityComparer comp)
                        {
                            GetSysInfo getSysInfo = this as GetSysInfo;
                            if (getSysInfo != null)
                            {
                                int hash = 0;
                                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, getSysInfo.item2) + ((hash << 6) + (hash >> 2)));
                                hash = -1640531527 + (comp.GetHashCode(getSysInfo.item1) + ((hash << 6) + (hash >> 2)));
                                return hash;
                            }

                            return this is _GetSysInfoStatus ? 1 : 0;
                        }

                        /// <summary>
                        /// Hashes with F# GenericEqualityComparer; the fields are readonly, so the
                        /// hash stays fixed for the life of the instance, as hashed collections
                        /// need.
                        /// </summary>
                        public sealed override int GetHashCode()
                        {
                            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                        }

                        /// <summary>
                        /// Comparer-aware equality. Unlike CompareTo, it never throws on a foreign
                        /// type, because the as cast yields null and the result is false.
                        /// </summary>
                        public bool Equals(object obj, IEqualityComparer comp)
                        {
                            HwDeviceCommand other = obj as HwDeviceCommand;
                            if (other == null)
                            {
                                return false;
                            }

                            int thisTag = this is _GetSysInfoStatus ? 1 : 0;
                            int otherTag = other is _GetSysInfoStatus ? 1 : 0;
                            if (thisTag != otherTag)
                            {
                                return false;
                            }

                            GetSysInfo thisInfo = this as GetSysInfo;
                            if (thisInfo == null)
                            {
                                // Same tag and no fields to compare means the two values are
                                // equal.
                                return true;
                            }

                            GetSysInfo otherInfo = (GetSysInfo)other;
                            return comp.Equals(thisInfo.item1, otherInfo.item1) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, thisInfo.item2, otherInfo.item2);
                        }

                        /// <summary>
                        /// Typed equality: item1 is compared with its own Equals rather than a
                        /// supplied comparer, and item2 with F# ER equality, where two None values
                        /// are equal and two Some values compare their strings.
                        /// </summary>
                        public bool Equals(HwDeviceCommand obj)
                        {
                            if (obj == null)
                            {
                                return false;
                            }

                            int thisTag = this is _GetSysInfoStatus ? 1 : 0;
                            int otherTag = obj is _GetSysInfoStatus ? 1 : 0;
                            if (thisTag != otherTag)
                            {
                                return false;
                            }

                            GetSysInfo thisInfo = this as GetSysInfo;
                            if (thisInfo == null)
                            {
                                return true;
                            }

                            GetSysInfo otherInfo = (GetSysInfo)obj;
                            return thisInfo.item1.Equals(otherInfo.item1) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(thisInfo.item2, otherInfo.item2);
                        }

                        /// <summary>
                        /// Sealed, so subclasses keep this behaviour; null and any object that is
                        /// not a HwDeviceCommand are unequal.
                        /// </summary>
                        public sealed override bool Equals(object obj)
                        {
                            HwDeviceCommand other = obj as HwDeviceCommand;
                            return other != null && Equals(other);
                        }

                        /// <summary>
                        /// Case carrying two fields. Its constructor is internal, so values of this
                        /// case are created only within the assembly, and its readonly fields keep
                        /// each value unchanged after construction.
                        /// </summary>
                        [Serializable]
                        [SpecialName]
                        [DebuggerTypeProxy(typeof(GetSysInfoDebugView))]
                        [DebuggerDisplay("{__DebugDisplay(),nq}")]
                        public class GetSysInfo : HwDeviceCommand
                        {
                            /// <summary>
                            /// Hidden from the debugger's field list; GetSysInfoDebugView shows it
                            /// as Item1 instead.
                            /// </summary>
                            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                            internal readonly PhobosInterface.PhobosEnumerationType item1;

                            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                            internal readonly FSharpOption<string> item2;

                            [DebuggerNonUserCode]
                            internal GetSysInfo(PhobosInterface.PhobosEnumerationType item1, FSharpOption<string> item2)
                            {
                                this.item1 = item1;
                                this.item2 = item2;
                            }

                            /// <summary>
                            /// CompilationMapping marks this as field 0 of case 0; F# reflection
                            /// and printing use these marks to find the case's fields in order.
                            /// </summary>
                            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                            [DebuggerNonUserCode]
                            public PhobosInterface.PhobosEnumerationType Item1
                            {
                                [DebuggerNonUserCode]
                                get
                                {
                                    return item1;
                                }
                            }

                            [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                            [DebuggerNonUserCode]
                            public FSharpOption<string> Item2
                            {
                                [DebuggerNonUserCode]
                                get
                                {
                                    return item2;
                                }
                            }
                        }

                        /// <summary>
                        /// Case with no fields; equality, ordering and hashing treat all its
                        /// instances alike through tag 1.
                        /// </summary>
                        [Serializable]
                        [SpecialName]
                        [DebuggerTypeProxy(typeof(GetSysInfoStatusDebugView))]
                        [DebuggerDisplay("{__DebugDisplay(),nq}")]
                        internal class _GetSysInfoStatus : HwDeviceCommand
                        {
                            [DebuggerNonUserCode]
                            internal _GetSysInfoStatus()
                            {
                            }
                        }

                        /// <summary>
                        /// Debugger proxy for GetSysInfo. It shows the two internal fields as Item1
                        /// and Item2, because the fields themselves are marked never browsable.
                        /// </summary>
                        [SpecialName]
                        internal class GetSysInfoDebugView
                        {
                            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                            internal GetSysInfo _obj;

                            [DebuggerNonUserCode]
                            public GetSysInfoDebugView(GetSysInfo obj)
                            {
                                _obj = obj;
                            }

                            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                            [DebuggerNonUserCode]
                            public PhobosInterface.PhobosEnumerationType Item1
                            {
                                [DebuggerNonUserCode]
                                get
                                {
                                    return _obj.item1;
                                }
                            }

                            [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                            [DebuggerNonUserCode]
                            public FSharpOption<string> Item2
                            {
                                [DebuggerNonUserCode]
                                get
                                {
                                    return _obj.item2;
                                }
                            }
                        }

                        /// <summary>
                        /// Proxy for the field-free case; it exposes no members, so the debugger
                        /// has nothing to expand.
                        /// </summary>
                        [SpecialName]
                        internal class GetSysInfoStatusDebugView
                        {
                            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                            internal _GetSysInfoStatus _obj;

                            [DebuggerNonUserCode]
                            public GetSysInfoStatusDebugView(_GetSysInfoStatus obj)
                            {
                                _obj = obj;
                            }
                        }
                    }
                }

                [CompilationMapping(SourceConstructFlags.Module)]
                public static partial class HwDiagList
                {
                    /// <summary>
                    /// Record with one optional boolean, status, where None stands for an absent
                    /// value, kept apart from false.
                    /// </summary>
                    [Serializable]
                    [CompilationMapping(SourceConstructFlags.RecordType)]
                    public sealed class GetDiagsInfoStatus : IEquatable<GetDiagsInfoStatus>, IStructuralEquatable, IComparable<GetDiagsInfoStatus>, IComparable, IStructuralComparable
                    {
                        /// <summary>
                        /// F# represents None as null, so this field is null when no status is
                        /// present.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal FSharpOption<bool> statusValue;

                        [CompilationMapping(SourceConstructFlags.Field, 0)]
                        public FSharpOption<bool> status
                        {
                            get
                            {
                                return statusValue;
                            }
                        }

                        /// <summary>
                        /// The value is stored as given, None included, and nothing in this type
                        /// changes it afterwards.
                        /// </summary>
                        public GetDiagsInfoStatus(FSharpOption<bool> status)
                        {
                            statusValue = status;
                        }

                        public override string ToString()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GetDiagsInfoStatus, string>>(new PrintfFormat<FSharpFunc<GetDiagsInfoStatus, string>, Unit, string, string, GetDiagsInfoStatus>("%+A")).Invoke(this);
                        }

                        /// <summary>
                        /// Orders by status alone. Under F# option comparison None &lt; Some false
                        /// &lt; Some true, so for example Some true against None gives a positive
                        /// result; a null obj yields 1.
                        /// </summary>
                        public int CompareTo(GetDiagsInfoStatus obj)
                        {
                            return this != null ? (obj != null ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<bool>>(LanguagePrimitives.GenericComparer, statusValue, obj.statusValue) : 1) : (obj != null ? -1 : 0);
                        }

                        public int CompareTo(object obj)
                        {
                            return CompareTo((GetDiagsInfoStatus)obj);
                        }

                        /// <summary>
                        /// The cast throws for a non-null obj of another type; otherwise status is
                        /// compared with the supplied comparer.
                        /// </summary>
                        public int CompareTo(object obj, IComparer comp)
                        {
                            GetDiagsInfoStatus getDiagsInfoStatus = (GetDiagsInfoStatus)obj;
                            return this != null ? ((GetDiagsInfoStatus)obj != null ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<bool>>(comp, statusValue, getDiagsInfoStatus.statusValue) : 1) : ((GetDiagsInfoStatus)obj != null ? -1 : 0);
                        }

                        /// <summary>
                        /// The hash is -1640531527 plus the status hash, because the shift term
                        /// works on a zero seed and adds nothing. Two records with equal status
                        /// therefore hash alike.
                        /// </summary>
                        public int GetHashCode(IEqualityComparer comp)
                        {
                            return this != null ? -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<bool>>(comp, statusValue) + ((0 << 6) + (0 >> 2)) : 0;
                        }

                        public sealed override int GetHashCode()
                        {
                            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                        }

                        /// <summary>
                        /// Returns false for null or for any object that is not a
                        /// GetDiagsInfoStatus; otherwise it compares status through comp.
                        /// </summary>
                        public bool Equals(object obj, IEqualityComparer comp)
                        {
                            if (this != null)
                            {
                                GetDiagsInfoStatus getDiagsInfoStatus = obj as GetDiagsInfoStatus;
                                return getDiagsInfoStatus != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<bool>>(comp, statusValue, getDiagsInfoStatus.statusValue);
                            }

                            return !(obj != null);
                        }

                        /// <summary>
                        /// Uses F# ER equality, so two None values match, and so do two Some values
                        /// holding the same boolean.
                        /// </summary>
                        public bool Equals(GetDiagsInfoStatus obj)
                        {
                            return this != null ? obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<bool>>(statusValue, obj.statusValue) : !(obj != null);
                        }

                        /// <summary>
                        /// Null and any object that is not this record type are unequal.
                        /// </summary>
                        public sealed override bool Equals(object obj)
                        {
                            GetDiagsInfoStatus getDiagsInfoStatus = obj as GetDiagsInfoStatus;
                            return getDiagsInfoStatus != null && Equals(getDiagsInfoStatus);
                        }
                    }

                    [Serializable]
                    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
                    [DebuggerDisplay("{__DebugDisplay(),nq}")]
                    [CompilationMapping(SourceConstructFlags.SumType)]
                    public abstract partial class HwDiagCommand : IEquatable<HwDiagCommand>, IStructuralEquatable, IComparable<HwDiagCommand>, IComparable, IStructuralComparable
                    {
                        /// <summary>
                        /// Single shared instance for the field-free case, so GetDiagsInfo returns
                        /// the same object every time and equal values of this case are also
                        /// reference-equal.
                        /// </summary>
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal static readonly HwDiagCommand _unique_GetDiagsInfo = new _GetDiagsInfo();

                        /// <summary>
                        /// Internal constructor: code outside the assembly gets values only from
                        /// GetDiagsInfo and NewGetDiagsInfoStatus.
                        /// </summary>
                        [DebuggerNonUserCode]
                        internal HwDiagCommand()
                        {
                        }

                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public static HwDiagCommand GetDiagsInfo
                        {
                            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                            get
                            {
                                return _unique_GetDiagsInfo;
                            }
                        }

                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public bool IsGetDiagsInfo
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return this is _GetDiagsInfo;
                            }
                        }

                        /// <summary>
                        /// Wraps the record in the union's second case. Inside HwDiagCommand, the
                        /// name GetDiagsInfoStatus in the new expression refers to a HwDiagCommand
                        /// subtype, since the result is returned as HwDiagCommand, and not to the
                        /// HwDiagList record type taken as the parameter.
                        /// </summary>
                        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                        public static HwDiagCommand NewGetDiagsInfoStatus(HwDiagList.GetDiagsInfoStatus item)
                        {
                            return new GetDiagsInfoStatus(item);
                        }

                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public bool IsGetDiagsInfoStatus
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return this is GetDiagsInfoStatus;
                            }
                        }

                        /// <summary>
                        /// Tag is 1 for the GetDiagsInfoStatus case and 0 otherwise, matching the
                        /// case numbers in the CompilationMapping attributes.
                        /// </summary>
                        [DebuggerNonUserCode]
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        public int Tag
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return this is GetDiagsInfoStatus ? 1 : 0;
                            }
                        }

                        /// <summary>
                        /// Feeds the DebuggerDisplay attribute. It uses the F# format string
                        /// "%+0.8A", which adds width and precision flags to the plain "%+A" used
                        /// by ToString.
                        /// </summary>
                        [SpecialName]
                        [DebuggerNonUserCode]
                        internal object __DebugDisplay()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HwDiagCommand, string>>(new PrintfFormat<FSharpFunc<HwDiagCommand, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
                        }
                    }
                }
            }
        }
    }
}
