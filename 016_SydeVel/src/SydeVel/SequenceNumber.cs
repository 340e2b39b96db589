/*
 * Runs a mailbox agent that tracks the last accepted core sequence number and checks each newly
 * received number against it. Callers post CoreSeqMsg values: Get replies with the stored state,
 * Set replaces it, and ValidateSeqNum replies with a verdict for one number. The agent's state is
 * never a mutable field; it is passed as an argument from each RunMessageLoop call to
 * CoreSeqMessageHandler and back. CoreSequenceNumberState and InvalidSequenceNumberState are
 * tagged unions whose Tag, equality, hashing and ordering methods share CombineHash so that equal
 * values hash alike.
 */
using System;
using System.Collections;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace SydeVel
{
  public static class SequenceNumber
  {
    /// <summary>
    /// Mixes a case tag into a field hash by adding tag shifted left 6, tag shifted right 2 and a
    /// fixed constant. For example, tag 1 and hash 5 give 64 + 0 + 5 = 69 added to the constant.
    /// </summary>
    private static int CombineHash(int tag, int hash)
    {
      return -1640531527 + (hash + ((tag << 6) + (tag >> 2)));
    }

    /// <summary>
    /// Builds one step of the agent loop: wait for a message, then hand it with the current state
    /// to CoreSeqMessageHandler. The handler ends every branch by calling this method again with
    /// the state to keep.
    /// </summary>
    internal static FSharpAsync<T> RunMessageLoop<T>(FSharpMailboxProcessor<CoreSeqMsg> inbox, CoreSequenceNumberState coreSeqNum)
    {
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      // Delay defers everything inside, including the Receive call, until the returned computation
      // is actually run.
      return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<T>>(unit =>
        builder.Bind(inbox.Receive(null), FuncConvert.FromFunc<CoreSeqMsg, FSharpAsync<T>>(message =>
          CoreSeqMessageHandler<T>(inbox, coreSeqNum, message)))));
    }

    /// <summary>
    /// Starts the agent and returns it. Callers hold the AutoCancelAgent and post CoreSeqMsg values
    /// to it.
    /// </summary>
    public static AutoCancelAgent<CoreSeqMsg> CoreSeqNumberMBP()
    {
      return AutoCancelAgent<CoreSeqMsg>.Start(FuncConvert.FromFunc<FSharpMailboxProcessor<CoreSeqMsg>, FSharpAsync<Unit>>(CoreSeqNumberAgentBody));
    }

    /// <summary>
    /// The agent always starts with the Unset state, so the first validated number is accepted
    /// whatever its value.
    /// </summary>
    private static FSharpAsync<Unit> CoreSeqNumberAgentBody(FSharpMailboxProcessor<CoreSeqMsg> inbox)
    {
      return RunMessageLoop<Unit>(inbox, CoreSequenceNumberState.Unset);
    }

    /// <summary>
    /// Handles one message and returns the continuation of the loop carrying the state to keep.
    /// Only the Set message and a failed validation change that state; Get and accepted validations
    /// keep it as it was.
    /// </summary>
    private static FSharpAsync<T> CoreSeqMessageHandler<T>(FSharpMailboxProcessor<CoreSeqMsg> inbox, CoreSequenceNumberState coreSeqNum, CoreSeqMsg message)
    {
      // Set replaces the stored state with whatever state it carries, including Invalid, and sends
      // no reply.
      CoreSeqMsg.Set setMessage = message as CoreSeqMsg.Set;
      if (setMessage != null)
      {
        return RunMessageLoop<T>(inbox, setMessage.Item);
      }

      CoreSeqMsg.ValidateSeqNum validate = message as CoreSeqMsg.ValidateSeqNum;
      // Anything that is neither Set nor ValidateSeqNum is cast to Get. An unexpected subtype
      // would make this cast throw.
      if (validate == null)
      {
        ((CoreSeqMsg.Get)message).Item.Reply(coreSeqNum);
        return RunMessageLoop<T>(inbox, coreSeqNum);
      }

      // Item1 is the number to check and Item2 is the channel that receives the verdict.
      FSharpAsyncReplyChannel<CoreSequenceNumberState> reply = validate.Item2;
      int received = validate.Item1;

      // With no stored number, any received value is accepted and returned as Set. The agent's own
      // state stays Unset; only a later Set message stores the number.
      if (coreSeqNum.IsUnset)
      {
        Logger.Log.Debug("Core sequence number is: {0}", received);
        reply.Reply(CoreSequenceNumberState.NewSet(received));
        return RunMessageLoop<T>(inbox, coreSeqNum);
      }

      CoreSequenceNumberState.Set current = coreSeqNum as CoreSequenceNumberState.Set;
      // Accepts only the exact successor. With a stored Set 41, a received 42 replies Set 42,
      // while 41, 43 or 40 fall through to the invalid path. The stored state still stays Set 41
      // here.
      if (current != null && current.Item + 1 == received)
      {
        Logger.Log.Debug("Core sequence number is: {0}", current.Item + 1);
        reply.Reply(CoreSequenceNumberState.NewSet(received));
        return RunMessageLoop<T>(inbox, coreSeqNum);
      }

      CoreSequenceNumberState newState;
      // A stored Set that did not match records the number it wanted. With Set 41 and a received
      // 45, the new state is Invalid(ExpectedSequenceNumber 42).
      if (current != null)
      {
        int expected = current.Item + 1;
        newState = CoreSequenceNumberState.NewInvalid(InvalidSequenceNumberState.NewExpectedSequenceNumber(expected));
        Logger.Log.Warn("Torritix receiver will be in a terminated state and will not process received messages. Received a message with sequence number: {0} but the expected sequence number was {1}", (object)received, (object)expected);
      }
      else
      {
        // Reaching here means the stored state is already Invalid, so it becomes
        // Invalid(Undefined). This replaces any earlier ExpectedSequenceNumber detail.
        newState = CoreSequenceNumberState.NewInvalid(InvalidSequenceNumberState.Undefined);
        Logger.Log.Debug("It should not be running while is in an Invalid state.");
      }
      // The invalid verdict is both replied and kept as the new state, so every later validation
      // also ends in Invalid(Undefined) until a Set message replaces it.
      reply.Reply(newState);
      return RunMessageLoop<T>(inbox, newState);
    }

    /// <summary>
    /// Describes why a sequence is invalid: either the number that was expected, or Undefined when
    /// no expectation is known. Undefined is a single shared instance.
    /// </summary>
    [Serializable]
    public abstract class InvalidSequenceNumberState : IEquatable<InvalidSequenceNumberState>, IStructuralEquatable, IComparable<InvalidSequenceNumberState>, IComparable, IStructuralComparable
    {
      internal static readonly InvalidSequenceNumberState UniqueUndefined = new UndefinedCase();

      /// <summary>
      /// The internal constructor keeps subclasses inside this assembly.
      /// </summary>
      internal InvalidSequenceNumberState()
      {
      }

      public static InvalidSequenceNumberState NewExpectedSequenceNumber(int item)
      {
        return new ExpectedSequenceNumber(item);
      }

      public bool IsExpectedSequenceNumber
      {
        get { return this is ExpectedSequenceNumber; }
      }

      public static InvalidSequenceNumberState Undefined
      {
        get { return UniqueUndefined; }
      }

      public bool IsUndefined
      {
        get { return this is UndefinedCase; }
      }

      /// <summary>
      /// ExpectedSequenceNumber is tag 0 and Undefined is tag 1. Comparison and hashing use these
      /// values.
      /// </summary>
      public int Tag
      {
        get { return this is UndefinedCase ? 1 : 0; }
      }

      public override string ToString()
      {
        ExpectedSequenceNumber expected = this as ExpectedSequenceNumber;
        if (expected != null)
        {
          return "ExpectedSequenceNumber " + expected.Item;
        }
        return "Undefined";
      }

      /// <summary>
      /// Orders by tag first, so every ExpectedSequenceNumber sorts before Undefined, then by the
      /// expected number. A null argument sorts below this instance.
      /// </summary>
      public int CompareTo(InvalidSequenceNumberState obj)
      {
        if (obj == null)
        {
          return 1;
        }
        if (Tag != obj.Tag)
        {
          return Tag - obj.Tag;
        }
        ExpectedSequenceNumber left = this as ExpectedSequenceNumber;
        if (left != null)
        {
          return left.item.CompareTo(((ExpectedSequenceNumber)obj).item);
        }
        return 0;
      }

      /// <summary>
      /// The cast throws InvalidCastException when obj is not an InvalidSequenceNumberState.
      /// </summary>
      public int CompareTo(object obj)
      {
        return CompareTo((InvalidSequenceNumberState)obj);
      }

      /// <summary>
      /// The comparer is ignored, so structural comparison gives the same result as plain
      /// comparison.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        return CompareTo((InvalidSequenceNumberState)obj);
      }

      /// <summary>
      /// ExpectedSequenceNumber hashes its number with tag 0. Undefined hashes to its tag, 1.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        ExpectedSequenceNumber expected = this as ExpectedSequenceNumber;
        if (expected != null)
        {
          return CombineHash(0, expected.item);
        }
        return Tag;
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// The comparer is ignored, and a non-matching type gives false rather than throwing.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        return Equals(obj as InvalidSequenceNumberState);
      }

      /// <summary>
      /// Requires the same tag; two ExpectedSequenceNumber values are equal only when their numbers
      /// match, and any two Undefined values are equal.
      /// </summary>
      public bool Equals(InvalidSequenceNumberState obj)
      {
        if (obj == null || Tag != obj.Tag)
        {
          return false;
        }
        ExpectedSequenceNumber left = this as ExpectedSequenceNumber;
        if (left != null)
        {
          return left.item == ((ExpectedSequenceNumber)obj).item;
        }
        return true;
      }

      public sealed override bool Equals(object obj)
      {
        InvalidSequenceNumberState other = obj as InvalidSequenceNumberState;
        if (other != null)
        {
          return Equals(other);
        }
        return false;
      }

      [Serializable]
      public class ExpectedSequenceNumber : InvalidSequenceNumberState
      {
        internal readonly int item;

        internal ExpectedSequenceNumber(int item)
        {
          this.item = item;
        }

        public int Item
        {
          get { return item; }
        }
      }

      [Serializable]
      internal class UndefinedCase : InvalidSequenceNumberState
      {
        internal UndefinedCase()
        {
        }
      }
    }

    /// <summary>
    /// The agent's state: Unset before any number is known, Set with a number, or Invalid with a
    /// reason. Unset is a single shared instance.
    /// </summary>
    [Serializable]
    public abstract class CoreSequenceNumberState : IEquatable<CoreSequenceNumberState>, IStructuralEquatable, IComparable<CoreSequenceNumberState>, IComparable, IStructuralComparable
    {
      internal static readonly CoreSequenceNumberState UniqueUnset = new UnsetCase();

      internal CoreSequenceNumberState()
      {
      }

      public static CoreSequenceNumberState Unset
      {
        get { return UniqueUnset; }
      }

      public bool IsUnset
      {
        get { return this is UnsetCase; }
      }

      public static CoreSequenceNumberState NewSet(int item)
      {
        return new Set(item);
      }

      public bool IsSet
      {
        get { return this is Set; }
      }

      public static CoreSequenceNumberState NewInvalid(InvalidSequenceNumberState item)
      {
        return new Invalid(item);
      }

      public bool IsInvalid
      {
        get { return this is Invalid; }
      }

      /// <summary>
      /// Unset is 0, Set is 1 and Invalid is 2, so ordering puts Unset before Set before Invalid.
      /// </summary>
      public int Tag
      {
        get
        {
          if (this is Invalid)
          {
            return 2;
          }
          if (this is Set)
          {
            return 1;
          }
          return 0;
        }
      }

      /// <summary>
      /// Invalid includes the inner reason's text, for example "Invalid (ExpectedSequenceNumber
      /// 42)".
      /// </summary>
      public override string ToString()
      {
        Set set = this as Set;
        if (set != null)
        {
          return "Set " + set.Item;
        }
        Invalid invalid = this as Invalid;
        if (invalid != null)
        {
          return "Invalid (" + invalid.Item + ")";
        }
        return "Unset";
      }

      /// <summary>
      /// Delegates to the structural overload with the generic comparer.
      /// </summary>
      public int CompareTo(CoreSequenceNumberState obj)
      {
        return CompareTo(obj, LanguagePrimitives.GenericComparer);
      }

      public int CompareTo(object obj)
      {
        return CompareTo((CoreSequenceNumberState)obj);
      }

      /// <summary>
      /// The cast throws when obj is another type, and null sorts below this instance. Set cases
      /// compare numbers. Invalid cases pass the comparison to the inner reason, which ignores the
      /// comparer.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        CoreSequenceNumberState other = (CoreSequenceNumberState)obj;
        if (other == null)
        {
          return 1;
        }
        if (Tag != other.Tag)
        {
          return Tag - other.Tag;
        }
        Set set = this as Set;
        if (set != null)
        {
          return set.item.CompareTo(((Set)other).item);
        }
        Invalid invalid = this as Invalid;
        if (invalid != null)
        {
          return invalid.item.CompareTo((object)((Invalid)other).item, comp);
        }
        return 0;
      }

      /// <summary>
      /// Set hashes its number with tag 1. Invalid hashes the inner reason's hash with tag 2. Unset
      /// returns its tag, 0.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        Set set = this as Set;
        if (set != null)
        {
          return CombineHash(1, set.item);
        }
        Invalid invalid = this as Invalid;
        if (invalid != null)
        {
          return CombineHash(2, invalid.item.GetHashCode(comp));
        }
        return Tag;
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Requires equal tags, then equal numbers for Set or equal reasons for Invalid. The comparer
      /// reaches the inner reason but is not used there.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        CoreSequenceNumberState other = obj as CoreSequenceNumberState;
        if (other == null || Tag != other.Tag)
        {
          return false;
        }
        Set set = this as Set;
        if (set != null)
        {
          return set.item == ((Set)other).item;
        }
        Invalid invalid = this as Invalid;
        if (invalid != null)
        {
          return invalid.item.Equals((object)((Invalid)other).item, comp);
        }
        return true;
      }

      public bool Equals(CoreSequenceNumberState obj)
      {
        if (obj == null || Tag != obj.Tag)
        {
          return false;
        }
        Set set = this as Set;
        if (set != null)
        {
          return set.item == ((Set)obj).item;
        }
        Invalid invalid = this as Invalid;
        if (invalid != null)
        {
          return invalid.item.Equals(((Invalid)obj).item);
        }
        return true;
      }

      public sealed override bool Equals(object obj)
      {
        CoreSequenceNumberState other = obj as CoreSequenceNumberState;
        if (other != null)
        {
          return Equals(other);
        }
        return false;
      }

      [Serializable]
      internal class UnsetCase : CoreSequenceNumberState
      {
        internal UnsetCase()
        {
        }
      }

      /// <summary>
      /// Holds the accepted sequence number.
      /// </summary>
      [Serializable]
      public class Set : CoreSequenceNumberState
      {
        internal readonly int item;

        internal Set(int item)
        {
          this.item = item;
        }

        public int Item
        {
          get { return item; }
        }
      }

      /// <summary>
      /// Holds the reason the sequence became invalid.
      /// </summary>
      [Serializable]
      public class Invalid : CoreSequenceNumberState
      {
        internal readonly InvalidSequenceNumberState item;

        internal Invalid(InvalidSequenceNumberState item)
        {
          this.item = item;
        }

        public InvalidSequenceNumberState Item
        {
          get { return item; }
        }
      }
    }

    /// <summary>
    /// Messages accepted by the agent. This type defines equality and hashing but no ordering.
    /// </summary>
    [Serializable]
    public abstract class CoreSeqMsg : IEquatable<CoreSeqMsg>, IStructuralEquatable
    {
      internal CoreSeqMsg()
      {
      }

      public static CoreSeqMsg NewGet(FSharpAsyncReplyChannel<CoreSequenceNumberState> item)
      {
        return new Get(item);
      }

      public bool IsGet
      {
        get { return this is Get; }
      }

      public static CoreSeqMsg NewSet(CoreSequenceNumberState item)
      {
        return new Set(item);
      }

      public bool IsSet
      {
        get { return this is Set; }
      }

      public static CoreSeqMsg NewValidateSeqNum(int item1, FSharpAsyncReplyChannel<CoreSequenceNumberState> item2)
      {
        return new ValidateSeqNum(item1, item2);
      }

      public bool IsValidateSeqNum
      {
        get { return this is ValidateSeqNum; }
      }

      /// <summary>
      /// Get is 0, Set is 1 and ValidateSeqNum is 2. Equality checks require matching tags before
      /// comparing fields.
      /// </summary>
      public int Tag
      {
        get
        {
          if (this is ValidateSeqNum)
          {
            return 2;
          }
          if (this is Set)
          {
            return 1;
          }
          return 0;
        }
      }

      /// <summary>
      /// Reply channels are printed with their own ToString.
      /// </summary>
      public override string ToString()
      {
        Set set = this as Set;
        if (set != null)
        {
          return "Set (" + set.Item + ")";
        }
        ValidateSeqNum validate = this as ValidateSeqNum;
        if (validate != null)
        {
          return "ValidateSeqNum (" + validate.Item1 + ", " + validate.Item2 + ")";
        }
        return "Get " + ((Get)this).Item;
      }

      /// <summary>
      /// ValidateSeqNum chains two steps: the channel's hash is first combined with tag 2, and that
      /// result is then used as the tag argument when mixing in the number.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        Set set = this as Set;
        if (set != null)
        {
          return CombineHash(1, set.item.GetHashCode(comp));
        }
        ValidateSeqNum validate = this as ValidateSeqNum;
        if (validate != null)
        {
          int hash = CombineHash(2, comp.GetHashCode(validate.item2));
          return CombineHash(hash, validate.item1);
        }
        return CombineHash(0, comp.GetHashCode(((Get)this).item));
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Fields are compared with the supplied comparer. The number in ValidateSeqNum is always
      /// compared with ==.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        CoreSeqMsg other = obj as CoreSeqMsg;
        if (other == null || Tag != other.Tag)
        {
          return false;
        }
        Set set = this as Set;
        if (set != null)
        {
          return set.item.Equals((object)((Set)other).item, comp);
        }
        ValidateSeqNum validate = this as ValidateSeqNum;
        if (validate != null)
        {
          ValidateSeqNum otherValidate = (ValidateSeqNum)other;
          return validate.item1 == otherValidate.item1 && comp.Equals(validate.item2, otherValidate.item2);
        }
        return comp.Equals(((Get)this).item, ((Get)other).item);
      }

      /// <summary>
      /// Like the structural overload, but reply channels are compared with object.Equals and the
      /// carried state with its own Equals.
      /// </summary>
      public bool Equals(CoreSeqMsg obj)
      {
        if (obj == null || Tag != obj.Tag)
        {
          return false;
        }
        Set set = this as Set;
        if (set != null)
        {
          return set.item.Equals(((Set)obj).item);
        }
        ValidateSeqNum validate = this as ValidateSeqNum;
        if (validate != null)
        {
          ValidateSeqNum otherValidate = (ValidateSeqNum)obj;
          return validate.item1 == otherValidate.item1 && object.Equals(validate.item2, otherValidate.item2);
        }
        return object.Equals(((Get)this).item, ((Get)obj).item);
      }

      public sealed override bool Equals(object obj)
      {
        CoreSeqMsg other = obj as CoreSeqMsg;
        if (other != null)
        {
          return Equals(other);
        }
        return false;
      }

      /// <summary>
      /// Asks for the stored state, which is sent back on the reply channel.
      /// </summary>
      [Serializable]
      public class Get : CoreSeqMsg
      {
        internal readonly FSharpAsyncReplyChannel<CoreSequenceNumberState> item;

        internal Get(FSharpAsyncReplyChannel<CoreSequenceNumberState> item)
        {
          this.item = item;
        }

        public FSharpAsyncReplyChannel<CoreSequenceNumberState> Item
        {
          get { return item; }
        }
      }

      /// <summary>
      /// Carries the state that replaces the agent's stored one.
      /// </summary>
      [Serializable]
      public class Set : CoreSeqMsg
      {
        internal readonly CoreSequenceNumberState item;

        internal Set(CoreSequenceNumberState item)
        {
          this.item = item;
        }

        public CoreSequenceNumberState Item
        {
          get { return item; }
        }
      }

      /// <summary>
      /// Carries a received sequence number and the channel that gets the verdict: Set with that
      /// number when accepted, or Invalid when rejected.
      /// </summary>
      [Serializable]
      public class ValidateSeqNum : CoreSeqMsg
      {
        internal readonly int item1;
        internal readonly FSharpAsyncReplyChannel<CoreSequenceNumberState> item2;

        internal ValidateSeqNum(int item1, FSharpAsyncReplyChannel<CoreSequenceNumberState> item2)
        {
          this.item1 = item1;
          this.item2 = item2;
        }

        public int Item1
        {
          get { return item1; }
        }

        public FSharpAsyncReplyChannel<CoreSequenceNumberState> Item2
        {
          get { return item2; }
        }
      }
    }
  }
}
