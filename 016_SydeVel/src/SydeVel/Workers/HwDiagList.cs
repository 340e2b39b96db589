/*
 * Builds the JSON replies for a job that lists the diagnostics available on the machine, and sets
 * up the asynchronous worker that produces them. createHwDiagListAsync creates a job id and wraps
 * HwDiagListWorker in a delayed async computation. It packs that computation into a ZENRILINJob
 * and returns a function that registers the job once it is given a job processor agent. When the
 * worker runs, it checks phobos for system information. If present, GetDiagsInfoStatusWork gathers
 * script specs and categories, times the work, and sends the success reply through torritixSender;
 * if not, only the missing-system-information message is sent.
 */
namespace SydeVel.Workers {
    using FSharp.Data.Runtime;
    using FSharp.Data.Runtime.BaseTypes;
    using static Logger;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using static Helpers;
    using JobProcessor;

    /// <summary>
    /// This module contains functions relevant to the HwDiagList module which returns information
    /// about the diagnostics that are available on the machine
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class HwDiagList {
        /// <summary>
        /// Builds a JSON document representing a response to the GetDiagsInfoStatus HwDiagList command
        /// </summary>
        /// <param name="scripts">The array of scripts (with build script information) that should be included in the response</param>
        /// <param name="jobId">The JobId provied by DCC about this job</param>
        /// <param name="duration">The time the operation took</param>
        /// <param name="diagCategories">Diag Categories</param>
        /// <returns>A JSON document representing the GetDiagsInfoStatus response for HwDiagList</returns>
        [CompilationArgumentCounts(new int[] {1, 1, 1, 1})]
        public static IJsonDocument buildHwDiagList_GetDiagsInfoStatus_Response(IJsonDocument[] scripts, Guid jobId, int duration, IJsonDocument[] diagCategories) {
            // Envelope metadata: SequenceNumber 0, placeholder strings for Source, Target and
            // Version, and Guid.Empty as SessionSignature. AckRequired is Some(true) here, while
            // the error reply leaves it as None.
            IJsonDocument metaData =
                JsonRuntime.CreateRecord(new Tuple<string, object>[] {
                    new Tuple<string, object>("SequenceNumber", 0),
                    new Tuple<string, object>("Source", "PLACEHOLDER"),
                    new Tuple<string, object>("Target", "PLACEHOLDER"),
                    new Tuple<string, object>("Version", "PLACEHOLDER"),
                    new Tuple<string, object>("MessageType", "New"),
                    new Tuple<string, object>("AckRequired", FSharpOption<bool>.Some(true)),
                    new Tuple<string, object>("SessionSignature", Guid.Empty)
                }, "");
            // Every field of the outgoing message takes its default except JobId, Duration,
            // Scripts and DiagCategories. diagCategories is passed as the bare array, while jobId,
            // duration and scripts are wrapped in FSharpOption.Some.
            IJsonDocument messageDetails =
                MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(
                    new MessageTypeHelpers.Validated.Outgoing.JsonMessage(
                        FSharpOption<Guid>.Some(jobId),
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.MessageID,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Command,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.CorrelationID,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Message,
                        FSharpOption<int>.Some(duration),
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Script,
                        FSharpOption<IJsonDocument[]>.Some(scripts),
                        diagCategories,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsCompleted,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsRunning,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsQueued,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FullResultsLocation,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FilteredResultsLocation,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Devices,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Notifications,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.StepInformation,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestLog,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemScans,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemEvents,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemChanges,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.NotificationId,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Result,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DateTime,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.JobStatus,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Extension4,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs
                    )
                );
            // Progress is reported as 100 out of 100, because this reply is only built after all
            // the gathering work has finished.
            IJsonDocument progress =
                JsonRuntime.CreateRecord(new Tuple<string, object>[] {
                    new Tuple<string, object>("MaxValue", 100),
                    new Tuple<string, object>("CurrValue", 100)
                }, "");
            // A null FSharpOption is the F# None value, so the success header carries no error
            // details.
            FSharpOption<IJsonDocument> error = null;
            FSharpOption<bool> status = FSharpOption<bool>.Some(true);
            // The header fixes MessageID to HwDiagList and Command to GetDiagsInfoStatus. The
            // actual payload goes in its Message field, not in the top-level MessageDetails.
            IJsonDocument header =
                JsonRuntime.CreateRecord(new Tuple<string, object>[] {
                    new Tuple<string, object>("MessageID", "HwDiagList"), new Tuple<string, object>("Command", "GetDiagsInfoStatus"),
                    new Tuple<string, object>("ErrorDetails", error), new Tuple<string, object>("Status", status),
                    new Tuple<string, object>("Progress", FSharpOption<IJsonDocument>.Some(progress)),
                    new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(messageDetails))
                }, "");
            // The top-level MessageDetails is always an empty array in this reply; the script and
            // category data travel inside the header's Message.
            IJsonDocument[] messageDetailsArray = new IJsonDocument[0];
            // The reply has three parts: MetaData, MessageHeader and MessageDetails, in the same
            // shape as the error reply below, so a receiver can parse both the same way.
            return
                JsonRuntime.CreateRecord(new Tuple<string, object>[] {
                    new Tuple<string, object>("MetaData", metaData),
                    new Tuple<string, object>("MessageHeader", header),
                    new Tuple<string, object>("MessageDetails", messageDetailsArray)
                }, "");
        }

        /// <summary>
        /// Builds a JSON document representing an error response from HwDiagList
        /// </summary>
        /// <param name="jobId">The JobId provied by DCC about this job</param>
        /// <param name="errorDetails">The full error details</param>
        /// <returns>A JSON document representing an HwDiagList error response</returns>
        [CompilationArgumentCounts(new int[] {1, 1})]
        public static IJsonDocument buildHwDiagList_Error_Response(Guid jobId, MessageErrorDetails.FullErrorDetails errorDetails) {
            // Only logged at trace level, so this call is visible only when trace logging is
            // enabled.
            Log.Trace("buildHwDiagList_Error_Response");
            // Unlike the success reply, AckRequired is None here, so the error reply does not ask
            // for an acknowledgement.
            FSharpOption<bool> ackRequired = null;
            IJsonDocument metaData =
                JsonRuntime.CreateRecord(new Tuple<string, object>[] {
                    new Tuple<string, object>("SequenceNumber", 0),
                    new Tuple<string, object>("Source", "PLACEHOLDER"),
                    new Tuple<string, object>("Target", "PLACEHOLDER"),
                    new Tuple<string, object>("Version", "PLACEHOLDER"),
                    new Tuple<string, object>("MessageType", "New"),
                    new Tuple<string, object>("AckRequired", ackRequired),
                    new Tuple<string, object>("SessionSignature", Guid.Empty)
                }, "");
            // Only JobId is set in this message. Duration, Scripts and DiagCategories keep their
            // defaults, because an error reply has no gathered data to report.
            IJsonDocument messageDetails =
                MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(
                    new MessageTypeHelpers.Validated.Outgoing.JsonMessage(
                        FSharpOption<Guid>.Some(jobId),
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.MessageID,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Command,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.CorrelationID,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Message,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Duration,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Script,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Scripts,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DiagCategories,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsCompleted,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsRunning,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsQueued,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FullResultsLocation,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FilteredResultsLocation,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Devices,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Notifications,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.StepInformation,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestLog,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemScans,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemEvents,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemChanges,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.NotificationId,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Result,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DateTime,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.JobStatus,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Extension4,
                        MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs
                    )
                );
            // The error object comes entirely from MessageErrorDetails.buildJSONError, so the
            // content of the error section is decided by the caller's FullErrorDetails.
            IJsonDocument error = MessageErrorDetails.buildJSONError(errorDetails);
            // Status and Progress are both None in the error reply, in contrast to Some(true) and
            // the 100/100 progress record in the success reply.
            FSharpOption<bool> status = null;
            FSharpOption<IJsonDocument> progress = null;
            // The error header keeps the same MessageID and Command as the success reply. The two
            // replies differ in ErrorDetails, Status and Progress, not in the command name.
            IJsonDocument header =
                JsonRuntime.CreateRecord(new Tuple<string, object>[] {
                    new Tuple<string, object>("MessageID", "HwDiagList"), new Tuple<string, object>("Command", "GetDiagsInfoStatus"),
                    new Tuple<string, object>("ErrorDetails", FSharpOption<IJsonDocument>.Some(error)),
                    new Tuple<string, object>("Status", status),
                    new Tuple<string, object>("Progress", progress),
                    new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(messageDetails))
                }, "");
            // As in the success reply, the top-level MessageDetails is left as an empty array.
            IJsonDocument[] messageDetailsArray = new IJsonDocument[0];
            return
                JsonRuntime.CreateRecord(new Tuple<string, object>[] {
                    new Tuple<string, object>("MetaData", metaData),
                    new Tuple<string, object>("MessageHeader", header),
                    new Tuple<string, object>("MessageDetails", messageDetailsArray)
                }, "");
        }

        /// <summary>
        /// Delay means nothing runs when this is called. GetDiagsInfoStatusWork.Invoke runs each
        /// time the returned async is started, so starting it twice would gather the data and send
        /// the reply twice.
        /// </summary>
        internal static FSharpAsync<Unit> getDiagsInfoStatusAsync(FSharpFunc<IJsonDocument, Unit> torritixSender, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, PhobosInterface.IPhobos phobos, Guid jobId) {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new GetDiagsInfoStatusWork(torritixSender, telemetrySend, phobos, jobId));
        }

        /// <summary>
        /// Creates an HwDiagList async worker
        /// </summary>
        /// <param name="torritixSender">The function that should be used to send JSON responses to Torritix</param>
        /// <param name="isInternalJob">A flag that is used to indicate whether the newly created job is an internal job.</param>
        /// <param name="telemetrySend">The function that should be used to send telemetry</param>
        /// <param name="phobos">An instance of a class that has implemented the IPhobos interface</param>
        /// <returns>
        /// A function that, when called with a Job Processor agent, registers an instance of the new job with the Job Processor and returns
        /// a RegistrationResponse indicating whether the job has been registered.
        /// </returns>
        [CompilationArgumentCounts(new int[] {1, 1, 1, 1})]
        public static FSharpFunc<FSharpx.Control.AutoCancelAgent<JobProcessorInfo<object>>, RegistrationResponse> createHwDiagListAsync(FSharpFunc<IJsonDocument, Unit> torritixSender, bool isInternalJob, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, PhobosInterface.IPhobos phobos) {
            // Logged each time a new HwDiagList job is created, before any work starts.
            Log.Debug("createHwDiagListAsync");
            // A fresh Guid is made on every call. The same id goes into the job record and into
            // every reply the worker sends, so the two can be matched.
            Guid jobId = Guid.NewGuid();
            // The worker is only wrapped here, not run. The system-information check and all
            // gathering happen later, when the job processor starts the computation.
            var computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new HwDiagListWorker(torritixSender, telemetrySend, phobos, jobId));
            // This token source is handed to the job; nothing in this code cancels it.
            var cts = new System.Threading.CancellationTokenSource();
            // The job is built from the id, the token source, the internal-job flag,
            // JobType.HwDiagList and the delayed computation, with null as its second argument.
            var job = new ZENRILINJob(jobId, null, cts, isInternalJob, JobType.HwDiagList, computation);
            // Calling createHwDiagListAsync alone registers nothing. Registration happens only
            // when the returned JobRegistration is invoked with a job processor agent.
            return new JobRegistration(job);
        }

        /// <summary>
        /// Continuation bound after getDiagsInfoStatusAsync. It logs completion and returns an
        /// empty async, so the message appears only if the gathering step finished without
        /// throwing.
        /// </summary>
        [Serializable]
        internal sealed class LogJobCompleted : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerNonUserCode]
            internal LogJobCompleted() { }
            public override FSharpAsync<Unit> Invoke(Unit unit) {
                Log.Info("HwDiagList job completed");
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Final step that the worker appends with Combine. It yields unit so that both branches of
        /// the worker end the same way.
        /// </summary>
        [Serializable]
        internal sealed class ReturnUnit : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerNonUserCode]
            internal ReturnUnit() { }
            public override FSharpAsync<Unit> Invoke(Unit unit) {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<Unit>(null);
            }
        }

        /// <summary>
        /// Holds the sender, the telemetry function, the phobos instance and the job id captured by
        /// createHwDiagListAsync. Invoke runs once for each start of the job's computation.
        /// </summary>
        [Serializable]
        internal sealed class HwDiagListWorker : FSharpFunc<Unit, FSharpAsync<Unit>> {
            public FSharpFunc<IJsonDocument, Unit> torritixSender;
            public FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;
            public PhobosInterface.IPhobos phobos;
            public Guid jobId;
            [DebuggerNonUserCode]
            internal HwDiagListWorker(FSharpFunc<IJsonDocument, Unit> torritixSender, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, PhobosInterface.IPhobos phobos, Guid jobId) {
                this.torritixSender = torritixSender;
                this.telemetrySend = telemetrySend;
                this.phobos = phobos;
                this.jobId = jobId;
            }
            /// <summary>
            /// Picks which work to run from the current state of phobos, then returns that work
            /// combined with a final unit step.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unit) {
                FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                Log.Info("HwDiagList async worker started");
                FSharpAsync<Unit> work;
                // The check happens when the job runs, not when it is created. System information
                // that appears between creation and start is therefore seen.
                if (phobos.CheckSystemInformationPresent()) {
                    Log.Info("System information was present, starting HwDiagList work");
                    // Bind runs the gather-and-send step first and only then LogJobCompleted.
                    work = builder.Bind<Unit, Unit>(getDiagsInfoStatusAsync(torritixSender, telemetrySend, phobos, jobId), new LogJobCompleted());
                } else {
                    Log.Warn("Attempted to start HwDiagList without system information present");
                    // On this path the client receives only the missing-information message, sent
                    // for this jobId with null as the last argument. No GetDiagsInfoStatus reply
                    // is built.
                    sendSystemInformationMissing(torritixSender, jobId, null);
                    // Zero is an async that does nothing, so the Combine below still has a valid
                    // first part to run.
                    work = builder.Zero();
                }
                // Combine runs the chosen work and then the delayed ReturnUnit. The job's result
                // is unit whichever branch was taken.
                return builder.Combine<Unit>(work, builder.Delay<Unit>(new ReturnUnit()));
            }
        }

        /// <summary>
        /// Captures the same four values as HwDiagListWorker. Invoke performs the whole gather,
        /// transform and send sequence.
        /// </summary>
        [Serializable]
        internal sealed class GetDiagsInfoStatusWork : FSharpFunc<Unit, FSharpAsync<Unit>> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<IJsonDocument, Unit> torritixSender;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public PhobosInterface.IPhobos phobos;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Guid jobId;
            [DebuggerNonUserCode]
            internal GetDiagsInfoStatusWork(FSharpFunc<IJsonDocument, Unit> torritixSender, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, PhobosInterface.IPhobos phobos, Guid jobId) {
                this.torritixSender = torritixSender;
                this.telemetrySend = telemetrySend;
                this.phobos = phobos;
                this.jobId = jobId;
            }
            /// <summary>
            /// Every call here runs synchronously inside Invoke. By the time the returned async is
            /// produced, the reply has already been handed to torritixSender.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unit) {
                // The stopwatch covers building the providers, the phobos request, category
                // building and both transforms, but not the send itself.
                var timer = new Stopwatch();
                timer.Start();
                // Script providers are rebuilt on each run and receive telemetrySend so they can
                // report telemetry.
                FSharpList<PhobosInterface.ScriptProvider> scriptProviders = Scripts.Scripts.buildAllScriptProviders(telemetrySend);
                // This sequence is read twice below: once to build the per-script JSON and once by
                // TransformDiagCategories.
                IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>> scriptSpecs = phobos.RequestScriptSpecsFromScriptProviders(scriptProviders);
                Log.Info("Phobos ScriptSpec RPC completed");
                // The category list is built independently of the specs; TransformDiagCategories
                // combines the two with phobos.
                FSharpList<Scripts.Categories.DiagCategory> categories = Scripts.Categories.buildDiagCategories();
                // ScriptSpecToJson turns each (key, spec) pair into one JSON document, and OfSeq
                // collects them into an array in sequence order.
                IJsonDocument[] scripts = ArrayModule.OfSeq<IJsonDocument>(SeqModule.Map<Tuple<string, ScriptObserverRecords.ScriptSpec>, IJsonDocument>(new ScriptSpecToJson(), scriptSpecs));
                IJsonDocument[] diagCategories = SydeVel.JsonProtobufTransform.HwDiagList.TransformDiagCategories(scriptSpecs, categories, phobos);
                // Elapsed seconds are rounded up to a whole number. For example, 0.2 s gives 1,
                // 2.0 s gives 2 and 2.01 s gives 3, so any run that takes time reports at least 1.
                int duration = (int)Math.Ceiling(timer.Elapsed.TotalSeconds);
                // The reply is sent here, inside Invoke. A failure in any earlier step stops
                // execution before anything is sent.
                torritixSender.Invoke(buildHwDiagList_GetDiagsInfoStatus_Response(scripts, jobId, duration, diagCategories));
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<Unit>(null);
            }
        }

        /// <summary>
        /// The function that createHwDiagListAsync returns. It keeps the built job until a job
        /// processor agent is supplied.
        /// </summary>
        [Serializable]
        internal sealed class JobRegistration : FSharpFunc<FSharpx.Control.AutoCancelAgent<JobProcessorInfo<object>>, RegistrationResponse> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ZENRILINJob job;
            [DebuggerNonUserCode]
            internal JobRegistration(ZENRILINJob job) { this.job = job; }
            /// <summary>
            /// Registration is passed to Helpers.registerJob, and its RegistrationResponse is
            /// returned unchanged to the caller.
            /// </summary>
            public override RegistrationResponse Invoke(FSharpx.Control.AutoCancelAgent<JobProcessorInfo<object>> jobProcessor) {
                return Helpers.registerJob(job, jobProcessor);
            }
        }

        /// <summary>
        /// Adapter used in the map above. It splits each tuple into key and spec for
        /// TransformScriptSpecToJSON.
        /// </summary>
        [Serializable]
        internal sealed class ScriptSpecToJson : FSharpFunc<Tuple<string, ScriptObserverRecords.ScriptSpec>, IJsonDocument> {
            [DebuggerNonUserCode]
            internal ScriptSpecToJson() { }
            public override IJsonDocument Invoke(Tuple<string, ScriptObserverRecords.ScriptSpec> tupledArg) {
                string key = tupledArg.Item1;
                ScriptObserverRecords.ScriptSpec value = tupledArg.Item2;
                return SydeVel.JsonProtobufTransform.HwDiagList.TransformScriptSpecToJSON(key, value);
            }
        }

    }
}
