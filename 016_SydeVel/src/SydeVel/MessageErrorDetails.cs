/*
 * Models an error report as one of two cases, a bare error number with a flag or an error number
 * with a text and a flag, and turns either into a JSON record through FSharp.Data's JsonRuntime.
 * The case classes have internal constructors, so callers build them with the NewErrorNo and
 * NewErrorDesc factories. Equality, hashing and ordering all look at the case first and then at
 * its fields. The CompareTo overloads check the cases and hand same-case pairs to the two static
 * comparison helpers for the field-by-field order. The ErrorNumber enum supplies the numeric
 * codes, which are written into JSON as integers.
 */
namespace SydeVel
{
  using FSharp.Data.Runtime;
  using FSharp.Data.Runtime.BaseTypes;
  using Microsoft.FSharp.Core;
  using System;
  using System.Collections;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [CompilationMapping(SourceConstructFlags.Module)]
  public static class MessageErrorDetails
  {
    /// <summary>
    /// Orders two values of the same case; the caller must have checked this already, because a
    /// mixed pair throws InvalidCastException at the second cast. Fields are compared left to right
    /// and the first non-zero result wins: the error number as its integer, then for ErrorDesc the
    /// text, then the flag, where false sorts before true. Example: ErrorNo(InvalidValue, true)
    /// against ErrorNo(Unimplemented, false) compares 20002 with 20003, giving -1 before the flags
    /// are reached.
    /// </summary>
    internal static int CompareDetailsDefault(MessageErrorDetails.FullErrorDetails @this, MessageErrorDetails.FullErrorDetails obj, Unit unitVar)
    {
      if (@this is MessageErrorDetails.FullErrorDetails.ErrorNo)
      {
        MessageErrorDetails.FullErrorDetails.ErrorNo errorNo1 = (MessageErrorDetails.FullErrorDetails.ErrorNo) @this;
        MessageErrorDetails.FullErrorDetails.ErrorNo errorNo2 = (MessageErrorDetails.FullErrorDetails.ErrorNo) obj;
        int numberResult = ((int) errorNo1.item1).CompareTo((int) errorNo2.item1);
        if (numberResult != 0)
          return numberResult;
        return errorNo1.item2.CompareTo(errorNo2.item2);
      }
      MessageErrorDetails.FullErrorDetails.ErrorDesc errorDesc1 = (MessageErrorDetails.FullErrorDetails.ErrorDesc) @this;
      MessageErrorDetails.FullErrorDetails.ErrorDesc errorDesc2 = (MessageErrorDetails.FullErrorDetails.ErrorDesc) obj;
      int descNumberResult = ((int) errorDesc1.item1).CompareTo((int) errorDesc2.item1);
      if (descNumberResult != 0)
        return descNumberResult;
      // Ordinal comparison uses char codes, so "B" (66) sorts before "a" (97) and the result never
      // depends on the current culture; a null text sorts before any non-null text.
      int textResult = string.CompareOrdinal(errorDesc1.item2, errorDesc2.item2);
      if (textResult != 0)
        return textResult;
      return errorDesc1.item3.CompareTo(errorDesc2.item3);
    }

    /// <summary>
    /// Follows exactly the same steps and order as CompareDetailsDefault; it is given no comparer,
    /// so the IComparer passed to the structural CompareTo has no effect on the result.
    /// </summary>
    internal static int CompareDetailsWithComparer(MessageErrorDetails.FullErrorDetails @this, MessageErrorDetails.FullErrorDetails objTemp, Unit unitVar)
    {
      if (@this is MessageErrorDetails.FullErrorDetails.ErrorNo)
      {
        MessageErrorDetails.FullErrorDetails.ErrorNo errorNo1 = (MessageErrorDetails.FullErrorDetails.ErrorNo) @this;
        MessageErrorDetails.FullErrorDetails.ErrorNo errorNo2 = (MessageErrorDetails.FullErrorDetails.ErrorNo) objTemp;
        int numberResult = ((int) errorNo1.item1).CompareTo((int) errorNo2.item1);
        if (numberResult != 0)
          return numberResult;
        return errorNo1.item2.CompareTo(errorNo2.item2);
      }
      MessageErrorDetails.FullErrorDetails.ErrorDesc errorDesc1 = (MessageErrorDetails.FullErrorDetails.ErrorDesc) @this;
      MessageErrorDetails.FullErrorDetails.ErrorDesc errorDesc2 = (MessageErrorDetails.FullErrorDetails.ErrorDesc) objTemp;
      int descNumberResult = ((int) errorDesc1.item1).CompareTo((int) errorDesc2.item1);
      if (descNumberResult != 0)
        return descNumberResult;
      int textResult = string.CompareOrdinal(errorDesc1.item2, errorDesc2.item2);
      if (textResult != 0)
        return textResult;
      return errorDesc1.item3.CompareTo(errorDesc2.item3);
    }

    /// <summary>
    /// Both cases produce the same three property names, so a consumer can read ErrorNumber,
    /// Description and Recovery without checking the case; ErrorNumber is the enum's integer, not
    /// its name.
    /// </summary>
    public static IJsonDocument buildJSONError(MessageErrorDetails.FullErrorDetails e)
    {
      if (e is MessageErrorDetails.FullErrorDetails.ErrorDesc)
      {
        MessageErrorDetails.FullErrorDetails.ErrorDesc errorDesc = (MessageErrorDetails.FullErrorDetails.ErrorDesc) e;
        return (IJsonDocument) JsonRuntime.CreateRecord(new Tuple<string, object>[]
        {
          new Tuple<string, object>("ErrorNumber", (object) (int) errorDesc.item1),
          new Tuple<string, object>("Description", (object) errorDesc.item2),
          new Tuple<string, object>("Recovery", (object) errorDesc.item3)
        }, "");
      }
      // ErrorNo has no text, so Description becomes an empty string and the flag goes under
      // Recovery; for example ErrorNo(InvalidValue, false) yields ErrorNumber 20002, Description
      // "" and Recovery false.
      MessageErrorDetails.FullErrorDetails.ErrorNo errorNo = (MessageErrorDetails.FullErrorDetails.ErrorNo) e;
      return (IJsonDocument) JsonRuntime.CreateRecord(new Tuple<string, object>[]
      {
        new Tuple<string, object>("ErrorNumber", (object) (int) errorNo.item1),
        new Tuple<string, object>("Description", (object) ""),
        new Tuple<string, object>("Recovery", (object) errorNo.item2)
      }, "");
    }

    /// <summary>Full error details.</summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class FullErrorDetails : IEquatable<MessageErrorDetails.FullErrorDetails>, IStructuralEquatable, IComparable<MessageErrorDetails.FullErrorDetails>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Being internal, this constructor lets only code in this assembly derive cases, which keeps
      /// the two-case checks below exhaustive for outside callers.
      /// </summary>
      [DebuggerNonUserCode]
      internal FullErrorDetails()
      {
      }

      /// <summary>
      /// Case index 0: in Tag, hashing and ordering, so any ErrorNo sorts before any ErrorDesc.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      public static MessageErrorDetails.FullErrorDetails NewErrorNo(MessageErrorDetails.ErrorNumber item1, bool item2)
      {
        return new MessageErrorDetails.FullErrorDetails.ErrorNo(item1, item2);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsErrorNo
      {
        [DebuggerNonUserCode] get
        {
          return this is MessageErrorDetails.FullErrorDetails.ErrorNo;
        }
      }

      /// <summary>
      /// Case index 1; the text is stored as given, and ordering, hashing and equality each handle
      /// a null text without throwing.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static MessageErrorDetails.FullErrorDetails NewErrorDesc(MessageErrorDetails.ErrorNumber item1, string item2, bool item3)
      {
        return new MessageErrorDetails.FullErrorDetails.ErrorDesc(item1, item2, item3);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsErrorDesc
      {
        [DebuggerNonUserCode] get
        {
          return this is MessageErrorDetails.FullErrorDetails.ErrorDesc;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode] get
        {
          // Anything that isn't ErrorDesc reports 0, the same 0/1 split the comparison and
          // equality methods compute inline.
          return !(this is MessageErrorDetails.FullErrorDetails.ErrorDesc) ? 0 : 1;
        }
      }

      [DebuggerNonUserCode]
      [SpecialName]
      internal object __DebugDisplay()
      {
        // The DebuggerDisplay attributes on this class and on both cases call this, so the
        // debugger shows the case name and its fields through FSharp.Core's structured formatter.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MessageErrorDetails.FullErrorDetails, string>>(new PrintfFormat<FSharpFunc<MessageErrorDetails.FullErrorDetails, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      public override string ToString()
      {
        // Uses the same structured formatter as __DebugDisplay with a plain %+A format string.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MessageErrorDetails.FullErrorDetails, string>>(new PrintfFormat<FSharpFunc<MessageErrorDetails.FullErrorDetails, string>, Unit, string, string, MessageErrorDetails.FullErrorDetails>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Null sorts below every value, so a non-null instance returns 1. When the cases differ the
      /// result is the difference of case indices: ErrorNo (0) against ErrorDesc (1) gives -1 and
      /// the reverse gives 1, whatever the fields hold.
      /// </summary>
      public int CompareTo([In] MessageErrorDetails.FullErrorDetails obj)
      {
        if (obj == null)
          return 1;
        int unitVar0 = this is MessageErrorDetails.FullErrorDetails.ErrorDesc ? 1 : 0;
        int unitVar1 = obj is MessageErrorDetails.FullErrorDetails.ErrorDesc ? 1 : 0;
        if (unitVar0 == unitVar1)
          return MessageErrorDetails.CompareDetailsDefault(this, obj, null);
        return unitVar0 - unitVar1;
      }

      /// <summary>
      /// The cast throws InvalidCastException when obj is some other type; a null obj casts to null
      /// and reaches the null check, returning 1.
      /// </summary>
      public int CompareTo([In] object obj)
      {
        return this.CompareTo((MessageErrorDetails.FullErrorDetails) obj);
      }

      /// <summary>
      /// Mirrors the typed CompareTo but sends same-case pairs to CompareDetailsWithComparer; comp
      /// itself is never used.
      /// </summary>
      public int CompareTo([In] object obj, [In] IComparer comp)
      {
        MessageErrorDetails.FullErrorDetails unitVar = (MessageErrorDetails.FullErrorDetails) obj;
        if (unitVar == null)
          return 1;
        int unitVar0 = this is MessageErrorDetails.FullErrorDetails.ErrorDesc ? 1 : 0;
        int unitVar1 = unitVar is MessageErrorDetails.FullErrorDetails.ErrorDesc ? 1 : 0;
        if (unitVar0 == unitVar1)
          return MessageErrorDetails.CompareDetailsWithComparer(this, unitVar, null);
        return unitVar0 - unitVar1;
      }

      /// <summary>
      /// Seeds the hash with the case index (0 or 1), so both cases can hold the same number and
      /// flag and still hash apart. Each field is then folded in from last to first: every step
      /// adds the constant, the field value and a shifted mix of the running hash. Example for
      /// ErrorNo(InvalidCommand, true): the first step gives -1640531527 + 1 + 0 = -1640531526,
      /// which is then shifted and combined with 20000. comp is not used.
      /// </summary>
      public int GetHashCode([In] IEqualityComparer comp)
      {
        int hash;
        if (this is MessageErrorDetails.FullErrorDetails.ErrorNo)
        {
          MessageErrorDetails.FullErrorDetails.ErrorNo errorNo = (MessageErrorDetails.FullErrorDetails.ErrorNo) this;
          hash = 0;
          hash = -1640531527 + ((errorNo.item2 ? 1 : 0) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + ((int) errorNo.item1 + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        MessageErrorDetails.FullErrorDetails.ErrorDesc errorDesc = (MessageErrorDetails.FullErrorDetails.ErrorDesc) this;
        hash = 1;
        hash = -1640531527 + ((errorDesc.item3 ? 1 : 0) + ((hash << 6) + (hash >> 2)));
        string text = errorDesc.item2;
        // A null text contributes 0, which agrees with equality treating two null texts as equal.
        int textHash = text != null ? text.GetHashCode() : 0;
        hash = -1640531527 + (textHash + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + ((int) errorDesc.item1 + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      public sealed override int GetHashCode()
      {
        // Goes through the structural overload with FSharp.Core's generic comparer; since that
        // overload ignores its comparer, both give one value, and it agrees with Equals.
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals([In] object obj, [In] IEqualityComparer comp)
      {
        // Null or any object that isn't a FullErrorDetails is unequal; comp is not consulted.
        MessageErrorDetails.FullErrorDetails fullErrorDetails2 = obj as MessageErrorDetails.FullErrorDetails;
        if (fullErrorDetails2 == null)
          return false;
        return this.EqualsCases(fullErrorDetails2);
      }

      public bool Equals([In] MessageErrorDetails.FullErrorDetails obj)
      {
        if (obj == null)
          return false;
        return this.EqualsCases(obj);
      }

      /// <summary>
      /// Values of different cases are never equal, even with the same number and flag. Within a
      /// case every field must match: numbers by enum value, texts by string.Equals (ordinal, and
      /// two nulls count as equal) and flags exactly.
      /// </summary>
      private bool EqualsCases(MessageErrorDetails.FullErrorDetails other)
      {
        int unitVar0 = this is MessageErrorDetails.FullErrorDetails.ErrorDesc ? 1 : 0;
        int unitVar1 = other is MessageErrorDetails.FullErrorDetails.ErrorDesc ? 1 : 0;
        if (unitVar0 != unitVar1)
          return false;
        if (this is MessageErrorDetails.FullErrorDetails.ErrorNo)
        {
          MessageErrorDetails.FullErrorDetails.ErrorNo errorNo1 = (MessageErrorDetails.FullErrorDetails.ErrorNo) this;
          MessageErrorDetails.FullErrorDetails.ErrorNo errorNo2 = (MessageErrorDetails.FullErrorDetails.ErrorNo) other;
          if (errorNo1.item1 == errorNo2.item1)
            return errorNo1.item2 == errorNo2.item2;
          return false;
        }
        MessageErrorDetails.FullErrorDetails.ErrorDesc errorDesc1 = (MessageErrorDetails.FullErrorDetails.ErrorDesc) this;
        MessageErrorDetails.FullErrorDetails.ErrorDesc errorDesc2 = (MessageErrorDetails.FullErrorDetails.ErrorDesc) other;
        if (errorDesc1.item1 == errorDesc2.item1)
        {
          if (string.Equals(errorDesc1.item2, errorDesc2.item2))
            return errorDesc1.item3 == errorDesc2.item3;
          return false;
        }
        return false;
      }

      /// <summary>
      /// Defers to the typed Equals, so both overloads return the same answer.
      /// </summary>
      public sealed override bool Equals([In] object obj)
      {
        MessageErrorDetails.FullErrorDetails fullErrorDetails = obj as MessageErrorDetails.FullErrorDetails;
        if (fullErrorDetails != null)
          return this.Equals(fullErrorDetails);
        return false;
      }

      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof (MessageErrorDetails.FullErrorDetails.ErrorNoDebugView))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class ErrorNo : MessageErrorDetails.FullErrorDetails
      {
        /// <summary>
        /// The fields are readonly, so a case never changes after construction, and its hash stays
        /// the same while it is stored as a dictionary key or set member.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly MessageErrorDetails.ErrorNumber item1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly bool item2;

        /// <summary>
        /// Internal; instances come from NewErrorNo.
        /// </summary>
        [DebuggerNonUserCode]
        internal ErrorNo(MessageErrorDetails.ErrorNumber item1, bool item2)
        {
          this.item1 = item1;
          this.item2 = item2;
        }

        /// <summary>
        /// The CompilationMapping indices mark this as field 0 of case 0, which FSharp.Core
        /// reflection and the structured printer use to list the case's fields in order.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        public MessageErrorDetails.ErrorNumber Item1
        {
          [DebuggerNonUserCode] get
          {
            return this.item1;
          }
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
        public bool Item2
        {
          [DebuggerNonUserCode] get
          {
            return this.item2;
          }
        }
      }

      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof (MessageErrorDetails.FullErrorDetails.ErrorDescDebugView))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class ErrorDesc : MessageErrorDetails.FullErrorDetails
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly MessageErrorDetails.ErrorNumber item1;
        /// <summary>
        /// The text is compared ordinally in ordering and with string.Equals in equality, and
        /// buildJSONError writes it as Description.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string item2;
        /// <summary>
        /// Written as Recovery in the JSON; in ordering, false sorts before true.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly bool item3;

        /// <summary>
        /// Internal; instances come from NewErrorDesc.
        /// </summary>
        [DebuggerNonUserCode]
        internal ErrorDesc(MessageErrorDetails.ErrorNumber item1, string item2, bool item3)
        {
          this.item1 = item1;
          this.item2 = item2;
          this.item3 = item3;
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        public MessageErrorDetails.ErrorNumber Item1
        {
          [DebuggerNonUserCode] get
          {
            return this.item1;
          }
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
        public string Item2
        {
          [DebuggerNonUserCode] get
          {
            return this.item2;
          }
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 2)]
        public bool Item3
        {
          [DebuggerNonUserCode] get
          {
            return this.item3;
          }
        }
      }

      /// <summary>
      /// This is the debugger proxy named by ErrorNo's DebuggerTypeProxy attribute. The backing
      /// fields are hidden from the debugger, so it shows them as Item1 and Item2 instead.
      /// </summary>
      [SpecialName]
      internal class ErrorNoDebugView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal MessageErrorDetails.FullErrorDetails.ErrorNo _obj;

        [DebuggerNonUserCode]
        public ErrorNoDebugView(MessageErrorDetails.FullErrorDetails.ErrorNo obj)
        {
          this._obj = obj;
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public MessageErrorDetails.ErrorNumber Item1
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item1;
          }
        }

        [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        public bool Item2
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item2;
          }
        }
      }

      /// <summary>
      /// Plays the same role for ErrorDesc and shows its three fields.
      /// </summary>
      [SpecialName]
      internal class ErrorDescDebugView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal MessageErrorDetails.FullErrorDetails.ErrorDesc _obj;

        [DebuggerNonUserCode]
        public ErrorDescDebugView(MessageErrorDetails.FullErrorDetails.ErrorDesc obj)
        {
          this._obj = obj;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public MessageErrorDetails.ErrorNumber Item1
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item1;
          }
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
        public string Item2
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item2;
          }
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 2)]
        public bool Item3
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item3;
          }
        }
      }
    }

    /// <summary>Error numbers. These enumerates all hardcoded
    /// errors that can be reported from ZENRILIN</summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    [Serializable]
    public enum ErrorNumber
    {
      /// <summary>
      /// Codes run from 20000 upward, one per member, through 20011. buildJSONError writes the
      /// integer and ordering compares these integers, so renumbering a member changes both the
      /// JSON output and the sort order.
      /// </summary>
      InvalidCommand = 20000,
      /// <summary>Error: Invalid argument</summary>
      InvalidArguments = 20001,
      /// <summary>Error: Value out of bounds</summary>
      InvalidValue = 20002,
      /// <summary>Error: Command not implemented</summary>
      Unimplemented = 20003,
      /// <summary>Error: Loading a script failed</summary>
      ScriptLoadError = 20004,
      /// <summary>Error: Job error</summary>
      JobError = 20005,
      GeneralError = 20006,
      /// <summary>Error: Invalid state</summary>
      InvalidState = 20007,
      /// <summary>Error: Invalid sequence number</summary>
      InvalidSequenceNumber = 20008,
      /// <summary>Error: Authentication failed</summary>
      AuthenticationFailure = 20009,
      UnexpectedSequenceNumber = 20010,
      NotReady = 20011,
    }
  }
}
