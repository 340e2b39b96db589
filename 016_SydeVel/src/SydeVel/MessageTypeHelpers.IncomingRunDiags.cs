/*
 * Defines immutable tagged-union message values for incoming hardware-test commands: RunDiags with
 * Script, ScriptLimitedDevice and DeviceId cases, and HwDeviceCommand with GetSysInfo and a shared
 * GetSysInfoStatus instance. Values are built through the static New factories or the
 * GetSysInfoStatus property, because the case constructors are internal. Each value reports a Tag
 * number for its case. Ordering compares tags first and passes same-tag pairs to the comparison
 * helpers on HardwareTest, and hashing and equality also go through HardwareTest helpers. Nested
 * debug-view classes and __DebugDisplay shape how values look in a debugger, while ToString
 * formats them with F# structured printing.
 */
namespace SydeVel
{
  using Microsoft.FSharp.Core;
  using System;
  using System.Collections;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  public static partial class MessageTypeHelpers
  {
    public static partial class Validated
    {
      /// <summary>
      /// A module for creating incoming message types
      /// </summary>
      public static partial class Incoming
      {
        /// <summary>
        /// Message types designating incoming commands regarding hardware test
        /// </summary>
        public static partial class HardwareTest
        {
          /// <summary>
          /// Allowed run diags into system
          /// </summary>
          public abstract partial class RunDiags : IEquatable<HardwareTest.RunDiags>, IStructuralEquatable, IComparable<HardwareTest.RunDiags>, IComparable, IStructuralComparable
          {
            /// <summary>
            /// New script requires limited device with ignored serial number
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static RunDiags NewScriptLimitedDevice(string item1, string item2, FSharpOption<int> item3) => new RunDiags.ScriptLimitedDevice(item1, item2, item3);

            /// <summary>
            /// Returns true if this is a ScriptLimitedDevice value
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsScriptLimitedDevice
            {
              // A plain type test, so it is true only for instances created as
              // ScriptLimitedDevice, for example through NewScriptLimitedDevice.
              [DebuggerNonUserCode]
              get => this is RunDiags.ScriptLimitedDevice;
            }

            /// <summary>
            /// New device id run
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static RunDiags NewDeviceId(string item1, FSharpOption<int> item2) => new RunDiags.DeviceId(item1, item2);

            /// <summary>
            /// Returns true if this is a DeviceId value
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsDeviceId
            {
              // A type test on the concrete case class, so NewDeviceId results report true and the
              // other cases report false.
              [DebuggerNonUserCode]
              get => this is RunDiags.DeviceId;
            }

            /// <summary>
            /// Case number used by the comparison methods below: Script is 0, ScriptLimitedDevice
            /// is 1 and DeviceId is 2.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
              // DeviceId is tested first and ScriptLimitedDevice second, and anything else falls
              // through to 0. For example, a value from NewDeviceId("x", None) yields 2.
              [DebuggerNonUserCode]
              get => this is RunDiags.DeviceId ? 2 : this is RunDiags.ScriptLimitedDevice ? 1 : 0;
            }

            /// <summary>
            /// The DebuggerDisplay attribute on the case classes calls this, and nq shows the
            /// result without quotes. It uses F# "%A" structured formatting with extra flags,
            /// unlike ToString's plainer "%+A".
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HardwareTest.RunDiags, string>>(new PrintfFormat<FSharpFunc<HardwareTest.RunDiags, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

            /// <summary>
            /// Creates a string representation of this object using sprintf
            /// </summary>
            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HardwareTest.RunDiags, string>>(new PrintfFormat<FSharpFunc<HardwareTest.RunDiags, string>, Unit, string, string, HardwareTest.RunDiags>("%+A")).Invoke(this);

            /// <summary>
            /// Orders first by Tag and compares field contents only when both values are the same
            /// case.
            /// </summary>
            public int CompareTo(HardwareTest.RunDiags obj)
            {
              // When the null checks succeed, a null argument sorts before any value, so the
              // result is 1.
              if (this != null)
              {
                // Different cases return the tag difference. For example, DeviceId (2) against
                // Script (0) gives 2, and ScriptLimitedDevice (1) against DeviceId (2) gives -1.
                // Equal tags defer to HardwareTest.CompareRunDiags.
                return obj != null ? this.Tag == obj.Tag ? HardwareTest.CompareRunDiags(this, obj, null) : this.Tag - obj.Tag : 1;
              }
              // Two nulls compare equal (0), and null sorts before a value (-1).
              return obj == null ? 0 : -1;
            }

            /// <summary>
            /// The cast throws InvalidCastException for an argument that is not a RunDiags, while
            /// null passes through and gives 1.
            /// </summary>
            public int CompareTo(object obj) => this.CompareTo((HardwareTest.RunDiags) obj);

            /// <summary>
            /// Same tag-first ordering as the typed CompareTo, but same-case field comparison uses
            /// the supplied comparer.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
              // A cast rather than "as", so a foreign type throws here instead of being treated as
              // null.
              HardwareTest.RunDiags runDiags = (HardwareTest.RunDiags) obj;
              if (this != null)
              {
                if (runDiags != null)
                {
                  int x = this.Tag;
                  int tag = runDiags.Tag;
                  // The tag difference alone decides mixed cases. Only matching tags reach
                  // CompareRunDiagsUsingComparer, which receives comp for the field values.
                  return x == tag ? HardwareTest.CompareRunDiagsUsingComparer(comp, this, runDiags, null) : x - tag;
                }
                return 1;
              }
              return runDiags == null ? 0 : -1;
            }

            /// <summary>
            /// Hashing is delegated to HashRunDiags with the given comparer, and the null branch
            /// yields 0.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) => this != null ? HardwareTest.HashRunDiags(comp, this, null) : 0;

            /// <summary>
            /// Sealed, so every case shares this hash, which passes F#'s generic equality comparer
            /// into the comparer-taking overload.
            /// </summary>
            public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Uses "as", so a non-RunDiags argument returns false rather than throwing, unlike
            /// CompareTo(object).
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
              if (this != null)
              {
                HardwareTest.RunDiags y = obj as HardwareTest.RunDiags;
                // Field equality goes through EqualsRunDiagsUsingComparer with the caller's
                // comparer, and only when obj really is a RunDiags.
                return y != null && HardwareTest.EqualsRunDiagsUsingComparer(this, y, comp, null);
              }
              return obj == null;
            }

            /// <summary>
            /// Typed equality goes straight to HardwareTest.EqualsRunDiags. The obj argument is
            /// passed on without a null check of its own.
            /// </summary>
            public bool Equals(HardwareTest.RunDiags obj) => this != null ? HardwareTest.EqualsRunDiags(this, obj, null) : obj == null;

            /// <summary>
            /// Sealed so every case shares it. Null and other types give false, and only RunDiags
            /// arguments reach the typed Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
              HardwareTest.RunDiags y = obj as HardwareTest.RunDiags;
              return y != null && this.Equals(y);
            }

            /// <summary>
            /// Case 0 of RunDiags. It carries a string and an optional int, and its Tag is 0
            /// because it matches neither test in Tag.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof (HardwareTest.RunDiags.ScriptDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Script : HardwareTest.RunDiags
            {
              /// <summary>
              /// Readonly fields are set once by the constructor, so a Script value cannot change
              /// after creation.
              /// </summary>
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
              internal readonly string item1;
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
              internal readonly FSharpOption<int> item2;

              /// <summary>
              /// Internal, so only code in this assembly can create Script instances directly.
              /// </summary>
              [DebuggerNonUserCode]
              internal Script(string item1, FSharpOption<int> item2)
              {
                this.item1 = item1;
                this.item2 = item2;
              }

              /// <summary>
              /// Field(0, 0) marks this as field 0 of case 0, in step with the Tag value for
              /// Script.
              /// </summary>
              [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
              [DebuggerNonUserCode]
              public string Item1
              {
                [DebuggerNonUserCode] get => this.item1;
              }

              [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
              [DebuggerNonUserCode]
              public FSharpOption<int> Item2
              {
                [DebuggerNonUserCode] get => this.item2;
              }
            }

            /// <summary>
            /// Case 1 of RunDiags, created by NewScriptLimitedDevice. It holds two strings and an
            /// optional int in constructor order.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof (HardwareTest.RunDiags.ScriptLimitedDeviceDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class ScriptLimitedDevice : HardwareTest.RunDiags
            {
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
              internal readonly string item1;
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
              internal readonly string item2;
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
              internal readonly FSharpOption<int> item3;

              /// <summary>
              /// Stores the arguments in order, so NewScriptLimitedDevice(a, b, c) exposes a as
              /// Item1, b as Item2 and c as Item3.
              /// </summary>
              [DebuggerNonUserCode]
              internal ScriptLimitedDevice(string item1, string item2, FSharpOption<int> item3)
              {
                this.item1 = item1;
                this.item2 = item2;
                this.item3 = item3;
              }

              /// <summary>
              /// Field(1, n) ties each property to case 1. Fields 0, 1 and 2 follow the constructor
              /// order.
              /// </summary>
              [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
              [DebuggerNonUserCode]
              public string Item1
              {
                [DebuggerNonUserCode] get => this.item1;
              }

              [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
              [DebuggerNonUserCode]
              public string Item2
              {
                [DebuggerNonUserCode] get => this.item2;
              }

              [CompilationMapping(SourceConstructFlags.Field, 1, 2)]
              [DebuggerNonUserCode]
              public FSharpOption<int> Item3
              {
                [DebuggerNonUserCode] get => this.item3;
              }
            }

            /// <summary>
            /// Case 2 of RunDiags, created by NewDeviceId, with a string and an optional int. Its
            /// Tag is 2, so it sorts after both other cases.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof (HardwareTest.RunDiags.DeviceIdDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class DeviceId : HardwareTest.RunDiags
            {
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
              internal readonly string item1;
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
              internal readonly FSharpOption<int> item2;

              [DebuggerNonUserCode]
              internal DeviceId(string item1, FSharpOption<int> item2)
              {
                this.item1 = item1;
                this.item2 = item2;
              }

              /// <summary>
              /// Field(2, n) marks these as fields of case 2, matching the DeviceId Tag.
              /// </summary>
              [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
              [DebuggerNonUserCode]
              public string Item1
              {
                [DebuggerNonUserCode] get => this.item1;
              }

              [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
              [DebuggerNonUserCode]
              public FSharpOption<int> Item2
              {
                [DebuggerNonUserCode] get => this.item2;
              }
            }

            /// <summary>
            /// Named by DebuggerTypeProxy on Script. The debugger shows this object's properties in
            /// place of the case's own members.
            /// </summary>
            [SpecialName]
            internal class ScriptDebugView
            {
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
              internal HardwareTest.RunDiags.Script _obj;

              /// <summary>
              /// The debugger passes the inspected Script, and the properties read its internal
              /// fields directly.
              /// </summary>
              [DebuggerNonUserCode]
              public ScriptDebugView(HardwareTest.RunDiags.Script obj) => this._obj = obj;

              [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
              [DebuggerNonUserCode]
              public string Item1
              {
                [DebuggerNonUserCode] get => this._obj.item1;
              }

              [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
              [DebuggerNonUserCode]
              public FSharpOption<int> Item2
              {
                [DebuggerNonUserCode] get => this._obj.item2;
              }
            }

            /// <summary>
            /// Debugger proxy for ScriptLimitedDevice, exposing its three fields in constructor
            /// order.
            /// </summary>
            [SpecialName]
            internal class ScriptLimitedDeviceDebugView
            {
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
              internal HardwareTest.RunDiags.ScriptLimitedDevice _obj;

              [DebuggerNonUserCode]
              public ScriptLimitedDeviceDebugView(HardwareTest.RunDiags.ScriptLimitedDevice obj) => this._obj = obj;

              [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
              [DebuggerNonUserCode]
              public string Item1
              {
                [DebuggerNonUserCode] get => this._obj.item1;
              }

              [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
              [DebuggerNonUserCode]
              public string Item2
              {
                [DebuggerNonUserCode] get => this._obj.item2;
              }

              [CompilationMapping(SourceConstructFlags.Field, 1, 2)]
              [DebuggerNonUserCode]
              public FSharpOption<int> Item3
              {
                [DebuggerNonUserCode] get => this._obj.item3;
              }
            }

            /// <summary>
            /// Debugger proxy for DeviceId, exposing its string and optional int.
            /// </summary>
            [SpecialName]
            internal class DeviceIdDebugView
            {
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
              internal HardwareTest.RunDiags.DeviceId _obj;

              [DebuggerNonUserCode]
              public DeviceIdDebugView(HardwareTest.RunDiags.DeviceId obj) => this._obj = obj;

              [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
              [DebuggerNonUserCode]
              public string Item1
              {
                [DebuggerNonUserCode] get => this._obj.item1;
              }

              [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
              [DebuggerNonUserCode]
              public FSharpOption<int> Item2
              {
                [DebuggerNonUserCode] get => this._obj.item2;
              }
            }
          }
        }

        /// <summary>
        /// Message types designating the list of min hw configurations commands
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Module)]
        public static partial class HwDeviceList
        {
          /// <summary>
          /// Allowed min hardware configuration list to interact with
          /// </summary>
          [Serializable]
          [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
          [DebuggerDisplay("{__DebugDisplay(),nq}")]
          [CompilationMapping(SourceConstructFlags.SumType)]
          public abstract partial class HwDeviceCommand : IEquatable<HwDeviceList.HwDeviceCommand>, IStructuralEquatable, IComparable<HwDeviceList.HwDeviceCommand>, IComparable, IStructuralComparable
          {
            /// <summary>
            /// The one shared instance for the field-less GetSysInfoStatus case. Every read of
            /// GetSysInfoStatus returns this same object.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly HwDeviceList.HwDeviceCommand _unique_GetSysInfoStatus = new HwDeviceList.HwDeviceCommand._GetSysInfoStatus();

            /// <summary>
            /// Internal, so new command cases or instances can only come from this assembly.
            /// </summary>
            [DebuggerNonUserCode]
            internal HwDeviceCommand()
            {
            }

            /// <summary>
            /// New a command to retrieve HW type of a system
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static HwDeviceList.HwDeviceCommand NewGetSysInfo(PhobosInterface.PhobosEnumerationType item1, FSharpOption<string> item2) => new HwDeviceList.HwDeviceCommand.GetSysInfo(item1, item2);

            /// <summary>
            /// Returns true if this is a GetSysInfo value
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsGetSysInfo
            {
              [DebuggerNonUserCode]
              get => this is HwDeviceList.HwDeviceCommand.GetSysInfo;
            }

            /// <summary>
            /// Returns the shared singleton rather than a new object, so all GetSysInfoStatus
            /// values are the same reference.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static HwDeviceList.HwDeviceCommand GetSysInfoStatus
            {
              [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => HwDeviceList.HwDeviceCommand._unique_GetSysInfoStatus;
            }

            /// <summary>
            /// Returns true if this is a GetSysInfoStatus value
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsGetSysInfoStatus
            {
              // A type test against the private singleton class. Only the instance from
              // GetSysInfoStatus passes it.
              [DebuggerNonUserCode]
              get => this is HwDeviceList.HwDeviceCommand._GetSysInfoStatus;
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
              // Any value that is not the GetSysInfoStatus singleton reports 0, which is the
              // GetSysInfo case. The singleton reports 1.
              [DebuggerNonUserCode]
              get => !(this is HwDeviceList.HwDeviceCommand._GetSysInfoStatus) ? 0 : 1;
            }

            /// <summary>
            /// Backs the DebuggerDisplay attribute on HwDeviceCommand with the same F# "%A"
            /// formatting flags used for RunDiags.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HwDeviceList.HwDeviceCommand, string>>(new PrintfFormat<FSharpFunc<HwDeviceList.HwDeviceCommand, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
          }
        }
      }
    }
  }
}
