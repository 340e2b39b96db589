/*
 * Turns each validated request of one message kind into its work and its reply. Every handler
 * reads the request's sequence number, checks that the command fits the kind, and reads its
 * arguments from the header's Message object. A job-starting request goes through a registration
 * function applied to the job processor agent, then through startRegistered, which posts the
 * start, and then answer, which sends the kind's ack and picks the connection's next step. Errors
 * travel as the second case of an F# choice, so a parse failure skips registration. Init and
 * SAASettings send no ack, and Terminate, PcDrSettings, CancelJob and JobStatus build their acks
 * without answer.
 */
using System;
using System.Linq;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using SydeVel.Workers;
using CallbackReturn = TorritixChannel.CallbackReturn;
using FullErrorDetails = SydeVel.MessageErrorDetails.FullErrorDetails;
using ErrorNumber = SydeVel.MessageErrorDetails.ErrorNumber;
using JobProcessorAgent = FSharpx.Control.AutoCancelAgent<JobProcessor.JobProcessorInfo<object>>;
using TelemetrySend = Microsoft.FSharp.Core.FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Microsoft.FSharp.Core.Unit>;
using Incoming = SydeVel.MessageTypeHelpers.Validated.Incoming;
using RegistrationResponse = SydeVel.Workers.Helpers.RegistrationResponse;
using JobResult = Microsoft.FSharp.Core.FSharpChoice<SydeVel.MessageBuilder.JobResponse, SydeVel.MessageErrorDetails.FullErrorDetails>;

namespace SydeVel
{
    /// <summary>
    /// The handlers of the message kinds the router dispatches (MessageHandler.MessageRouter): each
    /// reads the command and its arguments, registers and starts the job that does the work, and
    /// answers with the kind's ack (status, error details and the job id).
    /// </summary>
    public static partial class MessageBuilder
    {
        /// <summary>What a request led to: nothing to answer (an ack), a started job, a job waiting for another, or a refused job.</summary>
        [Serializable]
        public abstract class JobResponse
        {
            internal JobResponse(int tag) { Tag = tag; }
            /// <summary>0 Ack, 1 JobSuccess, 2 JobDelay, 3 JobError.</summary>
            public int Tag { get; }
            /// <summary>
            /// Ack is a single shared instance. answer sends nothing for it and returns Success.
            /// </summary>
            public static JobResponse Ack { get; } = new AckCase();
            public static JobResponse NewJobSuccess(Guid item) => new JobSuccess(item);
            /// <summary>
            /// answer acks a delay with the second id, the waiting job's, so the client follows the
            /// job it asked for.
            /// </summary>
            public static JobResponse NewJobDelay(Guid item1, Guid item2) => new JobDelay(item1, item2);
            public static JobResponse NewJobError(string item) => new JobError(item);

            internal sealed class AckCase : JobResponse { internal AckCase() : base(0) { } }
            public sealed class JobSuccess : JobResponse { internal JobSuccess(Guid item) : base(1) { Item = item; } public Guid Item { get; } }
            /// <summary>The blocking job's id and the waiting job's id.</summary>
            public sealed class JobDelay : JobResponse { internal JobDelay(Guid item1, Guid item2) : base(2) { Item1 = item1; Item2 = item2; } public Guid Item1 { get; } public Guid Item2 { get; } }
            public sealed class JobError : JobResponse { internal JobError(string item) : base(3) { Item = item; } public string Item { get; } }
        }

        internal sealed partial class ErrorMessageFactory
        {
            /// <summary>
            /// The returned function turns a string into the message text for this error number,
            /// wrapping what InnerFunction gives for the number as a MessageTemplate.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(ErrorNumber errorNumber) => new MessageTemplate(InnerFunction.Invoke(errorNumber));
        }

        /// <summary>Time a finished session leaves the enumeration data in the engine before it is cached and flushed.</summary>
        public const int terminationCacheDelaySeconds = 60;

        /// <summary>
        /// Reads MetaData.SequenceNumber through GetNonOptionalValue, so the value is required.
        /// Handlers read it before the command check, so even an error ack echoes the request's
        /// number.
        /// </summary>
        private static int sequenceNumberOf(IJsonDocument root)
        {
            var property = JsonRuntime.TryGetPropertyUnpackedWithPath(JsonRuntime.GetPropertyPacked(root, "MetaData"), "SequenceNumber");
            return JsonRuntime.GetNonOptionalValue(property.Path, JsonRuntime.ConvertInteger("", property.JsonOpt), property.JsonOpt);
        }

        /// <summary>
        /// MessageHeader is read as a required property, while its Message object is read as
        /// optional.
        /// </summary>
        private static IJsonDocument headerOf(IJsonDocument root) => JsonRuntime.GetPropertyPacked(root, "MessageHeader");

        /// <summary>The header's Message object, None when absent.</summary>
        private static FSharpOption<IJsonDocument> messageOf(IJsonDocument root) => JsonRuntime.TryGetPropertyPacked(headerOf(root), "Message");

        /// <summary>
        /// The result is None when the message itself is absent; otherwise ConvertString decides it
        /// from the named property.
        /// </summary>
        private static FSharpOption<string> stringIn(FSharpOption<IJsonDocument> message, string name) =>
            message == null ? null : JsonRuntime.ConvertString("", JsonRuntime.TryGetPropertyUnpacked(message.Value, name));

        /// <summary>
        /// Builds the error case of a job result from an error number and its text.
        /// </summary>
        private static JobResult fail(ErrorNumber number, string text) => JobResult.NewChoice2Of2(FullErrorDetails.NewErrorDesc(number, text, false));

        /// <summary>
        /// Builds the text from the command's string form and the kind's name, and uses the
        /// InvalidCommand number.
        /// </summary>
        private static FullErrorDetails unexpectedCommand(MessageTypeHelpers.MessageCommand command, string messageId) =>
            FullErrorDetails.NewErrorDesc(ErrorNumber.InvalidCommand, "Unexpected command '" + command + "' for " + messageId, false);

        /// <summary>A registration turned into the request's outcome; a registered job is started.</summary>
        internal static JobResponse startRegistered(RegistrationResponse response, JobProcessorAgent jobProcessor)
        {
            // Only a plain success starts the job here. A delayed registration is answered with
            // its two ids but not posted, and any other response is read as a registration error
            // whose second item is the reason text.
            switch (response)
            {
                case RegistrationResponse.RegistrationSuccess success:
                    jobProcessor.Post(JobProcessor.JobProcessorInfo<object>.NewStartJob(success.Item));
                    return JobResponse.NewJobSuccess(success.Item);
                case RegistrationResponse.RegistrationSuccessDelayed delayed:
                    return JobResponse.NewJobDelay(delayed.Item.Item1, delayed.Item.Item2);
                default:
                    return JobResponse.NewJobError(((RegistrationResponse.RegistrationError)response).Item.Item2);
            }
        }

        /// <summary>
        /// Sends the ack built from the outcome (when it calls for one) and returns what the
        /// connection does next: a refused or invalid request is a Failure.
        /// </summary>
        private static CallbackReturn answer(FSharpFunc<IJsonDocument, Unit> torritixSender, JobResult result, Func<FSharpOption<Guid>, Helpers.AckStatus, IJsonDocument> buildAck)
        {
            // An invalid request, such as an unexpected command, is logged and acked Bad with
            // those error details and no job id.
            if (result is JobResult.Choice2Of2 error)
            {
                Logger.Log.Warn(buildErrorDetails(error.Item));
                torritixSender.Invoke(buildAck(null, Helpers.AckStatus.NewBad(error.Item)));
                return CallbackReturn.Failure;
            }
            // A success or a delay is acked Good with the id the client should follow. For a delay
            // that is the waiting job (Item2), not the job it waits on.
            switch (((JobResult.Choice1Of2)result).Item)
            {
                case JobResponse.JobSuccess success:
                    torritixSender.Invoke(buildAck(FSharpOption<Guid>.Some(success.Item), Helpers.AckStatus.Good));
                    return CallbackReturn.Success;
                case JobResponse.JobDelay delay:
                    Logger.Log.Info("Job {0} starts when job {1} ends", delay.Item2, delay.Item1);
                    torritixSender.Invoke(buildAck(FSharpOption<Guid>.Some(delay.Item2), Helpers.AckStatus.Good));
                    return CallbackReturn.Success;
                // A refused registration is reported under ErrorNumber.JobError with the
                // registry's reason text, again with no job id.
                case JobResponse.JobError jobError:
                    Logger.Log.Warn("Job refused: {0}", jobError.Item);
                    torritixSender.Invoke(buildAck(null, Helpers.AckStatus.NewBad(FullErrorDetails.NewErrorDesc(ErrorNumber.JobError, jobError.Item, false))));
                    return CallbackReturn.Failure;
                // Ack and any other outcome send nothing here and count as Success.
                default:
                    return CallbackReturn.Success;
            }
        }

        /// <summary>Init (an ack of the client carrying its settings): the settings are kept, stored and applied, and tracked.</summary>
        public static CallbackReturn handleInit(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, MessageTypeHelpers.MessageCommand messageCommand,
            IJsonDocument root, TelemetrySend telemetrySend, AutoCancelAgent<MessageInitSettings.InitSettingsData> jobInitSettings)
        {
            FSharpOption<IJsonDocument> message = messageOf(root);
            // Without a Message object the settings cannot be read, so the request fails without
            // any ack.
            if (message == null)
            {
                Logger.Log.Warn("Init received without settings");
                return CallbackReturn.Failure;
            }
            var settings = MessageInitSettings.parseSettings(message.Value);
            Logger.Log.Info("Init settings received");
            // Post does not wait for the agent, so the settings may not be applied yet when
            // telemetry is tracked and Success is returned.
            jobInitSettings.Post(MessageInitSettings.InitSettingsData.NewSetSettings(settings, phobos));
            trackInitAckSettingsTelemetry(settings, telemetrySend);
            return CallbackReturn.Success;
        }

        /// <summary>Terminate Session: acked, the cache countdown of the enumeration data starts, and the connection ends.</summary>
        public static CallbackReturn handleTerminate(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, MessageTypeHelpers.MessageCommand messageCommand,
            IJsonDocument root, AutoCancelAgent<Termination.PhobosCacheEnumeration> terminationTTL, TelemetrySend telemetrySend)
        {
            // This is read before the command check so that the error response also carries the
            // request's sequence number.
            int sequenceNumber = sequenceNumberOf(root);
            // Only the Session command terminates. Any other command gets an error response and
            // Failure.
            if (!messageCommand.Equals(MessageTypeHelpers.MessageCommand.Session))
            {
                torritixSender.Invoke(buildErrorResponseMessage("Terminate", messageCommand.ToString(), Helpers.AckStatus.NewBad(unexpectedCommand(messageCommand, "Terminate")), sequenceNumber));
                return CallbackReturn.Failure;
            }
            Logger.Log.Info("Session terminate received: {0}", stringIn(messageOf(root), "Reason")?.Value ?? "");
            telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushClientEvent(Tuple.Create("terminate_session", (FSharpOption<string>)null, (FSharpOption<string>)null)));
            // The ack goes out before the countdown is posted. The engine then keeps its
            // enumeration data for terminationCacheDelaySeconds before caching and flushing it,
            // and Terminate tells the caller to end the connection.
            torritixSender.Invoke(buildTerminateAckMessage(sequenceNumber));
            terminationTTL.Post(Termination.PhobosCacheEnumeration.NewStartCountdown(terminationCacheDelaySeconds, phobos));
            return CallbackReturn.Terminate;
        }

        /// <summary>PcDrSettings Get (acked) and Set (the settings are stored in the engine's app-state and applied to it).</summary>
        public static CallbackReturn handleMelvaToSettings(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, MessageTypeHelpers.MessageCommand messageCommand,
            IJsonDocument root, TelemetrySend telemetrySend, JobProcessorAgent jobProcessor)
        {
            int sequenceNumber = sequenceNumberOf(root);
            // Get and Set map to their settings operations. Every other command leaves the
            // operation as None and is refused below.
            FSharpOption<Incoming.PcDrSettings.PcDrSettingsOperation> operation =
                messageCommand.Equals(MessageTypeHelpers.MessageCommand.Get) ? FSharpOption<Incoming.PcDrSettings.PcDrSettingsOperation>.Some(Incoming.PcDrSettings.PcDrSettingsOperation.Get)
                : messageCommand.Equals(MessageTypeHelpers.MessageCommand.Set) ? FSharpOption<Incoming.PcDrSettings.PcDrSettingsOperation>.Some(Incoming.PcDrSettings.PcDrSettingsOperation.Set)
                : null;
            JobResult result;
            if (operation == null)
            {
                result = JobResult.NewChoice2Of2(unexpectedCommand(messageCommand, "PcDrSettings"));
            }
            else if (operation.Value.IsSet)
            {
                // Set needs the Message object that carries the settings. parseSettings and
                // storeAndApply run inline, so the ack is sent only after the settings have been
                // stored and applied.
                FSharpOption<IJsonDocument> message = messageOf(root);
                if (message == null)
                {
                    result = fail(ErrorNumber.InvalidArguments, "Message object was unexpectedly empty");
                }
                else
                {
                    MessageInitSettings.storeAndApply(MessageInitSettings.parseSettings(message.Value), phobos);
                    result = JobResult.NewChoice1Of2(JobResponse.Ack);
                }
            }
            else
            {
                // Get changes nothing and is answered with a Good ack.
                result = JobResult.NewChoice1Of2(JobResponse.Ack);
            }
            if (result is JobResult.Choice2Of2 error)
            {
                // The error ack carries no operation. The Good ack below echoes Get or Set.
                torritixSender.Invoke(buildPcDrSettingsAckMessage(null, null, Helpers.AckStatus.NewBad(error.Item), sequenceNumber));
                return CallbackReturn.Failure;
            }
            torritixSender.Invoke(buildPcDrSettingsAckMessage(operation, null, Helpers.AckStatus.Good, sequenceNumber));
            return CallbackReturn.Success;
        }

        /// <summary>HwDeviceList GetSysInfo: an enumeration job of the requested type (Type, Complete when absent).</summary>
        public static CallbackReturn handleHwDeviceList(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, MessageTypeHelpers.MessageCommand messageCommand,
            IJsonDocument root, TelemetrySend telemetrySend, JobProcessorAgent jobProcessor, AutoCancelAgent<MessageInitSettings.InitSettingsData> jobInitSettings,
            AutoCancelAgent<LifetimeState.TTLAction> enumTTL)
        {
            int sequenceNumber = sequenceNumberOf(root);
            // This stays None unless the arguments are valid, so an error ack echoes no command.
            FSharpOption<Incoming.HwDeviceList.HwDeviceCommand> command = null;
            JobResult result;
            if (!messageCommand.Equals(MessageTypeHelpers.MessageCommand.GetSysInfo))
            {
                result = JobResult.NewChoice2Of2(unexpectedCommand(messageCommand, "HwDeviceList"));
            }
            else
            {
                FSharpOption<IJsonDocument> message = messageOf(root);
                // Type defaults to Complete when it is absent. Parsing is case-sensitive, and
                // IsDefined rejects numeric text that parses to a value the enum does not name.
                // For example, 'complete' fails on case, and '99' fails IsDefined when no member
                // has that value.
                string typeText = stringIn(message, "Type")?.Value ?? nameof(PhobosInterface.PhobosEnumerationType.Complete);
                if (!Enum.TryParse(typeText, false, out PhobosInterface.PhobosEnumerationType enumType) || !Enum.IsDefined(typeof(PhobosInterface.PhobosEnumerationType), enumType))
                {
                    result = fail(ErrorNumber.InvalidArguments, "Type was not an enumeration type: '" + typeText + "'");
                }
                else
                {
                    // SessionContext is optional and is passed on as None when absent.
                    FSharpOption<string> sessionContext = stringIn(message, "SessionContext");
                    command = FSharpOption<Incoming.HwDeviceList.HwDeviceCommand>.Some(Incoming.HwDeviceList.HwDeviceCommand.NewGetSysInfo(enumType, sessionContext));
                    // createHwDeviceListAsync returns a registration function. Applying it to the
                    // job processor registers the job, and startRegistered then starts it or
                    // reports the delay or refusal.
                    result = JobResult.NewChoice1Of2(startRegistered(HwDeviceList.createHwDeviceListAsync(torritixSender, phobos, false, enumType, sessionContext, telemetrySend, enumTTL).Invoke(jobProcessor), jobProcessor));
                }
            }
            // The ack builder closes over the command and the sequence number, so answer supplies
            // only the job id and the status.
            return answer(torritixSender, result, (jobId, status) => buildHwDeviceListAckMessage(command, jobId, status, sequenceNumber));
        }

        /// <summary>HwDiagList GetDiagsInfo: a job listing the diagnostics (scripts and categories).</summary>
        public static CallbackReturn handleHwDiagList(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, MessageTypeHelpers.MessageType messageType,
            MessageTypeHelpers.MessageCommand messageCommand, IJsonDocument root, TelemetrySend telemetrySend, JobProcessorAgent jobProcessor)
        {
            int sequenceNumber = sequenceNumberOf(root);
            // Only GetDiagsInfo is accepted, and the diagnostics job takes no arguments from the
            // message.
            JobResult result = messageCommand.Equals(MessageTypeHelpers.MessageCommand.GetDiagsInfo)
                ? JobResult.NewChoice1Of2(startRegistered(HwDiagList.createHwDiagListAsync(torritixSender, false, telemetrySend, phobos).Invoke(jobProcessor), jobProcessor))
                : JobResult.NewChoice2Of2(unexpectedCommand(messageCommand, "HwDiagList"));
            return answer(torritixSender, result, (jobId, status) => buildHwDiagListAckMessage(jobId, status, sequenceNumber));
        }

        /// <summary>
        /// The diagnostics to run from a RunDiags message: a script (Script, its key), a script limited
        /// to a device (Script and DeviceID) or the scripts of a device (DeviceID); ParentPID optional.
        /// </summary>
        internal static FSharpChoice<Incoming.HardwareTest.RunDiags, FullErrorDetails> parseRunDiags(FSharpOption<IJsonDocument> message, TelemetrySend telemetrySend)
        {
            // Each argument is optional. A null message gives None for all three, which ends in
            // the InvalidArguments error at the end.
            FSharpOption<string> scriptKey = stringIn(message, "Script");
            FSharpOption<string> deviceId = stringIn(message, "DeviceID");
            FSharpOption<int> parentPid = message == null ? null : JsonRuntime.ConvertInteger("", JsonRuntime.TryGetPropertyUnpacked(message.Value, "ParentPID"));
            FSharpOption<string> scriptXml = null;
            // A Script key is resolved to its XML first, which rebuilds the providers from the
            // catalog file. An unknown key fails with ScriptLoadError even when a DeviceID is also
            // present.
            if (scriptKey != null)
            {
                scriptXml = Scripts.Scripts.scriptXmlOfKey(scriptKey.Value, telemetrySend);
                if (scriptXml == null)
                {
                    return FSharpChoice<Incoming.HardwareTest.RunDiags, FullErrorDetails>.NewChoice2Of2(FullErrorDetails.NewErrorDesc(ErrorNumber.ScriptLoadError, "Unknown script '" + scriptKey.Value + "'", false));
                }
            }
            // The order of precedence is Script with DeviceID, then Script alone, then DeviceID
            // alone. For example, Script 'k' plus DeviceID 'd' gives ScriptLimitedDevice(the XML
            // of k, d, ParentPID).
            if (scriptXml != null && deviceId != null)
            {
                return FSharpChoice<Incoming.HardwareTest.RunDiags, FullErrorDetails>.NewChoice1Of2(Incoming.HardwareTest.RunDiags.NewScriptLimitedDevice(scriptXml.Value, deviceId.Value, parentPid));
            }
            if (scriptXml != null)
            {
                return FSharpChoice<Incoming.HardwareTest.RunDiags, FullErrorDetails>.NewChoice1Of2(Incoming.HardwareTest.RunDiags.NewScript(scriptXml.Value, parentPid));
            }
            if (deviceId != null)
            {
                return FSharpChoice<Incoming.HardwareTest.RunDiags, FullErrorDetails>.NewChoice1Of2(Incoming.HardwareTest.RunDiags.NewDeviceId(deviceId.Value, parentPid));
            }
            // Neither a known Script nor a DeviceID was given, so nothing can run.
            return FSharpChoice<Incoming.HardwareTest.RunDiags, FullErrorDetails>.NewChoice2Of2(FullErrorDetails.NewErrorDesc(ErrorNumber.InvalidArguments, "RunDiags needs a Script or a DeviceID", false));
        }

        /// <summary>HardwareTest RunDiags: a diagnostics job.</summary>
        public static CallbackReturn handleHardwareTest(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, MessageTypeHelpers.MessageCommand messageCommand,
            IJsonDocument root, TelemetrySend telemetrySend, JobProcessorAgent jobProcessor)
        {
            int sequenceNumber = sequenceNumberOf(root);
            JobResult result;
            if (!messageCommand.Equals(MessageTypeHelpers.MessageCommand.RunDiags))
            {
                result = JobResult.NewChoice2Of2(unexpectedCommand(messageCommand, "HardwareTest"));
            }
            else
            {
                // Choice.bind registers the job only when parseRunDiags succeeded, and its error
                // passes through unchanged to answer. createHardwareTestAsync takes the job
                // processor itself and returns the registration directly.
                result = FSharpx.Choice.bind(FSharpFunc<Incoming.HardwareTest.RunDiags, JobResult>.FromConverter(diags =>
                    JobResult.NewChoice1Of2(startRegistered(HardwareTest.createHardwareTestAsync(torritixSender, phobos, false, diags, jobProcessor), jobProcessor))),
                    parseRunDiags(messageOf(root), telemetrySend));
            }
            return answer(torritixSender, result, (jobId, status) => buildHardwareTestAckMessage(jobId, status, sequenceNumber));
        }

        /// <summary>Notifications Get: a job gathering the add-ons' notifications (Type Force resyncs them).</summary>
        public static CallbackReturn handleNotifications(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, MessageTypeHelpers.MessageCommand messageCommand,
            IJsonDocument root, TelemetrySend telemetrySend, JobProcessorAgent jobProcessor, AutoCancelAgent<MessageInitSettings.InitSettingsData> jobInitSettings,
            AutoCancelAgent<LifetimeState.TTLAction> enumTTL)
        {
            int sequenceNumber = sequenceNumberOf(root);
            // The Get command is wrapped as a successful choice, so bind always calls
            // NotificationGetHandler. That handler gets the header and the agents and yields the
            // job result.
            JobResult result = messageCommand.Equals(MessageTypeHelpers.MessageCommand.Get)
                ? FSharpx.Choice.bind(new NotificationGetHandler(torritixSender, phobos, telemetrySend, jobProcessor, jobInitSettings, enumTTL, headerOf(root)),
                    FSharpChoice<Incoming.Notification.NotificationCommand, FullErrorDetails>.NewChoice1Of2(Incoming.Notification.NotificationCommand.Get))
                : JobResult.NewChoice2Of2(unexpectedCommand(messageCommand, "Notifications"));
            return answer(torritixSender, result, (jobId, status) => buildNotificationsAck(jobId, status, sequenceNumber));
        }

        /// <summary>ScheduledScan Check: a job telling whether a scheduled scan can run now (the system is idle).</summary>
        public static CallbackReturn handleScheduledScan(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, MessageTypeHelpers.MessageCommand messageCommand,
            IJsonDocument root, TelemetrySend telemetrySend, JobProcessorAgent jobProcessor)
        {
            int sequenceNumber = sequenceNumberOf(root);
            // Only Check is accepted, and the job takes no arguments from the message.
            JobResult result = messageCommand.Equals(MessageTypeHelpers.MessageCommand.Check)
                ? JobResult.NewChoice1Of2(startRegistered(ScheduledScanStatus.createScheduledScanStatusAsync(torritixSender, phobos, false).Invoke(jobProcessor), jobProcessor))
                : JobResult.NewChoice2Of2(unexpectedCommand(messageCommand, "ScheduledScan"));
            return answer(torritixSender, result, (jobId, status) => buildScheduledScanAckMessage(jobId, status, sequenceNumber));
        }

        /// <summary>CancelJob Stop (JobID): acked at once; the cancellation's outcome follows as CancelJob Complete.</summary>
        public static CallbackReturn handleCancelJob(FSharpFunc<IJsonDocument, Unit> torritixSender, MessageTypeHelpers.MessageCommand messageCommand, IJsonDocument root,
            TelemetrySend telemetrySend, JobProcessorAgent jobProcessor)
        {
            int sequenceNumber = sequenceNumberOf(root);
            // Exactly one of error and stop is set by the checks below.
            FullErrorDetails error = null;
            Incoming.CancelJob.Stop stop = null;
            if (!messageCommand.Equals(MessageTypeHelpers.MessageCommand.Stop))
            {
                error = unexpectedCommand(messageCommand, "CancelJob");
            }
            else if (!Guid.TryParse(stringIn(messageOf(root), "JobID")?.Value, out Guid jobId))
            {
                // Guid.TryParse returns false both for a missing JobID (null) and for text that is
                // not a GUID.
                error = FullErrorDetails.NewErrorDesc(ErrorNumber.InvalidArguments, "JobID was not a job id", false);
            }
            else
            {
                stop = Incoming.CancelJob.Stop.NewJobId(jobId);
            }
            if (error != null)
            {
                torritixSender.Invoke(buildCancelJobAckMessage(Helpers.AckStatus.NewBad(error), sequenceNumber));
                return CallbackReturn.Failure;
            }
            // The request is acked Good before the cancellation is tried. FSharpAsync.Start runs
            // the cancel workflow on the thread pool with the default cancellation token, and its
            // outcome is sent later by that workflow.
            torritixSender.Invoke(buildCancelJobAckMessage(Helpers.AckStatus.Good, sequenceNumber));
            FSharpAsync.Start(CancelJob.createCancelJobAsync(torritixSender, stop.Item, telemetrySend, jobProcessor), null);
            return CallbackReturn.Success;
        }

        /// <summary>BSOD Analyze (Message.DateTime): a job reporting the crashes since then; Details is the client's ack of that report.</summary>
        public static CallbackReturn handleBSOD(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, MessageTypeHelpers.MessageCommand messageCommand,
            IJsonDocument root, TelemetrySend telemetrySend, JobProcessorAgent jobProcessor)
        {
            int sequenceNumber = sequenceNumberOf(root);
            // Analyze and Details both go to BsodMessageHandler. Any other command is an error
            // that bind hands straight to answer without calling the handler.
            FSharpChoice<Incoming.BSOD.BsodCommand, FullErrorDetails> command =
                messageCommand.Equals(MessageTypeHelpers.MessageCommand.Analyze) ? FSharpChoice<Incoming.BSOD.BsodCommand, FullErrorDetails>.NewChoice1Of2(Incoming.BSOD.BsodCommand.Analyze)
                : messageCommand.Equals(MessageTypeHelpers.MessageCommand.Details) ? FSharpChoice<Incoming.BSOD.BsodCommand, FullErrorDetails>.NewChoice1Of2(Incoming.BSOD.BsodCommand.Details)
                : FSharpChoice<Incoming.BSOD.BsodCommand, FullErrorDetails>.NewChoice2Of2(unexpectedCommand(messageCommand, "BSOD"));
            JobResult result = FSharpx.Choice.bind(new BsodMessageHandler(torritixSender, phobos, jobProcessor, headerOf(root)), command);
            return answer(torritixSender, result, (jobId, status) => buildBSODAck(jobId, status, sequenceNumber));
        }

        /// <summary>SystemHistory GetHardwareScans, GetHardwareScansDetails, GetSystemChanges, GetAppCrash (Message.DateTime, ISO 8601): a history job.</summary>
        public static CallbackReturn handleSystemHistory(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, MessageTypeHelpers.MessageCommand messageCommand,
            IJsonDocument root, TelemetrySend telemetrySend, JobProcessorAgent jobProcessor)
        {
            int sequenceNumber = sequenceNumberOf(root);
            // Maps each accepted command to its history query. Note that GetHardwareScansDetails
            // maps to HardwareScansDetails.
            var queries = new[]
            {
                Tuple.Create(MessageTypeHelpers.MessageCommand.GetHardwareScans, Incoming.SystemHistory.SystemHistoryQuery.GetHardwareScans),
                Tuple.Create(MessageTypeHelpers.MessageCommand.GetHardwareScansDetails, Incoming.SystemHistory.SystemHistoryQuery.HardwareScansDetails),
                Tuple.Create(MessageTypeHelpers.MessageCommand.GetSystemChanges, Incoming.SystemHistory.SystemHistoryQuery.GetSystemChanges),
                Tuple.Create(MessageTypeHelpers.MessageCommand.GetAppCrash, Incoming.SystemHistory.SystemHistoryQuery.GetAppCrash),
            };
            // FirstOrDefault gives a null tuple for any other command, which leaves query null and
            // gets the command refused.
            var query = queries.FirstOrDefault(q => q.Item1.Equals(messageCommand))?.Item2;
            JobResult result;
            // DateTime is parsed before the command check, but an unexpected command is still
            // reported first. A None from parseISO8601 fails with InvalidArguments.
            FSharpOption<DateTime> dateTime = StringUtil.parseISO8601(stringIn(messageOf(root), "DateTime")?.Value);
            if (query == null)
            {
                result = JobResult.NewChoice2Of2(unexpectedCommand(messageCommand, "SystemHistory"));
            }
            else if (dateTime == null)
            {
                result = fail(ErrorNumber.InvalidArguments, "DateTime was not an ISO 8601 date and time");
            }
            else
            {
                // System changes and app crashes each have their own job. GetHardwareScans and
                // GetHardwareScansDetails both fall through to getHardwareScansAsync.
                FSharpFunc<JobProcessorAgent, RegistrationResponse> register =
                    query.IsGetSystemChanges ? global::SystemChanges.createSystemChangesAsync(torritixSender, phobos, false, dateTime.Value)
                    : query.IsGetAppCrash ? global::SystemHistory.getAppCrash(torritixSender, phobos, false, dateTime.Value)
                    : global::SystemHistory.getHardwareScansAsync(torritixSender, phobos, false, dateTime.Value);
                result = JobResult.NewChoice1Of2(startRegistered(register.Invoke(jobProcessor), jobProcessor));
            }
            // The ack names the command, so the client can tell which history query it answers.
            return answer(torritixSender, result, (jobId, status) => buildSystemHistoryAck(FSharpOption<string>.Some(messageCommand.ToString()), jobId, status, sequenceNumber));
        }

        /// <summary>JobStatus Get (JobID): the job's status (Queued, Delayed, Running), an error for an unknown or finished job.</summary>
        public static CallbackReturn handleJobStatus(FSharpFunc<IJsonDocument, Unit> torritixSender, MessageTypeHelpers.MessageCommand messageCommand, IJsonDocument root,
            TelemetrySend telemetrySend, JobProcessorAgent jobProcessor)
        {
            int sequenceNumber = sequenceNumberOf(root);
            FullErrorDetails error;
            if (!messageCommand.Equals(MessageTypeHelpers.MessageCommand.Get))
            {
                error = unexpectedCommand(messageCommand, "JobStatus");
            }
            else if (!Guid.TryParse(stringIn(messageOf(root), "JobID")?.Value, out Guid jobId))
            {
                error = FullErrorDetails.NewErrorDesc(ErrorNumber.InvalidArguments, "JobID was not a job id", false);
            }
            else
            {
                // PostAndReply blocks this handler until the job processor replies with the job's
                // status text. A None reply leads to the JobError below.
                FSharpOption<string> status = jobProcessor.PostAndReply(FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<string>>, JobProcessor.JobProcessorInfo<object>>.FromConverter(
                    rc => JobProcessor.JobProcessorInfo<object>.NewJobStatus(jobId, rc)), null);
                if (status != null)
                {
                    torritixSender.Invoke(buildJobStatusAckMessage(jobId, status.Value, sequenceNumber));
                    return CallbackReturn.Success;
                }
                // A None status becomes a JobError naming the id, and it is sent through the same
                // error ack as a bad request.
                error = FullErrorDetails.NewErrorDesc(ErrorNumber.JobError, "No job with id " + jobId, false);
            }
            torritixSender.Invoke(buildJobStatusErrorAckMessage(Helpers.AckStatus.NewBad(error), sequenceNumber));
            return CallbackReturn.Failure;
        }

        /// <summary>SAASettings (the client's ack carrying its version, download opt-in and warranty end): kept for the out-of-band telemetry request.</summary>
        public static CallbackReturn handleSAASettings(PhobosInterface.IPhobos phobos, IJsonDocument root, TelemetrySend telemetrySend, PhobosTelemetry.TelemetryHelper.TelemetryAutoCancelAgent telemetry)
        {
            // No ack is sent either way. Without a Message object the request only fails.
            FSharpOption<IJsonDocument> message = messageOf(root);
            if (message == null)
            {
                Logger.Log.Warn("SAASettings received without settings");
                return CallbackReturn.Failure;
            }
            // Version is passed as read, Download goes through ParseNullableBoolean, and
            // WarrantyEndDate goes through parseISO8601. A missing field reaches these parsers as
            // null.
            Telemetry.TelemetryHelper.updateOutOfBandParameters(stringIn(message, "Version"), Common.StringUtil.ParseNullableBoolean(stringIn(message, "Download")?.Value),
                StringUtil.parseISO8601(stringIn(message, "WarrantyEndDate")?.Value));
            return CallbackReturn.Success;
        }
    }
}
