/*
 * Defines the messages and async steps for two mailbox loops used by the hardware test.
 * DiagnosticState is a three-case message type for a diagnostic mailbox. That mailbox's handler
 * keeps a running flag: it answers queries with the flag, clears it when a finished message
 * arrives, and stops on terminate. HardwareTestMBPResources bundles what the test-job loop needs,
 * and the test-job handler reacts to script observer results. Progress below 100 percent is
 * resolved and sent while the loop continues with a grown proxy-GUID map, completion flushes
 * results and notifies the diagnostic mailbox, and an error sends an error response, with both of
 * the latter ending the loop. Each loop step receives one message and binds a handler that returns
 * either the next step or an empty async to stop.
 */
using JobProcessor;
using static ScriptObserverRecords;
using FSharpx.Control;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using FSharp.Data.Runtime.BaseTypes;
using PhobosInterface;
using Phobos.Reaver.ScriptObserver;
using Microsoft.FSharp.Control;
using static ProxyGuidRecords;

namespace SydeVel.Workers
{
    public static partial class HardwareTest
    {
        public abstract partial class DiagnosticState : IEquatable<DiagnosticState>, IStructuralEquatable
        {
            /// <summary>
            /// Structural equality with a caller-supplied comparer. Cases are ranked by type test:
            /// _TerminateMBP is 2, GetDiagnosticState is 1, and anything else (the finished case)
            /// is 0. Values of different rank are never equal, and a null or non-DiagnosticState
            /// obj gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                var objectValue = obj as DiagnosticState;
                if (objectValue != null)
                {
                    int tag = ((this is _TerminateMBP) ? 2 : ((this is GetDiagnosticState) ? 1 : 0));
                    int tagOfobjectValue = ((objectValue is _TerminateMBP) ? 2 : ((objectValue is GetDiagnosticState) ? 1 : 0));
                    if (tag == tagOfobjectValue)
                    {
                        if (this is GetDiagnosticState)
                        {
                            var _this = (GetDiagnosticState)this;
                            var objectValue_GetDiagnosticState = (GetDiagnosticState)objectValue;
                            // Only GetDiagnosticState carries data, so only here is a payload
                            // compared, and it is compared through comp. The payload-free cases
                            // fall to the else branch and are equal whenever their ranks match.
                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool>>(comp, _this.item, objectValue_GetDiagnosticState.item);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            /// <summary>
            /// Uses the same ranking as the comparer overload, but compares the reply channel with
            /// F# generic equality instead of a passed comparer. Equals(object) routes here.
            /// </summary>
            public bool Equals(DiagnosticState obj)
            {
                if (obj != null)
                {
                    int tag = ((this is _TerminateMBP) ? 2 : ((this is GetDiagnosticState) ? 1 : 0));
                    int tagOfobjectValue = ((obj is _TerminateMBP) ? 2 : ((obj is GetDiagnosticState) ? 1 : 0));
                    if (tag == tagOfobjectValue)
                    {
                        if (this is GetDiagnosticState)
                        {
                            var _this = (GetDiagnosticState)this;
                            var objectValue_GetDiagnosticState = (GetDiagnosticState)obj;
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool>>(_this.item, objectValue_GetDiagnosticState.item);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            /// <summary>
            /// Sealed, so no case can override it. Anything that is not a DiagnosticState,
            /// including null, is unequal, and the rest go to the typed Equals.
            /// </summary>
            public override sealed bool Equals(Object obj)
            {
                var objectValue = obj as DiagnosticState;
                if (objectValue != null)
                {
                    return this.Equals(objectValue);
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Payload-free finished case, ranked 0 in equality. DiagnosticMessageHandler reaches
            /// it through its fall-through branch, which drops the running flag to false and keeps
            /// the loop going.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(DiagnosticFinishedProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal class _DiagnosticFinished : DiagnosticState
            {
                internal _DiagnosticFinished()
                {
                }
            }

            /// <summary>
            /// Query case carrying a reply channel. The handler answers it with the current running
            /// flag and leaves the flag unchanged, and it is the only case whose equality depends
            /// on data.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(GetDiagnosticStateProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class GetDiagnosticState : DiagnosticState
            {
                /// <summary>
                /// Equality and the handler read this backing field directly, and the Item property
                /// exposes the same value.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpAsyncReplyChannel<bool> item;
                internal GetDiagnosticState(FSharpAsyncReplyChannel<bool> item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public FSharpAsyncReplyChannel<bool> Item
                {
                    get
                    {
                        return item;
                    }
                }
            }

            /// <summary>
            /// Payload-free terminate case, ranked 2. The handler returns an empty async for it, so
            /// no further receive is scheduled and the loop ends.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(TerminateMBPProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal class _TerminateMBP : DiagnosticState
            {
                internal _TerminateMBP()
                {
                }
            }

            /// <summary>
            /// Debugger views for each case, chosen through DebuggerTypeProxy. The finished and
            /// terminate proxies expose nothing because those cases carry no data.
            /// </summary>
            internal class DiagnosticFinishedProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal _DiagnosticFinished _obj;

                public DiagnosticFinishedProxy(_DiagnosticFinished obj)
                {
                    _obj = obj;
                }
            }

            /// <summary>
            /// Shows only the reply channel of a GetDiagnosticState in the debugger.
            /// </summary>
            internal class GetDiagnosticStateProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal GetDiagnosticState _obj;

                public GetDiagnosticStateProxy(GetDiagnosticState obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public FSharpAsyncReplyChannel<bool> Item
                {
                    get
                    {
                        return _obj.item;
                    }
                }
            }

            internal class TerminateMBPProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal _TerminateMBP _obj;

                public TerminateMBPProxy(_TerminateMBP obj)
                {
                    _obj = obj;
                }
            }
        }

        /// <summary>
        /// Mailbox body for the diagnostic agent. It starts messageLoopJob with running set to
        /// true, so a query answered before any finished message arrives replies true.
        /// </summary>
        [Serializable]
        internal sealed class DiagnosticMBPBody : FSharpFunc<FSharpMailboxProcessor<DiagnosticState>, FSharpAsync<Unit>>
        {
            internal DiagnosticMBPBody() { }
            public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<DiagnosticState> inbox)
            {
                return messageLoopJob(inbox, true);
            }
        }

        /// <summary>
        /// Handles one diagnostic message and returns what runs next. Trace: starting with running
        /// true, GetDiagnosticState replies true and loops with true, and a finished message loops
        /// with false. A later query then replies false, and _TerminateMBP returns an empty async,
        /// which stops the loop.
        /// </summary>
        [Serializable]
        internal sealed class DiagnosticMessageHandler : FSharpFunc<DiagnosticState, FSharpAsync<Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpMailboxProcessor<DiagnosticState> inbox;

            /// <summary>
            /// Value carried over from the previous iteration. The shown code only reads it, and
            /// each step builds a new handler with the value to pass on.
            /// </summary>
            public bool running;

            internal DiagnosticMessageHandler(FSharpMailboxProcessor<DiagnosticState> inbox, bool running)
            {
                this.inbox = inbox;
                this.running = running;
            }

            public override FSharpAsync<Unit> Invoke(DiagnosticState _arg1)
            {
                DiagnosticState diagnosticState = _arg1;
                DiagnosticState diagnosticState2 = diagnosticState;
                if (diagnosticState2 is DiagnosticState.GetDiagnosticState)
                {
                    DiagnosticState.GetDiagnosticState getDiagnosticState = (DiagnosticState.GetDiagnosticState)_arg1;
                    FSharpAsyncReplyChannel<Boolean> item = getDiagnosticState.item;
                    // The reply is sent before the next iteration is built, so the waiting caller
                    // gets the flag as it stands at this message.
                    item.Reply(running);
                    return messageLoopJob(inbox, running);
                }

                if (diagnosticState2 is DiagnosticState._TerminateMBP)
                {
                    // Returning Zero without calling messageLoopJob ends the loop, because no
                    // further receive is started from here.
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                // Any other case, which is the finished message, clears the flag. The loop keeps
                // running so that later queries can still read false.
                return messageLoopJob(inbox, false);
            }
        }

        /// <summary>
        /// Binds the receive to the handler. AsyncPrimitives.Bind runs computation in ctxt, then
        /// passes its result to binder, and the async that binder returns continues in the same
        /// activation.
        /// </summary>
        [Serializable]
        internal sealed class DiagnosticReceiveBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<DiagnosticState> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<DiagnosticState, FSharpAsync<Unit>> binder;

            internal DiagnosticReceiveBind(FSharpAsync<DiagnosticState> computation, FSharpFunc<DiagnosticState, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// One delayed iteration of the diagnostic loop. The receive is built only when Invoke
        /// runs, so nothing waits for a message until the step is executed.
        /// </summary>
        [Serializable]
        internal sealed class DiagnosticLoopStep : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpMailboxProcessor<DiagnosticState> inbox;

            public bool running;

            internal DiagnosticLoopStep(FSharpMailboxProcessor<DiagnosticState> inbox, bool running)
            {
                this.inbox = inbox;
                this.running = running;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // A null timeout argument to Receive means no timeout, so the step waits until a
                // message arrives.
                FSharpAsync<DiagnosticState> delayedFSharpAsync = inbox.Receive(null);
                // The new handler captures the current running value, which moves state forward
                // from one iteration to the next without mutating a shared field.
                FSharpFunc<DiagnosticState, FSharpAsync<Unit>> binder = new DiagnosticMessageHandler(inbox, running);
                return AsyncPrimitives.MakeAsync(new DiagnosticReceiveBind(delayedFSharpAsync, binder));
            }
        }

        /// <summary>
        /// Record of everything the test-job loop needs, with fields assigned only in the
        /// constructor. ScriptResultHandler reads the fields directly rather than going through the
        /// properties.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.RecordType)]
        [Serializable]
        public sealed class HardwareTestMBPResources
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AutoCancelAgent<JobProcessorInfo<object>> jobProcessor;

            /// <summary>
            /// Diagnostic agent that receives the finished message when a script completes.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AutoCancelAgent<DiagnosticState> diagnosticMBP;

            /// <summary>
            /// Job identifier placed in every progress and error response the handler sends.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Guid jobId;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ProxyGuidResources proxyResources;

            /// <summary>
            /// Passed as the first argument to flushAndSend on completion.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Stopwatch stopwatch;

            /// <summary>
            /// Sends a built JSON document, and is used for both progress and error responses.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpFunc<IJsonDocument, Unit> torritixSender;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal IPhobos phobos;

            /// <summary>
            /// Curried callback that takes the stopwatch, the completion and the resolved
            /// proxy-GUID map, and is invoked when a completion arrives.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpFunc<Stopwatch, FSharpFunc<ScriptComplete, FSharpFunc<FSharpMap<string, string>, Unit>>> flushAndSend;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public AutoCancelAgent<JobProcessorInfo<object>> JobProcessor
            {
                get
                {
                    return jobProcessor;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public AutoCancelAgent<DiagnosticState> DiagnosticMBP
            {
                get
                {
                    return diagnosticMBP;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public Guid JobId
            {
                get
                {
                    return jobId;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public ProxyGuidResources ProxyResources
            {
                get
                {
                    return proxyResources;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public Stopwatch Stopwatch
            {
                get
                {
                    return stopwatch;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public FSharpFunc<IJsonDocument, Unit> TorritixSender
            {
                get
                {
                    return torritixSender;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public IPhobos Phobos
            {
                get
                {
                    return phobos;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public FSharpFunc<Stopwatch, FSharpFunc<ScriptComplete, FSharpFunc<FSharpMap<string, string>, Unit>>> FlushAndSend
            {
                get
                {
                    return flushAndSend;
                }
            }

            public HardwareTestMBPResources(AutoCancelAgent<JobProcessorInfo<object>> jobProcessor, AutoCancelAgent<DiagnosticState> diagnosticMBP, Guid jobId, ProxyGuidResources proxyResources, Stopwatch stopwatch, FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, FSharpFunc<Stopwatch, FSharpFunc<ScriptComplete, FSharpFunc<FSharpMap<string, string>, Unit>>> flushAndSend)
            {
                this.jobProcessor = jobProcessor;
                this.diagnosticMBP = diagnosticMBP;
                this.jobId = jobId;
                this.proxyResources = proxyResources;
                this.stopwatch = stopwatch;
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.flushAndSend = flushAndSend;
            }

            public override string ToString()
            {
                // Formats the whole record with the %+A format, which prints field names alongside
                // their values.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<HardwareTestMBPResources, string>, Unit, string, string, HardwareTestMBPResources>("%+A")).Invoke(this);
            }
        }

        /// <summary>
        /// Mailbox body for the test job. It starts messageLoopTestJob with the shared resources
        /// and an empty proxy-GUID map, which later progress messages grow.
        /// </summary>
        [Serializable]
        internal sealed class TestJobMBPBody : FSharpFunc<FSharpMailboxProcessor<ScriptObserverResults>, FSharpAsync<Unit>>
        {
            public HardwareTestMBPResources mbpResources;

            internal TestJobMBPBody(HardwareTestMBPResources mbpResources)
            {
                this.mbpResources = mbpResources;
            }

            public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<ScriptObserverResults> inbox)
            {
                HardwareTestMBPResources hardwareTestMBPResources = mbpResources;
                return messageLoopTestJob(hardwareTestMBPResources, inbox, MapModule.Empty<string, string>());
            }
        }

        /// <summary>
        /// Handles one script observer result. Completion and error both end the loop by returning
        /// Zero, while progress continues the loop with either the updated map or the unchanged
        /// one.
        /// </summary>
        [Serializable]
        internal sealed class ScriptResultHandler : FSharpFunc<ScriptObserverResults, FSharpAsync<Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public HardwareTestMBPResources mbpResources;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpMailboxProcessor<ScriptObserverResults> inbox;

            /// <summary>
            /// Proxy-GUID resolutions gathered so far. Each sent progress message passes this map
            /// to resolveProxyGuids and replaces it with the result for the next iteration.
            /// </summary>
            public FSharpMap<string, string> resolvedProxyGuids;

            internal ScriptResultHandler(HardwareTestMBPResources mbpResources, FSharpMailboxProcessor<ScriptObserverResults> inbox, FSharpMap<string, string> resolvedProxyGuids)
            {
                this.mbpResources = mbpResources;
                this.inbox = inbox;
                this.resolvedProxyGuids = resolvedProxyGuids;
            }

            public override FSharpAsync<Unit> Invoke(ScriptObserverResults _arg1)
            {
                ScriptObserverResults scriptObserverResults = _arg1;
                ScriptObserverResults scriptObserverResults2 = scriptObserverResults;
                if (scriptObserverResults2 is ScriptObserverResults.Completion)
                {
                    ScriptObserverResults.Completion completion = (ScriptObserverResults.Completion)_arg1;
                    ScriptComplete item = completion.Item;
                    // Resolution takes the map gathered during progress, along with the proxy
                    // resources and Phobos, and yields the map handed to flushAndSend.
                    FSharpMap<string, string> fSharpMap = resolveProxyGuids(ResolveType.NewCompletion(item), resolvedProxyGuids, mbpResources.proxyResources, mbpResources.phobos);
                    FSharpFunc<Stopwatch, FSharpFunc<ScriptComplete, FSharpFunc<FSharpMap<string, string>, Unit>>> flushAndSend = mbpResources.flushAndSend;
                    Stopwatch stopwatch = mbpResources.stopwatch;
                    // flushAndSend is curried, so its three arguments are applied one Invoke at a
                    // time: stopwatch, then completion, then map.
                    Unit unitVar = flushAndSend.Invoke(stopwatch).Invoke(item).Invoke(fSharpMap);
                    // Tells the diagnostic agent the script finished, so its running flag becomes
                    // false for any later query.
                    mbpResources.diagnosticMBP.Post(DiagnosticState.DiagnosticFinished);
                    // Returning Zero ends this loop after completion, so no further results are
                    // received here.
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                // An error sends one error response using ScriptLoadError, the job id and 0, then
                // ends the loop. It does not notify the diagnostic agent, so that agent's flag
                // stays as it was.
                if (_arg1.IsError)
                {
                    MessageErrorDetails.FullErrorDetails errorDetails = MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.ScriptLoadError, "Script failed to execute.", false);
                    FSharpFunc<IJsonDocument, Unit> sender = mbpResources.torritixSender;
                    Guid jobId = mbpResources.jobId;
                    Unit unitVar2 = sender.Invoke(buildHardwareTest_Error_Response(jobId, 0, errorDetails));
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                // Any result that is neither a completion nor an error is cast to Progress.
                ScriptObserverResults.Progress progress = (ScriptObserverResults.Progress)_arg1;
                ScriptProgress item2 = progress.Item;
                // Only updates below 100 percent are resolved and sent. For example, a value of 40
                // sends a progress response and loops with the new map, while 100 loops with the
                // old map and sends nothing, leaving completion to report the end.
                if (item2.PercentComplete < 100u)
                {
                    FSharpMap<string, string> fSharpMap2 = resolveProxyGuids(ResolveType.NewProgress(item2), resolvedProxyGuids, mbpResources.proxyResources, mbpResources.phobos);
                    FSharpFunc<IJsonDocument, Unit> sender2 = mbpResources.torritixSender;
                    FSharpMap<string, string> fSharpMap3 = fSharpMap2;
                    IPhobos phobos = mbpResources.phobos;
                    ScriptProgress scriptProgress = item2;
                    Guid jobId2 = mbpResources.jobId;
                    Unit unitVar3 = sender2.Invoke(buildHardwareTest_ScriptProgress_Response(phobos, scriptProgress, jobId2, fSharpMap3));
                    // The freshly resolved map becomes the state for the next iteration.
                    return messageLoopTestJob(mbpResources, inbox, fSharpMap2);
                }

                return messageLoopTestJob(mbpResources, inbox, resolvedProxyGuids);
            }
        }

        /// <summary>
        /// Same receive-then-handle binding as DiagnosticReceiveBind, applied here to script
        /// observer results.
        /// </summary>
        [Serializable]
        internal sealed class ScriptResultReceiveBind : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<ScriptObserverResults> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<ScriptObserverResults, FSharpAsync<Unit>> binder;

            internal ScriptResultReceiveBind(FSharpAsync<ScriptObserverResults> computation, FSharpFunc<ScriptObserverResults, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class TestJobLoopStep : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Per-iteration state of the test-job loop: the shared resources, the inbox and the
            /// proxy-GUID map as it stands at this step.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public HardwareTestMBPResources mbpResources;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpMailboxProcessor<ScriptObserverResults> inbox;

            /// <summary>
            /// Proxy-GUID map resolved up to this step. Each step holds its own value, so
            /// iterations do not share a mutable map.
            /// </summary>
            public FSharpMap<string, string> resolvedProxyGuids;

            internal TestJobLoopStep(HardwareTestMBPResources mbpResources, FSharpMailboxProcessor<ScriptObserverResults> inbox, FSharpMap<string, string> resolvedProxyGuids)
            {
                this.mbpResources = mbpResources;
                this.inbox = inbox;
                this.resolvedProxyGuids = resolvedProxyGuids;
            }
        }
    }
}
