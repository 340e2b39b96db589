/*
 * Defines immutable record types for a scripted test session at three stages. ScriptSpec is the
 * specification to run. ScriptProgress, MultipassTestRunsProgress and TestRunProgress are
 * snapshots while it runs. ScriptComplete, MultipassTestRunsCompletion, TestRunCompletion,
 * TestRunEvent and TestRunTip describe the outcome, and TestResult is shared by several of them.
 * Each record takes every value in one constructor and exposes it through a read-only property,
 * and each supports F# structural equality and hashing over all its fields; TestRunTip, TestResult
 * and TestRunProgress also define an ordering. Every hash is built by folding field hashes through
 * the shared CombineHash helper, with strings first passed through HashString. Outer records hand
 * nested records to those records' own Equals and GetHashCode, so two outer records are equal only
 * if their nested records are equal too, and ToString renders each record with F#'s %+A structured
 * formatter.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Marks the static class for F# as a module, so F# code and F# reflection see the nested record
/// types as members of the ScriptObserverRecords module.
/// </summary>
[CompilationMapping(SourceConstructFlags.Module)]
public static class ScriptObserverRecords
{
    /// <summary>
    /// Mixes one field's hash into the running hash. It takes the previous value shifted left by 6,
    /// adds the previous value shifted right by 2, adds the new value, and then adds a fixed
    /// constant. The shifts make the result depend on the order in which fields are folded, so
    /// swapping the values of two fields changes the hash. Example: CombineHash(0, 5) is
    /// -1640531527 + 5 = -1640531522. CombineHash(4, 1) is -1640531527 + (1 + 256 + 1) =
    /// -1640531269. For a negative running hash, &gt;&gt; keeps the sign bit, so the right-shifted
    /// term stays negative.
    /// </summary>
    private static int CombineHash(int hash, int value)
    {
        // The sum can leave the int range; in an unchecked context, which is the C# default, it
        // wraps around instead of throwing OverflowException.
        return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
    }

    /// <summary>
    /// Returns 0 for a null string, so a record with null text fields can still be hashed; any
    /// other string uses string.GetHashCode. That hash is not guaranteed to be the same across
    /// processes or runtimes, so the record hashes built from it belong in memory and should not be
    /// stored. A null string and a string whose hash happens to be 0 add the same value, which only
    /// causes a collision, since Equals still compares the strings themselves.
    /// </summary>
    private static int HashString(string value)
    {
        return value != null ? value.GetHashCode() : 0;
    }

    /// <summary>
    /// Immutable record for one tip: a key, short and extended text, a title and a
    /// reaver.TestRunTipType. It supports both equality and ordering. Ordering compares Key, Text,
    /// TextExtended and Title ordinally and then the type's integer value, in the same field order
    /// the constructor takes. TestRunEvent holds a sequence of these, so tip equality and hashing
    /// feed into event equality and hashing.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class TestRunTip : IEquatable<TestRunTip>, IStructuralEquatable, IComparable<TestRunTip>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The backing fields are internal and hidden from the debugger, so the debugger shows each
        /// value once, through its property. The comparison and equality methods below read the
        /// other instance's fields directly rather than through the properties.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string TipKey;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string TipText;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string TipTextExtended;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string TipTitle;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal reaver.TestRunTipType TipType;

        /// <summary>
        /// The number in each CompilationMapping attribute is the property's position in the F#
        /// record. F# reflection and the %+A printer list the fields in this order, which is also
        /// the constructor's argument order.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Key
        {
            get { return TipKey; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Text
        {
            get { return TipText; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string TextExtended
        {
            get { return TipTextExtended; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string Title
        {
            get { return TipTitle; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public reaver.TestRunTipType Type
        {
            get { return TipType; }
        }

        /// <summary>
        /// Stores the arguments exactly as given, with no checks. Null strings are accepted;
        /// HashString, string.CompareOrdinal and string.Equals below all handle null.
        /// </summary>
        public TestRunTip(string key, string text, string textExtended, string title, reaver.TestRunTipType type)
        {
            this.TipKey = key;
            this.TipText = text;
            this.TipTextExtended = textExtended;
            this.TipTitle = title;
            this.TipType = type;
        }

        public override string ToString()
        {
            // Builds an F# printf format for %+A and applies it to this instance, producing text
            // that names each record field with its value. A new format object is created on every
            // call, so each ToString pays that setup cost.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TestRunTip, string>>(new PrintfFormat<FSharpFunc<TestRunTip, string>, Unit, string, string, TestRunTip>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders two non-null tips field by field and returns at the first difference.
        /// string.CompareOrdinal compares UTF-16 code units, so the order is case sensitive and the
        /// same under any culture; a null string sorts before any non-null one, and two nulls tie.
        /// Example: keys "A1" and "a1" differ at the first character, 'A' (65) against 'a' (97), so
        /// the result is negative whatever the remaining fields hold.
        /// </summary>
        private int CompareFields(TestRunTip other)
        {
            int result = string.CompareOrdinal(TipKey, other.TipKey);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(TipText, other.TipText);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(TipTextExtended, other.TipTextExtended);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(TipTitle, other.TipTitle);
            if (result != 0)
            {
                return result;
            }

            // The enum values are cast to int and compared explicitly, so this last step yields
            // exactly -1, 0 or 1. The string steps above can return any negative or positive
            // number.
            int thisType = (int)TipType;
            int otherType = (int)other.TipType;
            if (thisType < otherType)
            {
                return -1;
            }

            return thisType > otherType ? 1 : 0;
        }

        /// <summary>
        /// Typed ordering from IComparable&lt;TestRunTip&gt;. A null argument makes this instance
        /// the greater one (returns 1); otherwise CompareFields decides. Callers should test only
        /// the sign of the result, because the string steps return ordinal differences rather than
        /// just -1 or 1.
        /// </summary>
        public int CompareTo(TestRunTip obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    return CompareFields(obj);
                }

                return 1;
            }

            if (obj != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Non-generic entry used by IComparable consumers such as Array.Sort over object arrays.
        /// The cast throws InvalidCastException when obj is not a TestRunTip, while a null obj
        /// passes the cast and sorts below this instance.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((TestRunTip)obj);
        }

        /// <summary>
        /// Entry for F# structural comparison, for example compare on tuples or lists holding tips.
        /// The comparer argument is never consulted, because every field is a string or an enum
        /// compared directly, so the result matches CompareTo(TestRunTip). An obj of another type
        /// throws InvalidCastException at the first cast.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            TestRunTip testRunTip = (TestRunTip)obj;
            if (this != null)
            {
                if ((TestRunTip)obj != null)
                {
                    return CompareFields(testRunTip);
                }

                return 1;
            }

            if ((TestRunTip)obj != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Folds the five fields into CombineHash in reverse declaration order, type first and key
        /// last, starting from 0. The comparer is not needed, because strings go through HashString
        /// and the enum through its integer value. Tips that are equal under Equals hash the same,
        /// because the same values pass through the same sequence of steps.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            int hash = 0;
            // Example: if TipType's integer value is 2, this first step gives -1640531527 + 2 =
            // -1640531525; each later step shifts that running value before adding the next
            // string's hash.
            hash = CombineHash(hash, (int)TipType);
            hash = CombineHash(hash, HashString(TipTitle));
            hash = CombineHash(hash, HashString(TipTextExtended));
            hash = CombineHash(hash, HashString(TipText));
            hash = CombineHash(hash, HashString(TipKey));
            return hash;
        }

        /// <summary>
        /// Object-level hash used by Dictionary and HashSet. It passes F#'s default generic
        /// equality comparer, so it matches the structural hash that F# collections compute for the
        /// same tip.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Structural equality entry, used when a tip sits inside a tuple, list, array or record
        /// compared with F# generic equality. It returns false for null or for any object that is
        /// not a TestRunTip. Otherwise it compares the five fields in declaration order and stops
        /// at the first mismatch. The comparer goes unused, since no field needs it.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                TestRunTip testRunTip = obj as TestRunTip;
                if (testRunTip != null)
                {
                    // string.Equals(a, b) is ordinal and treats two nulls as equal. So a tip whose
                    // Title is null equals another tip with a null Title, but not one whose Title
                    // is an empty string.
                    if (string.Equals(TipKey, testRunTip.TipKey))
                    {
                        if (string.Equals(TipText, testRunTip.TipText))
                        {
                            if (string.Equals(TipTextExtended, testRunTip.TipTextExtended))
                            {
                                if (string.Equals(TipTitle, testRunTip.TipTitle))
                                {
                                    return TipType == testRunTip.TipType;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Typed equality from IEquatable&lt;TestRunTip&gt;, which
        /// EqualityComparer&lt;TestRunTip&gt;.Default uses; a null argument gives false. It checks
        /// the same fields in the same order as the comparer overload, so the two overloads agree
        /// with each other and with GetHashCode.
        /// </summary>
        public bool Equals(TestRunTip obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(TipKey, obj.TipKey))
                    {
                        if (string.Equals(TipText, obj.TipText))
                        {
                            if (string.Equals(TipTextExtended, obj.TipTextExtended))
                            {
                                if (string.Equals(TipTitle, obj.TipTitle))
                                {
                                    return TipType == obj.TipType;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Overrides object.Equals by narrowing obj with as. A null obj, or an object of another
        /// type, returns false without comparing any field; a TestRunTip goes on to the typed
        /// overload.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            TestRunTip testRunTip = obj as TestRunTip;
            if (testRunTip != null)
            {
                return Equals(testRunTip);
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable record for one event raised during a test run. It holds a key, a message, a
    /// numeric code, message variables as pairs of strings, the time it fired, attached tips and a
    /// reaver.TestRunEventType. It supports equality and hashing but not ordering, so the default
    /// comparer cannot sort it. Its sequence fields take part in equality, so the result depends on
    /// the concrete collections passed to the constructor.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class TestRunEvent : IEquatable<TestRunEvent>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string EventKey;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string EventMessage;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal uint EventCode;

        /// <summary>
        /// Stored by reference with no copy, as the constructor shows. If a mutable collection is
        /// passed in and later changed, this record's equality and hash change with it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<Tuple<string, string>> EventMessageVariables;

        /// <summary>
        /// Compared by DateTime equality, which looks only at the tick count and ignores Kind. A
        /// local value and a UTC value with the same ticks are therefore equal even though they
        /// mark different instants.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime EventTimeTriggered;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<TestRunTip> EventTips;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal reaver.TestRunEventType EventType;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Key
        {
            get { return EventKey; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Message
        {
            get { return EventMessage; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public uint Code
        {
            get { return EventCode; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public IEnumerable<Tuple<string, string>> MessageVariables
        {
            get { return EventMessageVariables; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public DateTime TimeTriggered
        {
            get { return EventTimeTriggered; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public IEnumerable<TestRunTip> Tips
        {
            get { return EventTips; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public reaver.TestRunEventType Type
        {
            get { return EventType; }
        }

        /// <summary>
        /// Takes the seven values in record field order and keeps them as given. Null strings and
        /// null sequences are accepted, and a null sequence compares equal only to another null.
        /// </summary>
        public TestRunEvent(string key, string message, uint code, IEnumerable<Tuple<string, string>> messageVariables, DateTime timeTriggered, IEnumerable<TestRunTip> tips, reaver.TestRunEventType type)
        {
            this.EventKey = key;
            this.EventMessage = message;
            this.EventCode = code;
            this.EventMessageVariables = messageVariables;
            this.EventTimeTriggered = timeTriggered;
            this.EventTips = tips;
            this.EventType = type;
        }

        public override string ToString()
        {
            // Same %+A rendering as the other records. Nested tips and message-variable pairs are
            // printed inside the event's text, so long sequences produce long strings.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TestRunEvent, string>>(new PrintfFormat<FSharpFunc<TestRunEvent, string>, Unit, string, string, TestRunEvent>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Folds seven fields in reverse order: type, tips, time, message variables, code, message,
        /// key. The sequence and DateTime fields go through F#'s generic hash with the given
        /// comparer. That hash works through arrays element by element, delegates to
        /// IStructuralEquatable types such as F# lists, and otherwise uses the object's own
        /// GetHashCode. A null sequence contributes 0.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            int hash = 0;
            hash = CombineHash(hash, (int)EventType);
            // When Tips is an F# list or an array, each TestRunTip's own GetHashCode(comp)
            // contributes to this hash, so the hash follows the tips' contents rather than the
            // collection's identity.
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, EventTips));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, EventTimeTriggered));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, EventMessageVariables));
            // The unsigned code is cast to int before mixing. Values up to int.MaxValue enter
            // unchanged; in an unchecked context 4294967295 enters as -1.
            hash = CombineHash(hash, (int)EventCode);
            hash = CombineHash(hash, HashString(EventMessage));
            hash = CombineHash(hash, HashString(EventKey));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Structural equality used by F# generic equality. It returns false for null or non-event
        /// arguments and otherwise compares fields in declaration order. The cheap string and code
        /// checks come before the sequence comparisons, and comp is passed to the sequence and time
        /// comparisons so nested tips are compared with the same comparer.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                TestRunEvent testRunEvent = obj as TestRunEvent;
                if (testRunEvent != null)
                {
                    if (string.Equals(EventKey, testRunEvent.EventKey))
                    {
                        if (string.Equals(EventMessage, testRunEvent.EventMessage))
                        {
                            if (EventCode == testRunEvent.EventCode)
                            {
                                // F# generic equality on the sequences compares arrays and F#
                                // lists element by element, with each Tuple<string, string>
                                // compared by its components. Other collection types fall back to
                                // their own Equals; for List<T> that is reference equality, so two
                                // separately built lists with the same pairs are unequal.
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, EventMessageVariables, testRunEvent.EventMessageVariables))
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, EventTimeTriggered, testRunEvent.EventTimeTriggered))
                                    {
                                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, EventTips, testRunEvent.EventTips))
                                        {
                                            return EventType == testRunEvent.EventType;
                                        }

                                        return false;
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Typed equality from IEquatable&lt;TestRunEvent&gt;; a null argument gives false. The
        /// sequence and time fields go through the ER form of F# generic equality. Nothing in this
        /// record or its tips is floating point, so with the default comparer this overload gives
        /// the same answer as the comparer overload.
        /// </summary>
        public bool Equals(TestRunEvent obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(EventKey, obj.EventKey))
                    {
                        if (string.Equals(EventMessage, obj.EventMessage))
                        {
                            if (EventCode == obj.EventCode)
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(EventMessageVariables, obj.EventMessageVariables))
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(EventTimeTriggered, obj.EventTimeTriggered))
                                    {
                                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(EventTips, obj.EventTips))
                                        {
                                            return EventType == obj.EventType;
                                        }

                                        return false;
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Routes object.Equals through the typed overload. Passing a TestRunTip, or any other
        /// type, returns false instead of throwing.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            TestRunEvent testRunEvent = obj as TestRunEvent;
            if (testRunEvent != null)
            {
                return Equals(testRunEvent);
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable two-field record pairing a result key with its localized display name. It is
    /// ordered by Key and then by LocalizedName, both ordinally. TestRunCompletion,
    /// MultipassTestRunsCompletion and ScriptComplete hold one directly, and
    /// MultipassTestRunsProgress holds one as an option, so their equality depends on this
    /// record's.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class TestResult : IEquatable<TestResult>, IStructuralEquatable, IComparable<TestResult>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ResultKey;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ResultLocalizedName;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Key
        {
            get { return ResultKey; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string LocalizedName
        {
            get { return ResultLocalizedName; }
        }

        /// <summary>
        /// Either string may be null. Ordering puts a null key before every non-null key, and
        /// equality treats two null keys as equal.
        /// </summary>
        public TestResult(string key, string localizedName)
        {
            this.ResultKey = key;
            this.ResultLocalizedName = localizedName;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TestResult, string>>(new PrintfFormat<FSharpFunc<TestResult, string>, Unit, string, string, TestResult>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Key decides unless the keys are equal; only then does LocalizedName break the tie.
        /// Example: keys "Fail" and "Pass" put "Fail" first, since 'F' (70) is below 'P' (80),
        /// whatever the names are. Two results both keyed "Pass" fall back to comparing their
        /// names.
        /// </summary>
        private int CompareFields(TestResult other)
        {
            int result = string.CompareOrdinal(ResultKey, other.ResultKey);
            if (result != 0)
            {
                return result;
            }

            return string.CompareOrdinal(ResultLocalizedName, other.ResultLocalizedName);
        }

        /// <summary>
        /// Typed ordering. A null argument makes this result the greater one, so in an ascending
        /// order that uses this method, null entries come first.
        /// </summary>
        public int CompareTo(TestResult obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    return CompareFields(obj);
                }

                return 1;
            }

            if (obj != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// IComparable entry. The cast throws InvalidCastException when obj is not a TestResult; a
        /// null obj reaches the typed overload and gives 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((TestResult)obj);
        }

        /// <summary>
        /// IStructuralComparable entry used by F# compare. comp is ignored, since both fields are
        /// strings compared ordinally, so the result always matches CompareTo(TestResult).
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            TestResult testResult = (TestResult)obj;
            if (this != null)
            {
                if ((TestResult)obj != null)
                {
                    return CompareFields(testResult);
                }

                return 1;
            }

            if ((TestResult)obj != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Folds LocalizedName first and Key second, starting from 0. Null strings contribute 0, so
        /// a result with both fields null hashes to CombineHash(CombineHash(0, 0), 0), and
        /// CombineHash(0, 0) is -1640531527.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            int hash = 0;
            hash = CombineHash(hash, HashString(ResultLocalizedName));
            hash = CombineHash(hash, HashString(ResultKey));
            return hash;
        }

        /// <summary>
        /// Default hash for .NET collections. The enclosing records call GetHashCode(comp) on their
        /// TestResult directly rather than this override.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Called directly by the enclosing records' comparer-based Equals; comp is unused here.
        /// Only Key and LocalizedName matter, so two results with the same key but differently
        /// localized names are unequal.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                TestResult testResult = obj as TestResult;
                if (testResult != null)
                {
                    if (string.Equals(ResultKey, testResult.ResultKey))
                    {
                        return string.Equals(ResultLocalizedName, testResult.ResultLocalizedName);
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Called by the enclosing records' typed Equals. It returns false for null, and otherwise
        /// uses ordinal equality on Key and then LocalizedName.
        /// </summary>
        public bool Equals(TestResult obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(ResultKey, obj.ResultKey))
                    {
                        return string.Equals(ResultLocalizedName, obj.ResultLocalizedName);
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// A non-TestResult or null obj returns false here; only a TestResult reaches the field
        /// comparison.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            TestResult testResult = obj as TestResult;
            if (testResult != null)
            {
                return Equals(testResult);
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable record for one finished test run: the pass number, elapsed time, optional start
    /// and end times, an error code, a GUID string, a localized name and description, the events
    /// raised, and the TestResult. It supports equality and hashing but no ordering. Result must
    /// not be null on an instance that is hashed, or on which Equals is called, because those
    /// methods call methods on it.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class TestRunCompletion : IEquatable<TestRunCompletion>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal uint CompletionCurrentPass;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal TimeSpan CompletionElapsedTime;

        /// <summary>
        /// F# represents None as a null reference, so an absent end time is stored as null.
        /// Equality treats None as equal only to None, and two Some values compare their DateTime
        /// tick counts.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<DateTime> CompletionEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string CompletionErrorCode;

        /// <summary>
        /// The GUID is kept as a string, so equality and hashing compare its text. The same GUID
        /// written in different letter case or format counts as a different value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string CompletionGuid;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string CompletionLocalizedDescription;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string CompletionLocalizedName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<TestRunEvent> CompletionEvents;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal TestResult CompletionResult;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<DateTime> CompletionStartTime;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public uint CurrentPass
        {
            get { return CompletionCurrentPass; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public TimeSpan ElapsedTime
        {
            get { return CompletionElapsedTime; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpOption<DateTime> EndTime
        {
            get { return CompletionEndTime; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string ErrorCode
        {
            get { return CompletionErrorCode; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string Guid
        {
            get { return CompletionGuid; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public string LocalizedDescription
        {
            get { return CompletionLocalizedDescription; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public string LocalizedName
        {
            get { return CompletionLocalizedName; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public IEnumerable<TestRunEvent> Events
        {
            get { return CompletionEvents; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public TestResult Result
        {
            get { return CompletionResult; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public FSharpOption<DateTime> StartTime
        {
            get { return CompletionStartTime; }
        }

        /// <summary>
        /// Takes ten values in record field order and checks none of them. A null result is
        /// accepted here and causes a NullReferenceException only later, when this record is hashed
        /// or when Equals is called on it.
        /// </summary>
        public TestRunCompletion(uint currentPass, TimeSpan elapsedTime, FSharpOption<DateTime> endTime, string errorCode, string guid, string localizedDescription, string localizedName, IEnumerable<TestRunEvent> events, TestResult result, FSharpOption<DateTime> startTime)
        {
            this.CompletionCurrentPass = currentPass;
            this.CompletionElapsedTime = elapsedTime;
            this.CompletionEndTime = endTime;
            this.CompletionErrorCode = errorCode;
            this.CompletionGuid = guid;
            this.CompletionLocalizedDescription = localizedDescription;
            this.CompletionLocalizedName = localizedName;
            this.CompletionEvents = events;
            this.CompletionResult = result;
            this.CompletionStartTime = startTime;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TestRunCompletion, string>>(new PrintfFormat<FSharpFunc<TestRunCompletion, string>, Unit, string, string, TestRunCompletion>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Folds ten fields from StartTime back to CurrentPass. Options go through F#'s generic
        /// hash, where None contributes 0 and Some contributes its DateTime's hash. Events is
        /// hashed through comp, so for F# lists or arrays each event's own structural hash
        /// contributes.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            int hash = 0;
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, CompletionStartTime));
            // Calls TestResult.GetHashCode(comp) directly instead of going through the generic
            // hash, so a null Result throws NullReferenceException at this step.
            hash = CombineHash(hash, CompletionResult.GetHashCode(comp));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, CompletionEvents));
            hash = CombineHash(hash, HashString(CompletionLocalizedName));
            hash = CombineHash(hash, HashString(CompletionLocalizedDescription));
            hash = CombineHash(hash, HashString(CompletionGuid));
            hash = CombineHash(hash, HashString(CompletionErrorCode));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, CompletionEndTime));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, CompletionElapsedTime));
            // CurrentPass is a uint cast to int. A pass number such as 3 enters unchanged; values
            // above int.MaxValue become negative in an unchecked context.
            hash = CombineHash(hash, (int)CompletionCurrentPass);
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares the ten fields in declaration order and stops at the first mismatch, so a
        /// differing CurrentPass returns false before any sequence is examined. comp is passed to
        /// the TimeSpan, option and sequence comparisons and to the nested TestResult.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                TestRunCompletion testRunCompletion = obj as TestRunCompletion;
                if (testRunCompletion != null)
                {
                    if (CompletionCurrentPass == testRunCompletion.CompletionCurrentPass)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, CompletionElapsedTime, testRunCompletion.CompletionElapsedTime))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, CompletionEndTime, testRunCompletion.CompletionEndTime))
                            {
                                if (string.Equals(CompletionErrorCode, testRunCompletion.CompletionErrorCode))
                                {
                                    if (string.Equals(CompletionGuid, testRunCompletion.CompletionGuid))
                                    {
                                        if (string.Equals(CompletionLocalizedDescription, testRunCompletion.CompletionLocalizedDescription))
                                        {
                                            if (string.Equals(CompletionLocalizedName, testRunCompletion.CompletionLocalizedName))
                                            {
                                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, CompletionEvents, testRunCompletion.CompletionEvents))
                                                {
                                                    // The two results are read into locals and compared
                                                    // with value.Equals(object, comp). A null Result on
                                                    // this record throws NullReferenceException, while a
                                                    // null Result on the other record just gives false
                                                    // through the as-cast inside TestResult.
                                                    TestResult value = CompletionResult;
                                                    TestResult other = testRunCompletion.CompletionResult;
                                                    if (value.Equals((object)other, comp))
                                                    {
                                                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, CompletionStartTime, testRunCompletion.CompletionStartTime);
                                                    }

                                                    return false;
                                                }

                                                return false;
                                            }

                                            return false;
                                        }

                                        return false;
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Typed form; a null argument gives false. The nested TestResult is compared with its
        /// typed Equals, which likewise returns false when the other record's Result is null and
        /// throws when this record's Result is null.
        /// </summary>
        public bool Equals(TestRunCompletion obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (CompletionCurrentPass == obj.CompletionCurrentPass)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(CompletionElapsedTime, obj.CompletionElapsedTime))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(CompletionEndTime, obj.CompletionEndTime))
                            {
                                if (string.Equals(CompletionErrorCode, obj.CompletionErrorCode))
                                {
                                    if (string.Equals(CompletionGuid, obj.CompletionGuid))
                                    {
                                        if (string.Equals(CompletionLocalizedDescription, obj.CompletionLocalizedDescription))
                                        {
                                            if (string.Equals(CompletionLocalizedName, obj.CompletionLocalizedName))
                                            {
                                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(CompletionEvents, obj.CompletionEvents))
                                                {
                                                    if (CompletionResult.Equals(obj.CompletionResult))
                                                    {
                                                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(CompletionStartTime, obj.CompletionStartTime);
                                                    }

                                                    return false;
                                                }

                                                return false;
                                            }

                                            return false;
                                        }

                                        return false;
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Narrows obj with as and defers to the typed overload; objects of other record types,
        /// even with the same field values, are never equal to a TestRunCompletion.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            TestRunCompletion testRunCompletion = obj as TestRunCompletion;
            if (testRunCompletion != null)
            {
                return Equals(testRunCompletion);
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable description of a script to run: a description, an interactive flag, a name, and
    /// the test-run specifications it contains as DeviceAndTestRecords.TestRunSpec values. It
    /// supports equality and hashing only, with no ordering. The specifications take part through
    /// F# generic equality, so their collection type decides whether equal contents make equal
    /// specs.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ScriptSpec : IEquatable<ScriptSpec>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string SpecDescription;

        /// <summary>
        /// Compared with == and hashed as 1 or 0, so two specs that differ only in this flag are
        /// unequal and almost always hash differently.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool SpecInteractive;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string SpecName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<DeviceAndTestRecords.TestRunSpec> SpecTestRunSpecs;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Description
        {
            get { return SpecDescription; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public bool Interactive
        {
            get { return SpecInteractive; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Name
        {
            get { return SpecName; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public IEnumerable<DeviceAndTestRecords.TestRunSpec> TestRunSpecs
        {
            get { return SpecTestRunSpecs; }
        }

        /// <summary>
        /// Stores the four arguments unchanged; the spec sequence is kept by reference and is not
        /// enumerated here.
        /// </summary>
        public ScriptSpec(string description, bool interactive, string name, IEnumerable<DeviceAndTestRecords.TestRunSpec> testRunSpecs)
        {
            this.SpecDescription = description;
            this.SpecInteractive = interactive;
            this.SpecName = name;
            this.SpecTestRunSpecs = testRunSpecs;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ScriptSpec, string>>(new PrintfFormat<FSharpFunc<ScriptSpec, string>, Unit, string, string, ScriptSpec>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Folds TestRunSpecs, Name, Interactive and Description, in reverse field order. Example
        /// first step: with TestRunSpecs null the generic hash gives 0, so the running hash becomes
        /// CombineHash(0, 0) = -1640531527 before Name is mixed in.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            int hash = 0;
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, SpecTestRunSpecs));
            hash = CombineHash(hash, HashString(SpecName));
            hash = CombineHash(hash, SpecInteractive ? 1 : 0);
            hash = CombineHash(hash, HashString(SpecDescription));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares Description, Interactive and Name before the spec sequence, passing comp to
        /// that last comparison. A string or flag mismatch stops the check before any TestRunSpec
        /// element is examined.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                ScriptSpec scriptSpec = obj as ScriptSpec;
                if (scriptSpec != null)
                {
                    if (string.Equals(SpecDescription, scriptSpec.SpecDescription))
                    {
                        if (SpecInteractive == scriptSpec.SpecInteractive)
                        {
                            if (string.Equals(SpecName, scriptSpec.SpecName))
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, SpecTestRunSpecs, scriptSpec.SpecTestRunSpecs);
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Typed form with the same field order. It uses the ER form of F# generic equality for the
        /// spec sequence and returns false for a null argument.
        /// </summary>
        public bool Equals(ScriptSpec obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(SpecDescription, obj.SpecDescription))
                    {
                        if (SpecInteractive == obj.SpecInteractive)
                        {
                            if (string.Equals(SpecName, obj.SpecName))
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(SpecTestRunSpecs, obj.SpecTestRunSpecs);
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        public sealed override bool Equals(object obj)
        {
            ScriptSpec scriptSpec = obj as ScriptSpec;
            if (scriptSpec != null)
            {
                return Equals(scriptSpec);
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable snapshot of a test run still in progress: elapsed time, a GUID string, localized
    /// description and name, percent complete as a signed int, and an optional start time. It
    /// supports full ordering, starting with ElapsedTime, so sorting snapshots orders them by how
    /// long each had been running. Ties are broken by the remaining fields in declaration order.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class TestRunProgress : IEquatable<TestRunProgress>, IStructuralEquatable, IComparable<TestRunProgress>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal TimeSpan ProgressElapsedTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ProgressGuid;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ProgressLocalizedDescription;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ProgressLocalizedName;

        /// <summary>
        /// A signed int; the constructor does not restrict its range. Ordering compares it
        /// numerically, so -1 sorts before 0 and 150 after 100.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int ProgressPercentComplete;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<DateTime> ProgressStartTime;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public TimeSpan ElapsedTime
        {
            get { return ProgressElapsedTime; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Guid
        {
            get { return ProgressGuid; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string LocalizedDescription
        {
            get { return ProgressLocalizedDescription; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string LocalizedName
        {
            get { return ProgressLocalizedName; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public int PercentComplete
        {
            get { return ProgressPercentComplete; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpOption<DateTime> StartTime
        {
            get { return ProgressStartTime; }
        }

        /// <summary>
        /// Six values in record field order, stored unchanged; a null StartTime is F#'s None.
        /// </summary>
        public TestRunProgress(TimeSpan elapsedTime, string guid, string localizedDescription, string localizedName, int percentComplete, FSharpOption<DateTime> startTime)
        {
            this.ProgressElapsedTime = elapsedTime;
            this.ProgressGuid = guid;
            this.ProgressLocalizedDescription = localizedDescription;
            this.ProgressLocalizedName = localizedName;
            this.ProgressPercentComplete = percentComplete;
            this.ProgressStartTime = startTime;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TestRunProgress, string>>(new PrintfFormat<FSharpFunc<TestRunProgress, string>, Unit, string, string, TestRunProgress>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Continues the ordering once ElapsedTime ties. It compares Guid, LocalizedDescription and
        /// LocalizedName ordinally, then PercentComplete numerically, then StartTime through F#
        /// generic comparison with comp. Example: two snapshots with equal elapsed time and equal
        /// strings but 40 and 75 percent give -1 before StartTime is looked at.
        /// </summary>
        private int CompareRemainingFields(TestRunProgress other, IComparer comp)
        {
            int result = string.CompareOrdinal(ProgressGuid, other.ProgressGuid);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(ProgressLocalizedDescription, other.ProgressLocalizedDescription);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(ProgressLocalizedName, other.ProgressLocalizedName);
            if (result != 0)
            {
                return result;
            }

            if (ProgressPercentComplete < other.ProgressPercentComplete)
            {
                return -1;
            }

            if (ProgressPercentComplete > other.ProgressPercentComplete)
            {
                return 1;
            }

            // Option comparison: None against Some(t) is negative, Some(t) against None is
            // positive, and two Some values compare their DateTimes by ticks.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, ProgressStartTime, other.ProgressStartTime);
        }

        /// <summary>
        /// Typed ordering that uses F#'s default generic comparer for the TimeSpan and option
        /// fields; a null argument makes this instance the greater one. A nonzero ElapsedTime
        /// comparison is returned as it is, and only a tie moves on to CompareRemainingFields.
        /// </summary>
        public int CompareTo(TestRunProgress obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, ProgressElapsedTime, obj.ProgressElapsedTime);
                    if (num < 0)
                    {
                        return num;
                    }

                    if (num > 0)
                    {
                        return num;
                    }

                    return CompareRemainingFields(obj, LanguagePrimitives.GenericComparer);
                }

                return 1;
            }

            if (obj != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// IComparable entry. Any object that is not a TestRunProgress throws InvalidCastException
        /// at the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((TestRunProgress)obj);
        }

        /// <summary>
        /// Structural form for F# compare. Unlike TestRunTip and TestResult, it passes comp on to
        /// the TimeSpan and option comparisons, so a custom comparer can change the result for
        /// those fields.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            TestRunProgress testRunProgress = (TestRunProgress)obj;
            if (this != null)
            {
                if ((TestRunProgress)obj != null)
                {
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, ProgressElapsedTime, testRunProgress.ProgressElapsedTime);
                    if (num < 0)
                    {
                        return num;
                    }

                    if (num > 0)
                    {
                        return num;
                    }

                    return CompareRemainingFields(testRunProgress, comp);
                }

                return 1;
            }

            if ((TestRunProgress)obj != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Folds StartTime, PercentComplete, LocalizedName, LocalizedDescription, Guid and finally
        /// ElapsedTime. Example: from 0 with StartTime None, the first step gives -1640531527, and
        /// a PercentComplete of 50 is then added to the shifted sum of that value plus the
        /// constant.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            int hash = 0;
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ProgressStartTime));
            hash = CombineHash(hash, ProgressPercentComplete);
            hash = CombineHash(hash, HashString(ProgressLocalizedName));
            hash = CombineHash(hash, HashString(ProgressLocalizedDescription));
            hash = CombineHash(hash, HashString(ProgressGuid));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ProgressElapsedTime));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks ElapsedTime with comp, then the three strings, PercentComplete and StartTime. It
        /// uses the same six fields as CompareTo, so snapshots equal here also compare as 0 there.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                TestRunProgress testRunProgress = obj as TestRunProgress;
                if (testRunProgress != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ProgressElapsedTime, testRunProgress.ProgressElapsedTime))
                    {
                        if (string.Equals(ProgressGuid, testRunProgress.ProgressGuid))
                        {
                            if (string.Equals(ProgressLocalizedDescription, testRunProgress.ProgressLocalizedDescription))
                            {
                                if (string.Equals(ProgressLocalizedName, testRunProgress.ProgressLocalizedName))
                                {
                                    if (ProgressPercentComplete == testRunProgress.ProgressPercentComplete)
                                    {
                                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ProgressStartTime, testRunProgress.ProgressStartTime);
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Typed form using the ER form of F# generic equality for ElapsedTime and StartTime; a
        /// null argument gives false.
        /// </summary>
        public bool Equals(TestRunProgress obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ProgressElapsedTime, obj.ProgressElapsedTime))
                    {
                        if (string.Equals(ProgressGuid, obj.ProgressGuid))
                        {
                            if (string.Equals(ProgressLocalizedDescription, obj.ProgressLocalizedDescription))
                            {
                                if (string.Equals(ProgressLocalizedName, obj.ProgressLocalizedName))
                                {
                                    if (ProgressPercentComplete == obj.ProgressPercentComplete)
                                    {
                                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ProgressStartTime, obj.ProgressStartTime);
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Defers to the typed overload for a TestRunProgress; null or any other type gives false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            TestRunProgress testRunProgress = obj as TestRunProgress;
            if (testRunProgress != null)
            {
                return Equals(testRunProgress);
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable snapshot of a multi-pass group of test runs on one device. It holds a customer
    /// error code, the DeviceAndTestRecords.Device, a key, a localized name, an optional overall
    /// result, the overall percent, the runs still queued as TestRunSpec values, the optional run
    /// in progress as a TestRunProgress, and the TestRunCompletion records of finished runs.
    /// ScriptProgress holds a sequence of these. Device must not be null on an instance that is
    /// hashed, or on which Equals is called.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class MultipassTestRunsProgress : IEquatable<MultipassTestRunsProgress>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string MultipassProgressCustomerErrorCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DeviceAndTestRecords.Device MultipassProgressDevice;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string MultipassProgressKey;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string MultipassProgressLocalizedName;

        /// <summary>
        /// None (null) equals only None; Some values are compared with TestResult's structural
        /// equality and hashed through its GetHashCode(comp).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<TestResult> MultipassProgressOverallCompletedResult;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int MultipassProgressOverallPercentComplete;

        /// <summary>
        /// Queued specs are kept by reference; equality and hashing go through F# generic equality,
        /// so for arrays and lists the order of the queue matters.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<DeviceAndTestRecords.TestRunSpec> MultipassProgressTestRunsQueued;

        /// <summary>
        /// Optional run in progress. When it is Some, all six fields of the nested TestRunProgress
        /// take part in this record's equality and hash.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<TestRunProgress> MultipassProgressTestRunRunning;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<TestRunCompletion> MultipassProgressTestRunsCompleted;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string CustomerErrorCode
        {
            get { return MultipassProgressCustomerErrorCode; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public DeviceAndTestRecords.Device Device
        {
            get { return MultipassProgressDevice; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Key
        {
            get { return MultipassProgressKey; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string LocalizedName
        {
            get { return MultipassProgressLocalizedName; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpOption<TestResult> OverallCompletedResult
        {
            get { return MultipassProgressOverallCompletedResult; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public int OverallPercentComplete
        {
            get { return MultipassProgressOverallPercentComplete; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public IEnumerable<DeviceAndTestRecords.TestRunSpec> TestRunsQueued
        {
            get { return MultipassProgressTestRunsQueued; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public FSharpOption<TestRunProgress> TestRunRunning
        {
            get { return MultipassProgressTestRunRunning; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public IEnumerable<TestRunCompletion> TestRunsCompleted
        {
            get { return MultipassProgressTestRunsCompleted; }
        }

        /// <summary>
        /// Nine values in record field order, stored unchanged; no relation between the queued,
        /// running and completed fields is checked here.
        /// </summary>
        public MultipassTestRunsProgress(string customerErrorCode, DeviceAndTestRecords.Device device, string key, string localizedName, FSharpOption<TestResult> overallCompletedResult, int overallPercentComplete, IEnumerable<DeviceAndTestRecords.TestRunSpec> testRunsQueued, FSharpOption<TestRunProgress> testRunRunning, IEnumerable<TestRunCompletion> testRunsCompleted)
        {
            this.MultipassProgressCustomerErrorCode = customerErrorCode;
            this.MultipassProgressDevice = device;
            this.MultipassProgressKey = key;
            this.MultipassProgressLocalizedName = localizedName;
            this.MultipassProgressOverallCompletedResult = overallCompletedResult;
            this.MultipassProgressOverallPercentComplete = overallPercentComplete;
            this.MultipassProgressTestRunsQueued = testRunsQueued;
            this.MultipassProgressTestRunRunning = testRunRunning;
            this.MultipassProgressTestRunsCompleted = testRunsCompleted;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MultipassTestRunsProgress, string>>(new PrintfFormat<FSharpFunc<MultipassTestRunsProgress, string>, Unit, string, string, MultipassTestRunsProgress>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Folds nine fields from TestRunsCompleted back to CustomerErrorCode. Device is hashed by
        /// calling its own GetHashCode(comp), so a null Device throws here; null strings, null
        /// sequences and None options each contribute 0.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            int hash = 0;
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, MultipassProgressTestRunsCompleted));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, MultipassProgressTestRunRunning));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, MultipassProgressTestRunsQueued));
            hash = CombineHash(hash, MultipassProgressOverallPercentComplete);
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, MultipassProgressOverallCompletedResult));
            hash = CombineHash(hash, HashString(MultipassProgressLocalizedName));
            hash = CombineHash(hash, HashString(MultipassProgressKey));
            hash = CombineHash(hash, MultipassProgressDevice.GetHashCode(comp));
            hash = CombineHash(hash, HashString(MultipassProgressCustomerErrorCode));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares CustomerErrorCode first, then Device through its comparer-based Equals, then
        /// the rest in declaration order. comp is passed to the options and sequences, so nested
        /// progress and completion records are compared with the same comparer.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                MultipassTestRunsProgress multipassTestRunsProgress = obj as MultipassTestRunsProgress;
                if (multipassTestRunsProgress != null)
                {
                    if (string.Equals(MultipassProgressCustomerErrorCode, multipassTestRunsProgress.MultipassProgressCustomerErrorCode))
                    {
                        // The devices are read into locals and compared with Equals(object, comp);
                        // a null Device on this record throws, while the other record's Device is
                        // passed as an argument.
                        DeviceAndTestRecords.Device value = MultipassProgressDevice;
                        DeviceAndTestRecords.Device other = multipassTestRunsProgress.MultipassProgressDevice;
                        if (value.Equals((object)other, comp))
                        {
                            if (string.Equals(MultipassProgressKey, multipassTestRunsProgress.MultipassProgressKey))
                            {
                                if (string.Equals(MultipassProgressLocalizedName, multipassTestRunsProgress.MultipassProgressLocalizedName))
                                {
                                    // The generic argument FSharpOption<TestResult> is spelled
                                    // out; the comparison is the same F# generic equality used for
                                    // the other optional fields.
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<TestResult>>(comp, MultipassProgressOverallCompletedResult, multipassTestRunsProgress.MultipassProgressOverallCompletedResult))
                                    {
                                        if (MultipassProgressOverallPercentComplete == multipassTestRunsProgress.MultipassProgressOverallPercentComplete)
                                        {
                                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, MultipassProgressTestRunsQueued, multipassTestRunsProgress.MultipassProgressTestRunsQueued))
                                            {
                                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<TestRunProgress>>(comp, MultipassProgressTestRunRunning, multipassTestRunsProgress.MultipassProgressTestRunRunning))
                                                {
                                                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, MultipassProgressTestRunsCompleted, multipassTestRunsProgress.MultipassProgressTestRunsCompleted);
                                                }

                                                return false;
                                            }

                                            return false;
                                        }

                                        return false;
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Typed form; a null argument gives false. Device is compared with a direct Equals call,
        /// and the option and sequence fields use the ER form of F# generic equality.
        /// </summary>
        public bool Equals(MultipassTestRunsProgress obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(MultipassProgressCustomerErrorCode, obj.MultipassProgressCustomerErrorCode))
                    {
                        // Calls Equals on this record's Device, so a null Device here throws
                        // NullReferenceException before the remaining fields are compared.
                        if (MultipassProgressDevice.Equals(obj.MultipassProgressDevice))
                        {
                            if (string.Equals(MultipassProgressKey, obj.MultipassProgressKey))
                            {
                                if (string.Equals(MultipassProgressLocalizedName, obj.MultipassProgressLocalizedName))
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(MultipassProgressOverallCompletedResult, obj.MultipassProgressOverallCompletedResult))
                                    {
                                        if (MultipassProgressOverallPercentComplete == obj.MultipassProgressOverallPercentComplete)
                                        {
                                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(MultipassProgressTestRunsQueued, obj.MultipassProgressTestRunsQueued))
                                            {
                                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(MultipassProgressTestRunRunning, obj.MultipassProgressTestRunRunning))
                                                {
                                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(MultipassProgressTestRunsCompleted, obj.MultipassProgressTestRunsCompleted);
                                                }

                                                return false;
                                            }

                                            return false;
                                        }

                                        return false;
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        public sealed override bool Equals(object obj)
        {
            MultipassTestRunsProgress multipassTestRunsProgress = obj as MultipassTestRunsProgress;
            if (multipassTestRunsProgress != null)
            {
                return Equals(multipassTestRunsProgress);
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable top-level progress snapshot for a running script: a description, elapsed time, a
    /// name, a GUID string, an unsigned percent complete, and one MultipassTestRunsProgress per
    /// multi-pass group. Equality and hashing reach down through each group's running
    /// TestRunProgress and completed TestRunCompletion records. When the sequences are F# lists or
    /// arrays, two snapshots are equal only if every nested value matches.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ScriptProgress : IEquatable<ScriptProgress>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ScriptProgressDescription;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal TimeSpan ScriptProgressElapsedTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ScriptProgressName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ScriptProgressGuid;

        /// <summary>
        /// Unsigned here, while TestRunProgress and MultipassTestRunsProgress use a signed int for
        /// their percentages. Hashing casts it to int, so values up to int.MaxValue enter
        /// unchanged.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal uint ScriptProgressPercentComplete;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<MultipassTestRunsProgress> ScriptProgressMultipassTestRuns;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Description
        {
            get { return ScriptProgressDescription; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public TimeSpan ElapsedTime
        {
            get { return ScriptProgressElapsedTime; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Name
        {
            get { return ScriptProgressName; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string Guid
        {
            get { return ScriptProgressGuid; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public uint PercentComplete
        {
            get { return ScriptProgressPercentComplete; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public IEnumerable<MultipassTestRunsProgress> MultipassTestRuns
        {
            get { return ScriptProgressMultipassTestRuns; }
        }

        /// <summary>
        /// Six values in record field order; the group sequence is stored by reference without
        /// being enumerated.
        /// </summary>
        public ScriptProgress(string description, TimeSpan elapsedTime, string name, string guid, uint percentComplete, IEnumerable<MultipassTestRunsProgress> multipassTestRuns)
        {
            this.ScriptProgressDescription = description;
            this.ScriptProgressElapsedTime = elapsedTime;
            this.ScriptProgressName = name;
            this.ScriptProgressGuid = guid;
            this.ScriptProgressPercentComplete = percentComplete;
            this.ScriptProgressMultipassTestRuns = multipassTestRuns;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ScriptProgress, string>>(new PrintfFormat<FSharpFunc<ScriptProgress, string>, Unit, string, string, ScriptProgress>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Folds the groups first and Description last, the reverse of field order. Each group is
        /// hashed through comp, which in turn hashes its Device, options and nested run records.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            int hash = 0;
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ScriptProgressMultipassTestRuns));
            hash = CombineHash(hash, (int)ScriptProgressPercentComplete);
            hash = CombineHash(hash, HashString(ScriptProgressGuid));
            hash = CombineHash(hash, HashString(ScriptProgressName));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ScriptProgressElapsedTime));
            hash = CombineHash(hash, HashString(ScriptProgressDescription));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares Description, ElapsedTime, Name, Guid and PercentComplete before the group
        /// sequence. A differing scalar field ends the check without walking the nested groups,
        /// which are the costliest part to compare.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                ScriptProgress scriptProgress = obj as ScriptProgress;
                if (scriptProgress != null)
                {
                    if (string.Equals(ScriptProgressDescription, scriptProgress.ScriptProgressDescription))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ScriptProgressElapsedTime, scriptProgress.ScriptProgressElapsedTime))
                        {
                            if (string.Equals(ScriptProgressName, scriptProgress.ScriptProgressName))
                            {
                                if (string.Equals(ScriptProgressGuid, scriptProgress.ScriptProgressGuid))
                                {
                                    if (ScriptProgressPercentComplete == scriptProgress.ScriptProgressPercentComplete)
                                    {
                                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ScriptProgressMultipassTestRuns, scriptProgress.ScriptProgressMultipassTestRuns);
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Typed form; null gives false. The ER form of F# generic equality handles ElapsedTime and
        /// the group sequence.
        /// </summary>
        public bool Equals(ScriptProgress obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(ScriptProgressDescription, obj.ScriptProgressDescription))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ScriptProgressElapsedTime, obj.ScriptProgressElapsedTime))
                        {
                            if (string.Equals(ScriptProgressName, obj.ScriptProgressName))
                            {
                                if (string.Equals(ScriptProgressGuid, obj.ScriptProgressGuid))
                                {
                                    if (ScriptProgressPercentComplete == obj.ScriptProgressPercentComplete)
                                    {
                                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ScriptProgressMultipassTestRuns, obj.ScriptProgressMultipassTestRuns);
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Narrows with as and defers to the typed overload; null and other types give false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ScriptProgress scriptProgress = obj as ScriptProgress;
            if (scriptProgress != null)
            {
                return Equals(scriptProgress);
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable outcome of a multi-pass group on one device. It holds a customer error code, the
    /// Device, a key, a localized name, a module GUID string, the overall TestResult, the
    /// DeviceAndTestRecords.TestParameter values, and the TestRunCompletion record of each run.
    /// Device and Result must both be non-null on an instance that is hashed, or on which Equals is
    /// called.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class MultipassTestRunsCompletion : IEquatable<MultipassTestRunsCompletion>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string MultipassCompletionCustomerErrorCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DeviceAndTestRecords.Device MultipassCompletionDevice;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string MultipassCompletionKey;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string MultipassCompletionLocalizedName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string MultipassCompletionModuleGuid;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal TestResult MultipassCompletionResult;

        /// <summary>
        /// Compared and hashed with F# generic equality. For arrays and lists, order matters: the
        /// same parameters in a different order make two records unequal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<DeviceAndTestRecords.TestParameter> MultipassCompletionParameters;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<TestRunCompletion> MultipassCompletionTestRuns;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string CustomerErrorCode
        {
            get { return MultipassCompletionCustomerErrorCode; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public DeviceAndTestRecords.Device Device
        {
            get { return MultipassCompletionDevice; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Key
        {
            get { return MultipassCompletionKey; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string LocalizedName
        {
            get { return MultipassCompletionLocalizedName; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string ModuleGuid
        {
            get { return MultipassCompletionModuleGuid; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public TestResult Result
        {
            get { return MultipassCompletionResult; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public IEnumerable<DeviceAndTestRecords.TestParameter> Parameters
        {
            get { return MultipassCompletionParameters; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public IEnumerable<TestRunCompletion> TestRuns
        {
            get { return MultipassCompletionTestRuns; }
        }

        /// <summary>
        /// Eight values in record field order, stored unchanged; a null device or result is
        /// accepted here and only throws once hashing or Equals is called on this instance.
        /// </summary>
        public MultipassTestRunsCompletion(string customerErrorCode, DeviceAndTestRecords.Device device, string key, string localizedName, string moduleGuid, TestResult result, IEnumerable<DeviceAndTestRecords.TestParameter> parameters, IEnumerable<TestRunCompletion> testRuns)
        {
            this.MultipassCompletionCustomerErrorCode = customerErrorCode;
            this.MultipassCompletionDevice = device;
            this.MultipassCompletionKey = key;
            this.MultipassCompletionLocalizedName = localizedName;
            this.MultipassCompletionModuleGuid = moduleGuid;
            this.MultipassCompletionResult = result;
            this.MultipassCompletionParameters = parameters;
            this.MultipassCompletionTestRuns = testRuns;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MultipassTestRunsCompletion, string>>(new PrintfFormat<FSharpFunc<MultipassTestRunsCompletion, string>, Unit, string, string, MultipassTestRunsCompletion>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Folds TestRuns, Parameters, Result, ModuleGuid, LocalizedName, Key, Device and
        /// CustomerErrorCode, in that order. Result and Device are hashed by direct calls to their
        /// GetHashCode(comp), and the sequences go through F#'s generic hash.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            int hash = 0;
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, MultipassCompletionTestRuns));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, MultipassCompletionParameters));
            hash = CombineHash(hash, MultipassCompletionResult.GetHashCode(comp));
            hash = CombineHash(hash, HashString(MultipassCompletionModuleGuid));
            hash = CombineHash(hash, HashString(MultipassCompletionLocalizedName));
            hash = CombineHash(hash, HashString(MultipassCompletionKey));
            hash = CombineHash(hash, MultipassCompletionDevice.GetHashCode(comp));
            hash = CombineHash(hash, HashString(MultipassCompletionCustomerErrorCode));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares eight fields in declaration order. Device and Result are each compared through
        /// their own Equals(object, comp), so a null on the other record gives false while a null
        /// on this record throws.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                MultipassTestRunsCompletion multipassTestRunsCompletion = obj as MultipassTestRunsCompletion;
                if (multipassTestRunsCompletion != null)
                {
                    if (string.Equals(MultipassCompletionCustomerErrorCode, multipassTestRunsCompletion.MultipassCompletionCustomerErrorCode))
                    {
                        DeviceAndTestRecords.Device value = MultipassCompletionDevice;
                        DeviceAndTestRecords.Device other = multipassTestRunsCompletion.MultipassCompletionDevice;
                        if (value.Equals((object)other, comp))
                        {
                            if (string.Equals(MultipassCompletionKey, multipassTestRunsCompletion.MultipassCompletionKey))
                            {
                                if (string.Equals(MultipassCompletionLocalizedName, multipassTestRunsCompletion.MultipassCompletionLocalizedName))
                                {
                                    if (string.Equals(MultipassCompletionModuleGuid, multipassTestRunsCompletion.MultipassCompletionModuleGuid))
                                    {
                                        // The second pair of locals holds the two TestResult
                                        // values; this comparison runs only after Device, Key,
                                        // LocalizedName and ModuleGuid have matched.
                                        TestResult value2 = MultipassCompletionResult;
                                        TestResult other2 = multipassTestRunsCompletion.MultipassCompletionResult;
                                        if (value2.Equals((object)other2, comp))
                                        {
                                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, MultipassCompletionParameters, multipassTestRunsCompletion.MultipassCompletionParameters))
                                            {
                                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, MultipassCompletionTestRuns, multipassTestRunsCompletion.MultipassCompletionTestRuns);
                                            }

                                            return false;
                                        }

                                        return false;
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Typed form; null gives false. Device and Result use their own Equals, and Parameters and
        /// TestRuns use the ER form of F# generic equality.
        /// </summary>
        public bool Equals(MultipassTestRunsCompletion obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(MultipassCompletionCustomerErrorCode, obj.MultipassCompletionCustomerErrorCode))
                    {
                        if (MultipassCompletionDevice.Equals(obj.MultipassCompletionDevice))
                        {
                            if (string.Equals(MultipassCompletionKey, obj.MultipassCompletionKey))
                            {
                                if (string.Equals(MultipassCompletionLocalizedName, obj.MultipassCompletionLocalizedName))
                                {
                                    if (string.Equals(MultipassCompletionModuleGuid, obj.MultipassCompletionModuleGuid))
                                    {
                                        if (MultipassCompletionResult.Equals(obj.MultipassCompletionResult))
                                        {
                                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(MultipassCompletionParameters, obj.MultipassCompletionParameters))
                                            {
                                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(MultipassCompletionTestRuns, obj.MultipassCompletionTestRuns);
                                            }

                                            return false;
                                        }

                                        return false;
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Defers to the typed overload for a MultipassTestRunsCompletion and returns false for
        /// anything else, including null.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            MultipassTestRunsCompletion multipassTestRunsCompletion = obj as MultipassTestRunsCompletion;
            if (multipassTestRunsCompletion != null)
            {
                return Equals(multipassTestRunsCompletion);
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable final record for a whole script run: completed passes, description, elapsed time,
    /// GUID string, name, the overall TestResult, optional source XML text, finish and start times,
    /// and one MultipassTestRunsCompletion per group. It sits at the root of the completion
    /// records. Its equality and hash therefore reach through every group, run, event and tip it
    /// holds.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ScriptComplete : IEquatable<ScriptComplete>, IStructuralEquatable
    {
        /// <summary>
        /// A signed int, while TestRunCompletion's CurrentPass is unsigned; it enters the hash
        /// unchanged as the last fold step.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int ScriptCompleteCompletedPasses;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ScriptCompleteDescription;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal TimeSpan ScriptCompleteElapsedTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ScriptCompleteGuid;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ScriptCompleteName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal TestResult ScriptCompleteResult;

        /// <summary>
        /// Optional XML text. None is null and differs from any Some value, and two Some values
        /// compare by string equality.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> ScriptCompleteSourceXml;

        /// <summary>
        /// TimeFinished, TimeStarted and ElapsedTime are stored independently; no value here is
        /// derived from the others, so each takes part in equality separately.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime ScriptCompleteTimeFinished;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime ScriptCompleteTimeStarted;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IEnumerable<MultipassTestRunsCompletion> ScriptCompleteMultipassTestRuns;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int CompletedPasses
        {
            get { return ScriptCompleteCompletedPasses; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Description
        {
            get { return ScriptCompleteDescription; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public TimeSpan ElapsedTime
        {
            get { return ScriptCompleteElapsedTime; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string Guid
        {
            get { return ScriptCompleteGuid; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string Name
        {
            get { return ScriptCompleteName; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public TestResult Result
        {
            get { return ScriptCompleteResult; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpOption<string> SourceXML
        {
            get { return ScriptCompleteSourceXml; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public DateTime TimeFinished
        {
            get { return ScriptCompleteTimeFinished; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public DateTime TimeStarted
        {
            get { return ScriptCompleteTimeStarted; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public IEnumerable<MultipassTestRunsCompletion> MultipassTestRuns
        {
            get { return ScriptCompleteMultipassTestRuns; }
        }

        /// <summary>
        /// The argument list follows the field order, so TimeFinished comes before TimeStarted.
        /// Callers passing positional arguments must supply the finish time first.
        /// </summary>
        public ScriptComplete(int completedPasses, string description, TimeSpan elapsedTime, string guid, string name, TestResult result, FSharpOption<string> sourceXML, DateTime timeFinished, DateTime timeStarted, IEnumerable<MultipassTestRunsCompletion> multipassTestRuns)
        {
            this.ScriptCompleteCompletedPasses = completedPasses;
            this.ScriptCompleteDescription = description;
            this.ScriptCompleteElapsedTime = elapsedTime;
            this.ScriptCompleteGuid = guid;
            this.ScriptCompleteName = name;
            this.ScriptCompleteResult = result;
            this.ScriptCompleteSourceXml = sourceXML;
            this.ScriptCompleteTimeFinished = timeFinished;
            this.ScriptCompleteTimeStarted = timeStarted;
            this.ScriptCompleteMultipassTestRuns = multipassTestRuns;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ScriptComplete, string>>(new PrintfFormat<FSharpFunc<ScriptComplete, string>, Unit, string, string, ScriptComplete>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Folds ten fields from MultipassTestRuns back to CompletedPasses. Result is hashed by a
        /// direct GetHashCode(comp) call, so a null Result throws; a None SourceXml contributes 0.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            int hash = 0;
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ScriptCompleteMultipassTestRuns));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ScriptCompleteTimeStarted));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ScriptCompleteTimeFinished));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ScriptCompleteSourceXml));
            hash = CombineHash(hash, ScriptCompleteResult.GetHashCode(comp));
            hash = CombineHash(hash, HashString(ScriptCompleteName));
            hash = CombineHash(hash, HashString(ScriptCompleteGuid));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ScriptCompleteElapsedTime));
            hash = CombineHash(hash, HashString(ScriptCompleteDescription));
            hash = CombineHash(hash, ScriptCompleteCompletedPasses);
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares the ten fields in declaration order, with scalar and string fields first, and
        /// passes comp to the TimeSpan, option, DateTime and group comparisons. The nested
        /// TestResult is compared through its comparer overload after Name has matched.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                ScriptComplete scriptComplete = obj as ScriptComplete;
                if (scriptComplete != null)
                {
                    if (ScriptCompleteCompletedPasses == scriptComplete.ScriptCompleteCompletedPasses)
                    {
                        if (string.Equals(ScriptCompleteDescription, scriptComplete.ScriptCompleteDescription))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ScriptCompleteElapsedTime, scriptComplete.ScriptCompleteElapsedTime))
                            {
                                if (string.Equals(ScriptCompleteGuid, scriptComplete.ScriptCompleteGuid))
                                {
                                    if (string.Equals(ScriptCompleteName, scriptComplete.ScriptCompleteName))
                                    {
                                        TestResult value = ScriptCompleteResult;
                                        TestResult other = scriptComplete.ScriptCompleteResult;
                                        if (value.Equals((object)other, comp))
                                        {
                                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ScriptCompleteSourceXml, scriptComplete.ScriptCompleteSourceXml))
                                            {
                                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ScriptCompleteTimeFinished, scriptComplete.ScriptCompleteTimeFinished))
                                                {
                                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ScriptCompleteTimeStarted, scriptComplete.ScriptCompleteTimeStarted))
                                                    {
                                                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ScriptCompleteMultipassTestRuns, scriptComplete.ScriptCompleteMultipassTestRuns);
                                                    }

                                                    return false;
                                                }

                                                return false;
                                            }

                                            return false;
                                        }

                                        return false;
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Typed form; null gives false. Result uses its typed Equals, and the remaining non-string
        /// fields use the ER form of F# generic equality.
        /// </summary>
        public bool Equals(ScriptComplete obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (ScriptCompleteCompletedPasses == obj.ScriptCompleteCompletedPasses)
                    {
                        if (string.Equals(ScriptCompleteDescription, obj.ScriptCompleteDescription))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ScriptCompleteElapsedTime, obj.ScriptCompleteElapsedTime))
                            {
                                if (string.Equals(ScriptCompleteGuid, obj.ScriptCompleteGuid))
                                {
                                    if (string.Equals(ScriptCompleteName, obj.ScriptCompleteName))
                                    {
                                        if (ScriptCompleteResult.Equals(obj.ScriptCompleteResult))
                                        {
                                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ScriptCompleteSourceXml, obj.ScriptCompleteSourceXml))
                                            {
                                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ScriptCompleteTimeFinished, obj.ScriptCompleteTimeFinished))
                                                {
                                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ScriptCompleteTimeStarted, obj.ScriptCompleteTimeStarted))
                                                    {
                                                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ScriptCompleteMultipassTestRuns, obj.ScriptCompleteMultipassTestRuns);
                                                    }

                                                    return false;
                                                }

                                                return false;
                                            }

                                            return false;
                                        }

                                        return false;
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Narrows obj with as; a ScriptComplete goes to the typed overload, and anything else,
        /// including null, gives false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ScriptComplete scriptComplete = obj as ScriptComplete;
            if (scriptComplete != null)
            {
                return Equals(scriptComplete);
            }

            return false;
        }
    }
}
