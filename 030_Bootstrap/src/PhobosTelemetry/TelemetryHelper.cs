/*
 * Runs telemetry through one mailbox agent. Callers post `TelemetryMsgs` cases, and `Loop`
 * receives them one at a time, hands each to `Handle`, and waits for the next until the shutdown
 * case arrives. Because handling is serialized by the mailbox, the telemetry engine and its
 * providers are touched only from that loop. Push messages become records for the engine, or are
 * dropped when no engine was given. Get messages are answered on the reply channel they carry, and
 * the option conversion helpers at the end link F# options to the engine's optional types.
 */
using System;
using System.Diagnostics;
using System.Linq;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace PhobosTelemetry
{
    /// <summary>
    /// The telemetry agent the host and its add-ons post to: records go to the native telemetry
    /// engine, proxy settings to its upload provider, and queries are answered from the engine and
    /// its database provider.
    /// </summary>
    public static class TelemetryHelper
    {
        /// <summary>
        /// The component name put on every client event record that `Handle` builds.
        /// </summary>
        public const string Component = "Phobos";

        [Serializable]
        public abstract class TelemetryMsgs
        {
            /// <summary>
            /// The private constructor lets only the nested classes derive, which closes the set of
            /// cases. Each case passes its own fixed tag, from 0 to 13.
            /// </summary>
            private TelemetryMsgs(int tag) { Tag = tag; }
            public int Tag { get; }

            public static TelemetryMsgs NewPushClientEvent(Tuple<string, FSharpOption<string>, FSharpOption<string>> item) => new PushClientEvent(item);
            public static TelemetryMsgs NewPushAddon(Telemetry.Addon item) => new PushAddon(item);
            public static TelemetryMsgs NewPushAddonAction(Telemetry.AddonAction item) => new PushAddonAction(item);
            public static TelemetryMsgs NewPushException(Tuple<Exception, Common.optionalString> item) => new PushException(item);
            public static TelemetryMsgs NewPushExceptionDetails(Tuple<Exception, string> item) => new PushExceptionDetails(item);
            public static TelemetryMsgs NewPushView(Telemetry.View item) => new PushView(item);
            public static TelemetryMsgs NewPushClick(Telemetry.Click item) => new PushClick(item);
            public static TelemetryMsgs NewSetProxy(Telemetry.Proxy item) => new SetProxy(item);
            /// <summary>
            /// The three Get cases carry a reply channel, and `Handle` answers on it once.
            /// </summary>
            public static TelemetryMsgs NewGetTelemetry(FSharpAsyncReplyChannel<FSharpOption<Telemetry.ITelemetry>> item) => new GetTelemetry(item);
            public static TelemetryMsgs NewGetTelemetrySystemId(FSharpAsyncReplyChannel<FSharpOption<string>> item) => new GetTelemetrySystemId(item);
            public static TelemetryMsgs NewGetDatabaseAndRecordBufferProvider(FSharpAsyncReplyChannel<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>> item) => new GetDatabaseAndRecordBufferProvider(item);
            /// <summary>
            /// Cases that carry no data are shared single instances.
            /// </summary>
            public static TelemetryMsgs Shutdown { get; } = new ShutdownMsg();
            public static TelemetryMsgs NewPushJSONInitAckSettings(Telemetry.JsonInitAckSettings item) => new PushJSONInitAckSettings(item);
            public static TelemetryMsgs IssueOutOfBandGetRequest { get; } = new IssueOutOfBandGetRequestMsg();

            public sealed class PushClientEvent : TelemetryMsgs { internal PushClientEvent(Tuple<string, FSharpOption<string>, FSharpOption<string>> item) : base(0) { Item = item; } public Tuple<string, FSharpOption<string>, FSharpOption<string>> Item { get; } }
            public sealed class PushAddon : TelemetryMsgs { internal PushAddon(Telemetry.Addon item) : base(1) { Item = item; } public Telemetry.Addon Item { get; } }
            public sealed class PushAddonAction : TelemetryMsgs { internal PushAddonAction(Telemetry.AddonAction item) : base(2) { Item = item; } public Telemetry.AddonAction Item { get; } }
            public sealed class PushException : TelemetryMsgs { internal PushException(Tuple<Exception, Common.optionalString> item) : base(3) { Item = item; } public Tuple<Exception, Common.optionalString> Item { get; } }
            public sealed class PushExceptionDetails : TelemetryMsgs { internal PushExceptionDetails(Tuple<Exception, string> item) : base(4) { Item = item; } public Tuple<Exception, string> Item { get; } }
            public sealed class PushView : TelemetryMsgs { internal PushView(Telemetry.View item) : base(5) { Item = item; } public Telemetry.View Item { get; } }
            public sealed class SetProxy : TelemetryMsgs { internal SetProxy(Telemetry.Proxy item) : base(6) { Item = item; } public Telemetry.Proxy Item { get; } }
            public sealed class GetTelemetry : TelemetryMsgs { internal GetTelemetry(FSharpAsyncReplyChannel<FSharpOption<Telemetry.ITelemetry>> item) : base(7) { Item = item; } public FSharpAsyncReplyChannel<FSharpOption<Telemetry.ITelemetry>> Item { get; } }
            public sealed class GetTelemetrySystemId : TelemetryMsgs { internal GetTelemetrySystemId(FSharpAsyncReplyChannel<FSharpOption<string>> item) : base(8) { Item = item; } public FSharpAsyncReplyChannel<FSharpOption<string>> Item { get; } }
            public sealed class GetDatabaseAndRecordBufferProvider : TelemetryMsgs { internal GetDatabaseAndRecordBufferProvider(FSharpAsyncReplyChannel<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>> item) : base(9) { Item = item; } public FSharpAsyncReplyChannel<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>> Item { get; } }
            /// <summary>
            /// Tag 10 is the number `Loop` checks to stop. Changing it here means changing that
            /// check as well.
            /// </summary>
            public sealed class ShutdownMsg : TelemetryMsgs { internal ShutdownMsg() : base(10) { } }
            public sealed class PushClick : TelemetryMsgs { internal PushClick(Telemetry.Click item) : base(11) { Item = item; } public Telemetry.Click Item { get; } }
            public sealed class PushJSONInitAckSettings : TelemetryMsgs { internal PushJSONInitAckSettings(Telemetry.JsonInitAckSettings item) : base(12) { Item = item; } public Telemetry.JsonInitAckSettings Item { get; } }
            public sealed class IssueOutOfBandGetRequestMsg : TelemetryMsgs { internal IssueOutOfBandGetRequestMsg() : base(13) { } }
        }

        /// <summary>The running telemetry agent (mbp is the same mailbox under its older name).</summary>
        public sealed class TelemetryAutoCancelAgent : IDisposable
        {
            public TelemetryAutoCancelAgent(AutoCancelAgent<TelemetryMsgs> agent) { this.agent = agent; }
            public AutoCancelAgent<TelemetryMsgs> agent { get; }
            /// <summary>
            /// Returns the same agent object as `agent`.
            /// </summary>
            public AutoCancelAgent<TelemetryMsgs> mbp => agent;
            /// <summary>
            /// Disposing the `AutoCancelAgent` stops its loop, even if no shutdown message was
            /// sent.
            /// </summary>
            public void Dispose() => ((IDisposable)agent).Dispose();
        }

        /// <summary>Starts the agent over the telemetry engine, its database, upload and out-of-band providers (each optional).</summary>
        public static TelemetryAutoCancelAgent startTelemetryAgent(FSharpOption<Telemetry.ITelemetry> telemetry, FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider> database, FSharpOption<Telemetry.IUploadProvider> uploadProvider, FSharpOption<Telemetry.OutOfBandProvider> outOfBandProvider = null)
        {
            // `outOfBandProvider` defaults to null, which is None. Out-of-band requests then do
            // nothing.
            return new TelemetryAutoCancelAgent(AutoCancelAgent<TelemetryMsgs>.Start(
                FSharpFunc<FSharpMailboxProcessor<TelemetryMsgs>, FSharpAsync<Unit>>.FromConverter(inbox => Loop(inbox, telemetry, database, uploadProvider, outOfBandProvider))));
        }

        private static FSharpAsync<Unit> Loop(FSharpMailboxProcessor<TelemetryMsgs> inbox, FSharpOption<Telemetry.ITelemetry> telemetry, FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider> database, FSharpOption<Telemetry.IUploadProvider> uploadProvider, FSharpOption<Telemetry.OutOfBandProvider> outOfBandProvider)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Waits with no timeout (`null`) for the next message, then handles it inside the
            // continuation.
            return builder.Bind(inbox.Receive(null), FSharpFunc<TelemetryMsgs, FSharpAsync<Unit>>.FromConverter(msg =>
            {
                // Any exception from `Handle` is logged and dropped, so a single bad message does
                // not end the agent.
                try { Handle(msg, telemetry, database, uploadProvider, outOfBandProvider); }
                catch (Exception ex) { Logger.Log.Error(ex, "Telemetry message could not be handled"); }
                // After the shutdown case the body ends with `Zero`, so later posts are never
                // received. Every other tag loops back for the next message.
                return msg.Tag == 10 ? builder.Zero() : Loop(inbox, telemetry, database, uploadProvider, outOfBandProvider);
            }));
        }

        private static void Handle(TelemetryMsgs msg, FSharpOption<Telemetry.ITelemetry> telemetry, FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider> database, FSharpOption<Telemetry.IUploadProvider> uploadProvider, FSharpOption<Telemetry.OutOfBandProvider> outOfBandProvider)
        {
            // When no engine was given, `t` is null, and every `t?.` call below silently drops its
            // record.
            Telemetry.ITelemetry t = telemetry?.Value;
            switch (msg)
            {
                case TelemetryMsgs.PushClientEvent m:
                    // For example, ("start_system_changes", None, None) becomes a `ClientEvent`
                    // with component "Phobos", that name, and two empty optionals.
                    t?.pushRecord(new Telemetry.ClientEvent(Component, m.Item.Item1, optionStringToOptional(m.Item.Item2), optionStringToOptional(m.Item.Item3)));
                    break;
                case TelemetryMsgs.PushAddon m: t?.pushRecord(m.Item); break;
                case TelemetryMsgs.PushAddonAction m: t?.pushRecord(m.Item); break;
                case TelemetryMsgs.PushException m: t?.pushRecord(ExceptionRecord(m.Item.Item1, m.Item.Item2)); break;
                case TelemetryMsgs.PushExceptionDetails m: t?.pushRecord(ExceptionRecord(m.Item.Item1, Common.optionalString.makeOptional(m.Item.Item2))); break;
                case TelemetryMsgs.PushView m: t?.pushRecord(m.Item); break;
                case TelemetryMsgs.PushClick m: t?.pushRecord(m.Item); break;
                case TelemetryMsgs.PushJSONInitAckSettings m: t?.pushRecord(m.Item); break;
                // Out-of-band and proxy requests go to their own providers and do nothing when
                // that provider is None.
                case TelemetryMsgs.IssueOutOfBandGetRequestMsg _: outOfBandProvider?.Value.issueGetRequest(); break;
                case TelemetryMsgs.SetProxy m: uploadProvider?.Value.setProxy(m.Item); break;
                // Replies with the option itself, so a missing engine is answered with None, not
                // left unanswered.
                case TelemetryMsgs.GetTelemetry m: m.Item.Reply(telemetry); break;
                // The reply is None either when there is no database or when the database has no
                // system id.
                case TelemetryMsgs.GetTelemetrySystemId m: m.Item.Reply(database == null ? null : optionalStringToOption(database.Value.systemId())); break;
                case TelemetryMsgs.GetDatabaseAndRecordBufferProvider m: m.Item.Reply(database); break;
                // The engine is shut down here, before `Loop` sees tag 10 and ends.
                case TelemetryMsgs.ShutdownMsg _: t?.shutdown(); break;
            }
        }

        /// <summary>
        /// Builds the record from the exception's message, the full type name, and its stack trace
        /// split into lines with empty lines removed. An exception that was never thrown has a null
        /// `StackTrace`, which gives an empty vector. The fourth field is always empty.
        /// </summary>
        private static Telemetry.ExceptionRecord ExceptionRecord(Exception ex, Common.optionalString details) =>
            new Telemetry.ExceptionRecord(ex.Message, Common.optionalString.makeOptional(ex.GetType().FullName),
                new Common.String_Vector((ex.StackTrace ?? "").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)),
                Common.optionalString.none(), details);

        /// <summary>
        /// A null (None) option becomes an empty optional string. Some "x" becomes an optional
        /// holding "x".
        /// </summary>
        public static Common.optionalString optionStringToOptional(FSharpOption<string> value) =>
            value == null ? Common.optionalString.none() : Common.optionalString.makeOptional(value.Value);

        /// <summary>
        /// The same conversion as above, for unsigned ints such as the proxy port.
        /// </summary>
        public static Common.optionalUint32 optionUintToOptional(FSharpOption<uint> value) =>
            value == null ? Common.optionalUint32.none() : Common.optionalUint32.makeOptional(value.Value);

        /// <summary>
        /// The reverse conversion: an empty optional string becomes null, which is None.
        /// </summary>
        public static FSharpOption<string> optionalStringToOption(Common.optionalString value) =>
            value.isPresent() ? FSharpOption<string>.Some(value.get()) : null;
    }
}
