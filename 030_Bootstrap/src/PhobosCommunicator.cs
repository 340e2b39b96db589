/*
 * Defines two notification record types and a two-case message type that wraps one of them, each
 * with structural equality, hashing and ordering. A completion record holds an id, a version, a
 * result value and a completion time. An HTML update record holds an id, a version, a target
 * element id and HTML text. PhobosCommunicationMessages is an abstract base with two nested case
 * classes, each holding one record. Its compare, equality and hash members first separate the
 * cases by tag and then hand the wrapped records to the records' own members. The two static
 * helpers hold the completion record's ordering, so both of its CompareTo overloads share one
 * field-by-field sequence.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using static Torritix.Notification.V1;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class PhobosCommunicator
{
  /// <summary>
  /// Orders two completion records field by field: Id by ordinal string comparison, then Version,
  /// then Result by its underlying enum value, then CompletionTime through the FSharp.Core generic
  /// comparer. The first non-zero step decides the result. A null obj returns 1, so this record
  /// sorts after it. For example, equal ids with versions 3 and 5 stop at the version step and
  /// return -1.
  /// </summary>
  internal static int CompareCompletionRecords(PhobosCommunicator.NotificationCompletionRecord @this, PhobosCommunicator.NotificationCompletionRecord obj, Unit unitVar)
  {
    if (obj != null)
    {
      // CompareOrdinal compares UTF-16 code units, so "B" sorts before "a", and a null id sorts
      // before any non-null id.
      int idResult = string.CompareOrdinal(@this.recordId, obj.recordId);
      // A non-zero ordinal result is returned as is, not clamped, so callers must test only its
      // sign and not expect exactly -1 or 1.
      if (idResult < 0)
        return idResult;
      if (idResult > 0)
        return idResult;
      int thisVersion = @this.recordVersion;
      int otherVersion = obj.recordVersion;
      // The nested conditional maps the two ints to -1, 0 or 1 without subtracting, which avoids
      // overflow: int.MinValue against 1 gives -1 here, whereas int.MinValue - 1 would wrap to
      // int.MaxValue and give the wrong sign.
      int versionResult = thisVersion >= otherVersion ? (thisVersion > otherVersion ? 1 : 0) : -1;
      if (versionResult < 0)
        return versionResult;
      if (versionResult > 0)
        return versionResult;
      NotificationCompleteResultEnumV1 thisResult = @this.recordResult;
      NotificationCompleteResultEnumV1 otherResult = obj.recordResult;
      // Enum values compare by their underlying numbers, so the order of results follows the
      // numeric values assigned in NotificationCompleteResultEnumV1, not the alphabetical order of
      // their names.
      int resultResult = thisResult >= otherResult ? (thisResult > otherResult ? 1 : 0) : -1;
      if (resultResult < 0)
        return resultResult;
      if (resultResult > 0)
        return resultResult;
      // Completion time is the last tiebreaker; only records equal in id, version and result reach
      // this step.
      return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTime>(LanguagePrimitives.GenericComparer, @this.recordCompletionTime, obj.recordCompletionTime);
    }
    else
      return 1;
  }

  /// <summary>
  /// Uses the same ordering as CompareCompletionRecords but threads the caller's comparer into the
  /// final CompletionTime step. obj and objTemp are the same reference, seen once as object and
  /// once as a record. The type test on obj decides the null case, and the fields are read from
  /// objTemp.
  /// </summary>
  internal static int CompareCompletionRecordsWithComparer(IComparer comp, PhobosCommunicator.NotificationCompletionRecord @this, object obj, PhobosCommunicator.NotificationCompletionRecord objTemp, Unit unitVar)
  {
    // A null obj fails the as-test and falls through to the final return of 1; an object of
    // another type never reaches this point because the caller's cast has already thrown.
    if (obj as PhobosCommunicator.NotificationCompletionRecord != null)
    {
      int idResult = string.CompareOrdinal(@this.recordId, objTemp.recordId);
      if (idResult < 0)
        return idResult;
      if (idResult > 0)
        return idResult;
      int thisVersion = @this.recordVersion;
      int otherVersion = objTemp.recordVersion;
      int versionResult = thisVersion >= otherVersion ? (thisVersion > otherVersion ? 1 : 0) : -1;
      if (versionResult < 0)
        return versionResult;
      if (versionResult > 0)
        return versionResult;
      NotificationCompleteResultEnumV1 thisResult = @this.recordResult;
      NotificationCompleteResultEnumV1 otherResult = objTemp.recordResult;
      int resultResult = thisResult >= otherResult ? (thisResult > otherResult ? 1 : 0) : -1;
      if (resultResult < 0)
        return resultResult;
      if (resultResult > 0)
        return resultResult;
      // Only this step consults comp; the id, version and result steps give the same answer
      // whichever comparer is passed.
      return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTime>(comp, @this.recordCompletionTime, objTemp.recordCompletionTime);
    }
    else
      return 1;
  }

  /// <summary>
  /// Completion record with four fields exposed through read-only properties; the
  /// CompilationMapping indices 0 to 3 record the field order for FSharp.Core reflection.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.RecordType)]
  [Serializable]
  public sealed class NotificationCompletionRecord : IEquatable<PhobosCommunicator.NotificationCompletionRecord>, IStructuralEquatable, IComparable<PhobosCommunicator.NotificationCompletionRecord>, IComparable, System.Collections.IStructuralComparable
  {
    /// <summary>
    /// The backing fields are internal and hidden from the debugger; outside this assembly, the
    /// public properties are the only way to read them.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string recordId;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int recordVersion;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal NotificationCompleteResultEnumV1 recordResult;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal DateTime recordCompletionTime;

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public string Id => this.recordId;

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public int Version => this.recordVersion;

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public NotificationCompleteResultEnumV1 Result => this.recordResult;

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public DateTime CompletionTime => this.recordCompletionTime;

    /// <summary>
    /// Stores the arguments without checks; a null id is accepted, and the comparison, equality and
    /// hash members below all handle it.
    /// </summary>
    public NotificationCompletionRecord(string id, int version, NotificationCompleteResultEnumV1 result, DateTime completionTime)
    {
      this.recordId = id;
      this.recordVersion = version;
      this.recordResult = result;
      this.recordCompletionTime = completionTime;
    }

    /// <summary>
    /// Formats the record with the FSharp.Core %+A pattern, which prints field names with their
    /// values; a new format object is built on each call.
    /// </summary>
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PhobosCommunicator.NotificationCompletionRecord, string>>(new PrintfFormat<FSharpFunc<PhobosCommunicator.NotificationCompletionRecord, string>, Unit, string, string, PhobosCommunicator.NotificationCompletionRecord>("%+A")).Invoke(this);

    public int CompareTo(PhobosCommunicator.NotificationCompletionRecord obj)
    {
      // Hands off to the shared static ordering; a null obj yields 1.
      return PhobosCommunicator.CompareCompletionRecords(this, obj, null);
    }

    /// <summary>
    /// A null argument casts to null and returns 1; an argument of any other type throws
    /// InvalidCastException at the cast.
    /// </summary>
    public int CompareTo(object obj) => this.CompareTo((PhobosCommunicator.NotificationCompletionRecord) obj);

    public int CompareTo(object obj, IComparer comp)
    {
      // The cast throws InvalidCastException for a non-record obj before the comparer is used;
      // null passes the cast and ends as 1 in the helper.
      PhobosCommunicator.NotificationCompletionRecord objTemp = (PhobosCommunicator.NotificationCompletionRecord) obj;
      return PhobosCommunicator.CompareCompletionRecordsWithComparer(comp, this, obj, objTemp, null);
    }

    /// <summary>
    /// Folds the fields into one int in reverse declaration order, CompletionTime first and Id
    /// last, each step computing hash = C + (fieldHash + (hash &lt;&lt; 6) + (hash &gt;&gt; 2))
    /// with the same constant C. Starting from 0, the first step gives C plus the time's hash. comp
    /// is used only for the DateTime. The result is cast to its enum int value, the version is
    /// added directly, and a null id adds 0. Overflow wraps silently in the default unchecked
    /// context.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      int hash = 0;
      hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, this.recordCompletionTime) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + ((int) this.recordResult + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (this.recordVersion + ((hash << 6) + (hash >> 2)));
      string s = this.recordId;
      hash = -1640531527 + ((s != null ? s.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
      return hash;
    }

    /// <summary>
    /// The parameterless overload passes the FSharp.Core generic equality comparer, which reaches
    /// only the DateTime part of the hash.
    /// </summary>
    public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Returns false for null or for an object of another type. Otherwise it checks id with
    /// null-safe ordinal string.Equals, then version and result. CompletionTime is checked with
    /// comp only when those three already match.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      PhobosCommunicator.NotificationCompletionRecord completionRecord = obj as PhobosCommunicator.NotificationCompletionRecord;
      if (completionRecord == null)
        return false;
      if (!string.Equals(this.recordId, completionRecord.recordId) || this.recordVersion != completionRecord.recordVersion || this.recordResult != completionRecord.recordResult)
        return false;
      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime>(comp, this.recordCompletionTime, completionRecord.recordCompletionTime);
    }

    /// <summary>
    /// Typed equality with the same field order as the comparer overload, but the time check uses
    /// FSharp.Core's ER equality instead of a supplied comparer.
    /// </summary>
    public bool Equals(PhobosCommunicator.NotificationCompletionRecord obj)
    {
      if (obj == null)
        return false;
      if (!string.Equals(this.recordId, obj.recordId) || this.recordVersion != obj.recordVersion || this.recordResult != obj.recordResult)
        return false;
      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime>(this.recordCompletionTime, obj.recordCompletionTime);
    }

    /// <summary>
    /// Null and objects of any other type are unequal; a matching type goes on to the typed Equals.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      PhobosCommunicator.NotificationCompletionRecord completionRecord = obj as PhobosCommunicator.NotificationCompletionRecord;
      return completionRecord != null && this.Equals(completionRecord);
    }
  }

  /// <summary>
  /// HTML update record: an id and a version, plus the id of a target element and the HTML text for
  /// it, exposed through the same read-only property pattern. Every comparison and equality check
  /// is a direct ordinal string or int check, so a supplied comparer never changes the outcome.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.RecordType)]
  [Serializable]
  public sealed class NotificationHTMLUpdateRecord : IEquatable<PhobosCommunicator.NotificationHTMLUpdateRecord>, IStructuralEquatable, IComparable<PhobosCommunicator.NotificationHTMLUpdateRecord>, IComparable, System.Collections.IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string recordId;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int recordVersion;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string targetElementId;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string updatedHtml;

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public string Id => this.recordId;

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public int Version => this.recordVersion;

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public string ElementId => this.targetElementId;

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public string ElementHtml => this.updatedHtml;

    /// <summary>
    /// Stores all four values without checks; null strings are allowed, and each comparison,
    /// equality and hash member below handles them.
    /// </summary>
    public NotificationHTMLUpdateRecord(string id, int version, string elementId, string elementHtml)
    {
      this.recordId = id;
      this.recordVersion = version;
      this.targetElementId = elementId;
      this.updatedHtml = elementHtml;
    }

    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PhobosCommunicator.NotificationHTMLUpdateRecord, string>>(new PrintfFormat<FSharpFunc<PhobosCommunicator.NotificationHTMLUpdateRecord, string>, Unit, string, string, PhobosCommunicator.NotificationHTMLUpdateRecord>("%+A")).Invoke(this);

    /// <summary>
    /// Orders by id, version, element id and then HTML text, each compared ordinally, and the first
    /// non-zero step decides. For example, two updates with the same id and version that target "b"
    /// and "a" return a positive value at the element step, without reading the HTML. A null obj
    /// returns 1.
    /// </summary>
    public int CompareTo(PhobosCommunicator.NotificationHTMLUpdateRecord obj)
    {
      if (obj == null)
        return 1;
      int idResult = string.CompareOrdinal(this.recordId, obj.recordId);
      if (idResult < 0)
        return idResult;
      if (idResult > 0)
        return idResult;
      int thisVersion = this.recordVersion;
      int otherVersion = obj.recordVersion;
      // Gives a sign-only result without subtraction, so extreme version values cannot overflow.
      int versionResult = thisVersion >= otherVersion ? (thisVersion > otherVersion ? 1 : 0) : -1;
      if (versionResult < 0)
        return versionResult;
      if (versionResult > 0)
        return versionResult;
      int elementResult = string.CompareOrdinal(this.targetElementId, obj.targetElementId);
      if (elementResult < 0)
        return elementResult;
      if (elementResult > 0)
        return elementResult;
      // The HTML text is the last tiebreaker; its cost grows with the text length, and it runs
      // only when the three earlier fields tie.
      return string.CompareOrdinal(this.updatedHtml, obj.updatedHtml);
    }

    /// <summary>
    /// Null reaches the typed overload and gives 1; any other type throws InvalidCastException at
    /// the cast.
    /// </summary>
    public int CompareTo(object obj) => this.CompareTo((PhobosCommunicator.NotificationHTMLUpdateRecord) obj);

    /// <summary>
    /// Repeats the typed ordering; comp is accepted to satisfy IStructuralComparable but is never
    /// read, since every field is a string or an int compared directly.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      PhobosCommunicator.NotificationHTMLUpdateRecord updateRecord = (PhobosCommunicator.NotificationHTMLUpdateRecord) obj;
      if (updateRecord == null)
        return 1;
      int idResult = string.CompareOrdinal(this.recordId, updateRecord.recordId);
      if (idResult < 0)
        return idResult;
      if (idResult > 0)
        return idResult;
      int thisVersion = this.recordVersion;
      int otherVersion = updateRecord.recordVersion;
      int versionResult = thisVersion >= otherVersion ? (thisVersion > otherVersion ? 1 : 0) : -1;
      if (versionResult < 0)
        return versionResult;
      if (versionResult > 0)
        return versionResult;
      int elementResult = string.CompareOrdinal(this.targetElementId, updateRecord.targetElementId);
      if (elementResult < 0)
        return elementResult;
      if (elementResult > 0)
        return elementResult;
      return string.CompareOrdinal(this.updatedHtml, updateRecord.updatedHtml);
    }

    /// <summary>
    /// Uses the same mixing formula as the completion record, folding in the HTML first, then the
    /// element id, the version and finally the id; null strings add 0. comp is not consulted, and
    /// the string hashes come from string.GetHashCode.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      int hash = 0;
      string s1 = this.updatedHtml;
      hash = -1640531527 + ((s1 != null ? s1.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
      string s2 = this.targetElementId;
      hash = -1640531527 + ((s2 != null ? s2.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (this.recordVersion + ((hash << 6) + (hash >> 2)));
      string s3 = this.recordId;
      hash = -1640531527 + ((s3 != null ? s3.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
      return hash;
    }

    /// <summary>
    /// Passes the generic equality comparer, which the comparer overload ignores, so both overloads
    /// return the same value.
    /// </summary>
    public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Null or another type gives false. Id, version and element id are checked first, and the HTML
    /// text is compared only when all three match.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      PhobosCommunicator.NotificationHTMLUpdateRecord updateRecord = obj as PhobosCommunicator.NotificationHTMLUpdateRecord;
      if (updateRecord == null)
        return false;
      if (!string.Equals(this.recordId, updateRecord.recordId) || this.recordVersion != updateRecord.recordVersion || !string.Equals(this.targetElementId, updateRecord.targetElementId))
        return false;
      return string.Equals(this.updatedHtml, updateRecord.updatedHtml);
    }

    /// <summary>
    /// Typed counterpart with the same null-safe ordinal checks in the same order.
    /// </summary>
    public bool Equals(PhobosCommunicator.NotificationHTMLUpdateRecord obj)
    {
      if (obj == null)
        return false;
      if (!string.Equals(this.recordId, obj.recordId) || this.recordVersion != obj.recordVersion || !string.Equals(this.targetElementId, obj.targetElementId))
        return false;
      return string.Equals(this.updatedHtml, obj.updatedHtml);
    }

    /// <summary>
    /// Null and objects of other types are unequal; a matching type goes on to the typed Equals.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      PhobosCommunicator.NotificationHTMLUpdateRecord updateRecord = obj as PhobosCommunicator.NotificationHTMLUpdateRecord;
      return updateRecord != null && this.Equals(updateRecord);
    }
  }

  /// <summary>
  /// Abstract base for a message that is either a completion or an HTML update; the internal
  /// constructor keeps any further subclasses inside this assembly. The case is identified by
  /// runtime type: Tag is 1 for HTMLUpdateMessage and 0 otherwise. Every comparison and equality
  /// member checks the tags before it reads a payload.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.SumType)]
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public abstract class PhobosCommunicationMessages : IEquatable<PhobosCommunicator.PhobosCommunicationMessages>, IStructuralEquatable, IComparable<PhobosCommunicator.PhobosCommunicationMessages>, IComparable, System.Collections.IStructuralComparable
  {
    [DebuggerNonUserCode]
    internal PhobosCommunicationMessages()
    {
    }

    /// <summary>
    /// Factory for case 0; the record is stored without a null check.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    public static PhobosCommunicator.PhobosCommunicationMessages NewCompletionMessage(PhobosCommunicator.NotificationCompletionRecord item) => new PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage(item);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsCompletionMessage
    {
      [DebuggerNonUserCode] get => this is PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage;
    }

    /// <summary>
    /// Factory for case 1; the record is likewise stored without a null check.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    public static PhobosCommunicator.PhobosCommunicationMessages NewHTMLUpdateMessage(PhobosCommunicator.NotificationHTMLUpdateRecord item) => new PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage(item);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsHTMLUpdateMessage
    {
      [DebuggerNonUserCode] get => this is PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag
    {
      [DebuggerNonUserCode] get
      {
        // Any instance that is not an HTMLUpdateMessage reports 0, so the two nested cases map to
        // 0 and 1.
        return this is PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage ? 1 : 0;
      }
    }

    /// <summary>
    /// Backs the DebuggerDisplay attribute on this type and its cases, using the %+0.8A pattern.
    /// </summary>
    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PhobosCommunicator.PhobosCommunicationMessages, string>>(new PrintfFormat<FSharpFunc<PhobosCommunicator.PhobosCommunicationMessages, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PhobosCommunicator.PhobosCommunicationMessages, string>>(new PrintfFormat<FSharpFunc<PhobosCommunicator.PhobosCommunicationMessages, string>, Unit, string, string, PhobosCommunicator.PhobosCommunicationMessages>("%+A")).Invoke(this);

    /// <summary>
    /// Orders by tag first, so every completion message sorts before every HTML update message:
    /// completion against update gives 0 - 1 = -1. When the tags are equal, the wrapped records are
    /// compared through their comparer overload with the FSharp.Core generic comparer. A null
    /// argument returns 1. This message's item must be non-null, since the comparison is called on
    /// it.
    /// </summary>
    public int CompareTo(PhobosCommunicator.PhobosCommunicationMessages obj)
    {
      if (obj == null)
        return 1;
      int num1 = this is PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage ? 1 : 0;
      int num2 = obj is PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage ? 1 : 0;
      if (num1 == num2)
      {
        // The tags are equal at this point, so casting obj to the same case as this cannot fail.
        if (this is PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage)
        {
          PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage completionMessage1 = (PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage) this;
          PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage completionMessage2 = (PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage) obj;
          IComparer genericComparer = LanguagePrimitives.GenericComparer;
          PhobosCommunicator.NotificationCompletionRecord obj1 = completionMessage1.item;
          PhobosCommunicator.NotificationCompletionRecord completionRecord = completionMessage2.item;
          return obj1.CompareTo((object) completionRecord, genericComparer);
        }
        // Reaching this point means both messages are HTML updates.
        PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage htmlUpdateMessage1 = (PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage) this;
        PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage htmlUpdateMessage2 = (PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage) obj;
        IComparer genericComparer1 = LanguagePrimitives.GenericComparer;
        PhobosCommunicator.NotificationHTMLUpdateRecord obj2 = htmlUpdateMessage1.item;
        PhobosCommunicator.NotificationHTMLUpdateRecord updateRecord = htmlUpdateMessage2.item;
        return obj2.CompareTo((object) updateRecord, genericComparer1);
      }
      else
        return num1 - num2;
    }

    /// <summary>
    /// Null sorts this message later; a non-message argument throws InvalidCastException at the
    /// cast.
    /// </summary>
    public int CompareTo(object obj) => this.CompareTo((PhobosCommunicator.PhobosCommunicationMessages) obj);

    /// <summary>
    /// Follows the same tag-then-payload order but passes the caller's comp down; of the record
    /// members it reaches, only the completion record's time step reads it.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      PhobosCommunicator.PhobosCommunicationMessages communicationMessages = (PhobosCommunicator.PhobosCommunicationMessages) obj;
      if (communicationMessages == null)
        return 1;
      int num1 = this is PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage ? 1 : 0;
      int num2 = communicationMessages is PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage ? 1 : 0;
      if (num1 == num2)
      {
        if (this is PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage)
        {
          PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage completionMessage1 = (PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage) this;
          PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage completionMessage2 = (PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage) communicationMessages;
          PhobosCommunicator.NotificationCompletionRecord obj1 = completionMessage1.item;
          PhobosCommunicator.NotificationCompletionRecord completionRecord = completionMessage2.item;
          return obj1.CompareTo((object) completionRecord, comp);
        }
        PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage htmlUpdateMessage1 = (PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage) this;
        PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage htmlUpdateMessage2 = (PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage) communicationMessages;
        PhobosCommunicator.NotificationHTMLUpdateRecord obj2 = htmlUpdateMessage1.item;
        PhobosCommunicator.NotificationHTMLUpdateRecord updateRecord = htmlUpdateMessage2.item;
        return obj2.CompareTo((object) updateRecord, comp);
      }
      else
        return num1 - num2;
    }

    /// <summary>
    /// Mixes the tag into the item's hash, so a completion and an update whose items hash alike
    /// still get different values. For tag 0 the shift term is (0 &lt;&lt; 6) + (0 &gt;&gt; 2) = 0,
    /// giving C + itemHash. For tag 1 it is (1 &lt;&lt; 6) + (1 &gt;&gt; 2) = 64, giving C +
    /// itemHash + 64. comp is forwarded to the item's hash.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this is PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage)
      {
        PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage completionMessage = (PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage) this;
        int num2 = 0;
        int num3 = completionMessage.item.GetHashCode(comp) + ((num2 << 6) + (num2 >> 2));
        return -1640531527 + num3;
      }
      PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage htmlUpdateMessage = (PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage) this;
      int num4 = 1;
      int num5 = htmlUpdateMessage.item.GetHashCode(comp) + ((num4 << 6) + (num4 >> 2));
      return -1640531527 + num5;
    }

    /// <summary>
    /// Forwards the FSharp.Core generic equality comparer to the item hashes.
    /// </summary>
    public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Messages with different tags are unequal without their items being read; with the same tag,
    /// the items are compared through their comparer overload, and comp is passed along.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      PhobosCommunicator.PhobosCommunicationMessages communicationMessages = obj as PhobosCommunicator.PhobosCommunicationMessages;
      if (communicationMessages == null)
        return false;
      int num1 = this is PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage ? 1 : 0;
      int num2 = communicationMessages is PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage ? 1 : 0;
      if (num1 != num2)
        return false;
      if (this is PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage)
      {
        PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage completionMessage1 = (PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage) this;
        PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage completionMessage2 = (PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage) communicationMessages;
        PhobosCommunicator.NotificationCompletionRecord obj1 = completionMessage1.item;
        PhobosCommunicator.NotificationCompletionRecord completionRecord = completionMessage2.item;
        return obj1.Equals((object) completionRecord, comp);
      }
      PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage htmlUpdateMessage1 = (PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage) this;
      PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage htmlUpdateMessage2 = (PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage) communicationMessages;
      PhobosCommunicator.NotificationHTMLUpdateRecord obj2 = htmlUpdateMessage1.item;
      PhobosCommunicator.NotificationHTMLUpdateRecord updateRecord = htmlUpdateMessage2.item;
      return obj2.Equals((object) updateRecord, comp);
    }

    /// <summary>
    /// Typed equality: checks the tags, then calls the item's typed Equals, which for completion
    /// records compares the time with ER equality.
    /// </summary>
    public bool Equals(PhobosCommunicator.PhobosCommunicationMessages obj)
    {
      if (obj == null)
        return false;
      int num1 = this is PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage ? 1 : 0;
      int num2 = obj is PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage ? 1 : 0;
      if (num1 != num2)
        return false;
      if (this is PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage)
      {
        PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage completionMessage1 = (PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage) this;
        PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage completionMessage2 = (PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage) obj;
        return completionMessage1.item.Equals(completionMessage2.item);
      }
      PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage htmlUpdateMessage1 = (PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage) this;
      PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage htmlUpdateMessage2 = (PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage) obj;
      return htmlUpdateMessage1.item.Equals(htmlUpdateMessage2.item);
    }

    /// <summary>
    /// Null and objects that are not messages are unequal; other messages go on to the typed
    /// Equals.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      PhobosCommunicator.PhobosCommunicationMessages communicationMessages = obj as PhobosCommunicator.PhobosCommunicationMessages;
      return communicationMessages != null && this.Equals(communicationMessages);
    }

    /// <summary>
    /// Case 0 wrapper. The readonly item is set once by the internal constructor, so outside this
    /// assembly instances come only from NewCompletionMessage.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    [SpecialName]
    [Serializable]
    [DebuggerTypeProxy(typeof (PhobosCommunicator.PhobosCommunicationMessages.CompletionMessageDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class CompletionMessage : PhobosCommunicator.PhobosCommunicationMessages
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly PhobosCommunicator.NotificationCompletionRecord item;

      [DebuggerNonUserCode]
      internal CompletionMessage(PhobosCommunicator.NotificationCompletionRecord item) => this.item = item;

      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      [DebuggerNonUserCode]
      public PhobosCommunicator.NotificationCompletionRecord Item
      {
        [DebuggerNonUserCode] get => this.item;
      }
    }

    /// <summary>
    /// Case 1 wrapper, built the same way; outside this assembly it comes only from
    /// NewHTMLUpdateMessage.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    [SpecialName]
    [Serializable]
    [DebuggerTypeProxy(typeof (PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessageDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class HTMLUpdateMessage : PhobosCommunicator.PhobosCommunicationMessages
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly PhobosCommunicator.NotificationHTMLUpdateRecord item;

      [DebuggerNonUserCode]
      internal HTMLUpdateMessage(PhobosCommunicator.NotificationHTMLUpdateRecord item) => this.item = item;

      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public PhobosCommunicator.NotificationHTMLUpdateRecord Item
      {
        [DebuggerNonUserCode] get => this.item;
      }
    }

    /// <summary>
    /// Debugger proxy for CompletionMessage that shows only an Item property, read straight from
    /// the case's internal field.
    /// </summary>
    [SpecialName]
    internal class CompletionMessageDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage _obj;

      [DebuggerNonUserCode]
      public CompletionMessageDebugView(PhobosCommunicator.PhobosCommunicationMessages.CompletionMessage obj) => this._obj = obj;

      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      [DebuggerNonUserCode]
      public PhobosCommunicator.NotificationCompletionRecord Item
      {
        [DebuggerNonUserCode] get => this._obj.item;
      }
    }

    /// <summary>
    /// Debugger proxy for HTMLUpdateMessage, exposing its wrapped record as Item in the same way.
    /// </summary>
    [SpecialName]
    internal class HTMLUpdateMessageDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage _obj;

      [DebuggerNonUserCode]
      public HTMLUpdateMessageDebugView(PhobosCommunicator.PhobosCommunicationMessages.HTMLUpdateMessage obj) => this._obj = obj;

      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public PhobosCommunicator.NotificationHTMLUpdateRecord Item
      {
        [DebuggerNonUserCode] get => this._obj.item;
      }
    }
  }
}
