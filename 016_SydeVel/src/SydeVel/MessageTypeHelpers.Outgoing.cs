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
                [Serializable]
                public sealed class JsonMessage
                {
                    public JsonMessage(FSharpOption<Guid> avy, FSharpOption<string> avz, FSharpOption<string> awa, FSharpOption<string> awb,
                        FSharpOption<string> awc, FSharpOption<int> awd, FSharpOption<IJsonDocument> awe, FSharpOption<IJsonDocument[]> awf,
                        IJsonDocument[] awg, IJsonDocument[] awh, IJsonDocument[] awi, IJsonDocument[] awj, FSharpOption<string> awk,
                        FSharpOption<string> awl, IJsonDocument[] awm, IJsonDocument[] awn, IJsonDocument[] awo, FSharpOption<string> awp,
                        IJsonDocument[] awq, IJsonDocument[] awr, IJsonDocument[] aws, FSharpOption<string> awt, FSharpOption<string> awu,
                        FSharpOption<string> awv, FSharpOption<string> aww, FSharpOption<string> awx, IJsonDocument[] awy)
                    {
                        this.avy = avy; this.avz = avz; this.awa = awa; this.awb = awb; this.awc = awc; this.awd = awd; this.awe = awe;
                        this.awf = awf; this.awg = awg; this.awh = awh; this.awi = awi; this.awj = awj; this.awk = awk; this.awl = awl;
                        this.awm = awm; this.awn = awn; this.awo = awo; this.awp = awp; this.awq = awq; this.awr = awr; this.aws = aws;
                        this.awt = awt; this.awu = awu; this.awv = awv; this.aww = aww; this.awx = awx; this.awy = awy;
                    }

                    public FSharpOption<Guid> avy { get; }
                    public FSharpOption<string> avz { get; }
                    public FSharpOption<string> awa { get; }
                    public FSharpOption<string> awb { get; }
                    public FSharpOption<string> awc { get; }
                    public FSharpOption<int> awd { get; }
                    public FSharpOption<IJsonDocument> awe { get; }
                    public FSharpOption<IJsonDocument[]> awf { get; }
                    public IJsonDocument[] awg { get; }
                    public IJsonDocument[] awh { get; }
                    public IJsonDocument[] awi { get; }
                    public IJsonDocument[] awj { get; }
                    public FSharpOption<string> awk { get; }
                    public FSharpOption<string> awl { get; }
                    public IJsonDocument[] awm { get; }
                    public IJsonDocument[] awn { get; }
                    public IJsonDocument[] awo { get; }
                    public FSharpOption<string> awp { get; }
                    public IJsonDocument[] awq { get; }
                    public IJsonDocument[] awr { get; }
                    public IJsonDocument[] aws { get; }
                    public FSharpOption<string> awt { get; }
                    public FSharpOption<string> awu { get; }
                    public FSharpOption<string> awv { get; }
                    public FSharpOption<string> aww { get; }
                    public FSharpOption<string> awx { get; }
                    public IJsonDocument[] awy { get; }
                }

                /// <summary>The settings part of an outgoing settings message (all unset by default).</summary>
                [Serializable]
                public sealed class JsonMessageSettings
                {
                    public JsonMessageSettings(FSharpOption<string> locale, FSharpOption<string> proxyType, FSharpOption<int> proxyPort, FSharpOption<string> proxyUrl,
                        FSharpOption<string> proxyUser, FSharpOption<string> proxyPassword, FSharpOption<bool> upload, FSharpOption<bool> download,
                        FSharpOption<bool> notificationLow, FSharpOption<bool> notificationMedium, FSharpOption<bool> notificationHigh,
                        FSharpOption<string> entitlement, FSharpOption<string> dailySyncTime)
                    {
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
                    IJsonDocument header = JsonRuntime.CreateRecord(new[]
                    {
                        new Tuple<string, object>("MessageID", messageId),
                        new Tuple<string, object>("Command", command),
                        new Tuple<string, object>("ErrorDetails", (FSharpOption<IJsonDocument>)null),
                        new Tuple<string, object>("Status", (FSharpOption<bool>)null),
                        new Tuple<string, object>("Progress", (FSharpOption<IJsonDocument>)null),
                        new Tuple<string, object>("Message", FSharpOption<IJsonDocument>.Some(transformJsonMessage(message)))
                    }, "");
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
                    var fields = new List<Tuple<string, JsonValue>>();
                    void Add(string name, object value)
                    {
                        switch (value)
                        {
                            case null: return;
                            case IJsonDocument[] array when array.Length == 0: return;
                            case FSharpOption<IJsonDocument[]> option: Add(name, option.Value); return;
                            case FSharpOption<IJsonDocument> option: fields.Add(Tuple.Create(name, option.Value.JsonValue)); return;
                        }
                        var record = JsonRuntime.CreateRecord(new[] { Tuple.Create(name, value) }, "");
                        fields.Add(Tuple.Create(name, ((JsonValue.Record)record.JsonValue).properties[0].Item2));
                    }
                    Add("JobID", m.avy); Add("MessageID", m.avz); Add("Command", m.awa); Add("CorrelationID", m.awb);
                    Add("Message", m.awc); Add("Duration", m.awd); Add("Script", m.awe); Add("Scripts", m.awf);
                    Add("DiagCategories", m.awg); Add("TestsCompleted", m.awh); Add("TestsRunning", m.awi); Add("TestsQueued", m.awj);
                    Add("FullResultsLocation", m.awk); Add("FilteredResultsLocation", m.awl); Add("Devices", m.awm); Add("Notifications", m.awn);
                    Add("StepInformation", m.awo); Add("TestLog", m.awp); Add("SystemScans", m.awq); Add("SystemEvents", m.awr);
                    Add("SystemChanges", m.aws); Add("NotificationId", m.awt); Add("Result", m.awu); Add("DateTime", m.awv);
                    Add("JobStatus", m.aww); Add("Extension4", m.awx); Add("BSODs", m.awy);
                    return JsonDocument.Create(JsonValue.NewRecord(fields.ToArray()), "");
                }
            }
        }
    }
}
