/*
 * Builds the JSON documents a hardware test job sends: a completion response, a progress response
 * and an error response, each a record with MetaData, MessageHeader and MessageDetails made
 * through JsonRuntime.CreateRecord. The completion and progress builders first turn script
 * observer results into JSON with transform helpers, place those results in an
 * Outgoing.JsonMessage whose other fields come from Outgoing.DefaultJsonMessage, and run
 * transformJsonMessage over it. The file also sets up mailbox agents: loop and hardwareTestLoop
 * wrap step functions in delayed async computations, diagnosticStateMBP and hardwareTestMBP start
 * the agents, and diagnosticStateCleanUp disposes the diagnostic state agent.
 * sendMessagesFromRunDiags sends an invalid-state error that carries the elapsed time in whole
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using PhobosInterface;
using static ScriptObserverRecords;
using FSharpx.Control;
using Outgoing = SydeVel.MessageTypeHelpers.Validated.Outgoing;

namespace SydeVel.Workers
{
    public static partial class HardwareTest
    {
        /// <summary>
        /// Builds the response for a finished script. Progress is fixed at 100 of 100, the header
        /// command is "RunDiagsProgress" as in the other two builders, and MessageDetails is filled
        /// from scriptCompleteMessageDetails rather than left empty.
        /// </summary>
        public static IJsonDocument buildHardwareTest_ScriptComplete_Response(IPhobos phobos, ScriptComplete scriptCompletion, Guid jobId, int duration, 
            string filteredXmlFile, FSharpMap<string,string> resolvedProxyGuids)
        {
            Logger.Log.Trace("buildHardwareTest_ScriptComplete_Response");
            
            // The tuple's Item1 is used as the summary and Item2 as the run result. Their order
            // must match what transformPBScriptCompletionToJSON returns, or the two values land in
            // the wrong message slots.
            var responseResults = transformPBScriptCompletionToJSON(phobos, scriptCompletion, filteredXmlFile, resolvedProxyGuids);

            var runResult = responseResults.Item2;
            var summaryResult = responseResults.Item1;

            // These metadata values are fixed. The same seven fields are repeated in each builder
            // in this file, so a change to one builder's metadata usually needs the same change in
            // the other two.
            var metadata = (IJsonDocument) JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("SequenceNumber", 0),
                new Tuple<string, object>("Source", "PLACEHOLDER"),
                new Tuple<string, object>("Target", "PLACEHOLDER"),
                new Tuple<string, object>("Version", "PLACEHOLDER"),
                new Tuple<string, object>("MessageType", "New"),
                new Tuple<string, object>("AckRequired", FSharpOption<bool>.None),
                new Tuple<string, object>("SessionSignature", Guid.Empty)
            }, "");
            
            // For an int input the decimal round trip gives back the same value: 37 becomes 37.0m,
            // and the cast below turns it back into 37.
            var diagDuration = Convert.ToDecimal(duration);
            // JsonMessage is built positionally, so each argument's place decides the field it
            // fills. Here the job id fills the first slot, the duration the sixth, the summary the
            // seventh (Script in the progress builder) and the run result the tenth
            // (TestsCompleted in the error builder). runResult is passed as is, not wrapped in an
            // option, so its type must already match that slot.
            var transformedMessage = Outgoing.transformJsonMessage(new Outgoing.JsonMessage(
                    FSharpOption<Guid>.Some(jobId),
                    Outgoing.DefaultJsonMessage.MessageID,
                    Outgoing.DefaultJsonMessage.Command,
                    Outgoing.DefaultJsonMessage.CorrelationID,
                    Outgoing.DefaultJsonMessage.Message,
                    FSharpOption<int>.Some((int) diagDuration),
                    FSharpOption<IJsonDocument>.Some(summaryResult),
                    Outgoing.DefaultJsonMessage.Scripts,
                    Outgoing.DefaultJsonMessage.DiagCategories,
                    runResult,
                    Outgoing.DefaultJsonMessage.TestsRunning,
                    Outgoing.DefaultJsonMessage.TestsQueued,
                    Outgoing.DefaultJsonMessage.FullResultsLocation,
                    Outgoing.DefaultJsonMessage.FilteredResultsLocation,
                    Outgoing.DefaultJsonMessage.Devices,
                    Outgoing.DefaultJsonMessage.Notifications,
                    Outgoing.DefaultJsonMessage.StepInformation,
                    Outgoing.DefaultJsonMessage.TestLog,
                    Outgoing.DefaultJsonMessage.SystemScans,
                    Outgoing.DefaultJsonMessage.SystemEvents,
                    Outgoing.DefaultJsonMessage.SystemChanges,
                    Outgoing.DefaultJsonMessage.NotificationId,
                    Outgoing.DefaultJsonMessage.Result,
                    Outgoing.DefaultJsonMessage.DateTime,
                    Outgoing.DefaultJsonMessage.JobStatus,
                    Outgoing.DefaultJsonMessage.Extension4,
                    Outgoing.DefaultJsonMessage.BSODs));
            
            // A completed script always reports full progress, whatever progress updates were sent
            // before.
            var progressDetail = (IJsonDocument) JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("MaxValue", 100),
                new Tuple<string, object>("CurrValue", 100)
            }, "");
            
            var header = (IJsonDocument) JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("MessageID", "HardwareTest"),
                new Tuple<string, object>("Command", "RunDiagsProgress"),
                new Tuple<string, object>("ErrorDetails", FSharpOption<IJsonDocument>.None),
                new Tuple<string, object>("Status", FSharpOption<bool>.None),
                new Tuple<string, object>("Progress", FSharpOption<IJsonDocument>.Some(progressDetail)),
                new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(transformedMessage))
            }, "");
            
            // scriptCompleteMessageDetails yields a sequence, and it is turned into an array here
            // so the record holds concrete values.
            var messageDetails = SeqModule.ToArray(scriptCompleteMessageDetails());
            
            var response = (IJsonDocument) JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("MetaData", metadata),
                new Tuple<string, object>("MessageHeader", header),
                new Tuple<string, object>("MessageDetails", messageDetails)
            }, "");
            
            return response;
        }
        
        /// <summary>
        /// Splits each multipass test run into an optional completed test, an optional running test
        /// and an array of queued tests. Each of the three kinds is grouped by its key function,
        /// and each group becomes one JSON document. For example, run A (completed, nothing
        /// running, two queued) and run B (nothing completed, running, none queued) give completed
        /// data from A, running data from B, and queued groups built from A's two entries.
        /// </summary>
        public static Tuple<IJsonDocument[], IJsonDocument[], IJsonDocument[]> transformPBScriptProgressToJSON(
            IPhobos phobos, ScriptProgress scriptProgress, FSharpMap<string,string> resolvedProxyGuids)
        {
            Logger.Log.Trace("transfromPBScriptProgressToJSON");
            
            // SeqModule.Map is lazy, so scriptRuns is not cached. Each of the three ToArray calls
            // below runs splitTestRunProgress again over every entry in MultipassTestRuns.
            var scriptRuns = SeqModule.Map(
                FSharpFunc<MultipassTestRunsProgress, Tuple<FSharpOption<CompletedTest>, FSharpOption<RunningTest>, QueuedTest[]>>.FromConverter(splitTestRunProgress),
                scriptProgress.MultipassTestRuns);

            // Choose keeps only the runs whose completed part is Some, so runs without a completed
            // test add nothing here. Completed groups are the only ones that also need phobos and
            // the proxy GUID map for conversion.
            var completed = SeqModule.ToArray(SeqModule.Map(
                FSharpFunc<Tuple<string, IEnumerable<CompletedTest>>, IJsonDocument>.FromConverter(
                    group => completedTestsToJson(phobos, resolvedProxyGuids, group)),
                SeqModule.GroupBy(
                    FSharpFunc<CompletedTest, string>.FromConverter(completedTestKey),
                    SeqModule.Choose(
                        FSharpFunc<Tuple<FSharpOption<CompletedTest>, FSharpOption<RunningTest>, QueuedTest[]>, FSharpOption<CompletedTest>>.FromConverter(
                            elem => elem.Item1),
                        scriptRuns))));
            // Same pattern for running tests: runs whose running part is None are skipped, and the
            // remaining tests are grouped by runningTestKey.
            var running = SeqModule.ToArray(SeqModule.Map(
                FSharpFunc<Tuple<string, IEnumerable<RunningTest>>, IJsonDocument>.FromConverter(runningTestsToJson),
                SeqModule.GroupBy(
                    FSharpFunc<RunningTest, string>.FromConverter(runningTestKey),
                    SeqModule.Choose(
                        FSharpFunc<Tuple<FSharpOption<CompletedTest>, FSharpOption<RunningTest>, QueuedTest[]>, FSharpOption<RunningTest>>.FromConverter(
                            elem => elem.Item2),
                        scriptRuns))));
            // Queued tests come as an array per run, so the arrays are flattened with Concat
            // instead of filtered with Choose. An empty array adds nothing, and tests from
            // different runs that share a key end up in the same group.
            var queued = SeqModule.ToArray(SeqModule.Map(
                FSharpFunc<Tuple<string, IEnumerable<QueuedTest>>, IJsonDocument>.FromConverter(queuedTestsToJson),
                SeqModule.GroupBy(
                    FSharpFunc<QueuedTest, string>.FromConverter(queuedTestKey),
                    SeqModule.Concat<QueuedTest[], QueuedTest>(SeqModule.Map(
                        FSharpFunc<Tuple<FSharpOption<CompletedTest>, FSharpOption<RunningTest>, QueuedTest[]>, QueuedTest[]>.FromConverter(
                            elem => elem.Item3),
                        scriptRuns)))));

            // The order is completed, running, queued. buildHardwareTest_ScriptProgress_Response
            // reads Item1 to Item3 in that order.
            return new Tuple<IJsonDocument[], IJsonDocument[], IJsonDocument[]>(completed, running, queued);
        }

        
        /// <summary>
        /// Builds the in-progress response. Progress comes from the script's own percentage, the
        /// three test groups fill the message, and MessageDetails is left as an empty array.
        /// </summary>
        public static IJsonDocument buildHardwareTest_ScriptProgress_Response(IPhobos phobos, ScriptProgress scriptProgress, Guid jobId, FSharpMap<string,string> resolvedProxyGuids)
        {
            Logger.Log.Trace("buildHardwareTest_ScriptProgress_Response");            
            
            var responseResults = transformPBScriptProgressToJSON(phobos, scriptProgress, resolvedProxyGuids);

            var completed = responseResults.Item1;
            var running = responseResults.Item2;
            var queued = responseResults.Item3;

            var metadata = (IJsonDocument) JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("SequenceNumber", 0),
                new Tuple<string, object>("Source", "PLACEHOLDER"),
                new Tuple<string, object>("Target", "PLACEHOLDER"),
                new Tuple<string, object>("Version", "PLACEHOLDER"),
                new Tuple<string, object>("MessageType", "New"),
                new Tuple<string, object>("AckRequired", FSharpOption<bool>.None),
                new Tuple<string, object>("SessionSignature", Guid.Empty)
            }, "");
            
            // The cast drops any fractional part of PercentComplete, so 42.9 would be reported as
            // 42 out of a fixed maximum of 100.
            var progressDetail = (IJsonDocument) JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("MaxValue", 100),
                new Tuple<string, object>("CurrValue", (int) scriptProgress.PercentComplete)
            }, "");
            
            // Duration and Script keep their defaults here. The completed, running and queued
            // arrays go into the tenth to twelfth slots, which the error builder fills with
            // TestsCompleted, TestsRunning and TestsQueued.
            var transformedMessage = Outgoing.transformJsonMessage(new Outgoing.JsonMessage(
                    FSharpOption<Guid>.Some(jobId),
                    Outgoing.DefaultJsonMessage.MessageID,
                    Outgoing.DefaultJsonMessage.Command,
                    Outgoing.DefaultJsonMessage.CorrelationID,
                    Outgoing.DefaultJsonMessage.Message,
                    Outgoing.DefaultJsonMessage.Duration,
                    Outgoing.DefaultJsonMessage.Script,
                    Outgoing.DefaultJsonMessage.Scripts,
                    Outgoing.DefaultJsonMessage.DiagCategories,
                    completed,
                    running,
                    queued,
                    Outgoing.DefaultJsonMessage.FullResultsLocation,
                    Outgoing.DefaultJsonMessage.FilteredResultsLocation,
                    Outgoing.DefaultJsonMessage.Devices,
                    Outgoing.DefaultJsonMessage.Notifications,
                    Outgoing.DefaultJsonMessage.StepInformation,
                    Outgoing.DefaultJsonMessage.TestLog,
                    Outgoing.DefaultJsonMessage.SystemScans,
                    Outgoing.DefaultJsonMessage.SystemEvents,
                    Outgoing.DefaultJsonMessage.SystemChanges,
                    Outgoing.DefaultJsonMessage.NotificationId,
                    Outgoing.DefaultJsonMessage.Result,
                    Outgoing.DefaultJsonMessage.DateTime,
                    Outgoing.DefaultJsonMessage.JobStatus,
                    Outgoing.DefaultJsonMessage.Extension4,
                    Outgoing.DefaultJsonMessage.BSODs));
            
            var header = (IJsonDocument) JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("MessageID", "HardwareTest"),
                new Tuple<string, object>("Command", "RunDiagsProgress"),
                new Tuple<string, object>("ErrorDetails", FSharpOption<IJsonDocument>.None),
                new Tuple<string, object>("Status", FSharpOption<bool>.None),
                new Tuple<string, object>("Progress", FSharpOption<IJsonDocument>.Some(progressDetail)),
                new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(transformedMessage))
            }, "");
            
            // A progress response carries no message details, so an empty array is sent instead of
            // an absent field.
            var response = (IJsonDocument) JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("MetaData", metadata),
                new Tuple<string, object>("MessageHeader", header),
                new Tuple<string, object>("MessageDetails", new IJsonDocument[0])
            }, "");
            
            return response;           
        }

        /// <summary>
        /// Builds an error response. It has no progress record and no test results; only the job
        /// id, the duration and the error details are set.
        /// </summary>
        public static IJsonDocument buildHardwareTest_Error_Response(Guid jobId, int duration, MessageErrorDetails.FullErrorDetails errorDetails)
        {
            Logger.Log.Trace("buildHardwareTest_Error_Response");

            var metadata = (IJsonDocument) JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("SequenceNumber", 0),
                new Tuple<string, object>("Source", "PLACEHOLDER"),
                new Tuple<string, object>("Target", "PLACEHOLDER"),
                new Tuple<string, object>("Version", "PLACEHOLDER"),
                new Tuple<string, object>("MessageType", "New"),
                new Tuple<string, object>("AckRequired", FSharpOption<bool>.None),
                new Tuple<string, object>("SessionSignature", Guid.Empty)
            }, "");
            
            // Convert.ToInt32 on a decimal rounds, but a decimal made from an int has no fraction,
            // so the value sent equals duration.
            var diagDuration = Convert.ToDecimal(duration);
            var transformedMessage = Outgoing.transformJsonMessage(new Outgoing.JsonMessage(
                    FSharpOption<Guid>.Some(jobId),
                    Outgoing.DefaultJsonMessage.MessageID,
                    Outgoing.DefaultJsonMessage.Command,
                    Outgoing.DefaultJsonMessage.CorrelationID,
                    Outgoing.DefaultJsonMessage.Message,
                    FSharpOption<int>.Some(Convert.ToInt32(diagDuration)),
                    Outgoing.DefaultJsonMessage.Script,
                    Outgoing.DefaultJsonMessage.Scripts,
                    Outgoing.DefaultJsonMessage.DiagCategories,
                    Outgoing.DefaultJsonMessage.TestsCompleted,
                    Outgoing.DefaultJsonMessage.TestsRunning,
                    Outgoing.DefaultJsonMessage.TestsQueued,
                    Outgoing.DefaultJsonMessage.FullResultsLocation,
                    Outgoing.DefaultJsonMessage.FilteredResultsLocation,
                    Outgoing.DefaultJsonMessage.Devices,
                    Outgoing.DefaultJsonMessage.Notifications,
                    Outgoing.DefaultJsonMessage.StepInformation,
                    Outgoing.DefaultJsonMessage.TestLog,
                    Outgoing.DefaultJsonMessage.SystemScans,
                    Outgoing.DefaultJsonMessage.SystemEvents,
                    Outgoing.DefaultJsonMessage.SystemChanges,
                    Outgoing.DefaultJsonMessage.NotificationId,
                    Outgoing.DefaultJsonMessage.Result,
                    Outgoing.DefaultJsonMessage.DateTime,
                    Outgoing.DefaultJsonMessage.JobStatus,
                    Outgoing.DefaultJsonMessage.Extension4,
                    Outgoing.DefaultJsonMessage.BSODs));
            
            // The error record is built before the header so it can be wrapped in Some for the
            // ErrorDetails field.
            var errorj = MessageErrorDetails.buildJSONError(errorDetails);

            var header = (IJsonDocument) JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("MessageID", "HardwareTest"),
                new Tuple<string, object>("Command", "RunDiagsProgress"),
                new Tuple<string, object>("ErrorDetails", FSharpOption<IJsonDocument>.Some(errorj)),
                new Tuple<string, object>("Status", FSharpOption<bool>.None),
                new Tuple<string, object>("Progress", FSharpOption<IJsonDocument>.None),
                new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(transformedMessage))
            }, "");
            
            var response = (IJsonDocument) JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("MetaData", metadata),
                new Tuple<string, object>("MessageHeader", header),
                new Tuple<string, object>("MessageDetails", new IJsonDocument[0])
            }, "");
            
            return response;
        }
        
        /// <summary>
        /// Delay postpones calling diagnosticStateStep until the async actually runs, so each run
        /// of the returned computation builds its step again with the given inbox and running flag.
        /// </summary>
        internal static FSharpAsync<Unit> loop(FSharpMailboxProcessor<DiagnosticState> inbox, bool running)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(
                unitVar => diagnosticStateStep(inbox, running)));
        }
        
        /// <summary>
        /// Starts the diagnostic state agent with running set to false. The agent is later disposed
        /// through diagnosticStateCleanUp.
        /// </summary>
        public static AutoCancelAgent<DiagnosticState> diagnosticStateMBP()
        {
            return AutoCancelAgent<DiagnosticState>.Start(FSharpFunc<FSharpMailboxProcessor<DiagnosticState>, FSharpAsync<Unit>>.FromConverter(
                inbox => loop(inbox, false)));
        }
        
        /// <summary>
        /// Works like loop, but for the hardware test agent: it passes the shared resources and the
        /// resolved proxy GUID map to hardwareTestStep on each delayed run.
        /// </summary>
        internal static FSharpAsync<Unit> hardwareTestLoop(HardwareTestMBPResources mbpResources,
            FSharpMailboxProcessor<Phobos.Reaver.ScriptObserver.ScriptObserverResults> inbox, FSharpMap<string, string> resolvedProxyGuids)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(
                unitVar => hardwareTestStep(mbpResources, inbox, resolvedProxyGuids)));
        }
        
        /// <summary>
        /// The agent body is startHardwareTestLoop, not hardwareTestLoop directly. The null
        /// argument is F#'s None for the optional cancellation token, so the processor starts
        /// without one.
        /// </summary>
        public static FSharpMailboxProcessor<Phobos.Reaver.ScriptObserver.ScriptObserverResults> hardwareTestMBP(HardwareTestMBPResources mbpResources)
        {
            return FSharpMailboxProcessor<Phobos.Reaver.ScriptObserver.ScriptObserverResults>.Start(
                FSharpFunc<FSharpMailboxProcessor<Phobos.Reaver.ScriptObserver.ScriptObserverResults>, FSharpAsync<Unit>>.FromConverter(
                    inbox => startHardwareTestLoop(mbpResources, inbox)),
                null);
        }

        /// <summary>
        /// The unit parameter is not used. Because of Delay, the agent is disposed only when the
        /// returned async runs, not when this method is called, and the computation then finishes
        /// with Zero.
        /// </summary>
        internal static FSharpAsync<Unit> diagnosticStateCleanUp(AutoCancelAgent<DiagnosticState> diagnosticState, Unit unitVar0)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(
                unitVar =>
                {
                    ((IDisposable) diagnosticState).Dispose();
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }));
        }
        
        /// <summary>
        /// Used when diagnostics cannot start. It reports an InvalidState error for the job through
        /// the sender and includes how long the stopwatch has been running.
        /// </summary>
        internal static void sendMessagesFromRunDiags(FSharpFunc<IJsonDocument, Unit> torritixSender,
            Guid jobId, Stopwatch sw)
        {
            // Ceiling rounds partial seconds up, so 2.1 seconds is reported as 3 and exactly 0
            // stays 0.
            var diagDuration = (int) Math.Ceiling(sw.Elapsed.TotalSeconds);
            var errDetails = MessageErrorDetails.FullErrorDetails.NewErrorDesc(
                MessageErrorDetails.ErrorNumber.InvalidState, "No system information is present, cannot run HardwareTest.", true);
            
            // The response is built and passed to the sender in one step, and nothing is returned
            // to the caller.
            torritixSender.Invoke(buildHardwareTest_Error_Response(jobId, diagDuration, errDetails));
        }
    }
}
