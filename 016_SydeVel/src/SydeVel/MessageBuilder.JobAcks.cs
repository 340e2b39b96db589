/*
 * Builds acknowledgement messages as FSharp.Data JSON documents, with one static builder per
 * acknowledged request: scheduled scan, job cancel, PcDrSettings set, get and error, and job
 * status success and error. Every builder produces the same three-part envelope. MetaData holds
 * the caller's sequence number and MessageType "Ack". MessageHeader names the acknowledged
 * MessageID and Command and carries the outcome. MessageDetails is an empty array. Header Status
 * and ErrorDetails come from Helpers.getStatusErrorAck, except in buildJobStatusAckMessage, which
 * reports success itself. Builders share no state, so they can be called in any order and from any
 * caller.
 */
using System;
using SydeVel.Workers;
using Microsoft.FSharp.Core;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;

namespace SydeVel
{
    public static partial class MessageBuilder
    {
        /// <summary>
        /// Acknowledges a ScheduledScan/Check request and echoes jobId inside the header's Message
        /// body. The option is passed through as given, so None replaces the default's job id field
        /// and does not fall back to it.
        /// </summary>
        public static IJsonDocument buildScheduledScanAckMessage(FSharpOption<Guid> jobId, Helpers.AckStatus status, int sequenceNumber)
        {
            // The default of an F# option type is null, which F# treats as None. AckRequired is
            // therefore sent unset rather than true or false. Every builder below does the same.
            FSharpOption<bool> ackRequired = default(FSharpOption<bool>);
            Guid sessionSignature = Guid.Empty;
            // Apart from SequenceNumber, every metadata field is a fixed literal, and the session
            // signature is not taken from any session. This record is repeated verbatim in each
            // builder of the file, so a change to the envelope format has to be made in all of
            // them. For sequenceNumber 7, the record holds SequenceNumber 7 and MessageType "Ack".
            IJsonDocument metadata = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("SequenceNumber", sequenceNumber), new Tuple<string, object>("Source", "PLACEHOLDER"), new Tuple<string, object>("Target", "PLACEHOLDER"), new Tuple<string, object>("Version", "PLACEHOLDER"), new Tuple<string, object>("MessageType", "Ack"), new Tuple<string, object>("AckRequired", ackRequired), new Tuple<string, object>("SessionSignature", sessionSignature)}, ""));
            // JsonMessage is built positionally. Every argument is copied from DefaultJsonMessage
            // except the first, which takes jobId. The argument order must match the constructor's
            // field order exactly. Swapping two fields of the same option type would still compile
            // and silently place values under the wrong JSON keys.
            IJsonDocument message = MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(new MessageTypeHelpers.Validated.Outgoing.JsonMessage(jobId, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.MessageID, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Command, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.CorrelationID, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Message, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Duration, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Script, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Scripts, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DiagCategories, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsCompleted, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsRunning, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsQueued, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FullResultsLocation, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FilteredResultsLocation, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Devices, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Notifications, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.StepInformation, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestLog, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemScans, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemEvents, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemChanges, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.NotificationId, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Result, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DateTime, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.JobStatus, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Extension4, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs));
            FSharpOption<bool> ackStatus = default(FSharpOption<bool>);
            FSharpOption<IJsonDocument> error = default(FSharpOption<IJsonDocument>);
            // The single AckStatus value maps to a pair. Item1 becomes the header's Status and
            // Item2 its ErrorDetails, so the two fields cannot disagree with each other for a
            // given status.
            var tupledArg = Helpers.getStatusErrorAck(status);
            ackStatus = tupledArg.Item1;
            error = tupledArg.Item2;
            // Progress is None and Message wraps the transformed body in Some. The MessageID and
            // Command pair "ScheduledScan"/"Check" tells the receiver which request this
            // acknowledges.
            IJsonDocument header = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MessageID", "ScheduledScan"), new Tuple<string, object>("Command", "Check"), new Tuple<string, object>("ErrorDetails", error), new Tuple<string, object>("Status", ackStatus), new Tuple<string, object>("Progress", (FSharpOption<IJsonDocument>)null), new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(message))}, ""));
            // MessageDetails is an empty array, not None, in every builder here. The key is
            // therefore present with zero entries.
            IJsonDocument[] details = new IJsonDocument[0];
            // The envelope's keys are MetaData, MessageHeader and MessageDetails, in that order.
            // Each is a document built just above in the same call.
            return ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MetaData", metadata), new Tuple<string, object>("MessageHeader", header), new Tuple<string, object>("MessageDetails", details)}, ""));
        }

        /// <summary>
        /// Acknowledges a CancelJob/Stop request. It takes no job id, so the cancelled job is not
        /// identified anywhere in the reply.
        /// </summary>
        public static IJsonDocument buildCancelJobAckMessage(Helpers.AckStatus status, int sequenceNumber)
        {
            FSharpOption<bool> ackRequired = default(FSharpOption<bool>);
            Guid sessionSignature = Guid.Empty;
            IJsonDocument metadata = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("SequenceNumber", sequenceNumber), new Tuple<string, object>("Source", "PLACEHOLDER"), new Tuple<string, object>("Target", "PLACEHOLDER"), new Tuple<string, object>("Version", "PLACEHOLDER"), new Tuple<string, object>("MessageType", "Ack"), new Tuple<string, object>("AckRequired", ackRequired), new Tuple<string, object>("SessionSignature", sessionSignature)}, ""));
            // DefaultJsonMessage is transformed with no fields overridden, so the Message body
            // carries only default values.
            IJsonDocument message = MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage);
            FSharpOption<bool> ackStatus = default(FSharpOption<bool>);
            FSharpOption<IJsonDocument> error = default(FSharpOption<IJsonDocument>);
            var tupledArg = Helpers.getStatusErrorAck(status);
            ackStatus = tupledArg.Item1;
            error = tupledArg.Item2;
            // Header for the cancel ack. Status and ErrorDetails come from the same status pair,
            // and the body is wrapped in Some. For example, buildCancelJobAckMessage(status, 7)
            // gives MetaData.SequenceNumber 7, MessageHeader.MessageID "CancelJob", Command
            // "Stop", and an empty MessageDetails.
            IJsonDocument header = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MessageID", "CancelJob"), new Tuple<string, object>("Command", "Stop"), new Tuple<string, object>("ErrorDetails", error), new Tuple<string, object>("Status", ackStatus), new Tuple<string, object>("Progress", (FSharpOption<IJsonDocument>)null), new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(message))}, ""));
            IJsonDocument[] details = new IJsonDocument[0];
            return ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MetaData", metadata), new Tuple<string, object>("MessageHeader", header), new Tuple<string, object>("MessageDetails", details)}, ""));
        }

        /// <summary>
        /// Acknowledges a PcDrSettings/Set request. The status pair is computed before the metadata
        /// here, the reverse of the builders above. The two steps are independent, so the order
        /// does not change the result.
        /// </summary>
        public static IJsonDocument buildPcDrSettingsSetAckMessage(Helpers.AckStatus status, int sequenceNumber)
        {
            var tupledArg = Helpers.getStatusErrorAck(status);
            FSharpOption<bool> ackStatus = tupledArg.Item1;
            FSharpOption<IJsonDocument> error = tupledArg.Item2;
            FSharpOption<bool> ackRequired = default(FSharpOption<bool>);
            Guid sessionSignature = Guid.Empty;
            IJsonDocument metadata = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("SequenceNumber", sequenceNumber), new Tuple<string, object>("Source", "PLACEHOLDER"), new Tuple<string, object>("Target", "PLACEHOLDER"), new Tuple<string, object>("Version", "PLACEHOLDER"), new Tuple<string, object>("MessageType", "Ack"), new Tuple<string, object>("AckRequired", ackRequired), new Tuple<string, object>("SessionSignature", sessionSignature)}, ""));
            // Settings acks send no Message body: Message and Progress are both None. Only Status
            // and ErrorDetails tell the receiver the outcome.
            IJsonDocument header = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MessageID", "PcDrSettings"), new Tuple<string, object>("Command", "Set"), new Tuple<string, object>("ErrorDetails", error), new Tuple<string, object>("Status", ackStatus), new Tuple<string, object>("Progress", (FSharpOption<IJsonDocument>)null), new Tuple<string, object>("Message", (FSharpOption<IJsonDocument>)null)}, ""));
            IJsonDocument[] details = new IJsonDocument[0];
            return ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MetaData", metadata), new Tuple<string, object>("MessageHeader", header), new Tuple<string, object>("MessageDetails", details)}, ""));
        }

        /// <summary>
        /// Same as the Set acknowledgement apart from Command "Get". Since Message is None, the
        /// document itself contains no settings values.
        /// </summary>
        public static IJsonDocument buildPcDrSettingsGetAckMessage(Helpers.AckStatus status, int sequenceNumber)
        {
            var tupledArg = Helpers.getStatusErrorAck(status);
            FSharpOption<bool> ackStatus = tupledArg.Item1;
            FSharpOption<IJsonDocument> error = tupledArg.Item2;
            FSharpOption<bool> ackRequired = default(FSharpOption<bool>);
            Guid sessionSignature = Guid.Empty;
            IJsonDocument metadata = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("SequenceNumber", sequenceNumber), new Tuple<string, object>("Source", "PLACEHOLDER"), new Tuple<string, object>("Target", "PLACEHOLDER"), new Tuple<string, object>("Version", "PLACEHOLDER"), new Tuple<string, object>("MessageType", "Ack"), new Tuple<string, object>("AckRequired", ackRequired), new Tuple<string, object>("SessionSignature", sessionSignature)}, ""));
            // Header differs from the Set variant only in the Command literal. Both share
            // MessageID "PcDrSettings", so the receiver tells them apart by Command.
            IJsonDocument header = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MessageID", "PcDrSettings"), new Tuple<string, object>("Command", "Get"), new Tuple<string, object>("ErrorDetails", error), new Tuple<string, object>("Status", ackStatus), new Tuple<string, object>("Progress", (FSharpOption<IJsonDocument>)null), new Tuple<string, object>("Message", (FSharpOption<IJsonDocument>)null)}, ""));
            IJsonDocument[] details = new IJsonDocument[0];
            return ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MetaData", metadata), new Tuple<string, object>("MessageHeader", header), new Tuple<string, object>("MessageDetails", details)}, ""));
        }

        /// <summary>
        /// Builds a PcDrSettings acknowledgement whose Command is an empty literal rather than Set
        /// or Get. Status and error still come from the given AckStatus, like the other settings
        /// acks.
        /// </summary>
        public static IJsonDocument buildPcDrSettingsErrorAckMessage(Helpers.AckStatus status, int sequenceNumber)
        {
            var tupledArg = Helpers.getStatusErrorAck(status);
            FSharpOption<bool> ackStatus = tupledArg.Item1;
            FSharpOption<IJsonDocument> error = tupledArg.Item2;
            FSharpOption<bool> ackRequired = default(FSharpOption<bool>);
            Guid sessionSignature = Guid.Empty;
            IJsonDocument metadata = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("SequenceNumber", sequenceNumber), new Tuple<string, object>("Source", "PLACEHOLDER"), new Tuple<string, object>("Target", "PLACEHOLDER"), new Tuple<string, object>("Version", "PLACEHOLDER"), new Tuple<string, object>("MessageType", "Ack"), new Tuple<string, object>("AckRequired", ackRequired), new Tuple<string, object>("SessionSignature", sessionSignature)}, ""));
            // MessageID alone identifies the request family here, because Command names neither
            // Set nor Get. Message and Progress are None, as in the other settings acks.
            IJsonDocument header = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MessageID", "PcDrSettings"), new Tuple<string, object>("Command", ""), new Tuple<string, object>("ErrorDetails", error), new Tuple<string, object>("Status", ackStatus), new Tuple<string, object>("Progress", (FSharpOption<IJsonDocument>)null), new Tuple<string, object>("Message", (FSharpOption<IJsonDocument>)null)}, ""));
            IJsonDocument[] details = new IJsonDocument[0];
            return ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MetaData", metadata), new Tuple<string, object>("MessageHeader", header), new Tuple<string, object>("MessageDetails", details)}, ""));
        }

        /// <summary>
        /// Reports a job's running status with a success header. jobId and jobRunningStatus are
        /// plain values, not options, and both are wrapped in Some before use. This means the
        /// Message body always carries a job id and a status field.
        /// </summary>
        public static IJsonDocument buildJobStatusAckMessage(Guid jobId, string jobRunningStatus, int sequenceNumber)
        {
            FSharpOption<bool> ackRequired = default(FSharpOption<bool>);
            Guid sessionSignature = Guid.Empty;
            IJsonDocument metadata = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("SequenceNumber", sequenceNumber), new Tuple<string, object>("Source", "PLACEHOLDER"), new Tuple<string, object>("Target", "PLACEHOLDER"), new Tuple<string, object>("Version", "PLACEHOLDER"), new Tuple<string, object>("MessageType", "Ack"), new Tuple<string, object>("AckRequired", ackRequired), new Tuple<string, object>("SessionSignature", sessionSignature)}, ""));
            // Two DefaultJsonMessage fields are replaced. The first argument takes jobId, and the
            // twenty-fifth, the JobStatus position, takes jobRunningStatus. The other twenty-five
            // are copied from the default. Counting positions matters: putting the status string
            // one slot off would still compile if the neighbouring field were also a string
            // option.
            IJsonDocument message = MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(new MessageTypeHelpers.Validated.Outgoing.JsonMessage(FSharpOption<Guid>.Some(jobId), MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.MessageID, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Command, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.CorrelationID, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Message, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Duration, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Script, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Scripts, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DiagCategories, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsCompleted, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsRunning, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsQueued, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FullResultsLocation, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FilteredResultsLocation, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Devices, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Notifications, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.StepInformation, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestLog, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemScans, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemEvents, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemChanges, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.NotificationId, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Result, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DateTime, FSharpOption<string>.Some(jobRunningStatus), MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Extension4, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs));
            // Status is Some(true) and ErrorDetails None regardless of input, because this builder
            // takes no AckStatus and does not call getStatusErrorAck. Failure acks for the same
            // "JobStatus"/"Get" pair come from buildJobStatusErrorAckMessage below.
            IJsonDocument header = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MessageID", "JobStatus"), new Tuple<string, object>("Command", "Get"), new Tuple<string, object>("ErrorDetails", (FSharpOption<IJsonDocument>)null), new Tuple<string, object>("Status", FSharpOption<bool>.Some(true)), new Tuple<string, object>("Progress", (FSharpOption<IJsonDocument>)null), new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(message))}, ""));
            IJsonDocument[] details = new IJsonDocument[0];
            return ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MetaData", metadata), new Tuple<string, object>("MessageHeader", header), new Tuple<string, object>("MessageDetails", details)}, ""));
        }

        /// <summary>
        /// Error counterpart of buildJobStatusAckMessage. It uses the same MessageID and Command,
        /// but Status and ErrorDetails come from the given AckStatus. No Message body is sent, so
        /// neither a job id nor a running status reaches the receiver.
        /// </summary>
        public static IJsonDocument buildJobStatusErrorAckMessage(Helpers.AckStatus status, int sequenceNumber)
        {
            var tupledArg = Helpers.getStatusErrorAck(status);
            FSharpOption<bool> ackStatus = tupledArg.Item1;
            FSharpOption<IJsonDocument> error = tupledArg.Item2;
            FSharpOption<bool> ackRequired = default(FSharpOption<bool>);
            Guid sessionSignature = Guid.Empty;
            IJsonDocument metadata = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("SequenceNumber", sequenceNumber), new Tuple<string, object>("Source", "PLACEHOLDER"), new Tuple<string, object>("Target", "PLACEHOLDER"), new Tuple<string, object>("Version", "PLACEHOLDER"), new Tuple<string, object>("MessageType", "Ack"), new Tuple<string, object>("AckRequired", ackRequired), new Tuple<string, object>("SessionSignature", sessionSignature)}, ""));
            // Message is None here, unlike the success ack. A receiver expecting JobStatus must
            // therefore handle a header with no body whenever this error form is sent.
            IJsonDocument header = ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MessageID", "JobStatus"), new Tuple<string, object>("Command", "Get"), new Tuple<string, object>("ErrorDetails", error), new Tuple<string, object>("Status", ackStatus), new Tuple<string, object>("Progress", (FSharpOption<IJsonDocument>)null), new Tuple<string, object>("Message", (FSharpOption<IJsonDocument>)null)}, ""));
            IJsonDocument[] details = new IJsonDocument[0];
            return ((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{new Tuple<string, object>("MetaData", metadata), new Tuple<string, object>("MessageHeader", header), new Tuple<string, object>("MessageDetails", details)}, ""));
        }
    }
}
