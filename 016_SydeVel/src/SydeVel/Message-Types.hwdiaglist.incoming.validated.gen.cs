/*
 * Gives a command type with a data-free case and a GetDiagsInfoStatus case its structural
 * equality, ordering, hashing and text form, and supplies field-by-field ordering, equality and
 * hash helpers for the Init.Settings record. The command methods reduce each operand to a tag, 1
 * for GetDiagsInfoStatus and 0 otherwise. They separate or order by that tag first and consult the
 * wrapped payload only when both tags match. The Settings helpers work as chains:
 * CompareAllSettings hands a tie to CompareTrailingSettings, which hands a tie to
 * CompareLeadingSettings, and the WithComparer and equality helpers chain the same way. None of
 * the methods keeps state between calls; each reads only its arguments and their fields.
 */
namespace SydeVel
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Diagnostics;
    using System.Collections;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;

    public static partial class MessageTypeHelpers
    {
        public static partial class Validated
        {
            public static partial class Incoming
            {
                public static partial class HwDiagList
                {
                    public abstract partial class HwDiagCommand : IEquatable<MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand>, IStructuralEquatable, IComparable<MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand>, IComparable, IStructuralComparable
                    {
                        /// <summary>
                        /// Renders the value with the F# %+A structured formatter, so the text
                        /// comes from the value's case and any wrapped payload rather than from a
                        /// hand-written format. The format object is built and invoked again on
                        /// every call.
                        /// </summary>
                        public override string ToString()
                        {
                            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand, string>>(new PrintfFormat<FSharpFunc<MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand, string>, Unit, string, string, MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand>("%+A")).Invoke(this);
                        }

                        /// <summary>
                        /// Orders by null first, then by case tag, then by payload. Both null gives
                        /// 0, a null receiver against a non-null argument gives -1, and a non-null
                        /// receiver against null gives 1. The data-free case therefore sorts before
                        /// GetDiagsInfoStatus, and two GetDiagsInfoStatus values sort by their
                        /// payloads.
                        /// </summary>
                        public int CompareTo(MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand obj)
                        {
                            bool flag;
                            if (this != null)
                            {
                                if (obj != null)
                                {
                                    // Tag for the receiver: 1 when it is GetDiagsInfoStatus, 0 for
                                    // any other case. The same test is repeated for the argument
                                    // below so both sides are reduced to comparable integers.
                                    int objTag;
                                    MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand objTemp = this;
                                    if (objTemp != null)
                                    {
                                        flag = objTemp is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus;
                                    }
                                    else
                                    {
                                        flag = false;
                                    }
                                    if (flag)
                                    {
                                        objTag = 1;
                                    }
                                    else
                                    {
                                        objTag = 0;
                                    }
                                    int targetTag;
                                    MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand targetTemp = obj;
                                    if (targetTemp != null)
                                    {
                                        flag = targetTemp is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus;
                                    }
                                    else
                                    {
                                        flag = false;
                                    }
                                    if (flag)
                                    {
                                        targetTag = 1;
                                    }
                                    else
                                    {
                                        targetTag = 0;
                                    }
                                    // Matching tags mean both sides are the same case, so only
                                    // then is there any data worth comparing; the data-free case
                                    // has none.
                                    if (objTag == targetTag)
                                    {
                                        if (this is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)
                                        {
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus objTemp2 = (MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)this;
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus targetTemp2 = (MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)obj;
                                            // This overload has no comparer parameter, so the
                                            // payload is compared with the F# generic comparer.
                                            // The IComparer overload further down uses the
                                            // caller's comparer instead.
                                            IComparer comp = LanguagePrimitives.GenericComparer;
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.GetDiagsInfoStatus item = objTemp2.item;
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.GetDiagsInfoStatus item2 = targetTemp2.item;
                                            return item.CompareTo(item2, comp);
                                        }
                                        else
                                        {
                                            // Two data-free values have nothing further to compare
                                            // and rank equal.
                                            return 0;
                                        }
                                    }
                                    else
                                    {
                                        // Different tags decide the order by subtraction.
                                        // GetDiagsInfoStatus (tag 1) against the data-free case
                                        // (tag 0) gives 1 - 0 = 1, and the reverse gives 0 - 1 =
                                        // -1, so the result never exceeds one in size here.
                                        return objTag - targetTag;
                                    }
                                }
                                else
                                {
                                    // Any non-null value ranks after a null argument.
                                    return 1;
                                }
                            }
                            else
                            {
                                // Null receiver: it ranks below a non-null argument (-1) and equal
                                // to a null one (0).
                                if (obj != null)
                                {
                                    return -1;
                                }
                                else
                                {
                                    return 0;
                                }
                            }
                        }

                        /// <summary>
                        /// Non-generic IComparable entry point that casts and defers to the typed
                        /// overload. A null obj casts cleanly and ranks below this value. An object
                        /// of any other type makes the cast throw InvalidCastException.
                        /// </summary>
                        public int CompareTo(object obj)
                        {
                            return this.CompareTo((MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand)obj);
                        }

                        /// <summary>
                        /// IStructuralComparable entry point. It follows the same null, tag and
                        /// payload order as the typed overload, but the payload comparison receives
                        /// comp, so a comparer supplied from an enclosing structure reaches the
                        /// nested data.
                        /// </summary>
                        public int CompareTo(object obj, IComparer comp)
                        {
                            // The cast runs before any null check, so an argument that is not an
                            // HwDiagCommand throws InvalidCastException instead of producing an
                            // ordering.
                            MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand targetTemp = (MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand)obj;
                            bool flag;
                            if (this != null)
                            {
                                if ((MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand)obj != null)
                                {
                                    int objTag;
                                    MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand objTemp = this;
                                    if (objTemp != null)
                                    {
                                        flag = objTemp is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus;
                                    }
                                    else
                                    {
                                        flag = false;
                                    }
                                    if (flag)
                                    {
                                        objTag = 1;
                                    }
                                    else
                                    {
                                        objTag = 0;
                                    }
                                    int targetTag;
                                    MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand targetTemp2 = targetTemp;
                                    if (targetTemp2 != null)
                                    {
                                        flag = targetTemp2 is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus;
                                    }
                                    else
                                    {
                                        flag = false;
                                    }
                                    if (flag)
                                    {
                                        targetTag = 1;
                                    }
                                    else
                                    {
                                        targetTag = 0;
                                    }
                                    // Same tag means same case; the tag subtraction in the else
                                    // branch orders the data-free case first, as in the typed
                                    // overload.
                                    if (objTag == targetTag)
                                    {
                                        if (this is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)
                                        {
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus objTemp2 = (MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)this;
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus targetTemp3 = (MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)targetTemp;
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.GetDiagsInfoStatus item = objTemp2.item;
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.GetDiagsInfoStatus item2 = targetTemp3.item;
                                            // Passing comp on keeps the caller's comparer for the
                                            // payload rather than falling back to the generic one.
                                            return item.CompareTo(item2, comp);
                                        }
                                        else
                                        {
                                            return 0;
                                        }
                                    }
                                    else
                                    {
                                        return objTag - targetTag;
                                    }
                                }
                                else
                                {
                                    return 1;
                                }
                            }
                            else
                            {
                                if ((MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand)obj != null)
                                {
                                    return -1;
                                }
                                else
                                {
                                    return 0;
                                }
                            }
                        }

                        /// <summary>
                        /// Hash that agrees with the tag-based equality. Every data-free value
                        /// hashes to 0, and GetDiagsInfoStatus combines its payload hash, taken
                        /// with comp, with its tag. Values that Equals treats as equal therefore
                        /// share a hash as long as the payload's hash agrees with the payload's
                        /// equality.
                        /// </summary>
                        public int GetHashCode(IEqualityComparer comp)
                        {
                            if (this != null)
                            {
                                int num = 0;
                                if (this is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)
                                {
                                    MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus objTemp = (MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)this;
                                    // The tag for GetDiagsInfoStatus is 1, and it feeds the mixing
                                    // term below.
                                    num = 1;
                                    // With num = 1 the term (num << 6) + (num >> 2) is 64 + 0, so
                                    // the result is -1640531527 + payloadHash + 64. For a payload
                                    // hash of 0 that is -1640531463. The addition is plain int
                                    // arithmetic and wraps under C#'s default unchecked context.
                                    return (-1640531527 + objTemp.item.GetHashCode(comp)) + ((num << 6) + (num >> 2));
                                }
                                else
                                {
                                    // Reaching this branch means the receiver is not
                                    // GetDiagsInfoStatus, so the test below yields 0. This is why
                                    // every data-free value gets the same hash.
                                    MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand objTemp2 = this;
                                    if (objTemp2 != null)
                                    {
                                        return objTemp2 is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus ? 1 : 0;
                                    }
                                    else
                                    {
                                        return 0;
                                    }
                                }
                            }
                            else
                            {
                                return 0;
                            }
                        }

                        /// <summary>
                        /// Sealed, so derived cases cannot replace it. It uses the F# generic
                        /// equality comparer, which matches the default used by the structural
                        /// overload's callers.
                        /// </summary>
                        public sealed override int GetHashCode()
                        {
                            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                        }

                        /// <summary>
                        /// IStructuralEquatable equality. A null or foreign-typed obj is unequal,
                        /// and different tags are unequal. Two data-free values are equal, and two
                        /// GetDiagsInfoStatus values are equal when their payloads are equal under
                        /// comp.
                        /// </summary>
                        public bool Equals(object obj, IEqualityComparer comp)
                        {
                            if (this != null)
                            {
                                // The as operator yields null for a foreign type instead of
                                // throwing, so mismatched types compare unequal rather than fail.
                                MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand targetTemp = obj as MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand;
                                if (targetTemp != null)
                                {
                                    int objTag;
                                    MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand objTemp = this;
                                    bool flag;
                                    if (objTemp != null)
                                    {
                                        flag = objTemp is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus;
                                    }
                                    else
                                    {
                                        flag = false;
                                    }
                                    if (flag)
                                    {
                                        objTag = 1;
                                    }
                                    else
                                    {
                                        objTag = 0;
                                    }
                                    int targetTag;
                                    MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand targetTemp2 = targetTemp;
                                    if (targetTemp2 != null)
                                    {
                                        flag = targetTemp2 is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus;
                                    }
                                    else
                                    {
                                        flag = false;
                                    }
                                    if (flag)
                                    {
                                        targetTag = 1;
                                    }
                                    else
                                    {
                                        targetTag = 0;
                                    }
                                    // Equal tags settle equality for the data-free case; only
                                    // GetDiagsInfoStatus needs its payload checked.
                                    if (objTag == targetTag)
                                    {
                                        if (this is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)
                                        {
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus objTemp2 = (MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)this;
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus targetTemp3 = (MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)targetTemp;
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.GetDiagsInfoStatus item = objTemp2.item;
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.GetDiagsInfoStatus item2 = targetTemp3.item;
                                            // The caller's comparer is passed down so nested
                                            // payload fields use the same equality rules.
                                            return item.Equals(item2, comp);
                                        }
                                        else
                                        {
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // A null receiver is equal only to a null argument.
                                return !(obj != null);
                            }
                        }

                        /// <summary>
                        /// Typed equality with the same null, tag and payload rules as the comparer
                        /// overload, without a comparer argument.
                        /// </summary>
                        public bool Equals(MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand obj)
                        {
                            if (this != null)
                            {
                                if (obj != null)
                                {
                                    int objTag;
                                    MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand objTemp = this;
                                    bool flag;
                                    if (objTemp != null)
                                    {
                                        flag = objTemp is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus;
                                    }
                                    else
                                    {
                                        flag = false;
                                    }
                                    if (flag)
                                    {
                                        objTag = 1;
                                    }
                                    else
                                    {
                                        objTag = 0;
                                    }
                                    int targetTag;
                                    MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand targetTemp = obj;
                                    if (targetTemp != null)
                                    {
                                        flag = targetTemp is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus;
                                    }
                                    else
                                    {
                                        flag = false;
                                    }
                                    if (flag)
                                    {
                                        targetTag = 1;
                                    }
                                    else
                                    {
                                        targetTag = 0;
                                    }
                                    if (objTag == targetTag)
                                    {
                                        if (this is MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)
                                        {
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus objTemp2 = (MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)this;
                                            MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus targetTemp2 = (MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus)obj;
                                            // Uses the payload's own typed Equals with no
                                            // comparer, unlike the comparer overload, which passes
                                            // comp through.
                                            return objTemp2.item.Equals(targetTemp2.item);
                                        }
                                        else
                                        {
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // A null receiver equals only a null argument.
                                return !(obj != null);
                            }
                        }

                        /// <summary>
                        /// Sealed override for object equality. It filters to HwDiagCommand with as
                        /// and defers to the typed Equals, so null and objects of other types
                        /// always give false.
                        /// </summary>
                        public sealed override bool Equals(object obj)
                        {
                            MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand targetTemp = obj as MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand;
                            if (targetTemp != null)
                            {
                                return this.Equals(targetTemp);
                            }
                            else
                            {
                                return false;
                            }
                        }

                        /// <summary>
                        /// The data-free case. Its constructor is internal, so it cannot be built
                        /// outside the assembly. All its instances compare equal, hash to 0 and
                        /// sort before GetDiagsInfoStatus.
                        /// </summary>
                        [Serializable]
                        [CompilerGenerated]
                        [DebuggerTypeProxy(typeof(GetDiagsInfoDebugView))]
                        [DebuggerDisplay("{__DebugDisplay(),nq}")]
                        internal class _GetDiagsInfo : MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand
                        {
                            [DebuggerNonUserCode]
                            internal _GetDiagsInfo()
                            {
                            }
                        }

                        /// <summary>
                        /// The case that carries one GetDiagsInfoStatus payload. The command's
                        /// equality, ordering and hashing reach through to that payload whenever
                        /// both operands are this case.
                        /// </summary>
                        [Serializable]
                        [CompilerGenerated]
                        [DebuggerTypeProxy(typeof(GetDiagsInfoStatusDebugView))]
                        [DebuggerDisplay("{__DebugDisplay(),nq}")]
                        public class GetDiagsInfoStatus : MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand
                        {
                            /// <summary>
                            /// Read directly by the command's comparison, equality and hash
                            /// methods. Being readonly, it cannot change after construction, so a
                            /// value's hash stays stable while it sits in a hashed collection. It
                            /// is hidden from the debugger, which shows Item through the debug view
                            /// instead.
                            /// </summary>
                            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                            internal readonly MessageTypeHelpers.Validated.Incoming.HwDiagList.GetDiagsInfoStatus item;

                            /// <summary>
                            /// Internal, so code outside the assembly cannot create this case
                            /// directly. The payload is stored exactly as passed.
                            /// </summary>
                            [DebuggerNonUserCode]
                            internal GetDiagsInfoStatus(MessageTypeHelpers.Validated.Incoming.HwDiagList.GetDiagsInfoStatus item)
                            {
                                this.item = item;
                            }

                            /// <summary>
                            /// Public read-only access to the stored payload; it returns the same
                            /// reference the union's methods compare and hash.
                            /// </summary>
                            [DebuggerNonUserCode]
                            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                            public MessageTypeHelpers.Validated.Incoming.HwDiagList.GetDiagsInfoStatus Item
                            {
                                [DebuggerNonUserCode]
                                get
                                {
                                    return this.item;
                                }
                            }
                        }

                        /// <summary>
                        /// Debugger proxy for the data-free case. It holds the instance in a field
                        /// hidden from the debugger and exposes no members, so the case shows no
                        /// children when inspected.
                        /// </summary>
                        [CompilerGenerated]
                        internal class GetDiagsInfoDebugView
                        {
                            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                            internal MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand._GetDiagsInfo _obj;

                            [DebuggerNonUserCode]
                            public GetDiagsInfoDebugView(MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand._GetDiagsInfo obj)
                            {
                                this._obj = obj;
                            }
                        }

                        /// <summary>
                        /// Debugger proxy for GetDiagsInfoStatus. It exposes only Item, read
                        /// straight from the wrapped instance's field, so the debugger shows the
                        /// payload and nothing else.
                        /// </summary>
                        [CompilerGenerated]
                        internal class GetDiagsInfoStatusDebugView
                        {
                            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                            internal MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus _obj;

                            [DebuggerNonUserCode]
                            public GetDiagsInfoStatusDebugView(MessageTypeHelpers.Validated.Incoming.HwDiagList.HwDiagCommand.GetDiagsInfoStatus obj)
                            {
                                this._obj = obj;
                            }

                            [DebuggerNonUserCode]
                            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                            public MessageTypeHelpers.Validated.Incoming.HwDiagList.GetDiagsInfoStatus Item
                            {
                                [DebuggerNonUserCode]
                                get
                                {
                                    return this._obj.item;
                                }
                            }
                        }
                    }
                }

                [CompilationMapping(SourceConstructFlags.Module)]
                public static partial class Init
                {
                    /// <summary>
                    /// Final stage of the CompareAllSettings chain. It orders two Settings by
                    /// notificationMedium, notificationHigh, entitlement and dailySyncTime,
                    /// returning the first non-zero result, and fetches the F# generic comparer for
                    /// each field. The Unit argument is never read, and callers pass null for it.
                    /// </summary>
                    internal static int CompareLeadingSettings(MessageTypeHelpers.Validated.Incoming.Init.Settings _this, MessageTypeHelpers.Validated.Incoming.Init.Settings obj, Unit unitVar)
                    {
                        IComparer comp = LanguagePrimitives.GenericComparer;
                        JsonHelper.JsonSetting<bool> item = _this.notificationMedium;
                        JsonHelper.JsonSetting<bool> item2 = obj.notificationMedium;
                        int num = item.CompareTo(item2, comp);
                        // The < 0 and > 0 branches both return num unchanged; only a tie (0) falls
                        // through to the next field. The same pattern repeats for every field in
                        // these helpers.
                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }
                        else
                        {
                            comp = LanguagePrimitives.GenericComparer;
                            item = _this.notificationHigh;
                            item2 = obj.notificationHigh;
                            int num2 = item.CompareTo(item2, comp);
                            if (num2 < 0)
                            {
                                return num2;
                            }
                            else if (num2 > 0)
                            {
                                return num2;
                            }
                            else
                            {
                                comp = LanguagePrimitives.GenericComparer;
                                JsonHelper.JsonSetting<string> item4 = _this.entitlement;
                                JsonHelper.JsonSetting<string> item5 = obj.entitlement;
                                // entitlement is a string setting, so this step compares the
                                // JsonSetting<string> values rather than the bool ones above.
                                int num3 = item4.CompareTo(item5, comp);
                                if (num3 < 0)
                                {
                                    return num3;
                                }
                                else if (num3 > 0)
                                {
                                    return num3;
                                }
                                else
                                {
                                    comp = LanguagePrimitives.GenericComparer;
                                    item4 = _this.dailySyncTime;
                                    item5 = obj.dailySyncTime;
                                    // dailySyncTime is the last tiebreak of the whole chain, so
                                    // its result is returned as is, zero included. Zero here means
                                    // all twelve compared fields tie.
                                    return item4.CompareTo(item5, comp);
                                }
                            }
                        }
                    }

                    /// <summary>
                    /// Middle stage of the ordering chain. It compares proxyPassword, upload,
                    /// download and notificationLow in that order with the generic comparer. When
                    /// all four tie it hands off to CompareLeadingSettings, so its result covers
                    /// eight fields.
                    /// </summary>
                    internal static int CompareTrailingSettings(MessageTypeHelpers.Validated.Incoming.Init.Settings _this, MessageTypeHelpers.Validated.Incoming.Init.Settings obj, Unit unitVar)
                    {
                        IComparer comp = LanguagePrimitives.GenericComparer;
                        JsonHelper.JsonSetting<string> item = _this.proxyPassword;
                        JsonHelper.JsonSetting<string> item2 = obj.proxyPassword;
                        int num = item.CompareTo(item2, comp);
                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }
                        else
                        {
                            comp = LanguagePrimitives.GenericComparer;
                            JsonHelper.JsonSetting<bool> item3 = _this.upload;
                            JsonHelper.JsonSetting<bool> item4 = obj.upload;
                            int num2 = item3.CompareTo(item4, comp);
                            if (num2 < 0)
                            {
                                return num2;
                            }
                            else if (num2 > 0)
                            {
                                return num2;
                            }
                            else
                            {
                                comp = LanguagePrimitives.GenericComparer;
                                item3 = _this.download;
                                item4 = obj.download;
                                int num3 = item3.CompareTo(item4, comp);
                                if (num3 < 0)
                                {
                                    return num3;
                                }
                                else if (num3 > 0)
                                {
                                    return num3;
                                }
                                else
                                {
                                    comp = LanguagePrimitives.GenericComparer;
                                    item3 = _this.notificationLow;
                                    item4 = obj.notificationLow;
                                    int num4 = item3.CompareTo(item4, comp);
                                    if (num4 < 0)
                                    {
                                        return num4;
                                    }
                                    else if (num4 > 0)
                                    {
                                        return num4;
                                    }
                                    else
                                    {
                                        // A tie on all four fields passes the same two records on.
                                        // The null stands in for the unread Unit argument.
                                        return MessageTypeHelpers.Validated.Incoming.Init.CompareLeadingSettings(_this, obj, null);
                                    }
                                }
                            }
                        }
                    }

                    /// <summary>
                    /// Entry point of the ordering chain. It compares proxyType, proxyPort,
                    /// proxyUrl and proxyUser, then continues through CompareTrailingSettings and
                    /// CompareLeadingSettings, so up to twelve fields are read in a fixed order.
                    /// For example, two records that first differ in proxyPort get that field's
                    /// result, and no later field is read.
                    /// </summary>
                    internal static int CompareAllSettings(MessageTypeHelpers.Validated.Incoming.Init.Settings _this, MessageTypeHelpers.Validated.Incoming.Init.Settings obj, Unit unitVar)
                    {
                        IComparer comp = LanguagePrimitives.GenericComparer;
                        JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType> item = _this.proxyType;
                        JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType> item2 = obj.proxyType;
                        int num = item.CompareTo(item2, comp);
                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }
                        else
                        {
                            comp = LanguagePrimitives.GenericComparer;
                            JsonHelper.JsonSetting<int> item3 = _this.proxyPort;
                            JsonHelper.JsonSetting<int> item4 = obj.proxyPort;
                            int num2 = item3.CompareTo(item4, comp);
                            if (num2 < 0)
                            {
                                return num2;
                            }
                            else if (num2 > 0)
                            {
                                return num2;
                            }
                            else
                            {
                                comp = LanguagePrimitives.GenericComparer;
                                JsonHelper.JsonSetting<string> item5 = _this.proxyUrl;
                                JsonHelper.JsonSetting<string> item6 = obj.proxyUrl;
                                int num3 = item5.CompareTo(item6, comp);
                                if (num3 < 0)
                                {
                                    return num3;
                                }
                                else if (num3 > 0)
                                {
                                    return num3;
                                }
                                else
                                {
                                    comp = LanguagePrimitives.GenericComparer;
                                    item5 = _this.proxyUser;
                                    item6 = obj.proxyUser;
                                    int num4 = item5.CompareTo(item6, comp);
                                    if (num4 < 0)
                                    {
                                        return num4;
                                    }
                                    else if (num4 > 0)
                                    {
                                        return num4;
                                    }
                                    else
                                    {
                                        // A tie on the four proxy fields continues with
                                        // proxyPassword and the rest in CompareTrailingSettings.
                                        return MessageTypeHelpers.Validated.Incoming.Init.CompareTrailingSettings(_this, obj, null);
                                    }
                                }
                            }
                        }
                    }

                    /// <summary>
                    /// Comparer-taking form of CompareLeadingSettings with an extra n, the
                    /// notificationLow result from CompareTrailingSettingsWithComparer. That caller
                    /// has already returned any negative result, so n arrives as 0 or positive. A
                    /// positive n is returned at once, and 0 continues with notificationMedium.
                    /// </summary>
                    internal static int CompareLeadingSettingsWithComparer(IComparer comp, MessageTypeHelpers.Validated.Incoming.Init.Settings _this, MessageTypeHelpers.Validated.Incoming.Init.Settings objTemp, int n, Unit unitVar)
                    {
                        // Example: notificationLow compares as 1, so n = 1 and this returns 1
                        // without reading notificationMedium or any later field.
                        if (n > 0)
                        {
                            return n;
                        }
                        else
                        {
                            JsonHelper.JsonSetting<bool> item = _this.notificationMedium;
                            JsonHelper.JsonSetting<bool> item2 = objTemp.notificationMedium;
                            // Every field here is compared with the caller's comp rather than a
                            // freshly fetched generic comparer.
                            int num = item.CompareTo(item2, comp);
                            if (num < 0)
                            {
                                return num;
                            }
                            else if (num > 0)
                            {
                                return num;
                            }
                            else
                            {
                                item = _this.notificationHigh;
                                item2 = objTemp.notificationHigh;
                                int num2 = item.CompareTo(item2, comp);
                                if (num2 < 0)
                                {
                                    return num2;
                                }
                                else if (num2 > 0)
                                {
                                    return num2;
                                }
                                else
                                {
                                    JsonHelper.JsonSetting<string> item4 = _this.entitlement;
                                    JsonHelper.JsonSetting<string> item5 = objTemp.entitlement;
                                    int num3 = item4.CompareTo(item5, comp);
                                    if (num3 < 0)
                                    {
                                        return num3;
                                    }
                                    else if (num3 > 0)
                                    {
                                        return num3;
                                    }
                                    else
                                    {
                                        item4 = _this.dailySyncTime;
                                        item5 = objTemp.dailySyncTime;
                                        // Last tiebreak of the comparer-driven chain; its result,
                                        // zero included, is the final answer.
                                        return item4.CompareTo(item5, comp);
                                    }
                                }
                            }
                        }
                    }

                    /// <summary>
                    /// Comparer-taking middle stage. It compares proxyPassword, upload, download
                    /// and notificationLow with comp and continues into
                    /// CompareLeadingSettingsWithComparer.
                    /// </summary>
                    internal static int CompareTrailingSettingsWithComparer(IComparer comp, MessageTypeHelpers.Validated.Incoming.Init.Settings _this, MessageTypeHelpers.Validated.Incoming.Init.Settings objTemp, Unit unitVar)
                    {
                        JsonHelper.JsonSetting<string> item = _this.proxyPassword;
                        JsonHelper.JsonSetting<string> item2 = objTemp.proxyPassword;
                        int num = item.CompareTo(item2, comp);
                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }
                        else
                        {
                            JsonHelper.JsonSetting<bool> item3 = _this.upload;
                            JsonHelper.JsonSetting<bool> item4 = objTemp.upload;
                            int num2 = item3.CompareTo(item4, comp);
                            if (num2 < 0)
                            {
                                return num2;
                            }
                            else if (num2 > 0)
                            {
                                return num2;
                            }
                            else
                            {
                                item3 = _this.download;
                                item4 = objTemp.download;
                                int num3 = item3.CompareTo(item4, comp);
                                if (num3 < 0)
                                {
                                    return num3;
                                }
                                else if (num3 > 0)
                                {
                                    return num3;
                                }
                                else
                                {
                                    item3 = _this.notificationLow;
                                    item4 = objTemp.notificationLow;
                                    int num4 = item3.CompareTo(item4, comp);
                                    // A negative notificationLow result is returned here; a
                                    // positive or zero one is passed on instead.
                                    if (num4 < 0)
                                    {
                                        return num4;
                                    }
                                    else
                                    {
                                        // Unlike the other steps, a positive result is not
                                        // returned here but handed over as n. The callee returns
                                        // any positive n immediately, so the outcome matches the
                                        // plain chain, where a positive notificationLow result
                                        // ends the comparison.
                                        return MessageTypeHelpers.Validated.Incoming.Init.CompareLeadingSettingsWithComparer(comp, _this, objTemp, num4, null);
                                    }
                                }
                            }
                        }
                    }

                    /// <summary>
                    /// IComparer-driven entry point that mirrors CompareAllSettings field for
                    /// field: proxyType, proxyPort, proxyUrl and proxyUser first, then the trailing
                    /// and leading stages. The supplied comp reaches every JsonSetting comparison,
                    /// so an outer structural comparer governs the nested values too.
                    /// </summary>
                    internal static int CompareAllSettingsWithComparer(IComparer comp, MessageTypeHelpers.Validated.Incoming.Init.Settings _this, MessageTypeHelpers.Validated.Incoming.Init.Settings objTemp, Unit unitVar)
                    {
                        JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType> item = _this.proxyType;
                        JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType> item2 = objTemp.proxyType;
                        int num = item.CompareTo(item2, comp);
                        if (num < 0)
                        {
                            return num;
                        }
                        else if (num > 0)
                        {
                            return num;
                        }
                        else
                        {
                            JsonHelper.JsonSetting<int> item3 = _this.proxyPort;
                            JsonHelper.JsonSetting<int> item4 = objTemp.proxyPort;
                            int num2 = item3.CompareTo(item4, comp);
                            if (num2 < 0)
                            {
                                return num2;
                            }
                            else if (num2 > 0)
                            {
                                return num2;
                            }
                            else
                            {
                                JsonHelper.JsonSetting<string> item5 = _this.proxyUrl;
                                JsonHelper.JsonSetting<string> item6 = objTemp.proxyUrl;
                                int num3 = item5.CompareTo(item6, comp);
                                if (num3 < 0)
                                {
                                    return num3;
                                }
                                else if (num3 > 0)
                                {
                                    return num3;
                                }
                                else
                                {
                                    item5 = _this.proxyUser;
                                    item6 = objTemp.proxyUser;
                                    int num4 = item5.CompareTo(item6, comp);
                                    if (num4 < 0)
                                    {
                                        return num4;
                                    }
                                    else if (num4 > 0)
                                    {
                                        return num4;
                                    }
                                    else
                                    {
                                        // A tie on the four proxy fields carries the same comp
                                        // into the middle stage.
                                        return MessageTypeHelpers.Validated.Incoming.Init.CompareTrailingSettingsWithComparer(comp, _this, objTemp, null);
                                    }
                                }
                            }
                        }
                    }

                    /// <summary>
                    /// Folds fourteen field hashes, from dailySyncTime through context, into one
                    /// int taken with comp. Each step sets num to -1640531527 + fieldHash + (num
                    /// &lt;&lt; 6) + (num &gt;&gt; 2). Because each step feeds the previous num
                    /// back in, reordering these lines changes every resulting hash. The Unit
                    /// argument is not read.
                    /// </summary>
                    internal static int GetSettingsHashCode(IEqualityComparer comp, MessageTypeHelpers.Validated.Incoming.Init.Settings _this, Unit unitVar)
                    {
                        int num = 0;
                        // Worked step: num starts at 0, so both shift terms are 0 and num becomes
                        // -1640531527 + h, where h is the dailySyncTime hash. The next line then
                        // mixes in entitlement as -1640531527 + h2 + (num << 6) + (num >> 2).
                        num = -1640531527 + _this.dailySyncTime.GetHashCode(comp) + (num << 6) + (num >> 2);
                        // The >> on an int is an arithmetic shift, so a negative running value
                        // keeps its sign in that term. Sums wrap under C#'s default unchecked
                        // arithmetic.
                        num = -1640531527 + _this.entitlement.GetHashCode(comp) + (num << 6) + (num >> 2);
                        num = -1640531527 + _this.notificationHigh.GetHashCode(comp) + (num << 6) + (num >> 2);
                        num = -1640531527 + _this.notificationMedium.GetHashCode(comp) + (num << 6) + (num >> 2);
                        num = -1640531527 + _this.notificationLow.GetHashCode(comp) + (num << 6) + (num >> 2);
                        num = -1640531527 + _this.download.GetHashCode(comp) + (num << 6) + (num >> 2);
                        num = -1640531527 + _this.upload.GetHashCode(comp) + (num << 6) + (num >> 2);
                        num = -1640531527 + _this.proxyPassword.GetHashCode(comp) + (num << 6) + (num >> 2);
                        num = -1640531527 + _this.proxyUser.GetHashCode(comp) + (num << 6) + (num >> 2);
                        num = -1640531527 + _this.proxyUrl.GetHashCode(comp) + (num << 6) + (num >> 2);
                        num = -1640531527 + _this.proxyPort.GetHashCode(comp) + (num << 6) + (num >> 2);
                        num = -1640531527 + _this.proxyType.GetHashCode(comp) + (num << 6) + (num >> 2);
                        num = -1640531527 + _this.locale.GetHashCode(comp) + (num << 6) + (num >> 2);
                        // context is folded in last, so its hash is added without being shifted by
                        // any later step.
                        num = -1640531527 + _this.context.GetHashCode(comp) + (num << 6) + (num >> 2);
                        return num;
                    }

                    /// <summary>
                    /// Second half of the equality chain. It returns true only when upload,
                    /// download, notificationLow, notificationMedium, notificationHigh, entitlement
                    /// and dailySyncTime each match under comp. It stops at the first mismatch, so
                    /// later fields are not read once one differs.
                    /// </summary>
                    internal static bool EqualsLeadingSettings(MessageTypeHelpers.Validated.Incoming.Init.Settings _this, MessageTypeHelpers.Validated.Incoming.Init.Settings that, IEqualityComparer comp, Unit unitVar)
                    {
                        JsonHelper.JsonSetting<bool> item = _this.upload;
                        JsonHelper.JsonSetting<bool> item2 = that.upload;
                        bool result;
                        // Each nesting level tests one bool setting; any failure sets result to
                        // false and skips all deeper checks.
                        if (item.Equals(item2, comp))
                        {
                            item = _this.download;
                            item2 = that.download;
                            if (item.Equals(item2, comp))
                            {
                                item = _this.notificationLow;
                                item2 = that.notificationLow;
                                if (item.Equals(item2, comp))
                                {
                                    item = _this.notificationMedium;
                                    item2 = that.notificationMedium;
                                    if (item.Equals(item2, comp))
                                    {
                                        item = _this.notificationHigh;
                                        item2 = that.notificationHigh;
                                        if (item.Equals(item2, comp))
                                        {
                                            // The remaining two fields are string settings,
                                            // compared with the same comp.
                                            JsonHelper.JsonSetting<string> item4 = _this.entitlement;
                                            JsonHelper.JsonSetting<string> item5 = that.entitlement;
                                            result = item4.Equals(item5, comp);
                                            // dailySyncTime is checked only when entitlement
                                            // matched; otherwise the false from entitlement stands
                                            // as the result.
                                            if (result)
                                            {
                                                item4 = _this.dailySyncTime;
                                                item5 = that.dailySyncTime;
                                                result = item4.Equals(item5, comp);
                                            }
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                        return result;
                    }

                    /// <summary>
                    /// Entry point of the equality chain. It checks locale, proxyType, proxyPort,
                    /// proxyUrl, proxyUser and proxyPassword in that order, then has
                    /// EqualsLeadingSettings check seven more. The caller's comp is passed through
                    /// so nested setting values use the same equality rules.
                    /// </summary>
                    internal static bool EqualsAllSettings(MessageTypeHelpers.Validated.Incoming.Init.Settings _this, MessageTypeHelpers.Validated.Incoming.Init.Settings that, IEqualityComparer comp, Unit unitVar)
                    {
                        JsonHelper.JsonSetting<string> item = _this.locale;
                        JsonHelper.JsonSetting<string> item2 = that.locale;
                        bool result;
                        // locale is tested first; a mismatch here ends the check without reading
                        // any other field.
                        if (item.Equals(item2, comp))
                        {
                            JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType> item3 = _this.proxyType;
                            JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType> item4 = that.proxyType;
                            // From here on result carries each step's outcome; a false leaves the
                            // later ifs untaken, so result stays false.
                            result = item3.Equals(item4, comp);
                            if (result)
                            {
                                JsonHelper.JsonSetting<int> item5 = _this.proxyPort;
                                JsonHelper.JsonSetting<int> item6 = that.proxyPort;
                                result = item5.Equals(item6, comp);
                                if (result)
                                {
                                    item = _this.proxyUrl;
                                    item2 = that.proxyUrl;
                                    result = item.Equals(item2, comp);
                                    if (result)
                                    {
                                        item = _this.proxyUser;
                                        item2 = that.proxyUser;
                                        result = item.Equals(item2, comp);
                                        if (result)
                                        {
                                            item = _this.proxyPassword;
                                            item2 = that.proxyPassword;
                                            result = item.Equals(item2, comp);
                                            if (result)
                                            {
                                                // All six fields matched, so the answer is whatever
                                                // the remaining seven fields decide.
                                                result = MessageTypeHelpers.Validated.Incoming.Init.EqualsLeadingSettings(_this, that, comp, null);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A locale mismatch alone makes the two records unequal.
                            result = false;
                        }
                        return result;
                    }
                }
            }
        }
    }
}
