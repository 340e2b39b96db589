/*
 * Builds the JSON of outgoing messages. A JsonMessage holds the 27 slots of a message body, and
 * transformJsonMessage turns it into a JSON record that leaves out every unset slot.
 * outgoingMessage wraps that record as the Message of a header inside a MetaData, MessageHeader
 * and MessageDetails envelope. The envelope it builds is a New message with sequence number 0,
 * placeholder source, target and version, and an empty MessageDetails array. JsonMessageSettings
 * carries the settings part of a settings message, and DefaultJsonMessage gives a body with every
 * slot unset.
 */
using System;
using System.Collections.Generic;
using FSharp.Data;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using Microsoft.FSharp.Core;

namespace SydeVel
{
    public static partial class MessageTypeHelpers
    {
        public static partial class Validated
        {
            /// <summary>
            /// The body ("Message") of every outgoing message: one record of 27 slots, filled by
            /// position. The slot types follow the builders that fill them (job id, text, duration,
            /// the test, device, history and change arrays, notification result, job status).
            /// </summary>
            public static class Outgoing
            {
                /// <summary>
                /// Unset means None for option slots and null or an empty array for array slots;
                /// transformJsonMessage writes neither.
                /// </summary>
                [Serializable]
                public sealed class JsonMessage
                {
                    /// <summary>
                    /// All 27 arguments are positional and many share a type, so swapping two
                    /// string options such as message and command still compiles and moves text
                    /// between JSON properties.
                    /// </summary>
                    public JsonMessage(FSharpOption<Guid> jobId, FSharpOption<string> messageId, FSharpOption<string> command, FSharpOption<string> correlationId,
                        FSharpOption<string> message, FSharpOption<int> duration, FSharpOption<IJsonDocument> script, FSharpOption<IJsonDocument[]> scripts,
                        IJsonDocument[] diagCategories, IJsonDocument[] testsCompleted, IJsonDocument[] testsRunning, IJsonDocument[] testsQueued, FSharpOption<string> fullResultsLocation,
                        FSharpOption<string> filteredResultsLocation, IJsonDocument[] devices, IJsonDocument[] notifications, IJsonDocument[] stepInformation, FSharpOption<string> testLog,
                        IJsonDocument[] systemScans, IJsonDocument[] systemEvents, IJsonDocument[] systemChanges, FSharpOption<string> notificationId, FSharpOption<string> result,
                        FSharpOption<string> dateTime, FSharpOption<string> jobStatus, FSharpOption<string> extension4, IJsonDocument[] bsods)
                    {
                        // Each argument is stored as given, arrays included, with no null check.
                        this.JobID = jobId; this.MessageID = messageId; this.Command = command; this.CorrelationID = correlationId; this.Message = message; this.Duration = duration; this.Script = script;
                        this.Scripts = scripts; this.DiagCategories = diagCategories; this.TestsCompleted = testsCompleted; this.TestsRunning = testsRunning; this.TestsQueued = testsQueued; this.FullResultsLocation = fullResultsLocation; this.FilteredResultsLocation = filteredResultsLocation;
                        this.Devices = devices; this.Notifications = notifications; this.StepInformation = stepInformation; this.TestLog = testLog; this.SystemScans = systemScans; this.SystemEvents = systemEvents; this.SystemChanges = systemChanges;
                        this.NotificationId = notificationId; this.Result = result; this.DateTime = dateTime; this.JobStatus = jobStatus; this.Extension4 = extension4; this.BSODs = bsods;
                    }

                    public FSharpOption<Guid> JobID { get; }
                    public FSharpOption<string> MessageID { get; }
                    public FSharpOption<string> Command { get; }
                    public FSharpOption<string> CorrelationID { get; }
                    public FSharpOption<string> Message { get; }
                    public FSharpOption<int> Duration { get; }
                    /// <summary>
                    /// When set, the document is written as its own JSON value, with no conversion.
                    /// </summary>
                    public FSharpOption<IJsonDocument> Script { get; }
                    /// <summary>
                    /// None and Some of an empty array are both left out, since the option is
                    /// unwrapped and the empty array then skipped.
                    /// </summary>
                    public FSharpOption<IJsonDocument[]> Scripts { get; }
                    /// <summary>
                    /// For the bare array slots, null or empty is left out and a non-empty array is
                    /// converted through CreateRecord.
                    /// </summary>
                    public IJsonDocument[] DiagCategories { get; }
                    public IJsonDocument[] TestsCompleted { get; }
                    public IJsonDocument[] TestsRunning { get; }
                    public IJsonDocument[] TestsQueued { get; }
                    public FSharpOption<string> FullResultsLocation { get; }
                    public FSharpOption<string> FilteredResultsLocation { get; }
                    public IJsonDocument[] Devices { get; }
                    public IJsonDocument[] Notifications { get; }
                    public IJsonDocument[] StepInformation { get; }
                    public FSharpOption<string> TestLog { get; }
                    public IJsonDocument[] SystemScans { get; }
                    public IJsonDocument[] SystemEvents { get; }
                    public IJsonDocument[] SystemChanges { get; }
                    public FSharpOption<string> NotificationId { get; }
                    public FSharpOption<string> Result { get; }
                    public FSharpOption<string> DateTime { get; }
                    public FSharpOption<string> JobStatus { get; }
                    public FSharpOption<string> Extension4 { get; }
                    public IJsonDocument[] BSODs { get; }
                }

                /// <summary>The settings part of an outgoing settings message (all unset by default).</summary>
                [Serializable]
                public sealed class JsonMessageSettings
                {
                    /// <summary>
                    /// Holds the incoming settings without Context, with ProxyType as plain text
                    /// rather than MessageProxyType.
                    /// </summary>
                    public JsonMessageSettings(FSharpOption<string> locale, FSharpOption<string> proxyType, FSharpOption<int> proxyPort, FSharpOption<string> proxyUrl,
                        FSharpOption<string> proxyUser, FSharpOption<string> proxyPassword, FSharpOption<bool> upload, FSharpOption<bool> download,
                        FSharpOption<bool> notificationLow, FSharpOption<bool> notificationMedium, FSharpOption<bool> notificationHigh,
                        FSharpOption<string> entitlement, FSharpOption<string> dailySyncTime)
                    {
                        // Stored as given; an unset setting is None.
                        Locale = locale; ProxyType = proxyType; ProxyPort = proxyPort; ProxyURL = proxyUrl; ProxyUser = proxyUser; ProxyPassword = proxyPassword;
                        Upload = upload; Download = download; NotificationLow = notificationLow; NotificationMedium = notificationMedium;
                        NotificationHigh = notificationHigh; Entitlement = entitlement; DailySyncTime = dailySyncTime;
                    }

                    public FSharpOption<string> Locale { get; }
                    public FSharpOption<string> ProxyType { get; }
                    public FSharpOption<int> ProxyPort { get; }
                    public FSharpOption<string> ProxyURL { get; }
                    public FSharpOption<string> ProxyUser { get; }
                    public FSharpOption<string> ProxyPassword { get; }
                    public FSharpOption<bool> Upload { get; }
                    public FSharpOption<bool> Download { get; }
                    public FSharpOption<bool> NotificationLow { get; }
                    public FSharpOption<bool> NotificationMedium { get; }
                    public FSharpOption<bool> NotificationHigh { get; }
                    public FSharpOption<string> Entitlement { get; }
                    public FSharpOption<string> DailySyncTime { get; }
                }

                /// <summary>The message with every slot unset: no job id, no text, empty arrays.</summary>
                public static JsonMessage DefaultJsonMessage => global::SydeVel.StartupCode.MessageTypeHelpers.DefaultMessage;

                /// <summary>A new message (MessageType New, not a reply) of the id and command carrying the body.</summary>
                public static IJsonDocument outgoingMessage(string messageId, string command, JsonMessage message)
                {
                    // SequenceNumber 0 and MessageType "New" are fixed; Source, Target and Version
                    // carry MessageConstants.Placeholder, and AckRequired is passed as None.
                    IJsonDocument metaData = JsonRuntime.CreateRecord(new[]
                    {
                        new Tuple<string, object>("SequenceNumber", 0),
                        new Tuple<string, object>("Source", MessageConstants.Placeholder),
                        new Tuple<string, object>("Target", MessageConstants.Placeholder),
                        new Tuple<string, object>("Version", MessageConstants.Placeholder),
                        new Tuple<string, object>("MessageType", "New"),
                        new Tuple<string, object>("AckRequired", (FSharpOption<bool>)null),
                        new Tuple<string, object>("SessionSignature", Guid.Empty)
                    }, "");
                    // ErrorDetails, Status and Progress are passed as None; the body goes in as
                    // Some, so the header built here always has a Message.
                    IJsonDocument header = JsonRuntime.CreateRecord(new[]
                    {
                        new Tuple<string, object>("MessageID", messageId),
                        new Tuple<string, object>("Command", command),
                        new Tuple<string, object>("ErrorDetails", (FSharpOption<IJsonDocument>)null),
                        new Tuple<string, object>("Status", (FSharpOption<bool>)null),
                        new Tuple<string, object>("Progress", (FSharpOption<IJsonDocument>)null),
                        new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(transformJsonMessage(message)))
                    }, "");
                    // The three top-level properties; MessageDetails is an empty array in every
                    // message built here.
                    return JsonRuntime.CreateRecord(new[]
                    {
                        new Tuple<string, object>("MetaData", metaData),
                        new Tuple<string, object>("MessageHeader", header),
                        new Tuple<string, object>("MessageDetails", new IJsonDocument[0])
                    }, "");
                }

                /// <summary>
                /// The JSON of a message body: each slot under its name, slots left unset (None or an
                /// empty array) are not written.
                /// </summary>
                public static IJsonDocument transformJsonMessage(JsonMessage m)
                {
                    // Properties are appended in the order of the Add calls below, and that order
                    // is their order in the JSON.
                    var fields = new List<Tuple<string, JsonValue>>();
                    // Dispatches on the runtime type of the slot. At run time an F# None is null,
                    // so the null case skips None of every type as well as null arrays.
                    void Add(string name, object value)
                    {
                        switch (value)
                        {
                            case null: return;
                            case IJsonDocument[] array when array.Length == 0: return;
                            // Unwraps and checks again, so Some of an empty array is skipped like
                            // a bare empty array.
                            case FSharpOption<IJsonDocument[]> option: Add(name, option.Value); return;
                            // A document is taken as its JsonValue directly.
                            case FSharpOption<IJsonDocument> option: fields.Add(Tuple.Create(name, option.Value.JsonValue)); return;
                        }
                        // Any other value (Some string, Some int, Some Guid, a non-empty array) is
                        // converted by building a one-property record and lifting its single value
                        // out, so slots are converted exactly as CreateRecord converts record
                        // properties.
                        var record = JsonRuntime.CreateRecord(new[] { Tuple.Create(name, value) }, "");
                        // The cast and index 0 hold because the record just built has one
                        // property, the one named here.
                        fields.Add(Tuple.Create(name, ((JsonValue.Record)record.JsonValue).properties[0].Item2));
                    }
                    // The JSON names are spelled here by hand, not taken from the properties, so
                    // renaming a property does not change the output.
                    Add("JobID", m.JobID); Add("MessageID", m.MessageID); Add("Command", m.Command); Add("CorrelationID", m.CorrelationID);
                    Add("Message", m.Message); Add("Duration", m.Duration); Add("Script", m.Script); Add("Scripts", m.Scripts);
                    Add("DiagCategories", m.DiagCategories); Add("TestsCompleted", m.TestsCompleted); Add("TestsRunning", m.TestsRunning); Add("TestsQueued", m.TestsQueued);
                    Add("FullResultsLocation", m.FullResultsLocation); Add("FilteredResultsLocation", m.FilteredResultsLocation); Add("Devices", m.Devices); Add("Notifications", m.Notifications);
                    Add("StepInformation", m.StepInformation); Add("TestLog", m.TestLog); Add("SystemScans", m.SystemScans); Add("SystemEvents", m.SystemEvents);
                    Add("SystemChanges", m.SystemChanges); Add("NotificationId", m.NotificationId); Add("Result", m.Result); Add("DateTime", m.DateTime);
                    Add("JobStatus", m.JobStatus); Add("Extension4", m.Extension4); Add("BSODs", m.BSODs);
                    // Wraps the kept properties as one JSON record; an all-unset body gives a
                    // record with no properties.
                    return JsonDocument.Create(JsonValue.NewRecord(fields.ToArray()), "");
                }
            }
        }
    }
}
