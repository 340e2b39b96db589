/*
 * Routes one incoming JSON message through a chain of validation steps into a per-message handler,
 * and runs a small agent that owns the lifetime of one IPhobos instance. handleMessage parses
 * MetaData.MessageType. Each step object then parses or checks one more thing and builds the next
 * step: sequence number, source, target, message ID, command, the source/target pair, and
 * authentication. The steps are joined with Choice.bind, so the first failure skips every later
 * step. A success reaches MessageRouter, which picks a MessageBuilder handler from the message
 * type and ID tags. A failure goes to BuildErrorResult, which logs it, pushes a telemetry event
 * and may send an error response. The phobos agent loop keeps its current FSharpOption<IPhobos> as
 * the argument of each recursive MessageLoop call and stops after a Dispose message.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using FSharpx.Control;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using CallbackReturn = TorritixChannel.CallbackReturn;
using CoreSeqMsg = SydeVel.SequenceNumber.CoreSeqMsg;
using CoreSequenceNumberState = SydeVel.SequenceNumber.CoreSequenceNumberState;
using InvalidSequenceNumberState = SydeVel.SequenceNumber.InvalidSequenceNumberState;
using FullErrorDetails = SydeVel.MessageErrorDetails.FullErrorDetails;
using ErrorNumber = SydeVel.MessageErrorDetails.ErrorNumber;
using IPhobos = PhobosInterface.IPhobos;
using PhobosCommunicationMessages = PhobosCommunicator.PhobosCommunicationMessages;
using TelemetryMsgs = PhobosTelemetry.TelemetryHelper.TelemetryMsgs;
using TelemetryAutoCancelAgent = PhobosTelemetry.TelemetryHelper.TelemetryAutoCancelAgent;
using RealTimeMsgs = RealtimeAdapter.RealTimeMsgs;
using InitSettingsData = SydeVel.MessageInitSettings.InitSettingsData;
using TTLAction = SydeVel.LifetimeState.TTLAction;
using PhobosCacheEnumeration = SydeVel.Termination.PhobosCacheEnumeration;
using MessageType = SydeVel.MessageTypeHelpers.MessageType;
using MessageID = SydeVel.MessageTypeHelpers.MessageID;
using MessageCommand = SydeVel.MessageTypeHelpers.MessageCommand;
using MessageSource = SydeVel.MessageTypeHelpers.MessageSource;
using MessageTarget = SydeVel.MessageTypeHelpers.MessageTarget;
using AckStatus = SydeVel.Workers.Helpers.AckStatus;
using HandlerResult = Microsoft.FSharp.Core.FSharpChoice<System.Tuple<TorritixChannel.CallbackReturn, SydeVel.SequenceNumber.CoreSequenceNumberState>, SydeVel.MessageErrorDetails.FullErrorDetails>;
using UnitCheck = Microsoft.FSharp.Core.FSharpChoice<Microsoft.FSharp.Core.Unit, SydeVel.MessageErrorDetails.FullErrorDetails>;

namespace SydeVel
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class MessageHandler
    {

        /// <summary>
        /// Message union for the phobos agent, with three cases. InitializePhobos carries the
        /// callback and telemetry agent for a new Phobos. GetPhobos carries a reply channel for the
        /// option currently held. Dispose carries a reply channel that is answered after shutdown.
        /// Each case is a nested subclass, and code outside this assembly builds them only through
        /// the New* factories.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public abstract class PhobosMsgs
        {
            /// <summary>
            /// Debugger display text: the case and its field values, printed with F# structured
            /// formatting (%+0.8A). DebuggerDisplay on this type and on each case class points
            /// here.
            /// </summary>
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PhobosMsgs, string>, Unit, string, string, PhobosMsgs>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Debugger proxy for InitializePhobos. It shows the two payload fields as Item1 and
            /// Item2 and hides the wrapped reference itself.
            /// </summary>
            internal class InitializePhobosDebugView
            {
                [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal InitializePhobos _obj;

                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                public InitializePhobosDebugView(InitializePhobos obj)
                {
                    this._obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public FSharpFunc<PhobosCommunicationMessages, Unit> Item1
                {
                    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                    get
                    {
                        return this._obj.item1;
                    }
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                public TelemetryAutoCancelAgent Item2
                {
                    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                    get
                    {
                        return this._obj.item2;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for GetPhobos, exposing its reply channel as Item.
            /// </summary>
            internal class GetPhobosDebugView
            {
                [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal GetPhobos _obj;

                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                public GetPhobosDebugView(GetPhobos obj)
                {
                    this._obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public FSharpAsyncReplyChannel<FSharpOption<IPhobos>> Item
                {
                    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                    get
                    {
                        return this._obj.item;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for Dispose, exposing its reply channel as Item.
            /// </summary>
            internal class DisposeDebugView
            {
                [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal Dispose _obj;

                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                public DisposeDebugView(Dispose obj)
                {
                    this._obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public FSharpAsyncReplyChannel<Unit> Item
                {
                    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                    get
                    {
                        return this._obj.item;
                    }
                }
            }

            /// <summary>
            /// The internal constructor keeps the set of cases closed to the three nested
            /// subclasses for code outside this assembly. PhobosMessageDispatcher and Tag both
            /// depend on there being exactly these three cases.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal PhobosMsgs()
            {
            }

            /// <summary>
            /// Factory for InitializePhobos. When the dispatcher handles this case, item1 becomes
            /// the first constructor argument of PhobosClass.Phobos and item2 becomes its third.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static PhobosMsgs NewInitializePhobos(FSharpFunc<PhobosCommunicationMessages, Unit> item1, TelemetryAutoCancelAgent item2)
            {
                return new MessageHandler.PhobosMsgs.InitializePhobos(item1, item2);
            }


            /// <summary>
            /// Type test against the case subclass. It is true only for InitializePhobos instances.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsInitializePhobos
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                get
                {
                    return this is MessageHandler.PhobosMsgs.InitializePhobos;
                }
            }

            /// <summary>
            /// Factory for GetPhobos. The caller usually gets the channel from PostAndReply and
            /// waits for the reply.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static PhobosMsgs NewGetPhobos(FSharpAsyncReplyChannel<FSharpOption<IPhobos>> item)
            {
                return new MessageHandler.PhobosMsgs.GetPhobos(item);
            }


            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsGetPhobos
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                get
                {
                    return this is MessageHandler.PhobosMsgs.GetPhobos;
                }
            }

            /// <summary>
            /// Factory for Dispose. The channel gets its unit reply only after any held instance
            /// has been terminated.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static PhobosMsgs NewDispose(FSharpAsyncReplyChannel<Unit> item)
            {
                return new MessageHandler.PhobosMsgs.Dispose(item);
            }

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsDispose
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                get
                {
                    return this is MessageHandler.PhobosMsgs.Dispose;
                }
            }

            /// <summary>
            /// Case index matching the UnionCase numbers: 2 for Dispose, 1 for GetPhobos, otherwise
            /// 0. Because the set of cases is closed, 0 means InitializePhobos.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                get
                {
                    if (this is MessageHandler.PhobosMsgs.Dispose)
                    {
                        return 2;
                    }
                    if (this is MessageHandler.PhobosMsgs.GetPhobos)
                    {
                        return 1;
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Case holding the arguments for building a new Phobos. Both fields are readonly and
            /// set once in the constructor.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(InitializePhobosDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class InitializePhobos : PhobosMsgs
            {
                /// <summary>
                /// Callback passed as the first constructor argument of PhobosClass.Phobos when
                /// this message is handled.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]

                internal readonly FSharpFunc<PhobosCommunicationMessages, Unit> item1;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly TelemetryAutoCancelAgent item2;

                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                internal InitializePhobos(FSharpFunc<PhobosCommunicationMessages, Unit> item1, TelemetryAutoCancelAgent item2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public FSharpFunc<PhobosCommunicationMessages, Unit> Item1
                {
                    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                    get
                    {
                        return this.item1;
                    }
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                public TelemetryAutoCancelAgent Item2
                {
                    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                    get
                    {
                        return this.item2;
                    }
                }
            }

            /// <summary>
            /// Request case. The dispatcher replies with the option it holds at that moment: None
            /// before any InitializePhobos, Some of the latest instance afterwards.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(GetPhobosDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class GetPhobos : PhobosMsgs
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]

                internal readonly FSharpAsyncReplyChannel<FSharpOption<IPhobos>> item;

                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                internal GetPhobos(FSharpAsyncReplyChannel<FSharpOption<IPhobos>> item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public FSharpAsyncReplyChannel<FSharpOption<IPhobos>> Item
                {
                    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                    get
                    {
                        return this.item;
                    }
                }
            }

            /// <summary>
            /// Shutdown case. The dispatcher terminates the held instance, if there is one, then
            /// replies unit. A PostAndReply caller therefore waits until termination has run.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(DisposeDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Dispose : PhobosMsgs
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]

                internal readonly FSharpAsyncReplyChannel<Unit> item;

                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                internal Dispose(FSharpAsyncReplyChannel<Unit> item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public FSharpAsyncReplyChannel<Unit> Item
                {
                    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                    get
                    {
                        return this.item;
                    }
                }
            }

            /// <summary>
            /// Prints the case and its fields with F# %+A structured formatting.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PhobosMsgs, string>, Unit, string, string, PhobosMsgs>("%+A")).Invoke(this);
            }

        }

        /// <summary>
        /// Builds one iteration of the agent loop as a delayed async, so nothing runs until the
        /// mailbox executes it. The phobos argument is the loop's only state. The dispatcher passes
        /// it, unchanged or replaced, into the next MessageLoop call instead of storing it in a
        /// mutable field.
        /// </summary>
        internal static FSharpAsync<Unit> MessageLoop(FSharpMailboxProcessor<PhobosMsgs> inbox, FSharpOption<IPhobos> phobos)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReceiveLoop(inbox, phobos));
        }

        #region Phobos

        /// <summary>
        /// Starts the phobos agent with no instance held. GetPhobos returns None until an
        /// InitializePhobos message has been processed.
        /// </summary>
        public static AutoCancelAgent<PhobosMsgs> PhobosMBP()
        {
            return AutoCancelAgent<PhobosMsgs>.Start(new PhobosAgentFunc());
        }

        /// <summary>
        /// Agent body. It begins MessageLoop with null, which is how F# represents None, as the
        /// initial state.
        /// </summary>
        [Serializable]
        internal sealed class PhobosAgentFunc : FSharpFunc<FSharpMailboxProcessor<PhobosMsgs>, FSharpAsync<Unit>>
        {
            internal PhobosAgentFunc()
            {
            }

            public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<PhobosMsgs> inbox)
            {
                return MessageLoop(inbox, null);
            }
        }

        /// <summary>
        /// Real-time message callback that ignores every message and returns unit. It is handed as
        /// the second argument to each Phobos the agent creates.
        /// </summary>
        [Serializable]
        internal sealed class NoopRealtimeHandler : FSharpFunc<RealTimeMsgs, Unit>
        {
            internal NoopRealtimeHandler()
            {
            }

            public override Unit Invoke(RealTimeMsgs message)
            {
                return null;
            }
        }

        /// <summary>
        /// Shutdown routine for a held instance. It asks the instance to terminate and logs the
        /// boolean result before disposing it.
        /// </summary>
        [Serializable]
        internal sealed class PhobosTerminator : FSharpFunc<IPhobos, Unit>
        {
            internal PhobosTerminator()
            {
            }

            public override Unit Invoke(IPhobos p)
            {
                bool result = p.TerminationRequest();
                // Dispose runs whatever the termination request returned, so a false result still
                // leads to disposal. The cast to IDisposable throws InvalidCastException for an
                // IPhobos implementation that does not implement it.
                Logger.Log.Info("Graceful phobos termination request result: {0}", result);
                ((IDisposable)p).Dispose();
                return null;
            }
        }

        /// <summary>
        /// Handles one received message and returns the async that continues or ends the loop.
        /// Returning a new MessageLoop keeps the agent alive. Returning Zero ends its body.
        /// </summary>
        [Serializable]
        internal sealed class PhobosMessageDispatcher : FSharpFunc<PhobosMsgs, FSharpAsync<Unit>>
        {
            private readonly FSharpMailboxProcessor<PhobosMsgs> inbox;
            private readonly FSharpOption<IPhobos> phobos;

            internal PhobosMessageDispatcher(FSharpMailboxProcessor<PhobosMsgs> inbox, FSharpOption<IPhobos> phobos)
            {
                this.inbox = inbox;
                this.phobos = phobos;
            }

            /// <summary>
            /// The three cases are checked in the order GetPhobos, Dispose, and then
            /// InitializePhobos by elimination.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(PhobosMsgs message)
            {
                // GetPhobos: reply with the current option and loop again with the same state, so
                // a read never changes what is held.
                if (message is PhobosMsgs.GetPhobos)
                {
                    var replyChannel = ((PhobosMsgs.GetPhobos)message).Item;
                    replyChannel.Reply(phobos);
                    return MessageLoop(inbox, phobos);
                }
                // Dispose returns Zero instead of another MessageLoop. The agent body then
                // finishes, and this loop receives no further messages, including later
                // InitializePhobos messages.
                if (message is PhobosMsgs.Dispose)
                {
                    var replyChannel = ((PhobosMsgs.Dispose)message).Item;
                    // Option.iter runs PhobosTerminator only when an instance is held. With None
                    // nothing is terminated, but the reply below is still sent.
                    OptionModule.Iterate<IPhobos>(new PhobosTerminator(), phobos);
                    // The reply comes after termination, so the waiting caller resumes only once
                    // shutdown has finished.
                    replyChannel.Reply(null);
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                // Any other message is cast to InitializePhobos. This relies on the union having
                // exactly three cases.
                var initialize = (PhobosMsgs.InitializePhobos)message;
                // Creates the instance from the message's callback and telemetry agent, the no-op
                // real-time handler, and null as the last argument. The next iteration holds Some
                // of this new instance in place of whatever was held before.
                IPhobos newPhobos = new PhobosClass.Phobos(initialize.Item1, new NoopRealtimeHandler(), initialize.Item2, null);
                return MessageLoop(inbox, FSharpOption<IPhobos>.Some(newPhobos));
            }
        }

        /// <summary>
        /// Async step that binds the receive computation to the dispatcher. When a message arrives,
        /// AsyncPrimitives.Bind runs the dispatcher on it and continues in the same activation with
        /// the async the dispatcher returns.
        /// </summary>
        [Serializable]
        internal sealed class ReceiveBindAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            private readonly FSharpAsync<PhobosMsgs> computation;
            private readonly FSharpFunc<PhobosMsgs, FSharpAsync<Unit>> binder;

            internal ReceiveBindAsync(FSharpAsync<PhobosMsgs> computation, FSharpFunc<PhobosMsgs, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// The activation's continuation receives the unit result of the whole loop, which
            /// completes only after a Dispose message.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, PhobosMsgs>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Delayed body of one loop iteration. It waits for the next message, then hands it to a
        /// dispatcher that captures the same inbox and current state.
        /// </summary>
        [Serializable]
        internal sealed class ReceiveLoop : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            private readonly FSharpMailboxProcessor<PhobosMsgs> inbox;
            private readonly FSharpOption<IPhobos> phobos;

            internal ReceiveLoop(FSharpMailboxProcessor<PhobosMsgs> inbox, FSharpOption<IPhobos> phobos)
            {
                this.inbox = inbox;
                this.phobos = phobos;
            }

            /// <summary>
            /// A fresh dispatcher is built each iteration, because the state it captures may have
            /// changed in the previous one.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Receive with a null timeout, which F# treats as None, waits without limit for
                // the next message.
                FSharpAsync<PhobosMsgs> receive = inbox.Receive(null);
                FSharpFunc<PhobosMsgs, FSharpAsync<Unit>> dispatcher = new PhobosMessageDispatcher(inbox, phobos);
                return AsyncPrimitives.MakeAsync<Unit>(new ReceiveBindAsync(receive, dispatcher));
            }
        }

        #endregion

        #region Message Handling and Post back response

        /// <summary>
        /// Record holding the agents and sender function that message handlers are given.
        /// MessageRouter reads jobProcessor, jobInitSettings, enumTTL and terminationTTL from it
        /// and passes each one to the handlers separately. The fields are assigned in the
        /// constructor and exposed through get-only properties.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.RecordType)]
        [Serializable]
        public sealed class MainState
        {
            /// <summary>
            /// Parameter order matches the record field indices 0 to 9 in the CompilationMapping
            /// attributes on the properties below.
            /// </summary>
            public MainState(AutoCancelAgent<PhobosMsgs> phobos, AutoCancelAgent<TorritixChannel.TorritixServerData> torritixSender, AutoCancelAgent<TorritixChannel.TorritixClientData> torritixReceiver, AutoCancelAgent<InitSettingsData> jobInitSettings, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor, AutoCancelAgent<TTLAction> enumTTL, AutoCancelAgent<PhobosCacheEnumeration> terminationTTL, AutoCancelAgent<PhobosCommunicationMessages> notificationMsgHandler, FSharpFunc<IJsonDocument, Unit> torritixSendingFunc, TelemetryAutoCancelAgent telemetry)
            {
                this.phobosAgent = phobos;
                this.torritixSenderAgent = torritixSender;
                this.torritixReceiverAgent = torritixReceiver;
                this.jobInitSettingsAgent = jobInitSettings;
                this.jobProcessorAgent = jobProcessor;
                this.enumTtlAgent = enumTTL;
                this.terminationTtlAgent = terminationTTL;
                this.notificationMsgAgent = notificationMsgHandler;
                this.torritixSendingFuncField = torritixSendingFunc;
                this.telemetryAgent = telemetry;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public AutoCancelAgent<PhobosMsgs> phobos
            {
                get
                {
                    return this.phobosAgent;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public AutoCancelAgent<TorritixChannel.TorritixServerData> torritixSender
            {
                get
                {
                    return this.torritixSenderAgent;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public AutoCancelAgent<TorritixChannel.TorritixClientData> torritixReceiver
            {
                get
                {
                    return this.torritixReceiverAgent;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AutoCancelAgent<PhobosMsgs> phobosAgent;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AutoCancelAgent<TorritixChannel.TorritixServerData> torritixSenderAgent;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AutoCancelAgent<TorritixChannel.TorritixClientData> torritixReceiverAgent;

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public AutoCancelAgent<InitSettingsData> jobInitSettings
            {
                get
                {
                    return this.jobInitSettingsAgent;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor
            {
                get
                {
                    return this.jobProcessorAgent;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public AutoCancelAgent<TTLAction> enumTTL
            {
                get
                {
                    return this.enumTtlAgent;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public AutoCancelAgent<PhobosCacheEnumeration> terminationTTL
            {
                get
                {
                    return this.terminationTtlAgent;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public AutoCancelAgent<PhobosCommunicationMessages> notificationMsgHandler
            {
                get
                {
                    return this.notificationMsgAgent;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AutoCancelAgent<InitSettingsData> jobInitSettingsAgent;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessorAgent;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AutoCancelAgent<TTLAction> enumTtlAgent;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AutoCancelAgent<PhobosCacheEnumeration> terminationTtlAgent;

            [CompilationMapping(SourceConstructFlags.Field, 8)]
            public FSharpFunc<IJsonDocument, Unit> torritixSendingFunc
            {
                get
                {
                    return this.torritixSendingFuncField;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AutoCancelAgent<PhobosCommunicationMessages> notificationMsgAgent;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpFunc<IJsonDocument, Unit> torritixSendingFuncField;

            [CompilationMapping(SourceConstructFlags.Field, 9)]
            public TelemetryAutoCancelAgent telemetry
            {
                get
                {
                    return this.telemetryAgent;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal TelemetryAutoCancelAgent telemetryAgent;

            /// <summary>
            /// Prints the whole record with F# %+A structured formatting, including each agent's
            /// own string form.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MainState, string>, Unit, string, string, MainState>("%+A")).Invoke(this);
            }
        }

        /// <summary>
        /// Entry point for one parsed JSON message. It builds the first step of the chain, parses
        /// MetaData.MessageType and binds the result to that step. The chain then runs in this
        /// order: type, sequence number, source, target, message ID, command, source/target pair,
        /// authentication, routing. Each field is read only after every earlier one succeeded. On
        /// success the handler's CallbackReturn comes back with the sequence state. On failure
        /// BuildErrorResult converts the error.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1, 1 })]
        public static Tuple<TorritixChannel.CallbackReturn, CoreSequenceNumberState> handleMessage(bool authState, FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, IJsonDocument root, AutoCancelAgent<CoreSeqMsg> coreSeqNumSync, MainState state, FSharpFunc<TelemetryMsgs, Unit> telemetrySend, TelemetryAutoCancelAgent telemetry)
        {
            Logger.Log.Info("handleMessage");
            // Each step object captures every argument any later step needs, because each later
            // step is created only inside the previous step's Invoke.
            var sequenceNumberStep = new SequenceNumberStep(authState, torritixSender, phobos, root, coreSeqNumSync, state, telemetrySend, telemetry);
            // MessageType sits under the MetaData object. The raw string is fetched and then
            // parsed into the MessageType union.
            var messageTypeProperty = JsonRuntime.TryGetPropertyUnpackedWithPath(JsonRuntime.GetPropertyPacked(root, "MetaData"), "MessageType");
            var parsedMessageType = MessageTypeHelpers.parseMessageType(JsonRuntime.GetNonOptionalValue(messageTypeProperty.Path, JsonRuntime.ConvertString("", messageTypeProperty.JsonOpt), messageTypeProperty.JsonOpt));
            // Choice.bind calls sequenceNumberStep only when the message type parsed. A parse
            // error passes straight through as Choice2Of2, and the sequence-number agent is never
            // contacted.
            HandlerResult result = FSharpx.Choice.bind<MessageType, Tuple<CallbackReturn, CoreSequenceNumberState>, FullErrorDetails>(sequenceNumberStep, parsedMessageType);

            // Every failure from any step ends up here, so logging, telemetry and any error
            // response are handled in one place.
            if (result is HandlerResult.Choice2Of2)
            {
                return BuildErrorResult(torritixSender, root, telemetrySend, result, null);
            }
            else
            {
                // Success carries the router's tuple unchanged: the handler's CallbackReturn and
                // the valid sequence state from the sequence check.
                return ((HandlerResult.Choice1Of2)result).Item;
            }
        }

        /// <summary>
        /// Turns a failed chain result into a log line, a telemetry client event, and an error
        /// response when the message type parses to tag 0. failure must be Choice2Of2; a Choice1Of2
        /// would fail the cast on the first line. The returned sequence state is always Invalid
        /// Undefined, and the CallbackReturn is Terminate or Failure depending on the error number.
        /// </summary>
        internal static Tuple<TorritixChannel.CallbackReturn, CoreSequenceNumberState> BuildErrorResult(FSharpFunc<IJsonDocument, Unit> torritixSender, IJsonDocument root, FSharpFunc<TelemetryMsgs, Unit> telemetrySend, HandlerResult failure, Unit unitVar)
        {
            FullErrorDetails error = ((HandlerResult.Choice2Of2)failure).Item;
            Tuple<string, ErrorNumber> tuple1;
            // ErrorNo carries only a number and is printed as "Error occurred: %A". ErrorDesc also
            // has a description, which is appended in quotes. Its third field is not read here.
            // Example: ErrorDesc(AuthenticationFailure, "License authentication failure", false)
            // logs "Error occurred: " followed by the %A rendering of the number and ". Details:
            // 'License authentication failure'".
            if (error is FullErrorDetails.ErrorNo)
            {
                var errorNumber = ((FullErrorDetails.ErrorNo)error).Item1;
                tuple1 = new Tuple<string, ErrorNumber>(PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<ErrorNumber, string>, Unit, string, string, ErrorNumber>("Error occurred: %A")).Invoke(errorNumber), errorNumber);
            }
            else
            {
                var errorNumber = ((FullErrorDetails.ErrorDesc)error).Item1;
                var description = ((FullErrorDetails.ErrorDesc)error).Item2;
                var clo1 = PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<ErrorNumber, FSharpFunc<string, string>>, Unit, string, string, Tuple<ErrorNumber, string>>("Error occurred: %A. Details: '%s'"));
                // ErrorNumberCurryFunc adapts the curried two-argument format so InvokeFast can
                // apply the number and the description in one call.
                tuple1 = new Tuple<string, ErrorNumber>(FSharpFunc<ErrorNumber, string>.InvokeFast<string>(new ErrorNumberCurryFunc(clo1), errorNumber, description), errorNumber);
            }
            // The tuple pairs the text that is logged and sent to telemetry with the error number
            // used for the sequence number and ackOnly choices below.
            var errorCode = tuple1.Item2;
            var messageToLog = tuple1.Item1;
            Logger.Log.Error(messageToLog);
            // The telemetry event is a fixed name, an empty option and the logged text. It is
            // pushed for every failure, whether or not a response follows.
            var clientEvent = new Tuple<string, FSharpOption<string>, FSharpOption<string>>("failure_json_message", null, FSharpOption<string>.Some(messageToLog));
            telemetrySend.Invoke(TelemetryMsgs.NewPushClientEvent(clientEvent));
            int sequenceNumber;
            // The error number is compared as an integer. If it equals 20008, the response carries
            // sequence number 0. Any other value makes the code read MetaData.SequenceNumber again
            // from the root document and echo it.
            int tag = (int)errorCode - 20008;
            switch (tag)
            {
                case 0:
                    sequenceNumber = 0;
                    break;
                default:
                    var sequenceNumberProperty = JsonRuntime.TryGetPropertyUnpackedWithPath(JsonRuntime.GetPropertyPacked(root, "MetaData"), "SequenceNumber");
                    sequenceNumber = JsonRuntime.GetNonOptionalValue(sequenceNumberProperty.Path, JsonRuntime.ConvertInteger("", sequenceNumberProperty.JsonOpt), sequenceNumberProperty.JsonOpt);
                    break;
            }
            bool ackOnly;
            // Only an error number equal to 20010 sets ackOnly, and ackOnly changes the returned
            // CallbackReturn from Failure to Terminate.
            int tag1 = (int)errorCode - 20010;
            switch (tag1)
            {
                case 0:
                    ackOnly = true;
                    break;
                default:
                    ackOnly = false;
                    break;
            }
            // MessageID and Command are read again as raw strings rather than parsed values, so
            // the response can echo a present but unparsable field. OfObj followed by DefaultArg
            // turns a null string into an empty one.
            var messageIdProperty = JsonRuntime.TryGetPropertyUnpackedWithPath(JsonRuntime.GetPropertyPacked(root, "MessageHeader"), "MessageID");
            var messageId = Operators.DefaultArg(OptionModule.OfObj(JsonRuntime.GetNonOptionalValue(messageIdProperty.Path, JsonRuntime.ConvertString("", messageIdProperty.JsonOpt), messageIdProperty.JsonOpt)), "");
            var commandProperty = JsonRuntime.TryGetPropertyUnpackedWithPath(JsonRuntime.GetPropertyPacked(root, "MessageHeader"), "Command");
            var messageCommand = Operators.DefaultArg(OptionModule.OfObj(JsonRuntime.GetNonOptionalValue(commandProperty.Path, JsonRuntime.ConvertString("", commandProperty.JsonOpt), commandProperty.JsonOpt)), "");
            var messageTypeProperty = JsonRuntime.TryGetPropertyUnpackedWithPath(JsonRuntime.GetPropertyPacked(root, "MetaData"), "MessageType");
            // The type is parsed again and turned into an option. A parse failure gives None,
            // which falls to the logging branch below.
            FSharpOption<MessageType> messageType = Option.ofChoice<MessageType, FullErrorDetails>(MessageTypeHelpers.parseMessageType(JsonRuntime.GetNonOptionalValue(messageTypeProperty.Path, JsonRuntime.ConvertString("", messageTypeProperty.JsonOpt), messageTypeProperty.JsonOpt)));
            // Only a message type with tag 0 gets an error response. Any other tag, or an
            // unparsable type, is only logged, with text describing it as an incoming Ack.
            if (messageType != null && messageType.Value.Tag == 0)
            {
                // The response uses the Bad acknowledgement status wrapping the original error,
                // together with the sequence number chosen above.
                torritixSender.Invoke(MessageBuilder.buildErrorResponseMessage(messageId, messageCommand, AckStatus.NewBad(error), sequenceNumber));
            }
            else
            {
                Logger.Log.Debug("Error encountered, cannot send message back from an incoming Ack");
            }
            // Terminate is returned only for the ackOnly error number; every other failure returns
            // Failure.
            CallbackReturn cr;
            if (ackOnly)
            {
                cr = CallbackReturn.Terminate;
            }
            else
            {
                cr = CallbackReturn.Failure;
            }
            // Every failure returns Invalid Undefined as the sequence state, whatever state the
            // sequence check produced before a later step failed.
            return new Tuple<CallbackReturn, CoreSequenceNumberState>(cr, CoreSequenceNumberState.NewInvalid(InvalidSequenceNumberState.Undefined));
        }

        /// <summary>
        /// Builds the sequence agent's validate request once PostAndReply supplies the reply
        /// channel. It captures the received sequence number so the agent can compare it.
        /// </summary>
        [Serializable]
        internal sealed class ValidateSeqNumFunc : FSharpFunc<FSharpAsyncReplyChannel<CoreSequenceNumberState>, CoreSeqMsg>
        {
            private readonly int sequenceNumber;

            internal ValidateSeqNumFunc(int sequenceNumber)
            {
                this.sequenceNumber = sequenceNumber;
            }

            public override CoreSeqMsg Invoke(FSharpAsyncReplyChannel<CoreSequenceNumberState> rc)
            {
                return CoreSeqMsg.NewValidateSeqNum(sequenceNumber, rc);
            }
        }

        /// <summary>
        /// Builds the sequence agent's Get request. It is used for message types other than New, so
        /// their received number is never sent to the agent.
        /// </summary>
        [Serializable]
        internal sealed class GetSeqNumFunc : FSharpFunc<FSharpAsyncReplyChannel<CoreSequenceNumberState>, CoreSeqMsg>
        {
            internal GetSeqNumFunc()
            {
            }

            public override CoreSeqMsg Invoke(FSharpAsyncReplyChannel<CoreSequenceNumberState> rc)
            {
                return CoreSeqMsg.NewGet(rc);
            }
        }

        /// <summary>
        /// Last step of the chain. It chooses a MessageBuilder handler from the message type tag
        /// and the MessageID tag. It always returns success, holding the handler's CallbackReturn
        /// and the sequence state produced by the sequence check. Handlers receive only the
        /// MainState agents they use, not the whole record.
        /// </summary>
        [Serializable]
        internal sealed class MessageRouter : FSharpFunc<Unit, HandlerResult>
        {
            private readonly FSharpFunc<IJsonDocument, Unit> torritixSender;
            private readonly IPhobos phobos;
            private readonly IJsonDocument root;
            private readonly MainState state;
            private readonly FSharpFunc<TelemetryMsgs, Unit> telemetrySend;
            private readonly TelemetryAutoCancelAgent telemetry;
            private readonly MessageType messageType;
            private readonly CoreSequenceNumberState sequenceState;
            private readonly MessageID messageId;
            private readonly MessageCommand messageCommand;

            internal MessageRouter(FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, IJsonDocument root, MainState state, FSharpFunc<TelemetryMsgs, Unit> telemetrySend, TelemetryAutoCancelAgent telemetry, MessageType messageType, CoreSequenceNumberState sequenceState, MessageID messageId, MessageCommand messageCommand)
            {
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.root = root;
                this.state = state;
                this.telemetrySend = telemetrySend;
                this.telemetry = telemetry;
                this.messageType = messageType;
                this.sequenceState = sequenceState;
                this.messageId = messageId;
                this.messageCommand = messageCommand;
            }

            /// <summary>
            /// Every branch assigns callbackReturn exactly once, so a handler's outcome reaches the
            /// caller only through this value.
            /// </summary>
            public override HandlerResult Invoke(Unit unitVar)
            {
                CallbackReturn callbackReturn;
                // Tag 0 branch; its warning texts call this type New. MessageID tags 0 and 12 are
                // rejected here with Failure, because handleInit and handleSAASettings are reached
                // only from the other branch.
                if (messageType.Tag == 0)
                {
                    switch (messageId.Tag)
                    {
                        case 0:
                            Logger.Log.Warn("Unexpectedly received an Init with the New message type");
                            callbackReturn = CallbackReturn.Failure;
                            break;
                        case 2:
                            callbackReturn = MessageBuilder.handleMelvaToSettings(torritixSender, phobos, messageCommand, root, telemetrySend, state.jobProcessor);
                            break;
                        case 3:
                            callbackReturn = MessageBuilder.handleHwDeviceList(torritixSender, phobos, messageCommand, root, telemetrySend, state.jobProcessor, state.jobInitSettings, state.enumTTL);
                            break;
                        // handleHwDiagList is the only handler that also receives messageType.
                        case 4:
                            callbackReturn = MessageBuilder.handleHwDiagList(torritixSender, phobos, messageType, messageCommand, root, telemetrySend, state.jobProcessor);
                            break;
                        case 5:
                            callbackReturn = MessageBuilder.handleHardwareTest(torritixSender, phobos, messageCommand, root, telemetrySend, state.jobProcessor);
                            break;
                        case 6:
                            callbackReturn = MessageBuilder.handleNotifications(torritixSender, phobos, messageCommand, root, telemetrySend, state.jobProcessor, state.jobInitSettings, state.enumTTL);
                            break;
                        case 7:
                            callbackReturn = MessageBuilder.handleScheduledScan(torritixSender, phobos, messageCommand, root, telemetrySend, state.jobProcessor);
                            break;
                        // Neither this handler nor handleJobStatus is given the phobos instance.
                        case 8:
                            callbackReturn = MessageBuilder.handleCancelJob(torritixSender, messageCommand, root, telemetrySend, state.jobProcessor);
                            break;
                        case 9:
                            callbackReturn = MessageBuilder.handleBSOD(torritixSender, phobos, messageCommand, root, telemetrySend, state.jobProcessor);
                            break;
                        case 10:
                            callbackReturn = MessageBuilder.handleSystemHistory(torritixSender, phobos, messageCommand, root, telemetrySend, state.jobProcessor);
                            break;
                        case 11:
                            callbackReturn = MessageBuilder.handleJobStatus(torritixSender, messageCommand, root, telemetrySend, state.jobProcessor);
                            break;
                        case 12:
                            Logger.Log.Warn("Unexpectedly received a New with the SAASettings message type");
                            callbackReturn = CallbackReturn.Failure;
                            break;
                        // Every MessageID tag not listed above, including 1 and any value above
                        // 12, is handled as a terminate request with the termination TTL agent.
                        default:
                            callbackReturn = MessageBuilder.handleTerminate(torritixSender, phobos, messageCommand, root, state.terminationTTL, telemetrySend);
                            break;
                    }
                }
                else
                {
                    // Any non-zero type tag. Only MessageID tags 0 and 12 run handlers. All other
                    // IDs are logged as an Ack and succeed without calling anything.
                    switch (messageId.Tag)
                    {
                        case 0:
                            callbackReturn = MessageBuilder.handleInit(torritixSender, phobos, messageCommand, root, telemetrySend, state.jobInitSettings);
                            break;
                        case 12:
                            // handleSAASettings takes the telemetry agent and no sender or message
                            // command, unlike the other handlers.
                            callbackReturn = MessageBuilder.handleSAASettings(phobos, root, telemetrySend, telemetry);
                            break;
                        default:
                            Logger.Log.Debug("Received an Ack");
                            callbackReturn = CallbackReturn.Success;
                            break;
                    }
                }
                // The router never produces Choice2Of2. From this point on, handler outcomes are
                // reported only through CallbackReturn, never through the error path.
                return HandlerResult.NewChoice1Of2(new Tuple<CallbackReturn, CoreSequenceNumberState>(callbackReturn, sequenceState));
            }
        }

        /// <summary>
        /// Authentication gate just before routing. When authState is true the chain continues into
        /// MessageRouter. Otherwise it fails with AuthenticationFailure, so no handler runs.
        /// Because this is the last check, a message that is both unauthenticated and malformed
        /// reports the field error rather than the authentication failure.
        /// </summary>
        [Serializable]
        internal sealed class AuthCheckStep : FSharpFunc<Unit, HandlerResult>
        {
            private readonly bool authState;
            private readonly FSharpFunc<IJsonDocument, Unit> torritixSender;
            private readonly IPhobos phobos;
            private readonly IJsonDocument root;
            private readonly MainState state;
            private readonly FSharpFunc<TelemetryMsgs, Unit> telemetrySend;
            private readonly TelemetryAutoCancelAgent telemetry;
            private readonly MessageType messageType;
            private readonly CoreSequenceNumberState sequenceState;
            private readonly MessageID messageId;
            private readonly MessageCommand messageCommand;

            internal AuthCheckStep(bool authState, FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, IJsonDocument root, MainState state, FSharpFunc<TelemetryMsgs, Unit> telemetrySend, TelemetryAutoCancelAgent telemetry, MessageType messageType, CoreSequenceNumberState sequenceState, MessageID messageId, MessageCommand messageCommand)
            {
                this.authState = authState;
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.root = root;
                this.state = state;
                this.telemetrySend = telemetrySend;
                this.telemetry = telemetry;
                this.messageType = messageType;
                this.sequenceState = sequenceState;
                this.messageId = messageId;
                this.messageCommand = messageCommand;
            }

            public override HandlerResult Invoke(Unit unitVar)
            {
                // The router is built before the check but runs only through Choice.bind when the
                // check succeeds.
                var router = new MessageRouter(torritixSender, phobos, root, state, telemetrySend, telemetry, messageType, sequenceState, messageId, messageCommand);
                UnitCheck authCheck;
                if (authState)
                {
                    authCheck = UnitCheck.NewChoice1Of2(null);
                }
                else
                {
                    authCheck = UnitCheck.NewChoice2Of2(FullErrorDetails.NewErrorDesc(ErrorNumber.AuthenticationFailure, "License authentication failure", false));
                }
                // On failure the auth error is returned as Choice2Of2 and the router is never
                // invoked.
                return FSharpx.Choice.bind<Unit, Tuple<CallbackReturn, CoreSequenceNumberState>, FullErrorDetails>(router, authCheck);
            }
        }

        /// <summary>
        /// Receives the parsed command and reports the message source to telemetry. It then
        /// requires source tag 1 together with target tag 0; any other pair fails with
        /// InvalidCommand "Unexpected source or target".
        /// </summary>
        [Serializable]
        internal sealed class SourceTargetCheckStep : FSharpFunc<MessageCommand, HandlerResult>
        {
            private readonly bool authState;
            private readonly FSharpFunc<IJsonDocument, Unit> torritixSender;
            private readonly IPhobos phobos;
            private readonly IJsonDocument root;
            private readonly MainState state;
            private readonly FSharpFunc<TelemetryMsgs, Unit> telemetrySend;
            private readonly TelemetryAutoCancelAgent telemetry;
            private readonly MessageType messageType;
            private readonly CoreSequenceNumberState sequenceState;
            private readonly MessageSource messageSource;
            private readonly MessageTarget messageTarget;
            private readonly MessageID messageId;

            internal SourceTargetCheckStep(bool authState, FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, IJsonDocument root, MainState state, FSharpFunc<TelemetryMsgs, Unit> telemetrySend, TelemetryAutoCancelAgent telemetry, MessageType messageType, CoreSequenceNumberState sequenceState, MessageSource messageSource, MessageTarget messageTarget, MessageID messageId)
            {
                this.authState = authState;
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.root = root;
                this.state = state;
                this.telemetrySend = telemetrySend;
                this.telemetry = telemetry;
                this.messageType = messageType;
                this.sequenceState = sequenceState;
                this.messageSource = messageSource;
                this.messageTarget = messageTarget;
                this.messageId = messageId;
            }

            public override HandlerResult Invoke(MessageCommand messageCommand)
            {
                // The source is reported before the check. Messages rejected here, or by the
                // authentication step after it, are therefore still counted.
                MessageHandler.ReportMessageSource(root, telemetrySend, messageSource);
                var authCheckStep = new AuthCheckStep(authState, torritixSender, phobos, root, state, telemetrySend, telemetry, messageType, sequenceState, messageId, messageCommand);
                UnitCheck sourceTargetCheck;
                // Both conditions must hold. For example, source tag 1 with target tag 1 fails.
                if (messageSource.Tag == 1 && messageTarget.Tag == 0)
                {
                    sourceTargetCheck = UnitCheck.NewChoice1Of2(null);
                }
                else
                {
                    sourceTargetCheck = UnitCheck.NewChoice2Of2(FullErrorDetails.NewErrorDesc(ErrorNumber.InvalidCommand, "Unexpected source or target", false));
                }
                // On success the authentication step receives unit and builds the router from its
                // own captured fields.
                return FSharpx.Choice.bind<Unit, Tuple<CallbackReturn, CoreSequenceNumberState>, FullErrorDetails>(authCheckStep, sourceTargetCheck);
            }
        }

        /// <summary>
        /// Receives the parsed MessageID, then parses MessageHeader.Command and passes it on to the
        /// source/target check.
        /// </summary>
        [Serializable]
        internal sealed class CommandStep : FSharpFunc<MessageID, HandlerResult>
        {
            private readonly bool authState;
            private readonly FSharpFunc<IJsonDocument, Unit> torritixSender;
            private readonly IPhobos phobos;
            private readonly IJsonDocument root;
            private readonly MainState state;
            private readonly FSharpFunc<TelemetryMsgs, Unit> telemetrySend;
            private readonly TelemetryAutoCancelAgent telemetry;
            private readonly MessageType messageType;
            private readonly CoreSequenceNumberState sequenceState;
            private readonly MessageSource messageSource;
            private readonly MessageTarget messageTarget;

            internal CommandStep(bool authState, FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, IJsonDocument root, MainState state, FSharpFunc<TelemetryMsgs, Unit> telemetrySend, TelemetryAutoCancelAgent telemetry, MessageType messageType, CoreSequenceNumberState sequenceState, MessageSource messageSource, MessageTarget messageTarget)
            {
                this.authState = authState;
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.root = root;
                this.state = state;
                this.telemetrySend = telemetrySend;
                this.telemetry = telemetry;
                this.messageType = messageType;
                this.sequenceState = sequenceState;
                this.messageSource = messageSource;
                this.messageTarget = messageTarget;
            }

            public override HandlerResult Invoke(MessageID messageId)
            {
                var nextStep = new SourceTargetCheckStep(authState, torritixSender, phobos, root, state, telemetrySend, telemetry, messageType, sequenceState, messageSource, messageTarget, messageId);
                var commandProperty = JsonRuntime.TryGetPropertyUnpackedWithPath(JsonRuntime.GetPropertyPacked(root, "MessageHeader"), "Command");
                // The command is parsed only after the source, target and MessageID all succeeded,
                // so a bad command is reported only when every earlier field was valid.
                return FSharpx.Choice.bind<MessageCommand, Tuple<CallbackReturn, CoreSequenceNumberState>, FullErrorDetails>(nextStep, MessageTypeHelpers.parseMessageCommand(JsonRuntime.GetNonOptionalValue(commandProperty.Path, JsonRuntime.ConvertString("", commandProperty.JsonOpt), commandProperty.JsonOpt)));
            }
        }

        /// <summary>
        /// Receives the parsed target, then parses MessageHeader.MessageID and passes it on to the
        /// command step.
        /// </summary>
        [Serializable]
        internal sealed class MessageIdStep : FSharpFunc<MessageTarget, HandlerResult>
        {
            private readonly bool authState;
            private readonly FSharpFunc<IJsonDocument, Unit> torritixSender;
            private readonly IPhobos phobos;
            private readonly IJsonDocument root;
            private readonly MainState state;
            private readonly FSharpFunc<TelemetryMsgs, Unit> telemetrySend;
            private readonly TelemetryAutoCancelAgent telemetry;
            private readonly MessageType messageType;
            private readonly CoreSequenceNumberState sequenceState;
            private readonly MessageSource messageSource;

            internal MessageIdStep(bool authState, FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, IJsonDocument root, MainState state, FSharpFunc<TelemetryMsgs, Unit> telemetrySend, TelemetryAutoCancelAgent telemetry, MessageType messageType, CoreSequenceNumberState sequenceState, MessageSource messageSource)
            {
                this.authState = authState;
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.root = root;
                this.state = state;
                this.telemetrySend = telemetrySend;
                this.telemetry = telemetry;
                this.messageType = messageType;
                this.sequenceState = sequenceState;
                this.messageSource = messageSource;
            }

            /// <summary>
            /// The MessageID read here is later used by MessageRouter to choose the handler.
            /// </summary>
            public override HandlerResult Invoke(MessageTarget messageTarget)
            {
                var nextStep = new CommandStep(authState, torritixSender, phobos, root, state, telemetrySend, telemetry, messageType, sequenceState, messageSource, messageTarget);
                var messageIdProperty = JsonRuntime.TryGetPropertyUnpackedWithPath(JsonRuntime.GetPropertyPacked(root, "MessageHeader"), "MessageID");
                return FSharpx.Choice.bind<MessageID, Tuple<CallbackReturn, CoreSequenceNumberState>, FullErrorDetails>(nextStep, MessageTypeHelpers.parseMessageId(JsonRuntime.GetNonOptionalValue(messageIdProperty.Path, JsonRuntime.ConvertString("", messageIdProperty.JsonOpt), messageIdProperty.JsonOpt)));
            }
        }

        /// <summary>
        /// Receives the parsed source, then parses MetaData.Target and passes it on to the
        /// MessageID step.
        /// </summary>
        [Serializable]
        internal sealed class TargetStep : FSharpFunc<MessageSource, HandlerResult>
        {
            private readonly bool authState;
            private readonly FSharpFunc<IJsonDocument, Unit> torritixSender;
            private readonly IPhobos phobos;
            private readonly IJsonDocument root;
            private readonly MainState state;
            private readonly FSharpFunc<TelemetryMsgs, Unit> telemetrySend;
            private readonly TelemetryAutoCancelAgent telemetry;
            private readonly MessageType messageType;
            private readonly CoreSequenceNumberState sequenceState;

            internal TargetStep(bool authState, FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, IJsonDocument root, MainState state, FSharpFunc<TelemetryMsgs, Unit> telemetrySend, TelemetryAutoCancelAgent telemetry, MessageType messageType, CoreSequenceNumberState sequenceState)
            {
                this.authState = authState;
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.root = root;
                this.state = state;
                this.telemetrySend = telemetrySend;
                this.telemetry = telemetry;
                this.messageType = messageType;
                this.sequenceState = sequenceState;
            }

            /// <summary>
            /// Target is read from MetaData, like Source, while MessageID and Command are read from
            /// MessageHeader.
            /// </summary>
            public override HandlerResult Invoke(MessageSource messageSource)
            {
                var nextStep = new MessageIdStep(authState, torritixSender, phobos, root, state, telemetrySend, telemetry, messageType, sequenceState, messageSource);
                var targetProperty = JsonRuntime.TryGetPropertyUnpackedWithPath(JsonRuntime.GetPropertyPacked(root, "MetaData"), "Target");
                return FSharpx.Choice.bind<MessageTarget, Tuple<CallbackReturn, CoreSequenceNumberState>, FullErrorDetails>(nextStep, MessageTypeHelpers.parseMessageTarget(JsonRuntime.GetNonOptionalValue(targetProperty.Path, JsonRuntime.ConvertString("", targetProperty.JsonOpt), targetProperty.JsonOpt)));
            }
        }

        /// <summary>
        /// Receives the sequence state that passed the check, then parses MetaData.Source. The
        /// state is carried unchanged through every later step until MessageRouter returns it.
        /// </summary>
        [Serializable]
        internal sealed class SourceStep : FSharpFunc<CoreSequenceNumberState, HandlerResult>
        {
            private readonly bool authState;
            private readonly FSharpFunc<IJsonDocument, Unit> torritixSender;
            private readonly IPhobos phobos;
            private readonly IJsonDocument root;
            private readonly MainState state;
            private readonly FSharpFunc<TelemetryMsgs, Unit> telemetrySend;
            private readonly TelemetryAutoCancelAgent telemetry;
            private readonly MessageType messageType;

            internal SourceStep(bool authState, FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, IJsonDocument root, MainState state, FSharpFunc<TelemetryMsgs, Unit> telemetrySend, TelemetryAutoCancelAgent telemetry, MessageType messageType)
            {
                this.authState = authState;
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.root = root;
                this.state = state;
                this.telemetrySend = telemetrySend;
                this.telemetry = telemetry;
                this.messageType = messageType;
            }

            /// <summary>
            /// A Source parse error discards the valid sequence state; BuildErrorResult substitutes
            /// Invalid Undefined.
            /// </summary>
            public override HandlerResult Invoke(CoreSequenceNumberState sequenceState)
            {
                var nextStep = new TargetStep(authState, torritixSender, phobos, root, state, telemetrySend, telemetry, messageType, sequenceState);
                var sourceProperty = JsonRuntime.TryGetPropertyUnpackedWithPath(JsonRuntime.GetPropertyPacked(root, "MetaData"), "Source");
                return FSharpx.Choice.bind<MessageSource, Tuple<CallbackReturn, CoreSequenceNumberState>, FullErrorDetails>(nextStep, MessageTypeHelpers.parseMessageSource(JsonRuntime.GetNonOptionalValue(sourceProperty.Path, JsonRuntime.ConvertString("", sourceProperty.JsonOpt), sourceProperty.JsonOpt)));
            }
        }

        /// <summary>
        /// Wraps the inner one-argument function of a curried format. Together with IntCurryFunc,
        /// this lets InvokeFast apply two ints to the sequence-number message format.
        /// </summary>
        [Serializable]
        internal sealed class IntToStringWrapper : FSharpFunc<int, string>
        {
            private readonly FSharpFunc<int, string> innerFunc;

            internal IntToStringWrapper(FSharpFunc<int, string> innerFunc)
            {
                this.innerFunc = innerFunc;
            }

            public override string Invoke(int value)
            {
                return innerFunc.Invoke(value);
            }
        }

        /// <summary>
        /// Curried adapter for the two-int format. It applies the first int and wraps the remaining
        /// function in IntToStringWrapper.
        /// </summary>
        [Serializable]
        internal sealed class IntCurryFunc : FSharpFunc<int, FSharpFunc<int, string>>
        {
            private readonly FSharpFunc<int, FSharpFunc<int, string>> outerFunc;

            internal IntCurryFunc(FSharpFunc<int, FSharpFunc<int, string>> outerFunc)
            {
                this.outerFunc = outerFunc;
            }

            public override FSharpFunc<int, string> Invoke(int value)
            {
                return new IntToStringWrapper(outerFunc.Invoke(value));
            }
        }

        /// <summary>
        /// Asks the shared sequence-number agent for a state and fails the chain with
        /// UnexpectedSequenceNumber when the answer is Invalid. New messages have their received
        /// number validated. Other types only read the current state, so their own number is not
        /// checked, though an Invalid current state still fails them.
        /// </summary>
        [Serializable]
        internal sealed class SequenceNumberCheck : FSharpFunc<int, HandlerResult>
        {
            private readonly bool authState;
            private readonly FSharpFunc<IJsonDocument, Unit> torritixSender;
            private readonly IPhobos phobos;
            private readonly IJsonDocument root;
            private readonly AutoCancelAgent<CoreSeqMsg> coreSeqNumSync;
            private readonly MainState state;
            private readonly FSharpFunc<TelemetryMsgs, Unit> telemetrySend;
            private readonly TelemetryAutoCancelAgent telemetry;
            private readonly MessageType messageType;

            internal SequenceNumberCheck(bool authState, FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, IJsonDocument root, AutoCancelAgent<CoreSeqMsg> coreSeqNumSync, MainState state, FSharpFunc<TelemetryMsgs, Unit> telemetrySend, TelemetryAutoCancelAgent telemetry, MessageType messageType)
            {
                this.authState = authState;
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.root = root;
                this.coreSeqNumSync = coreSeqNumSync;
                this.state = state;
                this.telemetrySend = telemetrySend;
                this.telemetry = telemetry;
                this.messageType = messageType;
            }

            /// <summary>
            /// The agent's answer, not the received number, is what the rest of the chain carries
            /// forward.
            /// </summary>
            public override HandlerResult Invoke(int sequenceNumber)
            {
                CoreSequenceNumberState sequenceState;
                // The comparison uses the structural Equals on the MessageType union, matching the
                // New case.
                if (messageType.Equals(MessageType.New))
                {
                    // PostAndReply waits on this thread until the agent replies. The null timeout
                    // is None, so there is no time limit.
                    sequenceState = coreSeqNumSync.PostAndReply<CoreSequenceNumberState>(new ValidateSeqNumFunc(sequenceNumber), null);
                }
                else
                {
                    sequenceState = coreSeqNumSync.PostAndReply<CoreSequenceNumberState>(new GetSeqNumFunc(), null);
                }
                var nextStep = new SourceStep(authState, torritixSender, phobos, root, state, telemetrySend, telemetry, messageType);
                FSharpChoice<CoreSequenceNumberState, FullErrorDetails> sequenceCheck;
                // Only the Invalid case fails. Any other state passes through unchanged as
                // Choice1Of2.
                if (sequenceState is CoreSequenceNumberState.Invalid)
                {
                    var invalidState = ((CoreSequenceNumberState.Invalid)sequenceState).Item;
                    string errorMessage;
                    // Undefined gives a message with no expected value, for example received 7
                    // gives "Unexpected sequence number: 7 was received". Any other invalid state
                    // adds the expected value, for example received 7 and expected 6 gives
                    // "Unexpected sequence number: 7 was received but expected 6".
                    if (invalidState.IsUndefined)
                    {
                        errorMessage = PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>("Unexpected sequence number: %A was received")).Invoke(sequenceNumber);
                    }
                    else
                    {
                        // Any invalid state that is not Undefined is cast to
                        // ExpectedSequenceNumber, so a different case here would throw
                        // InvalidCastException.
                        int expected = ((InvalidSequenceNumberState.ExpectedSequenceNumber)invalidState).Item;
                        var format = PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, string>>, Unit, string, string, Tuple<int, int>>("Unexpected sequence number: %A was received but expected %A"));
                        errorMessage = FSharpFunc<int, int>.InvokeFast<string>(new IntCurryFunc(format), sequenceNumber, expected);
                    }
                    // The error's third argument is false, as in the other ErrorDesc values built
                    // in this file.
                    sequenceCheck = FSharpChoice<CoreSequenceNumberState, FullErrorDetails>.NewChoice2Of2(FullErrorDetails.NewErrorDesc(ErrorNumber.UnexpectedSequenceNumber, errorMessage, false));
                }
                else
                {
                    sequenceCheck = FSharpChoice<CoreSequenceNumberState, FullErrorDetails>.NewChoice1Of2(sequenceState);
                }
                // The source step runs only when the state is not Invalid. Otherwise the
                // UnexpectedSequenceNumber error goes straight to handleMessage.
                return FSharpx.Choice.bind<CoreSequenceNumberState, Tuple<CallbackReturn, CoreSequenceNumberState>, FullErrorDetails>(nextStep, sequenceCheck);
            }
        }

        /// <summary>
        /// First step after the message type. It parses the sequence number and binds it to the
        /// check, carrying messageType forward so the check can decide between validating and only
        /// reading.
        /// </summary>
        [Serializable]
        internal sealed class SequenceNumberStep : FSharpFunc<MessageType, HandlerResult>
        {
            private readonly bool authState;
            private readonly FSharpFunc<IJsonDocument, Unit> torritixSender;
            private readonly IPhobos phobos;
            private readonly IJsonDocument root;
            private readonly AutoCancelAgent<CoreSeqMsg> coreSeqNumSync;
            private readonly MainState state;
            private readonly FSharpFunc<TelemetryMsgs, Unit> telemetrySend;
            private readonly TelemetryAutoCancelAgent telemetry;

            internal SequenceNumberStep(bool authState, FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, IJsonDocument root, AutoCancelAgent<CoreSeqMsg> coreSeqNumSync, MainState state, FSharpFunc<TelemetryMsgs, Unit> telemetrySend, TelemetryAutoCancelAgent telemetry)
            {
                this.authState = authState;
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.root = root;
                this.coreSeqNumSync = coreSeqNumSync;
                this.state = state;
                this.telemetrySend = telemetrySend;
                this.telemetry = telemetry;
            }

            public override HandlerResult Invoke(MessageType messageType)
            {
                var nextStep = new SequenceNumberCheck(authState, torritixSender, phobos, root, coreSeqNumSync, state, telemetrySend, telemetry, messageType);
                // parseSequenceNumber receives the whole MetaData object, while the other parse
                // helpers here receive one string already read from the document.
                return FSharpx.Choice.bind<int, Tuple<CallbackReturn, CoreSequenceNumberState>, FullErrorDetails>(nextStep, MessageTypeHelpers.parseSequenceNumber(JsonRuntime.GetPropertyPacked(root, "MetaData")));
            }
        }

        /// <summary>
        /// Wraps the inner one-argument function of a curried format. Together with
        /// ErrorNumberCurryFunc, this lets InvokeFast apply an ErrorNumber and a description
        /// string.
        /// </summary>
        [Serializable]
        internal sealed class StringWrapperFunc : FSharpFunc<string, string>
        {
            private readonly FSharpFunc<string, string> innerFunc;

            internal StringWrapperFunc(FSharpFunc<string, string> innerFunc)
            {
                this.innerFunc = innerFunc;
            }

            public override string Invoke(string value)
            {
                return innerFunc.Invoke(value);
            }
        }

        /// <summary>
        /// Curried adapter for the "Error occurred: %A. Details: '%s'" format. It applies the error
        /// number and wraps the remaining string function.
        /// </summary>
        [Serializable]
        internal sealed class ErrorNumberCurryFunc : FSharpFunc<ErrorNumber, FSharpFunc<string, string>>
        {
            private readonly FSharpFunc<ErrorNumber, FSharpFunc<string, string>> outerFunc;

            internal ErrorNumberCurryFunc(FSharpFunc<ErrorNumber, FSharpFunc<string, string>> outerFunc)
            {
                this.outerFunc = outerFunc;
            }

            public override FSharpFunc<string, string> Invoke(ErrorNumber value)
            {
                return new StringWrapperFunc(outerFunc.Invoke(value));
            }
        }

        #endregion
    }
}
