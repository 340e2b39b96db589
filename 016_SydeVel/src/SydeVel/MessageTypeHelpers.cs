/*
 * Turns the text fields of a message header into typed values, and reads the sequence number from
 * JSON metadata. Each parse function returns an FSharpChoice: Choice1Of2 holds the parsed value
 * and Choice2Of2 holds a FullErrorDetails describing the rejection, so callers branch on the case
 * and no exception reaches them. Strings are matched whole and case-sensitively against fixed
 * spellings, so "ack" or " Ack" is rejected just like an unknown word. CompareScriptOrDeviceId
 * gives an ordering for MessageBodyScriptOrDeviceID values. No function keeps state, so they can
 * be called in any order and from any thread.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace SydeVel {
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class MessageTypeHelpers {
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed partial class MessageCommand : IEquatable<MessageCommand>, IStructuralEquatable, IComparable<MessageCommand>, IComparable, IStructuralComparable {
            /// <summary>
            /// Case index of this union value, set when the value is built and never changed after.
            /// Equality and ordering between two MessageCommand values start from it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;
        }

        /// <summary>
        /// Orders two MessageBodyScriptOrDeviceID values: first by case tag, then by the payload of
        /// the matching case. A null obj returns 1, so any value sorts after null. Values of
        /// different cases return the raw tag difference, so only its sign is meaningful. For
        /// example, tags 0 and 2 give -2, not -1.
        /// </summary>
        internal static int CompareScriptOrDeviceId(MessageBodyScriptOrDeviceID @this, MessageBodyScriptOrDeviceID obj, Unit unitVar) {
            // Script payloads are compared with F# generic comparison. ScriptLimitedDevice
            // compares item1 first and uses an ordinal comparison of item2 only when item1 ties
            // (the 0 arm); any other result is passed through unchanged. DeviceId strings compare
            // ordinally, so uppercase letters sort before lowercase ones ("B" before "a").
            return obj == null ? 1 : (@this.Tag == obj.Tag) ? ((@this is MessageBodyScriptOrDeviceID.Script) ? ((MessageBodyScriptOrDeviceID.Script)@this).item.CompareTo(((MessageBodyScriptOrDeviceID.Script)obj).item, (IComparer)LanguagePrimitives.GenericComparer) : (@this is MessageBodyScriptOrDeviceID.ScriptLimitedDevice) ? ((MessageBodyScriptOrDeviceID.ScriptLimitedDevice)@this).item1.CompareTo(((MessageBodyScriptOrDeviceID.ScriptLimitedDevice)obj).item1, (IComparer)LanguagePrimitives.GenericComparer) switch {
                0 => string.CompareOrdinal(((MessageBodyScriptOrDeviceID.ScriptLimitedDevice)@this).item2, ((MessageBodyScriptOrDeviceID.ScriptLimitedDevice)obj).item2),
                var num => num
            } : string.CompareOrdinal(((MessageBodyScriptOrDeviceID.DeviceId)@this).item, ((MessageBodyScriptOrDeviceID.DeviceId)obj).item)) : @this.Tag - obj.Tag;
        }

        /// <summary>
        /// Accepts only "New" or "Ack". Any other input, including null or empty, yields
        /// InvalidValue with the offending text quoted in the message, e.g. "Message type unknown:
        /// 'new'". The closing false is passed straight to NewErrorDesc.
        /// </summary>
        public static FSharpChoice<MessageType, MessageErrorDetails.FullErrorDetails> parseMessageType(string t) => string.Equals(t, "New") ? FSharpChoice<MessageType, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageType.New) : string.Equals(t, "Ack") ? FSharpChoice<MessageType, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageType.Ack) : FSharpChoice<MessageType, MessageErrorDetails.FullErrorDetails>.NewChoice2Of2(MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidValue, PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>((PrintfFormat<FSharpFunc<string, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Message type unknown: '%s'")).Invoke(t), false));

        /// <summary>
        /// Checks the thirteen known IDs one after another and returns the first whole-string
        /// match. Every spelling is distinct, so the order of the checks does not change the
        /// result. A new ID needs both a MessageID case and a branch here, or it is reported as
        /// "Message ID unknown".
        /// </summary>
        public static FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails> parseMessageId(string id) => string.Equals(id, "Init") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.Init) : string.Equals(id, "Terminate") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.Terminate) : string.Equals(id, "HwDiagList") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.HwDiagList) : string.Equals(id, "HwDeviceList") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.HwDeviceList) : string.Equals(id, "HardwareTest") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.HardwareTest) : string.Equals(id, "CancelJob") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.CancelJob) : string.Equals(id, "PcDrSettings") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.PcDrSettings) : string.Equals(id, "ScheduledScan") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.ScheduledScan) : string.Equals(id, "SystemHistory") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.SystemHistory) : string.Equals(id, "BSOD") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.BSOD) : string.Equals(id, "Notifications") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.Notifications) : string.Equals(id, "JobStatus") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.JobStatus) : string.Equals(id, "SAASettings") ? FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageID.SAASettings) : FSharpChoice<MessageID, MessageErrorDetails.FullErrorDetails>.NewChoice2Of2(MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidValue, PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>((PrintfFormat<FSharpFunc<string, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Message ID unknown: '%s'")).Invoke(id), false));

        /// <summary>
        /// Accepts the same two spellings as parseMessageTarget, "PcDr" and "Core", but yields a
        /// MessageSource. The error text names "source", so a failure shows which header field was
        /// bad.
        /// </summary>
        public static FSharpChoice<MessageSource, MessageErrorDetails.FullErrorDetails> parseMessageSource(string str) => string.Equals(str, "PcDr") ? FSharpChoice<MessageSource, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageSource.PcDr) : string.Equals(str, "Core") ? FSharpChoice<MessageSource, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageSource.Core) : FSharpChoice<MessageSource, MessageErrorDetails.FullErrorDetails>.NewChoice2Of2(MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidValue, PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>((PrintfFormat<FSharpFunc<string, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Message source unknown: '%s'")).Invoke(str), false));

        /// <summary>
        /// Mirrors parseMessageSource but produces MessageTarget values. The two stay separate
        /// types, so a source cannot be passed where a target is expected.
        /// </summary>
        public static FSharpChoice<MessageTarget, MessageErrorDetails.FullErrorDetails> parseMessageTarget(string str) => string.Equals(str, "PcDr") ? FSharpChoice<MessageTarget, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageTarget.PcDr) : string.Equals(str, "Core") ? FSharpChoice<MessageTarget, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageTarget.Core) : FSharpChoice<MessageTarget, MessageErrorDetails.FullErrorDetails>.NewChoice2Of2(MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidValue, PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>((PrintfFormat<FSharpFunc<string, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Message target unknown: '%s'")).Invoke(str), false));

        /// <summary>
        /// Maps 26 command spellings to MessageCommand cases. Because each test compares the whole
        /// string, "GetSysInfoStatus" never matches the shorter "GetSysInfo", whatever order the
        /// branches come in. Unlike the other header parsers, an unknown command reports
        /// ErrorNumber.InvalidCommand instead of InvalidValue, which lets a caller tell a bad
        /// command apart from other bad fields.
        /// </summary>
        public static FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails> parseMessageCommand(string str) => string.Equals(str, "PcDr") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.PcDr) : string.Equals(str, "Session") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.Session) : string.Equals(str, "Get") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.Get) : string.Equals(str, "Set") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.Set) : string.Equals(str, "GetSysInfo") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.GetSysInfo) : string.Equals(str, "GetSysInfoStatus") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.GetSysInfoStatus) : string.Equals(str, "GetDiagsInfo") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.GetDiagsInfo) : string.Equals(str, "GetDiagsInfoStatus") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.GetDiagsInfoStatus) : string.Equals(str, "RunDiags") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.RunDiags) : string.Equals(str, "RunDiagsProgress") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.RunDiagsProgress) : string.Equals(str, "Response") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.Response) : string.Equals(str, "Complete") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.Complete) : string.Equals(str, "Check") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.Check) : string.Equals(str, "Ready") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.Ready) : string.Equals(str, "Stop") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.Stop) : string.Equals(str, "Analyze") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.Analyze) : string.Equals(str, "Details") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.Details) : string.Equals(str, "GetAppCrash") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.GetAppCrash) : string.Equals(str, "AppCrashDetails") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.AppCrashDetails) : string.Equals(str, "GetSystemChanges") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.GetSystemChanges) : string.Equals(str, "SystemChangesDetails") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.SystemChangesDetails) : string.Equals(str, "GetHardwareScans") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.GetHardwareScans) : string.Equals(str, "GetHardwareScansDetails") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.GetHardwareScansDetails) : string.Equals(str, "Collect") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.Collect) : string.Equals(str, "HardwareScansDetails") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.HardwareScansDetails) : string.Equals(str, "GetWarranty") ? FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageCommand.GetWarranty) : FSharpChoice<MessageCommand, MessageErrorDetails.FullErrorDetails>.NewChoice2Of2(MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidCommand, PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>((PrintfFormat<FSharpFunc<string, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Message command unknown: '%s'")).Invoke(str), false));

        /// <summary>
        /// Accepts "Default" or "Force". The error reports InvalidArguments with a fixed message
        /// that does not echo the input, so the rejected text is not in the returned details.
        /// </summary>
        public static FSharpChoice<MessageBodyType, MessageErrorDetails.FullErrorDetails> parseMessageBodyType(string _arg1) => string.Equals(_arg1, "Default") ? FSharpChoice<MessageBodyType, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageBodyType.Default) : string.Equals(_arg1, "Force") ? FSharpChoice<MessageBodyType, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageBodyType.Force) : FSharpChoice<MessageBodyType, MessageErrorDetails.FullErrorDetails>.NewChoice2Of2(MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidArguments, "Type was not of expected value 'Default' or 'Force'", false));

        /// <summary>
        /// Accepts "Manual" or "Direct". Like parseMessageBodyType, it reports InvalidArguments
        /// with a fixed message rather than the input value.
        /// </summary>
        public static FSharpChoice<MessageProxyType, MessageErrorDetails.FullErrorDetails> parseMessageProxyType(string _arg1) => string.Equals(_arg1, "Manual") ? FSharpChoice<MessageProxyType, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageProxyType.Manual) : string.Equals(_arg1, "Direct") ? FSharpChoice<MessageProxyType, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageProxyType.Direct) : FSharpChoice<MessageProxyType, MessageErrorDetails.FullErrorDetails>.NewChoice2Of2(MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidArguments, "ProxyType was not of expected value 'Manual' or 'Direct'", false));

        /// <summary>
        /// Reads the integer SequenceNumber property from the JSON metadata. A missing property, a
        /// non-integer value or any other exception during lookup becomes a single
        /// InvalidSequenceNumber error. The caller therefore cannot tell "absent" from "malformed".
        /// </summary>
        public static FSharpChoice<int, MessageErrorDetails.FullErrorDetails> parseSequenceNumber(FSharp.Data.Runtime.BaseTypes.IJsonDocument metaData) {
            // Assigned on both the try and the catch path, so it is always set before the single
            // return.
            FSharpChoice<int, MessageErrorDetails.FullErrorDetails> result;
            // Every exception is caught here, because the FSharp.Data helpers below report a
            // missing or unconvertible value by throwing.
            try {
                // Looks up the property and keeps both its optional JSON value and its path; the
                // path is only used to describe the failure inside the thrown exception.
                var unpackedWithPath = FSharp.Data.Runtime.JsonRuntime.TryGetPropertyUnpackedWithPath(metaData, "SequenceNumber");
                // ConvertInteger yields no value when the JSON is absent or is not an integer.
                // GetNonOptionalValue then throws, which the catch turns into Choice2Of2;
                // otherwise the int is wrapped as Choice1Of2.
                result = FSharpChoice<int, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(FSharp.Data.Runtime.JsonRuntime.GetNonOptionalValue<int>(unpackedWithPath.Path, FSharp.Data.Runtime.JsonRuntime.ConvertInteger("", unpackedWithPath.JsonOpt), unpackedWithPath.JsonOpt));
            }
            catch (Exception) { result = FSharpChoice<int, MessageErrorDetails.FullErrorDetails>.NewChoice2Of2(MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidSequenceNumber, "SequenceNumber was not valid", false)); }
            // Returns either the parsed number or the InvalidSequenceNumber error, never throwing
            // to the caller.
            return result;
        }
    }
}
