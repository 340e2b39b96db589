/*
 * Defines the field types of the message envelope as small closed sets of singleton cases. Cases
 * without data derive from TagUnion, which gives equality, hashing and ordering by Tag, while
 * ToString gives each case's wire name. The TagUnion types have private constructors, so their
 * sets of cases are fixed. MessageCommand keeps its own tag and a name table indexed by it, and
 * MessageBodyScriptOrDeviceID is the one union here whose cases carry data. The BSOD and
 * notification command types cover the validated incoming requests.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace SydeVel
{
    /// <summary>
    /// The envelope's field types (message type, id, source, target, command, body and proxy types)
    /// and the validated BSOD and notification commands. Tags follow the case order the router and
    /// the parsers rely on.
    /// </summary>
    public static partial class MessageTypeHelpers
    {
        /// <summary>Equality, ordering and hashing by tag, for the cases that carry no fields.</summary>
        [Serializable]
        public abstract class TagUnion
        {
            /// <summary>
            /// Internal, so only types in this assembly derive; each passes its case's fixed tag.
            /// </summary>
            internal TagUnion(int tag) { Tag = tag; }
            public int Tag { get; }
            /// <summary>
            /// Needs the same runtime type as well as the same tag, so MessageSource.PcDr and
            /// MessageTarget.PcDr, both tag 0, are not equal.
            /// </summary>
            public override bool Equals(object obj) => obj != null && obj.GetType() == GetType() && ((TagUnion)obj).Tag == Tag;
            /// <summary>
            /// Cases of different types with the same tag share a hash; Equals keeps them apart.
            /// </summary>
            public override int GetHashCode() => Tag;
            /// <summary>
            /// Null sorts first, as this returns 1; otherwise the tag difference, e.g.
            /// MessageID.JobStatus (11) against MessageID.BSOD (9) gives 2. A non-TagUnion argument
            /// throws InvalidCastException.
            /// </summary>
            public int CompareTo(object obj) => obj == null ? 1 : Tag - ((TagUnion)obj).Tag;
        }

        /// <summary>
        /// IComparable is met by TagUnion.CompareTo.
        /// </summary>
        [Serializable]
        public sealed class MessageType : TagUnion, IComparable
        {
            /// <summary>
            /// Name is the text ToString returns.
            /// </summary>
            private MessageType(int tag, string name) : base(tag) { Name = name; }
            internal string Name { get; }
            public static MessageType New { get; } = new MessageType(0, "New");
            public static MessageType Ack { get; } = new MessageType(1, "Ack");
            /// <summary>
            /// Read from the tag, so they agree with the New and Ack instances.
            /// </summary>
            public bool IsNew => Tag == 0;
            public bool IsAck => Tag == 1;
            public override string ToString() => Name;
        }

        /// <summary>Tags in the router's order (MessageHandler.MessageRouter), not the parse order.</summary>
        [Serializable]
        public sealed class MessageID : TagUnion, IComparable
        {
            /// <summary>
            /// Tags run 0 to 12; a new case needs a tag of its own, since Equals, hashing and
            /// ordering all use it.
            /// </summary>
            private MessageID(int tag, string name) : base(tag) { Name = name; }
            internal string Name { get; }
            public static MessageID Init { get; } = new MessageID(0, "Init");
            public static MessageID Terminate { get; } = new MessageID(1, "Terminate");
            public static MessageID PcDrSettings { get; } = new MessageID(2, "PcDrSettings");
            public static MessageID HwDeviceList { get; } = new MessageID(3, "HwDeviceList");
            public static MessageID HwDiagList { get; } = new MessageID(4, "HwDiagList");
            public static MessageID HardwareTest { get; } = new MessageID(5, "HardwareTest");
            public static MessageID Notifications { get; } = new MessageID(6, "Notifications");
            public static MessageID ScheduledScan { get; } = new MessageID(7, "ScheduledScan");
            public static MessageID CancelJob { get; } = new MessageID(8, "CancelJob");
            public static MessageID BSOD { get; } = new MessageID(9, "BSOD");
            public static MessageID SystemHistory { get; } = new MessageID(10, "SystemHistory");
            public static MessageID JobStatus { get; } = new MessageID(11, "JobStatus");
            public static MessageID SAASettings { get; } = new MessageID(12, "SAASettings");
            public override string ToString() => Name;
        }

        [Serializable]
        public sealed class MessageSource : TagUnion, IComparable
        {
            /// <summary>
            /// ToString maps tag 0 to "PcDr" and every other tag to "Core".
            /// </summary>
            private MessageSource(int tag) : base(tag) { }
            public static MessageSource PcDr { get; } = new MessageSource(0);
            public static MessageSource Core { get; } = new MessageSource(1);
            public override string ToString() => Tag == 0 ? "PcDr" : "Core";
        }

        [Serializable]
        public sealed class MessageTarget : TagUnion, IComparable
        {
            /// <summary>
            /// Same mapping as MessageSource, but a separate type, so the two never compare equal.
            /// </summary>
            private MessageTarget(int tag) : base(tag) { }
            public static MessageTarget PcDr { get; } = new MessageTarget(0);
            public static MessageTarget Core { get; } = new MessageTarget(1);
            public override string ToString() => Tag == 0 ? "PcDr" : "Core";
        }

        [Serializable]
        public sealed class MessageBodyType : TagUnion, IComparable
        {
            /// <summary>
            /// ToString maps tag 0 to "Default" and every other tag to "Force".
            /// </summary>
            private MessageBodyType(int tag) : base(tag) { }
            public static MessageBodyType Default { get; } = new MessageBodyType(0);
            public static MessageBodyType Force { get; } = new MessageBodyType(1);
            public override string ToString() => Tag == 0 ? "Default" : "Force";
        }

        [Serializable]
        public sealed class MessageProxyType : TagUnion, IComparable
        {
            /// <summary>
            /// MessageInitSettings.apply treats tag 0 as Manual, and settingTexts stores this
            /// ToString text, "Manual" or "Direct".
            /// </summary>
            private MessageProxyType(int tag) : base(tag) { }
            public static MessageProxyType Manual { get; } = new MessageProxyType(0);
            public static MessageProxyType Direct { get; } = new MessageProxyType(1);
            public override string ToString() => Tag == 0 ? "Manual" : "Direct";
        }

        /// <summary>The command of a message, in the parse order of parseMessageCommand.</summary>
        public sealed partial class MessageCommand
        {
            /// <summary>
            /// Indexed by tag, so the entry at position n must be the name of the case with tag n;
            /// adding a command needs a name at the matching index.
            /// </summary>
            private static readonly string[] names =
            {
                "PcDr", "Session", "Get", "Set", "GetSysInfo", "GetSysInfoStatus", "GetDiagsInfo", "GetDiagsInfoStatus",
                "RunDiags", "RunDiagsProgress", "Response", "Complete", "Check", "Ready", "Stop", "Analyze", "Details",
                "GetAppCrash", "AppCrashDetails", "GetSystemChanges", "SystemChangesDetails", "GetHardwareScans",
                "GetHardwareScansDetails", "Collect", "HardwareScansDetails", "GetWarranty",
            };

            /// <summary>
            /// Internal, unlike the private constructors of the TagUnion types; a tag outside 0 to
            /// 25 makes ToString throw IndexOutOfRangeException.
            /// </summary>
            internal MessageCommand(int tag) { _tag = tag; }

            public int Tag => _tag;
            public static MessageCommand PcDr { get; } = new MessageCommand(0);
            public static MessageCommand Session { get; } = new MessageCommand(1);
            public static MessageCommand Get { get; } = new MessageCommand(2);
            public static MessageCommand Set { get; } = new MessageCommand(3);
            public static MessageCommand GetSysInfo { get; } = new MessageCommand(4);
            public static MessageCommand GetSysInfoStatus { get; } = new MessageCommand(5);
            public static MessageCommand GetDiagsInfo { get; } = new MessageCommand(6);
            public static MessageCommand GetDiagsInfoStatus { get; } = new MessageCommand(7);
            public static MessageCommand RunDiags { get; } = new MessageCommand(8);
            public static MessageCommand RunDiagsProgress { get; } = new MessageCommand(9);
            public static MessageCommand Response { get; } = new MessageCommand(10);
            public static MessageCommand Complete { get; } = new MessageCommand(11);
            public static MessageCommand Check { get; } = new MessageCommand(12);
            public static MessageCommand Ready { get; } = new MessageCommand(13);
            public static MessageCommand Stop { get; } = new MessageCommand(14);
            public static MessageCommand Analyze { get; } = new MessageCommand(15);
            public static MessageCommand Details { get; } = new MessageCommand(16);
            public static MessageCommand GetAppCrash { get; } = new MessageCommand(17);
            public static MessageCommand AppCrashDetails { get; } = new MessageCommand(18);
            public static MessageCommand GetSystemChanges { get; } = new MessageCommand(19);
            public static MessageCommand SystemChangesDetails { get; } = new MessageCommand(20);
            public static MessageCommand GetHardwareScans { get; } = new MessageCommand(21);
            public static MessageCommand GetHardwareScansDetails { get; } = new MessageCommand(22);
            public static MessageCommand Collect { get; } = new MessageCommand(23);
            public static MessageCommand HardwareScansDetails { get; } = new MessageCommand(24);
            public static MessageCommand GetWarranty { get; } = new MessageCommand(25);

            public override string ToString() => names[_tag];
            /// <summary>
            /// Equality by tag alone; MessageCommand does not derive from TagUnion.
            /// </summary>
            public bool Equals(MessageCommand obj) => obj != null && obj._tag == _tag;
            /// <summary>
            /// Any non-MessageCommand argument gives false, since the as cast yields null.
            /// </summary>
            public override bool Equals(object obj) => Equals(obj as MessageCommand);
            /// <summary>
            /// The comparer argument is ignored here and in the hashing overload below.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as MessageCommand);
            public override int GetHashCode() => _tag;
            public int GetHashCode(IEqualityComparer comp) => _tag;
            /// <summary>
            /// Null sorts first; otherwise the tag difference, e.g. Set (3) against Get (2) gives
            /// 1.
            /// </summary>
            public int CompareTo(MessageCommand obj) => obj == null ? 1 : _tag - obj._tag;
            /// <summary>
            /// A null argument reaches the typed overload and gives 1; an argument of another type
            /// throws InvalidCastException.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((MessageCommand)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((MessageCommand)obj);
        }

        /// <summary>A script, a script limited to a device, or a device to run its scripts on.</summary>
        [Serializable]
        public abstract class MessageBodyScriptOrDeviceID
        {
            /// <summary>
            /// Tag 0 is Script, 1 ScriptLimitedDevice and 2 DeviceId, set by each case's
            /// constructor. Equals is not overridden, so two cases with the same data are equal
            /// only when they are the same object.
            /// </summary>
            internal MessageBodyScriptOrDeviceID(int tag) { Tag = tag; }
            public int Tag { get; }
            public static MessageBodyScriptOrDeviceID NewScript(Scripts.Scripts.ScriptKey item) => new Script(item);
            public static MessageBodyScriptOrDeviceID NewScriptLimitedDevice(Scripts.Scripts.ScriptKey item1, string item2) => new ScriptLimitedDevice(item1, item2);
            public static MessageBodyScriptOrDeviceID NewDeviceId(string item) => new DeviceId(item);
            /// <summary>
            /// Ordering is delegated to CompareScriptOrDeviceId with no comparer; an argument of
            /// another type throws InvalidCastException on the cast.
            /// </summary>
            public int CompareTo(object obj) => CompareScriptOrDeviceId(this, (MessageBodyScriptOrDeviceID)obj, null);

            public sealed class Script : MessageBodyScriptOrDeviceID
            {
                /// <summary>
                /// Kept in an internal readonly field; the public property only reads it.
                /// </summary>
                internal readonly Scripts.Scripts.ScriptKey item;
                internal Script(Scripts.Scripts.ScriptKey item) : base(0) { this.item = item; }
                public Scripts.Scripts.ScriptKey Item => item;
            }

            public sealed class ScriptLimitedDevice : MessageBodyScriptOrDeviceID
            {
                internal readonly Scripts.Scripts.ScriptKey item1;
                internal readonly string item2;
                /// <summary>
                /// Item1 is the script's key and Item2 the device id string it is limited to.
                /// </summary>
                internal ScriptLimitedDevice(Scripts.Scripts.ScriptKey item1, string item2) : base(1) { this.item1 = item1; this.item2 = item2; }
                public Scripts.Scripts.ScriptKey Item1 => item1;
                public string Item2 => item2;
            }

            public sealed class DeviceId : MessageBodyScriptOrDeviceID
            {
                internal readonly string item;
                internal DeviceId(string item) : base(2) { this.item = item; }
                public string Item => item;
            }
        }

        /// <summary>Names shared by the message builders and parsers.</summary>
        public static class MessageConstants
        {
            /// <summary>
            /// outgoingMessage puts this into Source, Target and Version of every envelope it
            /// builds.
            /// </summary>
            public const string Placeholder = "PLACEHOLDER";
        }

        public static partial class Validated
        {
            public static partial class Incoming
            {
                public static class BSOD
                {
                    /// <summary>A BSOD request: Analyze (tag 0) a crash time, or the client's Details ack (tag 1).</summary>
                    [Serializable]
                    public sealed class BsodCommand : TagUnion, IComparable
                    {
                        /// <summary>
                        /// Tag 0 is Analyze and tag 1 Details; ToString maps every tag other than 0
                        /// to "Details".
                        /// </summary>
                        private BsodCommand(int tag) : base(tag) { }
                        public static BsodCommand Analyze { get; } = new BsodCommand(0);
                        public static BsodCommand Details { get; } = new BsodCommand(1);
                        public override string ToString() => Tag == 0 ? "Analyze" : "Details";
                    }
                }

                public static class Notification
                {
                    /// <summary>A notifications request: Get (tag 0) is the only one.</summary>
                    [Serializable]
                    public sealed class NotificationCommand : TagUnion, IComparable
                    {
                        /// <summary>
                        /// ToString is "Get" whatever the tag, since Get is the only case.
                        /// </summary>
                        private NotificationCommand(int tag) : base(tag) { }
                        public static NotificationCommand Get { get; } = new NotificationCommand(0);
                        public override string ToString() => "Get";
                    }
                }
            }
        }
    }
}
