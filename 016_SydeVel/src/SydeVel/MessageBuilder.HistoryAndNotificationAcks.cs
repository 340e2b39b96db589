/*
 * Builds the JSON acknowledgement documents sent back for system-history, BSOD and notifications
 * messages, reports Init settings to telemetry, and formats error details as text. Each ack
 * builder makes three parts with FSharp.Data's JsonRuntime.CreateRecord: a metadata record with
 * the sequence number and message type "Ack", a header record with message id, command, status,
 * error details and a message object, and an empty details array. It then nests the three parts
 * under MetaData, MessageHeader and MessageDetails. Status and error details both come from one
 * Helpers.getStatusErrorAck call, so they always describe the same AckStatus. The builders keep no
 * state between calls, so they can be called in any order. trackInitAckSettingsTelemetry turns
 * Init settings into a telemetry record and hands it to the caller's send function, and
 * buildErrorDetails renders an error value as a single string.
 */
using SydeVel.Workers;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using MessageTypeHelpers;
using Microsoft.FSharp.Core;
using System;

namespace SydeVel
{
    public static partial class MessageBuilder
    {
        /// <summary>
        /// Builds the ack for a system-history message and echoes back the caller's command and job
        /// id. The result has the shape { MetaData: {...}, MessageHeader: { MessageID:
        /// "SystemHistory", Command, ErrorDetails, Status, Progress, Message }, MessageDetails: []
        /// }. The sequenceNumber is copied unchanged into the metadata, so the caller decides how
        /// sequence numbers advance from one ack to the next.
        /// </summary>
        public static IJsonDocument buildSystemHistoryAck(FSharpOption<string> cmd, FSharpOption<Guid> jobId, Helpers.AckStatus status, int sequenceNumber)
        {
            // A missing command (None) becomes the empty string, so the header always carries a
            // Command value; Some "Get" stays "Get".
            string cmd2 = Operators.DefaultArg(cmd, "");
            // getStatusErrorAck splits the AckStatus into an optional status flag and an optional
            // error document. Both halves go into the same header below, so status and error
            // details cannot disagree.
            Tuple<FSharpOption<bool>, FSharpOption<IJsonDocument>> tupledArg = Helpers.getStatusErrorAck(status);
            // Item1 feeds the header's Status field and Item2 feeds its ErrorDetails field.
            FSharpOption<bool> s = tupledArg.Item1;
            FSharpOption<IJsonDocument> e = tupledArg.Item2;
            IJsonDocument metaData;
            // A null FSharpOption is F#'s None, so AckRequired is written as an absent optional
            // value rather than as true or false.
            FSharpOption<bool> backingField1 = null;
            // SessionSignature is set to Guid.Empty in this ack; no value from the caller is
            // carried into it.
            Guid backingField1v = Guid.Empty;
            // Source, Target and Version hold the same literal for every ack built in this file.
            // MessageType is always "Ack", which marks the document as an acknowledgement. Only
            // SequenceNumber changes from call to call.
            metaData = (IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[] { new Tuple<string, object>("SequenceNumber", sequenceNumber), new Tuple<string, object>("Source", "PLACEHOLDER"), new Tuple<string, object>("Target", "PLACEHOLDER"), new Tuple<string, object>("Version", "PLACEHOLDER"), new Tuple<string, object>("MessageType", "Ack"), new Tuple<string, object>("AckRequired", backingField1), new Tuple<string, object>("SessionSignature", backingField1v) }, "");

            // Header record, assigned below after the message object it embeds has been built.
            IJsonDocument backingField2;
            // Progress stays None, so this ack never reports progress.
            FSharpOption<IJsonDocument> backingField3 = null;
            FSharpOption<IJsonDocument> backingField3v;
            // The Message object is a default outgoing JsonMessage with only the job id replaced:
            // every other field comes from DefaultJsonMessage, and transformJsonMessage turns the
            // whole message into a JSON document. It is wrapped in Some, so Message is present
            // even when jobId is None; in that case the None job id is passed straight through.
            backingField3v = FSharpOption<IJsonDocument>.Some(
                MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(new MessageTypeHelpers.Validated.Outgoing.JsonMessage(jobId,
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
                                                                                                                                      MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs))
            );
            // The header names the incoming message this ack answers. Unlike the other two
            // builders, Command here is the caller-supplied value from cmd2 rather than a fixed
            // string.
            backingField2 = (IJsonDocument)JsonRuntime.CreateRecord
            (
                new Tuple<string, object>[]
                { 
                    new Tuple<string, object>("MessageID", "SystemHistory"), 
                    new Tuple<string, object>("Command", cmd2), 
                    new Tuple<string, object>("ErrorDetails", e), 
                    new Tuple<string, object>("Status", s), 
                    new Tuple<string, object>("Progress", backingField3), 
                    new Tuple<string, object>("Message", backingField3v) 
                },
                ""
            );
            // Details part of the ack, always empty here.
            IJsonDocument[] backingField3A;
            // MessageDetails is a zero-length array: these acks carry only metadata and header
            // content.
            IJsonDocument[] list = new IJsonDocument[0];
            backingField3A = list;
            // Nests the three parts under MetaData, MessageHeader and MessageDetails and returns
            // the outer record as an IJsonDocument.
            return (IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{ new Tuple<string, object>("MetaData", metaData), new Tuple<string, object>("MessageHeader", backingField2), new Tuple<string, object>("MessageDetails", backingField3A) }, "");
        }

        /// <summary>
        /// Builds the ack for a BSOD message. It differs from buildSystemHistoryAck in taking no
        /// command parameter: the header's MessageID and Command are the fixed strings "BSOD" and
        /// "Analyze".
        /// </summary>
        public static IJsonDocument buildBSODAck(FSharpOption<Guid> jobId, Helpers.AckStatus status, int sequenceNumber)
        {
            // As in the history ack, one call yields both Status (Item1) and ErrorDetails (Item2),
            // so a given AckStatus always produces the same pair in every builder.
            Tuple<FSharpOption<bool>, FSharpOption<IJsonDocument>> tupledArg = Helpers.getStatusErrorAck(status);
            FSharpOption<bool> s = tupledArg.Item1;
            FSharpOption<IJsonDocument> e = tupledArg.Item2;
            IJsonDocument metaData;
            // AckRequired is None and the session signature is Guid.Empty, the same as in the
            // other acks, so all three builders produce identical metadata for the same sequence
            // number.
            FSharpOption<bool> backingField1 = null;
            Guid backingField1v = Guid.Empty;
            // Only SequenceNumber varies between calls. For example, sequenceNumber 7 gives
            // SequenceNumber 7, MessageType "Ack" and the fixed Source, Target and Version values.
            metaData = (IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[] { new Tuple<string, object>("SequenceNumber", sequenceNumber), new Tuple<string, object>("Source", "PLACEHOLDER"), new Tuple<string, object>("Target", "PLACEHOLDER"), new Tuple<string, object>("Version", "PLACEHOLDER"), new Tuple<string, object>("MessageType", "Ack"), new Tuple<string, object>("AckRequired", backingField1), new Tuple<string, object>("SessionSignature", backingField1v) }, "");

            IJsonDocument backingField2;
            // No progress is reported in a BSOD ack.
            FSharpOption<IJsonDocument> backingField3 = null;
            FSharpOption<IJsonDocument> backingField3v;
            // As in the history ack, the message object's input depends on nothing but jobId; all
            // other fields are DefaultJsonMessage values.
            backingField3v = FSharpOption<IJsonDocument>.Some(
                MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(new MessageTypeHelpers.Validated.Outgoing.JsonMessage(jobId,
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
                                                                                                                                      MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs))
            );
            // Command is hard-coded to "Analyze" because this builder is never given the incoming
            // command.
            backingField2 = (IJsonDocument)JsonRuntime.CreateRecord
                    (
                        new Tuple<string, object>[]
                        { 
                            new Tuple<string, object>("MessageID", "BSOD"), 
                            new Tuple<string, object>("Command", "Analyze"), 
                            new Tuple<string, object>("ErrorDetails", e), 
                            new Tuple<string, object>("Status", s), 
                            new Tuple<string, object>("Progress", backingField3), 
                            new Tuple<string, object>("Message", backingField3v) 
                        }, 
                        ""
                    );
            IJsonDocument[] backingField3A;
            // Empty details array, as in the other acks.
            IJsonDocument[] list = new IJsonDocument[0];
            backingField3A = list;
            return (IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{ new Tuple<string, object>("MetaData", metaData), new Tuple<string, object>("MessageHeader", backingField2), new Tuple<string, object>("MessageDetails", backingField3A) }, "");
        }

        /// <summary>
        /// Builds the ack for a notifications message, with MessageID "Notifications" and the fixed
        /// command "Get". Its inputs and output shape match buildBSODAck, so any change to the
        /// shared ack layout has to be made in all three builders.
        /// </summary>
        public static IJsonDocument buildNotificationsAck(FSharpOption<Guid> jobId, Helpers.AckStatus status, int sequenceNumber)
        {
            // Status and error details again come from a single call, so they always agree.
            Tuple<FSharpOption<bool>, FSharpOption<IJsonDocument>> tupledArg = Helpers.getStatusErrorAck(status);
            FSharpOption<bool> s = tupledArg.Item1;
            FSharpOption<IJsonDocument> e = tupledArg.Item2;
            IJsonDocument metaData;
            FSharpOption<bool> backingField1 = null;
            Guid backingField1v = Guid.Empty;
            // Same metadata layout as the other builders; only the sequence number varies.
            metaData = (IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[] { new Tuple<string, object>("SequenceNumber", sequenceNumber), new Tuple<string, object>("Source", "PLACEHOLDER"), new Tuple<string, object>("Target", "PLACEHOLDER"), new Tuple<string, object>("Version", "PLACEHOLDER"), new Tuple<string, object>("MessageType", "Ack"), new Tuple<string, object>("AckRequired", backingField1), new Tuple<string, object>("SessionSignature", backingField1v) }, "");

            IJsonDocument backingField2;
            FSharpOption<IJsonDocument> backingField3 = null;
            FSharpOption<IJsonDocument> backingField3v;
            // The message body is the default outgoing message stamped with jobId.
            backingField3v = FSharpOption<IJsonDocument>.Some(
                MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(new MessageTypeHelpers.Validated.Outgoing.JsonMessage(jobId,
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
                                                                                                                                      MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs))
            );
            // Header for the notifications ack. Progress stays None and Message holds the stamped
            // default message.
            backingField2 = (IJsonDocument)JsonRuntime.CreateRecord
                    (
                        new Tuple<string, object>[]
                        { 
                            new Tuple<string, object>("MessageID", "Notifications"), 
                            new Tuple<string, object>("Command", "Get"), 
                            new Tuple<string, object>("ErrorDetails", e), 
                            new Tuple<string, object>("Status", s), 
                            new Tuple<string, object>("Progress", backingField3), 
                            new Tuple<string, object>("Message", backingField3v) 
                        }, 
                        ""
                    );
            IJsonDocument[] backingField3A;
            // The ack itself returns no notification entries, so the details array is empty.
            IJsonDocument[] list = new IJsonDocument[0];
            backingField3A = list;
            return (IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[]{ new Tuple<string, object>("MetaData", metaData), new Tuple<string, object>("MessageHeader", backingField2), new Tuple<string, object>("MessageDetails", backingField3A) }, "");
        }

        /// <summary>
        /// Static auto-property with a private setter. Any code in MessageBuilder, including its
        /// other partial files, can assign it, but outside callers can only read it. Until
        /// something assigns it, reading it returns null.
        /// </summary>
        public static IJsonDocument buildWarrantyRequest { get; private set; }

        /// <summary>
        /// Converts the Init settings into a Telemetry.JsonInitAckSettings record and passes it to
        /// telemetrySend exactly once. Nothing is returned; the caller's function decides what is
        /// done with the telemetry message. Context and ProxyType are mapped by hand below; the
        /// other settings go through the conversion helpers.
        /// </summary>
        public static void trackInitAckSettingsTelemetry(MessageTypeHelpers.Validated.Incoming.Init.Settings settings,
                                                         FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
        {
            // Each branch below assigns this exactly once, so it is always set before the record
            // is built.
            Telemetry.Context osLevel;
            // Only the exact, case-sensitive string "SYSTEM" maps to the System context. Any other
            // given value maps to User, and a setting that was not supplied as a value falls back
            // to System.
            JsonHelper.JsonSetting<string> settings2 = settings.Context;
            // JsonSetting is an F# union. Testing for the Value case is how a supplied setting is
            // told apart from every other case.
            if (settings2 is JsonHelper.JsonSetting<string>.Value)
            {
                // The cast gives access to item, the supplied string.
                JsonHelper.JsonSetting<string>.Value e = (JsonHelper.JsonSetting<string>.Value)settings2;
                // string.Equals is ordinal here, so "system" or "System" counts as User.
                if (string.Equals(e.item, "SYSTEM"))
                {
                    // For example, a Context of "SYSTEM" is reported as System.
                    osLevel = Telemetry.Context.System;
                }
                else
                {
                    // For example, a Context of "Admin" is reported as User.
                    osLevel = Telemetry.Context.User;
                }
            }
            else
            {
                osLevel = Telemetry.Context.System;
            }

            // The proxy type is reported as text: "Direct", "Manual" or absent.
            FSharpOption<string> proxyType;
            JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType> settings3 = settings.ProxyType;
            // Only a supplied setting produces a proxy type string.
            if (settings3 is JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType>.Value)
            {
                JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType>.Value e = (JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType>.Value)settings3;
                // Tag is the zero-based index of the union case, so this tests for the case at
                // index 1. Every other case of MessageProxyType is reported as "Manual".
                if (e.item.Tag == 1)
                {
                    proxyType = FSharpOption<string>.Some("Direct");
                }
                else
                {
                    // Any tag other than 1, for example 0 or 2, ends up here.
                    proxyType = FSharpOption<string>.Some("Manual");
                }
            }
            else
            {
                // A setting that was not supplied as a value sends no proxy type at all (None).
                // Context behaves differently: it falls back to System.
                proxyType = null;
            }
            // Arguments are positional, in this order: context, locale, proxy type, upload,
            // download, the three notification levels, then entitlement. proxyType is already an
            // F# option, so it goes through PhobosTelemetry's optionStringToOptional. The other
            // settings are converted straight from their JsonSetting form by
            // Telemetry.TelemetryHelper.
            Telemetry.JsonInitAckSettings ansSet = new Telemetry.JsonInitAckSettings
            (
                osLevel,
                Telemetry.TelemetryHelper.jsonSettingStringToOptional(settings.Locale),
                PhobosTelemetry.TelemetryHelper.optionStringToOptional(proxyType),
                Telemetry.TelemetryHelper.jsonSettingBoolToOptional(settings.Upload),
                Telemetry.TelemetryHelper.jsonSettingBoolToOptional(settings.Download),
                Telemetry.TelemetryHelper.jsonSettingBoolToOptional(settings.NotificationLow),
                Telemetry.TelemetryHelper.jsonSettingBoolToOptional(settings.NotificationMedium),
                Telemetry.TelemetryHelper.jsonSettingBoolToOptional(settings.NotificationHigh),
                Telemetry.TelemetryHelper.jsonSettingStringToOptional(settings.Entitlement)
            );

            // The record is wrapped in the PushJSONInitAckSettings message case before sending.
            // The Unit result of telemetrySend is discarded.
            telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushJSONInitAckSettings(ansSet));
        }

        /// <summary>
        /// Renders an error value as one line of text using F# printf formatting. The ErrorNo case
        /// yields "Error occurred: " followed by the error number as %A prints it. Any other case
        /// is handled as ErrorDesc, which also appends ". Details: '&lt;description&gt;'".
        /// </summary>
        public static string buildErrorDetails(MessageErrorDetails.FullErrorDetails error)
        {
            MessageErrorDetails.FullErrorDetails.ErrorNo errorNo;
            MessageErrorDetails.ErrorNumber item;
            // Only ErrorNo is tested; every other value falls through to the ErrorDesc cast below.
            if (error is MessageErrorDetails.FullErrorDetails.ErrorNo)
            {
                errorNo = (MessageErrorDetails.FullErrorDetails.ErrorNo)error;
                item = errorNo.item1;
                // With a format holding one %A, PrintFormatToStringThen returns a function of the
                // error number, and Invoke applies it to produce the string. %A uses F#'s
                // structural printing, so how the number looks depends on its own type.
                return PrintfModule.PrintFormatToStringThen<FSharpFunc<MessageErrorDetails.ErrorNumber, string>>(new PrintfFormat<FSharpFunc<MessageErrorDetails.ErrorNumber, string>, Unit, string, string, MessageErrorDetails.ErrorNumber>("Error occurred: %A")).Invoke(item);

            }
            else
            {
                // The cast treats the remaining value as ErrorDesc, which carries the error number
                // in item1 and a description string in item2.
                MessageErrorDetails.FullErrorDetails.ErrorDesc item2 = (MessageErrorDetails.FullErrorDetails.ErrorDesc)error;
                item = item2.item1;
                string errorDesc = item2.item2;
                // With two placeholders, the format gives a curried function of two arguments, and
                // InvokeFast applies both at once. For example, a description of "disk full" gives
                // "Error occurred: <number via %A>. Details: 'disk full'", with %s inserting the
                // description unchanged between single quotes.
                return FSharpFunc<MessageErrorDetails.ErrorNumber, string>.InvokeFast<string>(PrintfModule.PrintFormatToStringThen<FSharpFunc<MessageErrorDetails.ErrorNumber, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<MessageErrorDetails.ErrorNumber, FSharpFunc<string, string>>, Unit, string, string, Tuple<MessageErrorDetails.ErrorNumber, string>>("Error occurred: %A. Details: '%s'")), item, errorDesc);
            }
        }
    }
}
