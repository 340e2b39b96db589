/*
 * Cancels a running job and reports the outcome as a JSON "CancelJob"/"Complete" message.
 * createCancelJobAsync wraps CancelJobWorker in a delayed async, so nothing is posted or sent
 * until the async is started. When it runs, the worker asks the job-processor agent to cancel the
 * job, waits for a yes/no reply, and picks one of three outcomes: timeout, refusal, or success.
 * Each outcome builds a message with buildCancelJobCompleteMessage and hands it to torritixSender.
 * Only success also pushes a telemetry event. The small nested function classes supply the agent
 * request and the async plumbing that finishes the computation with unit.
 */
namespace SydeVel.Workers
{
    using System;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    using PhobosTelemetry;

    [Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class CancelJob
    {
        /// <summary>
        /// Builds a three-part JSON record: MetaData, MessageHeader, and an empty MessageDetails
        /// array. The header carries the fixed MessageID "CancelJob" and Command "Complete". Its
        /// Status and ErrorDetails come from converting the given AckStatus, and its Message wraps
        /// a body where only the job id differs from the defaults. Each call creates new records,
        /// and the method sends nothing itself.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public static FSharp.Data.Runtime.BaseTypes.IJsonDocument buildCancelJobCompleteMessage(Helpers.AckStatus status, System.Guid jobId)
        {
            FSharp.Data.Runtime.BaseTypes.IJsonDocument metaData;
            // A null FSharpOption is F#'s None, so the metadata record built next receives None
            // for AckRequired; the same variable is assigned again below for the header's Status.
            FSharpOption<bool> ackStatus = null;
            Guid sessionSignature = Guid.Empty;
            metaData =
              (FSharp.Data.Runtime.BaseTypes.IJsonDocument)(object)
              FSharp.Data.Runtime.JsonRuntime.CreateRecord(new System.Tuple<string, object>[]
                                                                            {new System.Tuple<string, object>("SequenceNumber", 0),
                                                                           new System.Tuple<string, object>("Source", "PLACEHOLDER"),
                                                                           new System.Tuple<string, object>("Target", "PLACEHOLDER"),
                                                                           new System.Tuple<string, object>("Version", "PLACEHOLDER"),
                                                                           new System.Tuple<string, object>("MessageType", "New"),
                                                                           new System.Tuple<string, object>("AckRequired", ackStatus),
                                                                           new System.Tuple<string, object>("SessionSignature", sessionSignature)}, "");
            // Every field of the outgoing message body comes from DefaultJsonMessage except the
            // first, which is Some(jobId), so the body identifies which job the completion refers
            // to.
            FSharp.Data.Runtime.BaseTypes.IJsonDocument messageBody =
            MessageTypeHelpers.Validated.Outgoing.transformJsonMessage
            (new MessageTypeHelpers.Validated.Outgoing.JsonMessage(FSharpOption<Guid>.Some(jobId),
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
                                                                  MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs));
            // Splits the AckStatus into a pair: Item1 becomes the header's Status and Item2
            // becomes its ErrorDetails, both as F# options.
            Tuple<FSharpOption<bool>, FSharpOption<FSharp.Data.Runtime.BaseTypes.IJsonDocument>> statusAndError =
            Helpers.getStatusErrorAck(status);
            ackStatus = statusAndError.Item1;
            FSharpOption<FSharp.Data.Runtime.BaseTypes.IJsonDocument> errorDetails = statusAndError.Item2;
            FSharp.Data.Runtime.BaseTypes.IJsonDocument header;
            // Progress stays None, and Message is Some(body), so the header always carries the
            // job-id body built above.
            FSharpOption<FSharp.Data.Runtime.BaseTypes.IJsonDocument> progress = null;
            FSharpOption<FSharp.Data.Runtime.BaseTypes.IJsonDocument> message = FSharpOption<FSharp.Data.Runtime.BaseTypes.IJsonDocument>.Some(messageBody);
            header =
                (FSharp.Data.Runtime.BaseTypes.IJsonDocument)(object)
                FSharp.Data.Runtime.JsonRuntime.CreateRecord(new System.Tuple<string, object>[]
                                                                            {new System.Tuple<string, object>("MessageID", "CancelJob"),
                                                                           new System.Tuple<string, object>("Command", "Complete"),
                                                                           new System.Tuple<string, object>("ErrorDetails", errorDetails),
                                                                           new System.Tuple<string, object>("Status", ackStatus),
                                                                           new System.Tuple<string, object>("Progress", progress),
                                                                           new System.Tuple<string, object>("Message", message)}, "");
            // An empty array makes MessageDetails serialize as an empty JSON array instead of
            // being left out.
            FSharp.Data.Runtime.BaseTypes.IJsonDocument[] details = new FSharp.Data.Runtime.BaseTypes.IJsonDocument[] { };
            // The envelope nests the two records built above under MetaData and MessageHeader; the
            // casts through object only change the static type to IJsonDocument.
            return
              (FSharp.Data.Runtime.BaseTypes.IJsonDocument)(object)
              FSharp.Data.Runtime.JsonRuntime.CreateRecord(new System.Tuple<string, object>[]
                                                                                 {new System.Tuple<string, object>("MetaData", metaData),
                                                                                new System.Tuple<string, object>("MessageHeader", header),
                                                                                new System.Tuple<string, object>("MessageDetails", details)}, "");
        }

        /// <summary>
        /// Returns a cold async: the log line below runs when this is called, but the agent request
        /// and the send happen only when the returned async is started, and again on each start.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1, 1 })]
        public static FSharpAsync<Unit> createCancelJobAsync(FSharpFunc<FSharp.Data.Runtime.BaseTypes.IJsonDocument, Unit> torritixSender, Guid jobId, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, FSharpx.Control.AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor)
        {
            Logger.Log.Debug("createCancelJobAsync");
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Delay keeps the worker's Invoke from running until the async is executed.
            return builder.Delay<Unit>(
                      new CancelJobWorker(torritixSender, jobId, telemetrySend, jobProcessor)
                      );
        }

        /// <summary>
        /// The message factory passed to TryPostAndReply: the agent supplies a new reply channel,
        /// and Invoke pairs it with the captured job id to form the CancelJob request that the job
        /// processor answers with true or false.
        /// </summary>
        [Serializable]
        internal sealed class CancelJobRequest : FSharpFunc<FSharpAsyncReplyChannel<bool>, JobProcessor.JobProcessorInfo<object>>
        {
            public Guid jobId;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CancelJobRequest(Guid @jobId)
            {
                this.jobId = @jobId;
            }
            public override JobProcessor.JobProcessorInfo<object> Invoke(FSharpAsyncReplyChannel<bool> replyChannel)
            {
                return JobProcessor.JobProcessorInfo<object>.NewCancelJob(jobId, replyChannel);
            }
        }

        /// <summary>
        /// The innermost async step: it immediately completes the activation with unit through
        /// OnSuccess, without doing any other work.
        /// </summary>
        [Serializable]
        internal sealed class ReturnUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnUnit() { }
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return ctxt.OnSuccess((Unit)null);
            }
        }

        /// <summary>
        /// Wraps ReturnUnit in a new async each time it is invoked, giving a computation that only
        /// returns unit.
        /// </summary>
        [Serializable]
        internal sealed class DelayedReturnUnit : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DelayedReturnUnit() { }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                return AsyncPrimitives.MakeAsync<Unit>(new ReturnUnit());
            }
        }

        /// <summary>
        /// Continuation for BindComputations: it ignores the unit result of the first computation
        /// and returns the stored second computation unchanged.
        /// </summary>
        [Serializable]
        internal sealed class ContinueWith : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation2;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ContinueWith(FSharpAsync<Unit> computation2) { this.computation2 = computation2; }
            public override FSharpAsync<Unit> Invoke(Unit unitVar0)
            {
                return computation2;
            }
        }

        /// <summary>
        /// Runs computation1 in the given activation, then passes its unit result to part2 and
        /// continues with the async that part2 returns, so the two computations run in sequence.
        /// </summary>
        [Serializable]
        internal sealed class BindComputations : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BindComputations(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2) { this.computation1 = computation1; this.part2 = part2; }
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
            }
        }

        /// <summary>
        /// Holds the four arguments of createCancelJobAsync and runs the cancellation when the
        /// delayed async is started. The outgoing message is sent during Invoke itself, before the
        /// returned async completes.
        /// </summary>
        [Serializable]
        internal sealed class CancelJobWorker : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public FSharpFunc<FSharp.Data.Runtime.BaseTypes.IJsonDocument, Unit> torritixSender;
            public Guid jobId;
            public FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;
            public FSharpx.Control.AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CancelJobWorker(FSharpFunc<FSharp.Data.Runtime.BaseTypes.IJsonDocument, Unit> torritixSender, Guid jobId, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, FSharpx.Control.AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor)
            {
                this.torritixSender = torritixSender;
                this.jobId = jobId;
                this.telemetrySend = telemetrySend;
                this.jobProcessor = jobProcessor;
            }
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                Logger.Log.Info("CancelJob async worker started");
                // Blocks the calling thread for up to 30000 ms (30 seconds) waiting for the
                // agent's reply; the result is None if no reply arrives in time, otherwise Some
                // with the agent's boolean answer.
                FSharpOption<bool> reply =
                  jobProcessor.TryPostAndReply<bool>(new CancelJobRequest(jobId), FSharpOption<int>.Some(30000));
                FSharpAsync<Unit> result;
                MessageErrorDetails.FullErrorDetails errorDetails;
                // A None reply means the agent did not answer within 30 seconds.
                if (reply == null)
                {
                    // The error text renders the job id with %A, and the description is built with
                    // the JobError number and false as its last argument.
                    errorDetails =
                      MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.JobError,
                                                                        PrintfModule
                                                                        .PrintFormatToStringThen<FSharpFunc<Guid, string>>
                                                                        (new PrintfFormat<FSharpFunc<Guid, string>, Unit, string, string, Guid>
                                                                           ("Timed out attempting to cancel job: '%A'"))
                                                                        .Invoke(jobId), false);
                    // Reports the timeout as a Bad acknowledgement for this job; no telemetry is
                    // pushed on this path.
                    torritixSender.Invoke(buildCancelJobCompleteMessage(Helpers.AckStatus.NewBad(errorDetails), jobId));
                    result = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                {
                    FSharpOption<bool> replyValue = reply;
                    bool cancelled = replyValue.Value;
                    // The agent answered but reported false, so the job is treated as not
                    // cancelled.
                    if (!cancelled)
                    {
                        errorDetails =
                          MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.JobError,
                                                                            PrintfModule
                                                                            .PrintFormatToStringThen<FSharpFunc<Guid, string>>
                                                                            (new PrintfFormat<FSharpFunc<Guid, string>, Unit, string, string, Guid>
                                                                               ("Error canceling job: '%A'"))
                                                                            .Invoke(jobId), false);
                        // Same shape as the timeout case, differing only in the error text, so the
                        // receiver can tell a refusal from a timeout by the message alone.
                        torritixSender.Invoke(buildCancelJobCompleteMessage(Helpers.AckStatus.NewBad(errorDetails), jobId));
                        result = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else
                    {
                        // Success path: it logs, pushes telemetry, then sends a Good
                        // acknowledgement, in that order.
                        Logger.Log.Info("Worker for JobID '{0}' was cancelled", jobId);
                        // The client event is named "cancel_job", has None as its second item, and
                        // carries the job id's string form as its third.
                        telemetrySend.Invoke(
                           TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new System.Tuple<string, FSharpOption<string>, FSharpOption<string>>("cancel_job", null, FSharpOption<string>.Some(jobId.ToString())))
                           );
                        // Good carries no error details, so the header's ErrorDetails is whatever
                        // getStatusErrorAck yields for a Good status.
                        torritixSender.Invoke(buildCancelJobCompleteMessage(Helpers.AckStatus.Good, jobId));
                        result = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                }
                // All three branches leave result as the builder's Zero, because their work is
                // already done by this point. Binding it to a delayed unit return makes the async
                // finish with unit after those side effects.
                FSharpAsync<Unit> computation1 = result;
                FSharpAsync<Unit> computation2 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new DelayedReturnUnit());
                FSharpFunc<Unit, FSharpAsync<Unit>> part2 = new ContinueWith(computation2);
                return AsyncPrimitives.MakeAsync<Unit>(new BindComputations(computation1, part2));
            }
        }
    }
}
