/*
 * Defines the values used to describe a warranty lookup. WarrantyType is a record holding a fetch
 * date, a ship date, three text fields and an array of SLCData entries. WarrantyErrorDetails is a
 * two-case union whose cases each carry a MessageErrorDetails.ErrorNumber and a string. Both types
 * provide content-based equality, ordering and hashing through the F# core equality and comparison
 * helpers, so separately built values with the same contents compare equal. WarrantyType ordering
 * checks FetchDate first and passes ties to shared MessageBuilder helpers, while union hashing
 * starts from the case tag. MessageTemplate and ErrorMessageFactory wrap F# function values so
 * they can be stored and passed as those function types.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SydeVel
{
    public static partial class MessageBuilder
    {
        public sealed partial class SLCData : IEquatable<MessageBuilder.SLCData>, IComparable, IStructuralEquatable, IComparable<MessageBuilder.SLCData>, IStructuralComparable
        {
            /// <summary>
            /// Two SLCData values are equal when CodeText matches and both StartDate and EndDate
            /// are equal. The checks run in that order and stop at the first mismatch, so a date is
            /// read only when everything before it agreed. A null argument gives false.
            /// </summary>
            public bool Equals(MessageBuilder.SLCData obj)
            {
                bool flag = this != null;
                if (flag)
                {
                    bool flag2 = obj != null;
                    if (flag2)
                    {
                        // string.Equals compares ordinally, so two null codes count as equal and a
                        // null code against any text does not.
                        bool flag3 = string.Equals(this.CodeText, obj.CodeText);
                        if (flag3)
                        {
                            // EndDate is examined only when StartDate already matches. A mismatch
                            // in either date makes the whole comparison false.
                            bool flag4 = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime>(this.StartDate, obj.StartDate);
                            bool result;
                            if (flag4)
                            {
                                result = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime>(this.EndDate, obj.EndDate);
                            }
                            else
                            {
                                result = false;
                            }
                            return result;
                        }
                        return false;
                    }
                    return false;
                }
                // This branch runs only when the receiver itself is null, and then equality holds
                // only against another null.
                return obj == null;
            }

            /// <summary>
            /// Routes object-typed equality to the typed overload. An argument that is null or not
            /// an SLCData gives false, so values of other types never equal an SLCData.
            /// </summary>
            public override sealed bool Equals(object obj)
            {
                MessageBuilder.SLCData sLCData = obj as MessageBuilder.SLCData;
                bool result;
                if (sLCData != null)
                {
                    result = this.Equals(sLCData);
                }
                else
                {
                    result = false;
                }
                return result;
            }
        }

        /// <summary>
        /// Record for one warranty result: when the data was fetched, when the machine shipped,
        /// three text fields, and the SLCData entries. Equality and ordering work on these field
        /// values rather than on object identity.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class WarrantyType : IEquatable<MessageBuilder.WarrantyType>, IComparable, IStructuralEquatable, IComparable<MessageBuilder.WarrantyType>, IStructuralComparable
        {
            /// <summary>
            /// The backing fields are hidden from the debugger, so the public properties below are
            /// what it shows. Outside this assembly the fields cannot be written, and there are no
            /// setters, so a caller changes a value only by building a new one.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal DateTime fetchDate;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal DateTime shipDate;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string lob;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string machineDescription;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string lobFriendlyName;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal MessageBuilder.SLCData[] slcDataItems;

            /// <summary>
            /// The index in each Field mapping attribute gives the property's position in the
            /// record for F# reflection and structured printing. It matches the constructor's
            /// parameter order, so keep the two in step if fields are added or reordered.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public DateTime FetchDate
            {
                get
                {
                    return this.fetchDate;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public DateTime ShipDate
            {
                get
                {
                    return this.shipDate;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public string LOB
            {
                get
                {
                    return this.lob;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public string MachineDescription
            {
                get
                {
                    return this.machineDescription;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public string LOBFriendlyName
            {
                get
                {
                    return this.lobFriendlyName;
                }
            }

            /// <summary>
            /// Returns the stored array itself, not a copy. Equality, hashing and printing see
            /// whatever the array holds at the moment they run.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public MessageBuilder.SLCData[] SLCData
            {
                get
                {
                    return this.slcDataItems;
                }
            }

            /// <summary>
            /// Stores each argument exactly as given, with no checks. Null strings or a null array
            /// are accepted. The array is kept by reference, so later changes the caller makes to
            /// it show through SLCData.
            /// </summary>
            public WarrantyType(DateTime fetchDate, DateTime shipDate, string lOB, string machineDescription, string lOBFriendlyName, MessageBuilder.SLCData[] sLCData)
            {
                this.fetchDate = fetchDate;
                this.shipDate = shipDate;
                this.lob = lOB;
                this.machineDescription = machineDescription;
                this.lobFriendlyName = lOBFriendlyName;
                this.slcDataItems = sLCData;
            }

            /// <summary>
            /// Renders the whole record with F# structured formatting ("%+A"), including the field
            /// names and the nested SLCData entries.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MessageBuilder.WarrantyType, string>>(new PrintfFormat<FSharpFunc<MessageBuilder.WarrantyType, string>, Unit, string, string, MessageBuilder.WarrantyType>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by FetchDate first, so an earlier fetch date sorts before a later one
            /// whatever the other fields hold. Only equal fetch dates reach
            /// MessageBuilder.CompareWarrantyTypeRest. A non-null value sorts after null (result
            /// 1), and null against null gives 0.
            /// </summary>
            public int CompareTo(MessageBuilder.WarrantyType obj)
            {
                bool flag = this != null;
                int result;
                if (flag)
                {
                    bool flag2 = obj != null;
                    if (flag2)
                    {
                        // Uses F# generic comparison with the default GenericComparer. A negative
                        // or positive result is returned unchanged rather than folded to -1 or 1,
                        // so callers should test only its sign.
                        int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTime>(LanguagePrimitives.GenericComparer, this.fetchDate, obj.fetchDate);
                        bool flag3 = num < 0;
                        if (flag3)
                        {
                            result = num;
                        }
                        else
                        {
                            bool flag4 = num > 0;
                            if (flag4)
                            {
                                result = num;
                            }
                            else
                            {
                                // Equal fetch dates (num is 0) fall through to the shared helper,
                                // which receives the same two values, with null as its last
                                // argument.
                                result = MessageBuilder.CompareWarrantyTypeRest(this, obj, null);
                            }
                        }
                    }
                    else
                    {
                        result = 1;
                    }
                }
                else if (obj != null)
                {
                    result = -1;
                }
                else
                {
                    result = 0;
                }
                return result;
            }

            /// <summary>
            /// Casts without a type test, so an argument of another type throws
            /// InvalidCastException. A null argument survives the cast and takes the typed
            /// overload's null branch, giving 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((MessageBuilder.WarrantyType)obj);
            }

            /// <summary>
            /// Gives the same ordering as the typed overload, but uses the caller's comparer for
            /// the fetch dates. On a tie it hands that comparer on to the comparer-aware helper,
            /// which lets structural comparison of containers such as arrays of WarrantyType apply
            /// one comparer throughout.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                // The cast throws InvalidCastException for a non-WarrantyType argument. A null
                // argument passes the cast and yields 1 further down.
                MessageBuilder.WarrantyType warrantyType = (MessageBuilder.WarrantyType)obj;
                bool flag = this != null;
                int result;
                if (flag)
                {
                    bool flag2 = (MessageBuilder.WarrantyType)obj != null;
                    if (flag2)
                    {
                        int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTime>(comp, this.fetchDate, warrantyType.fetchDate);
                        bool flag3 = num < 0;
                        if (flag3)
                        {
                            result = num;
                        }
                        else
                        {
                            bool flag4 = num > 0;
                            if (flag4)
                            {
                                result = num;
                            }
                            else
                            {
                                result = MessageBuilder.CompareWarrantyTypeRestWithComparer(comp, this, warrantyType, null);
                            }
                        }
                    }
                    else
                    {
                        result = 1;
                    }
                }
                else if ((MessageBuilder.WarrantyType)obj != null)
                {
                    result = -1;
                }
                else
                {
                    result = 0;
                }
                return result;
            }

            /// <summary>
            /// Hash used for structural equality. The mixing of the field values is done by
            /// MessageBuilder.HashWarrantyType with the supplied comparer.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                bool flag = this != null;
                int result;
                if (flag)
                {
                    result = MessageBuilder.HashWarrantyType(comp, this, null);
                }
                else
                {
                    result = 0;
                }
                return result;
            }

            /// <summary>
            /// The default hash goes through F#'s generic equality comparer, so it follows the same
            /// path as structural hashing with that comparer.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares field by field in declaration order and stops at the first mismatch. The
            /// dates and the SLCData array go through the supplied comparer, while the three
            /// strings are compared ordinally with string.Equals. An argument that is null or not a
            /// WarrantyType gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                bool result;
                if (this != null)
                {
                    MessageBuilder.WarrantyType warrantyType = obj as MessageBuilder.WarrantyType;
                    if (warrantyType != null)
                    {
                        bool flag = LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime>(comp, this.fetchDate, warrantyType.fetchDate);
                        if (flag)
                        {
                            flag = LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime>(comp, this.shipDate, warrantyType.shipDate);
                            if (flag)
                            {
                                // The three text fields compare ordinally, and two nulls in the
                                // same field count as equal.
                                flag = string.Equals(this.lob, warrantyType.lob);
                                if (flag)
                                {
                                    flag = string.Equals(this.machineDescription, warrantyType.machineDescription);
                                    if (flag)
                                    {
                                        flag = string.Equals(this.lobFriendlyName, warrantyType.lobFriendlyName);
                                        if (flag)
                                        {
                                            // F# generic equality on arrays checks the lengths and
                                            // then each element in turn. Two distinct arrays
                                            // holding equal SLCData entries therefore count as
                                            // equal, and two null arrays do too.
                                            result = LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<MessageBuilder.SLCData[]>(comp, this.slcDataItems, warrantyType.slcDataItems);
                                            return result;
                                        }
                                        result = false;
                                        return result;
                                    }
                                    result = false;
                                    return result;
                                }
                                result = false;
                                return result;
                            }
                            result = false;
                            return result;
                        }
                        result = false;
                        return result;
                    }
                    result = false;
                    return result;
                }
                // With a null receiver, equality holds only against null.
                result = (obj == null);
                return result;
            }

            /// <summary>
            /// Uses the same field order and stopping rule as the comparer overload, but with F#
            /// equivalence-relation equality for the dates and the array. This is the form that
            /// IEquatable and Equals(object) rely on.
            /// </summary>
            public bool Equals(MessageBuilder.WarrantyType obj)
            {
                bool result;
                if (this != null)
                {
                    if (obj != null)
                    {
                        bool flag = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime>(this.fetchDate, obj.fetchDate);
                        if (flag)
                        {
                            flag = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime>(this.shipDate, obj.shipDate);
                            if (flag)
                            {
                                flag = string.Equals(this.lob, obj.lob);
                                if (flag)
                                {
                                    flag = string.Equals(this.machineDescription, obj.machineDescription);
                                    if (flag)
                                    {
                                        flag = string.Equals(this.lobFriendlyName, obj.lobFriendlyName);
                                        if (flag)
                                        {
                                            // Element-wise array comparison: a null array equals
                                            // only another null array, and arrays of different
                                            // lengths are never equal.
                                            result = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<MessageBuilder.SLCData[]>(this.slcDataItems, obj.slcDataItems);
                                            return result;
                                        }
                                        result = false;
                                        return result;
                                    }
                                    result = false;
                                    return result;
                                }
                                result = false;
                                return result;
                            }
                            result = false;
                            return result;
                        }
                        result = false;
                        return result;
                    }
                    result = false;
                    return result;
                }
                result = (obj == null);
                return result;
            }

            /// <summary>
            /// Object-typed entry point. An argument that is null or not a WarrantyType gives
            /// false; otherwise the typed overload decides.
            /// </summary>
            public override sealed bool Equals(object obj)
            {
                MessageBuilder.WarrantyType warrantyType = obj as MessageBuilder.WarrantyType;
                bool result;
                if (warrantyType != null)
                {
                    result = this.Equals(warrantyType);
                }
                else
                {
                    result = false;
                }
                return result;
            }
        }

        /// <summary>
        /// Union with two cases, FailureJsonMsg (tag 0) and FailureWarrantyCheck (tag 1), each
        /// carrying an error number and a text. The base constructor is internal, so code outside
        /// this assembly builds values only through the New factory methods. The tag, hash and
        /// equality code below treats any value that is not FailureWarrantyCheck as FailureJsonMsg.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class WarrantyErrorDetails : IEquatable<MessageBuilder.WarrantyErrorDetails>, IComparable, IStructuralEquatable, IComparable<MessageBuilder.WarrantyErrorDetails>, IStructuralComparable
        {
            [DebuggerNonUserCode]
            internal WarrantyErrorDetails()
            {
            }

            /// <summary>
            /// Creates the FailureJsonMsg case. The error number and text are stored as given, with
            /// no validation.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static MessageBuilder.WarrantyErrorDetails NewFailureJsonMsg(MessageErrorDetails.ErrorNumber item1, string item2)
            {
                return new MessageBuilder.WarrantyErrorDetails.FailureJsonMsg(item1, item2);
            }

            /// <summary>
            /// Runtime type test for the case. It is hidden from the debugger's member list.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsFailureJsonMsg
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is MessageBuilder.WarrantyErrorDetails.FailureJsonMsg;
                }
            }

            /// <summary>
            /// Creates the FailureWarrantyCheck case, storing the error number and text unchanged.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static MessageBuilder.WarrantyErrorDetails NewFailureWarrantyCheck(MessageErrorDetails.ErrorNumber item1, string item2)
            {
                return new MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck(item1, item2);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsFailureWarrantyCheck
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck;
                }
            }

            /// <summary>
            /// Tag is 1 for FailureWarrantyCheck and 0 otherwise; with only two cases, 0 means
            /// FailureJsonMsg. The same numbering seeds the hash and is the first thing Equals
            /// checks.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    int result;
                    if (this is MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Text the debugger shows for the base type and both cases through their
            /// DebuggerDisplay attributes. It is built with F# structured formatting using its own
            /// format string.
            /// </summary>
            [DebuggerNonUserCode]
            [SpecialName]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MessageBuilder.WarrantyErrorDetails, string>>(new PrintfFormat<FSharpFunc<MessageBuilder.WarrantyErrorDetails, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Prints the case name followed by both items, using F# structured formatting.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MessageBuilder.WarrantyErrorDetails, string>>(new PrintfFormat<FSharpFunc<MessageBuilder.WarrantyErrorDetails, string>, Unit, string, string, MessageBuilder.WarrantyErrorDetails>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Null ordering matches WarrantyType: a non-null value is greater than null, and two
            /// nulls are equal. Between two values, MessageBuilder.CompareWarrantyErrorDetails
            /// decides.
            /// </summary>
            public int CompareTo(MessageBuilder.WarrantyErrorDetails obj)
            {
                bool flag = this != null;
                int result;
                if (flag)
                {
                    bool flag2 = obj != null;
                    if (flag2)
                    {
                        result = MessageBuilder.CompareWarrantyErrorDetails(this, obj, null);
                    }
                    else
                    {
                        result = 1;
                    }
                }
                else if (obj != null)
                {
                    result = -1;
                }
                else
                {
                    result = 0;
                }
                return result;
            }

            /// <summary>
            /// Casts without a type test, so a non-union argument throws InvalidCastException. A
            /// null argument reaches the typed overload and gives 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((MessageBuilder.WarrantyErrorDetails)obj);
            }

            /// <summary>
            /// Comparer-taking overload with the same null rules. Non-null pairs are ordered by
            /// MessageBuilder.CompareWarrantyErrorDetailsWithComparer.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                MessageBuilder.WarrantyErrorDetails warrantyErrorDetails = (MessageBuilder.WarrantyErrorDetails)obj;
                bool flag = this != null;
                int result;
                if (flag)
                {
                    bool flag2 = (MessageBuilder.WarrantyErrorDetails)obj != null;
                    if (flag2)
                    {
                        result = MessageBuilder.CompareWarrantyErrorDetailsWithComparer(this, warrantyErrorDetails, null);
                    }
                    else
                    {
                        result = 1;
                    }
                }
                else if ((MessageBuilder.WarrantyErrorDetails)obj != null)
                {
                    result = -1;
                }
                else
                {
                    result = 0;
                }
                return result;
            }

            /// <summary>
            /// The hash starts from the case tag. It then folds in the text's hash (0 for a null
            /// text), and after that the error number cast to int. Each step computes the fixed
            /// constant plus the new value plus (num &lt;&lt; 6) plus (num &gt;&gt; 2). Because of
            /// the tag seed, the same items in the two cases start from different values.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                bool flag = this != null;
                int result;
                if (flag)
                {
                    int num = 0;
                    string text;
                    bool flag2 = this is MessageBuilder.WarrantyErrorDetails.FailureJsonMsg;
                    MessageBuilder.WarrantyErrorDetails.FailureJsonMsg failureJsonMsg;
                    if (flag2)
                    {
                        failureJsonMsg = (MessageBuilder.WarrantyErrorDetails.FailureJsonMsg)this;
                        num = 0;
                        text = failureJsonMsg.item2;
                        int hashCode;
                        if (text != null)
                        {
                            hashCode = text.GetHashCode();
                        }
                        else
                        {
                            hashCode = 0;
                        }
                        // For FailureJsonMsg the start value is 0, so with a null text this step
                        // gives -1640531527 + (0 + (0 + 0)) = -1640531527. The error number is
                        // then mixed into that value the same way.
                        num = -1640531527 + (hashCode + ((num << 6) + (num >> 2)));
                        num = -1640531527 + ((int)failureJsonMsg.item1 + ((num << 6) + (num >> 2)));
                        result = num;
                        return result;
                    }
                    // A value that is not FailureJsonMsg is taken to be FailureWarrantyCheck,
                    // since those are the only two cases.
                    MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck failureWarrantyCheck = (MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck)this;
                    num = 1;
                    text = failureWarrantyCheck.item2;
                    int hashCode2;
                    if (text != null)
                    {
                        hashCode2 = text.GetHashCode();
                    }
                    else
                    {
                        hashCode2 = 0;
                    }
                    // For FailureWarrantyCheck the start value is 1, so with a null text this step
                    // gives -1640531527 + (0 + (64 + 0)) = -1640531463. That already differs from
                    // the FailureJsonMsg result for the same items.
                    num = -1640531527 + (hashCode2 + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((int)failureWarrantyCheck.item1 + ((num << 6) + (num >> 2)));
                    result = num;
                }
                else
                {
                    result = 0;
                }
                return result;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Two values are equal only when they are the same case, have the same error number
            /// and have ordinally equal texts. An argument that is null or not a
            /// WarrantyErrorDetails gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                bool result;
                if (this != null)
                {
                    MessageBuilder.WarrantyErrorDetails warrantyErrorDetails = obj as MessageBuilder.WarrantyErrorDetails;
                    if (warrantyErrorDetails != null)
                    {
                        // Both tags come from the runtime type, 1 for FailureWarrantyCheck and 0
                        // otherwise, matching the Tag property.
                        int num = (this is MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck) ? 1 : 0;
                        int num2 = (warrantyErrorDetails is MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck) ? 1 : 0;
                        bool flag = num == num2;
                        if (flag)
                        {
                            // Equal tags mean both values are the same case, so the cast of the
                            // other value matches this one's case.
                            bool flag2 = this is MessageBuilder.WarrantyErrorDetails.FailureJsonMsg;
                            MessageBuilder.WarrantyErrorDetails.FailureJsonMsg failureJsonMsg;
                            MessageBuilder.WarrantyErrorDetails.FailureJsonMsg failureJsonMsg2;
                            if (flag2)
                            {
                                failureJsonMsg = (MessageBuilder.WarrantyErrorDetails.FailureJsonMsg)this;
                                failureJsonMsg2 = (MessageBuilder.WarrantyErrorDetails.FailureJsonMsg)warrantyErrorDetails;
                                // Error numbers compare with ==, and the texts are checked only
                                // once the numbers match.
                                bool flag3 = failureJsonMsg.item1 == failureJsonMsg2.item1;
                                if (flag3)
                                {
                                    result = string.Equals(failureJsonMsg.item2, failureJsonMsg2.item2);
                                    return result;
                                }
                                result = false;
                                return result;
                            }
                            else
                            {
                                MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck failureWarrantyCheck = (MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck)this;
                                MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck failureWarrantyCheck2 = (MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck)warrantyErrorDetails;
                                bool flag4 = failureWarrantyCheck.item1 == failureWarrantyCheck2.item1;
                                if (flag4)
                                {
                                    result = string.Equals(failureWarrantyCheck.item2, failureWarrantyCheck2.item2);
                                    return result;
                                }
                                result = false;
                                return result;
                            }
                        }
                        result = false;
                        return result;
                    }
                    result = false;
                    return result;
                }
                result = (obj == null);
                return result;
            }

            /// <summary>
            /// Typed equality with the same rules as the comparer overload: same case, then same
            /// error number, then string.Equals on the texts, where two null texts count as equal.
            /// </summary>
            public bool Equals(MessageBuilder.WarrantyErrorDetails obj)
            {
                bool result;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (this is MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck) ? 1 : 0;
                        int num2 = (obj is MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck) ? 1 : 0;
                        bool flag = num == num2;
                        if (flag)
                        {
                            bool flag2 = this is MessageBuilder.WarrantyErrorDetails.FailureJsonMsg;
                            MessageBuilder.WarrantyErrorDetails.FailureJsonMsg failureJsonMsg;
                            MessageBuilder.WarrantyErrorDetails.FailureJsonMsg failureJsonMsg2;
                            if (flag2)
                            {
                                failureJsonMsg = (MessageBuilder.WarrantyErrorDetails.FailureJsonMsg)this;
                                failureJsonMsg2 = (MessageBuilder.WarrantyErrorDetails.FailureJsonMsg)obj;
                                bool flag3 = failureJsonMsg.item1 == failureJsonMsg2.item1;
                                if (flag3)
                                {
                                    result = string.Equals(failureJsonMsg.item2, failureJsonMsg2.item2);
                                    return result;
                                }
                                result = false;
                                return result;
                            }
                            else
                            {
                                MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck failureWarrantyCheck = (MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck)this;
                                MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck failureWarrantyCheck2 = (MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck)obj;
                                bool flag4 = failureWarrantyCheck.item1 == failureWarrantyCheck2.item1;
                                if (flag4)
                                {
                                    result = string.Equals(failureWarrantyCheck.item2, failureWarrantyCheck2.item2);
                                    return result;
                                }
                                result = false;
                                return result;
                            }
                        }
                        result = false;
                        return result;
                    }
                    result = false;
                    return result;
                }
                result = (obj == null);
                return result;
            }

            /// <summary>
            /// Returns false for null or any object that is not a WarrantyErrorDetails, and
            /// otherwise defers to the typed overload.
            /// </summary>
            public override sealed bool Equals(object obj)
            {
                MessageBuilder.WarrantyErrorDetails warrantyErrorDetails = obj as MessageBuilder.WarrantyErrorDetails;
                bool result;
                if (warrantyErrorDetails != null)
                {
                    result = this.Equals(warrantyErrorDetails);
                }
                else
                {
                    result = false;
                }
                return result;
            }

            /// <summary>
            /// Case 0 of the union. Its items are readonly and set only by the internal
            /// constructor, so a value does not change after NewFailureJsonMsg creates it. The
            /// debugger displays it through JsonMsgDebugView.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(MessageBuilder.WarrantyErrorDetails.JsonMsgDebugView))]
            public class FailureJsonMsg : MessageBuilder.WarrantyErrorDetails
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly MessageErrorDetails.ErrorNumber item1;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string item2;

                [DebuggerNonUserCode]
                internal FailureJsonMsg(MessageErrorDetails.ErrorNumber item1, string item2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public MessageErrorDetails.ErrorNumber Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item1;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                public string Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item2;
                    }
                }
            }

            /// <summary>
            /// Case 1 of the union, with the same shape as FailureJsonMsg. The first index in each
            /// Field mapping attribute is 1 to mark this case, and the debugger view is
            /// WarrantyCheckDebugView.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(MessageBuilder.WarrantyErrorDetails.WarrantyCheckDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [SpecialName]
            public class FailureWarrantyCheck : MessageBuilder.WarrantyErrorDetails
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly MessageErrorDetails.ErrorNumber item1;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string item2;

                [DebuggerNonUserCode]
                internal FailureWarrantyCheck(MessageErrorDetails.ErrorNumber item1, string item2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public MessageErrorDetails.ErrorNumber Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item1;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                public string Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this.item2;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for FailureJsonMsg. It exposes the two items as properties, because
            /// the raw fields are marked never-browsable.
            /// </summary>
            [SpecialName]
            internal class JsonMsgDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal MessageBuilder.WarrantyErrorDetails.FailureJsonMsg _obj;

                [DebuggerNonUserCode]
                public JsonMsgDebugView(MessageBuilder.WarrantyErrorDetails.FailureJsonMsg obj)
                {
                    this._obj = obj;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public MessageErrorDetails.ErrorNumber Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj.item1;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                public string Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj.item2;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for FailureWarrantyCheck, built the same way as JsonMsgDebugView.
            /// </summary>
            [SpecialName]
            internal class WarrantyCheckDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck _obj;

                [DebuggerNonUserCode]
                public WarrantyCheckDebugView(MessageBuilder.WarrantyErrorDetails.FailureWarrantyCheck obj)
                {
                    this._obj = obj;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public MessageErrorDetails.ErrorNumber Item1
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj.item1;
                    }
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                public string Item2
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._obj.item2;
                    }
                }
            }
        }

        /// <summary>
        /// Adapter that lets a stored string-to-string function be used wherever an F# function
        /// value of that type is expected.
        /// </summary>
        [Serializable]
        internal sealed class MessageTemplate : FSharpFunc<string, string>
        {
            /// <summary>
            /// Public and assignable, and Invoke reads it on every call, so replacing it changes
            /// the results of later calls.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> InnerFunction;

            [DebuggerNonUserCode]
            internal MessageTemplate(FSharpFunc<string, string> innerFunction)
            {
                this.InnerFunction = innerFunction;
            }

            /// <summary>
            /// Passes the text to the wrapped function and returns its result unchanged.
            /// </summary>
            public override string Invoke(string text)
            {
                return this.InnerFunction.Invoke(text);
            }
        }

        [Serializable]
        internal sealed partial class ErrorMessageFactory : FSharpFunc<MessageErrorDetails.ErrorNumber, FSharpFunc<string, string>>
        {
            /// <summary>
            /// Curried function that takes an error number and returns a string-to-string function.
            /// Like MessageTemplate's field, it is public and assignable.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<MessageErrorDetails.ErrorNumber, FSharpFunc<string, string>> InnerFunction;

            [DebuggerNonUserCode]
            internal ErrorMessageFactory(FSharpFunc<MessageErrorDetails.ErrorNumber, FSharpFunc<string, string>> innerFunction)
            {
                this.InnerFunction = innerFunction;
            }
        }
    }
}
