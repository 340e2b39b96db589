/*
 * Runs the hardware diagnostic as a job. HardwareTestWorkflow builds the job's workflow.
 * RunDiagnostics fetches proxy-guid resources, attaches a filtered XML logger, and starts a
 * diagnostic-state agent and the test-job mailbox. It then starts the diagnostic and polls until
 * the diagnostic ends. Afterwards it removes the loggers, disposes the mailbox and cleans up the
 * state agent. Script results reach TestJobLoopStep one at a time, with a resolved-guid map that
 * starts empty. Cancelling the token calls CancelHardwareTest while the polling runs, and
 * WaitForDiagnosticCompletion polls the state agent for up to thirty seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Phobos.Reaver.ScriptObserver;
using RunDiags = SydeVel.MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags;
using FlushAndSend = Microsoft.FSharp.Core.FSharpFunc<System.Diagnostics.Stopwatch, Microsoft.FSharp.Core.FSharpFunc<ScriptObserverRecords.ScriptComplete, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpMap<string, string>, Microsoft.FSharp.Core.Unit>>>;

namespace SydeVel.Workers
{
    /// <summary>
    /// The hardware test job: with system information present, the diagnostic runs on the engine;
    /// its progress and completion (with tips whose proxy guids are resolved to links) go to the
    /// client, the filtered results to an XML file. Cancelling the job aborts the diagnostic.
    /// </summary>
    public static partial class HardwareTest
    {
        /// <summary>The longest the cancellation waits for an aborted diagnostic to report its end.</summary>
        internal static readonly TimeSpan diagnosticCompletionTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Delay makes a new step each time the async runs, not when messageLoopJob is called.
        /// </summary>
        internal static FSharpAsync<Unit> messageLoopJob(FSharpMailboxProcessor<DiagnosticState> inbox, bool running) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new DiagnosticLoopStep(inbox, running));

        /// <summary>
        /// Unlike messageLoopJob, this calls Invoke right away, so the step's async is built at
        /// call time.
        /// </summary>
        internal static FSharpAsync<Unit> diagnosticStateStep(FSharpMailboxProcessor<DiagnosticState> inbox, bool running) => new DiagnosticLoopStep(inbox, running).Invoke(null);

        /// <summary>
        /// Delayed like messageLoopJob, so each run of the loop receives afresh from the inbox.
        /// </summary>
        internal static FSharpAsync<Unit> messageLoopTestJob(HardwareTestMBPResources mbpResources, FSharpMailboxProcessor<ScriptObserverResults> inbox, FSharpMap<string, string> resolvedProxyGuids) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new TestJobLoopStep(mbpResources, inbox, resolvedProxyGuids));

        internal static FSharpAsync<Unit> hardwareTestStep(HardwareTestMBPResources mbpResources, FSharpMailboxProcessor<ScriptObserverResults> inbox, FSharpMap<string, string> resolvedProxyGuids) =>
            new TestJobLoopStep(mbpResources, inbox, resolvedProxyGuids).Invoke(null);

        /// <summary>
        /// The loop starts with an empty resolved map, so at first no proxy guid counts as
        /// resolved.
        /// </summary>
        internal static FSharpAsync<Unit> startHardwareTestLoop(HardwareTestMBPResources mbpResources, FSharpMailboxProcessor<ScriptObserverResults> inbox) =>
            hardwareTestLoop(mbpResources, inbox, MapModule.Empty<string, string>());

        private static FSharpAsync<Unit> HandleScriptResult(HardwareTestMBPResources mbpResources, FSharpMailboxProcessor<ScriptObserverResults> inbox, FSharpMap<string, string> resolvedProxyGuids, ScriptObserverResults result) =>
            new ScriptResultHandler(mbpResources, inbox, resolvedProxyGuids).Invoke(result);

        private static Tuple<FSharpOption<CompletedTest>, FSharpOption<RunningTest>, QueuedTest[]> splitTestRunProgress(ScriptObserverRecords.MultipassTestRunsProgress progress) => new MultipassProgressSplitter().Invoke(progress);
        private static IJsonDocument completedTestsToJson(PhobosInterface.IPhobos phobos, FSharpMap<string, string> resolvedProxyGuids, Tuple<string, IEnumerable<CompletedTest>> group) => new ProgressCompletedTestsToJson(phobos, resolvedProxyGuids).Invoke(group);
        /// <summary>
        /// Each key function returns the device id used for grouping, and the matching ToJson
        /// function turns one (device id, tests) group into a record.
        /// </summary>
        private static string completedTestKey(CompletedTest test) => new ProgressCompletedTestDeviceId().Invoke(test);
        private static IJsonDocument runningTestsToJson(Tuple<string, IEnumerable<RunningTest>> group) => new RunningTestGroupToJson().Invoke(group);
        private static string runningTestKey(RunningTest test) => new RunningTestDeviceId().Invoke(test);
        private static IJsonDocument queuedTestsToJson(Tuple<string, IEnumerable<QueuedTest>> group) => new QueuedTestGroupToJson().Invoke(group);
        private static string queuedTestKey(QueuedTest test) => new QueuedTestDeviceId().Invoke(test);

        private static void SendSystemInformationMissing(FSharpFunc<IJsonDocument, Unit> responseSender, Guid jobId, Stopwatch sw) => sendMessagesFromRunDiags(responseSender, jobId, sw);

        /// <summary>Whether the diagnostic still runs; false when the state agent does not answer in time.</summary>
        private static bool diagnosticRunning(AutoCancelAgent<DiagnosticState> diagnosticState)
        {
            // The reply wait is capped at 1000 ms; when the agent does not answer in time,
            // TryPostAndReply returns None.
            FSharpOption<bool> running = diagnosticState.TryPostAndReply(FSharpFunc<FSharpAsyncReplyChannel<bool>, DiagnosticState>.FromConverter(rc => DiagnosticState.NewGetDiagnosticState(rc)), FSharpOption<int>.Some(1000));
            // None counts as not running, so loops that poll this end instead of waiting on an
            // agent that does not answer.
            return running != null && running.Value;
        }

        /// <summary>Waits until the diagnostic reports its end; TimeoutException after diagnosticCompletionTimeout.</summary>
        internal static FSharpAsync<Unit> WaitForDiagnosticCompletion(AutoCancelAgent<DiagnosticState> diagnosticState, Unit unitVar)
        {
            // Delay defers the polling until the async runs, so building the value does not block.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                var watch = Stopwatch.StartNew();
                // Each check takes up to one second and each sleep 250 ms, and the timeout is
                // tested only after an answer of "running". As a result the wait can exceed 30
                // seconds by about 1.25 s. An agent that stops answering ends the wait normally,
                // without a timeout.
                while (diagnosticRunning(diagnosticState))
                {
                    if (watch.Elapsed > diagnosticCompletionTimeout)
                    {
                        throw new TimeoutException("The diagnostic did not report its end");
                    }
                    // Thread.Sleep blocks the thread running the async; it does not yield it.
                    Thread.Sleep(250);
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }));
        }

        /// <summary>The values the engine fills in for resolving proxy guids (build, country, language, variant, devices).</summary>
        internal static ProxyGuidRecords.ProxyGuidResources proxyResourcesTemplate()
        {
            // Only the name is set; the other two parts are None (null).
            ProxyGuidRecords.ProxyGuidStruct field(string name) => new ProxyGuidRecords.ProxyGuidStruct(null, FSharpOption<string>.Some(name), null);
            // The three empty lists and the named fields are what RequestProxyGuidResources
            // receives to fill in.
            return new ProxyGuidRecords.ProxyGuidResources(field("bid"), field("country"), field("lang"), field("oslang"), field("lcid"), field("variant"), field("variantname"),
                new List<ProxyGuidRecords.ProxyGuidStruct>(), new List<ProxyGuidRecords.ProxyGuidStruct>(), new List<ProxyGuidRecords.ProxyGuidStruct>());
        }

        /// <summary>
        /// Runs the diagnostic and waits for its end: script results go through the test job's
        /// mailbox; the job ends when the diagnostic finished or the engine no longer runs it (a
        /// failed start or a script error, reported by the mailbox).
        /// </summary>
        private static FSharpAsync<Unit> RunDiagnostics(FSharpFunc<IJsonDocument, Unit> responseSender, PhobosInterface.IPhobos phobos, RunDiags diags,
            AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor, Guid jobId, CancellationTokenSource cancel, string filteredXmlOutputPath, FlushAndSend flushAndSendJSONScript, Stopwatch sw)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                ProxyGuidRecords.ProxyGuidResources proxyResources = proxyResourcesTemplate();
                try
                {
                    // When this throws, proxyResources keeps the template and the run goes on, so
                    // tips are not resolved to links.
                    proxyResources = phobos.RequestProxyGuidResources(proxyResources);
                }
                catch (Exception ex)
                {
                    Logger.Log.Warn(ex, "Proxy guid resources are not available; tips keep their proxy guids");
                }
                // The filtered XML logger is attached before the diagnostic starts and is removed
                // only after the polling loop, so it covers the whole run.
                phobos.ApplyXmlDiagLoggerWithFilter(new SystemInformationRecords.XMLDiagLoggerFilter(null, null, filteredXmlOutputPath, false));
                // Each run starts its own state agent, which is cleaned up at the end of the run.
                AutoCancelAgent<DiagnosticState> diagnosticState = AutoCancelAgent<DiagnosticState>.Start(new DiagnosticMBPBody());
                var resources = new HardwareTestMBPResources(jobProcessor, diagnosticState, jobId, proxyResources, sw, responseSender, phobos, flushAndSendJSONScript);
                FSharpMailboxProcessor<ScriptObserverResults> hardwareTestSync = hardwareTestMBP(resources);
                // If the token is already cancelled, Register runs CancelHardwareTest at once.
                // Disposing the registration at the end of the using block stops a later cancel
                // from calling it after the loop.
                using (cancel.Token.Register(() => CancelHardwareTest(phobos, jobId, cancel, diagnosticState)))
                {
                    // This blocks until StartDiagnostic's async completes; the polling below
                    // starts only afterwards.
                    FSharpAsync.RunSynchronously(StartDiagnostic(phobos, diags, hardwareTestSync), null, null);
                    int idle = 0;
                    // The loop ends when the state agent reports the end or does not answer, when
                    // cancellation is requested, or after three polls in a row (about 750 ms) with
                    // no script running.
                    while (diagnosticRunning(diagnosticState) && idle < 3 && !cancel.IsCancellationRequested)
                    {
                        Thread.Sleep(250);
                        // A running script resets the count. For running, idle, idle, running the
                        // count goes 0, 1, 2, 0; three idle polls in a row reach 3 and end the
                        // loop.
                        idle = phobos.RequestScriptRunning() ? 0 : idle + 1;
                    }
                }
                phobos.RemoveAllXmlDiagLoggers();
                ((IDisposable)hardwareTestSync).Dispose();
                // Cleanup of the state agent runs first; only then is the token checked.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(diagnosticStateCleanUp(diagnosticState, null), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(__ =>
                {
                    // A cancelled job ends with OperationCanceledException rather than completing
                    // normally, after cleanup has run.
                    cancel.Token.ThrowIfCancellationRequested();
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }));
            }));
        }

        /// <summary>flushAndSendJSONScript stopwatch completion resolvedGuids: the completion reply.</summary>
        [Serializable]
        internal sealed class FlushAndSendJsonScript : FlushAndSend
        {
            /// <summary>
            /// torritixSender receives the JSON replies.
            /// </summary>
            private readonly FSharpFunc<IJsonDocument, Unit> torritixSender;
            private readonly PhobosInterface.IPhobos phobos;
            private readonly Guid jobId;
            private readonly string filteredXmlOutputPath;

            internal FlushAndSendJsonScript(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, Guid jobId, string filteredXmlOutputPath)
            {
                this.torritixSender = torritixSender;
                this.phobos = phobos;
                this.jobId = jobId;
                this.filteredXmlOutputPath = filteredXmlOutputPath;
            }

            /// <summary>
            /// Curried over stopwatch, completion and resolved map. Supplying only some of them
            /// does nothing; FlushAndSendJSONScript runs only when the resolved map is supplied.
            /// </summary>
            public override FSharpFunc<ScriptObserverRecords.ScriptComplete, FSharpFunc<FSharpMap<string, string>, Unit>> Invoke(Stopwatch sw) =>
                FSharpFunc<ScriptObserverRecords.ScriptComplete, FSharpFunc<FSharpMap<string, string>, Unit>>.FromConverter(completion =>
                    FSharpFunc<FSharpMap<string, string>, Unit>.FromConverter(resolved =>
                        FlushAndSendJSONScript(torritixSender, phobos, jobId, filteredXmlOutputPath, sw, completion, resolved)));
        }

        /// <summary>The job's work: the test worker with its arguments.</summary>
        [Serializable]
        internal sealed class SendProxyGuidRequestAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            private readonly FSharpFunc<IJsonDocument, Unit> torritixSender;
            private readonly PhobosInterface.IPhobos phobos;
            private readonly RunDiags diags;
            private readonly AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor;
            private readonly Guid jobId;
            private readonly CancellationTokenSource cancel;
            private readonly string filteredXmlOutputPath;
            private readonly FlushAndSend flushAndSendJSONScript;
            private readonly Stopwatch sw;

            internal SendProxyGuidRequestAsync(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, RunDiags diags, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor,
                Guid jobId, CancellationTokenSource cancel, string filteredXmlOutputPath, FlushAndSend flushAndSendJSONScript, Stopwatch sw)
            {
                this.torritixSender = torritixSender; this.phobos = phobos; this.diags = diags; this.jobProcessor = jobProcessor; this.jobId = jobId;
                this.cancel = cancel; this.filteredXmlOutputPath = filteredXmlOutputPath; this.flushAndSendJSONScript = flushAndSendJSONScript; this.sw = sw;
            }

            /// <summary>
            /// Each Invoke starts a new StartHardwareTestWorker call with the captured arguments.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar) =>
                StartHardwareTestWorker(torritixSender, phobos, diags, jobProcessor, jobId, cancel, filteredXmlOutputPath, flushAndSendJSONScript, sw);
        }

        /// <summary>The job's delayed workflow.</summary>
        [Serializable]
        internal sealed class HardwareTestWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Holds the workflow built in the constructor.
            /// </summary>
            private readonly FSharpAsync<Unit> workflow;

            internal HardwareTestWorkflow(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, RunDiags diags, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor,
                Guid jobId, CancellationTokenSource cancel, string filteredXmlOutputPath, FlushAndSend flushAndSendJSONScript, Stopwatch sw)
            {
                // StartHardwareTestWorkflow is called once, when this is constructed; every Invoke
                // returns that same async value.
                workflow = StartHardwareTestWorkflow(torritixSender, phobos, diags, jobProcessor, jobId, cancel, filteredXmlOutputPath, flushAndSendJSONScript, sw);
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar) => workflow;
        }
    }

    /// <summary>Resolves proxy guids (of tips) to links through the engine.</summary>
    internal static class ProxyGuidHelper
    {
        /// <summary>(guid, link) pairs; None when the engine cannot resolve them.</summary>
        internal static FSharpAsync<FSharpOption<IEnumerable<Tuple<string, string>>>> requestProxyGuidResolve(FSharpList<string> guids, ProxyGuidRecords.ProxyGuidResources proxyResources, PhobosInterface.IPhobos phobos)
        {
            // Delay defers the engine call until the async runs. When the request throws, the
            // error is logged and None is returned, so the async does not fail.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<FSharpOption<IEnumerable<Tuple<string, string>>>>>.FromConverter(_ =>
            {
                FSharpOption<IEnumerable<Tuple<string, string>>> result;
                try
                {
                    result = FSharpOption<IEnumerable<Tuple<string, string>>>.Some(phobos.RequestProxyGuidResolve(proxyResources, guids));
                }
                catch (Exception ex)
                {
                    Logger.Log.Warn(ex, "Proxy guids could not be resolved");
                    result = null;
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(result);
            }));
        }
    }
}
