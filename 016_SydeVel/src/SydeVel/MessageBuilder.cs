/*
 * Builds the JSON acknowledgement documents sent back for incoming requests, each a record with
 * MetaData, MessageHeader and an empty MessageDetails array. Every builder creates the same
 * Ack-typed MetaData from the caller's sequence number. Most builders then ask
 * Workers.Helpers.getStatusErrorAck to turn an AckStatus into the header's Status and
 * ErrorDetails. Each builder sets MessageID and Command for its request kind, and the job builders
 * copy the default outgoing message with the caller's job id, converting it with
 * transformJsonMessage into the header's Message. The methods keep no state of their own, so they
 * can be called in any order.
 */
using System;
using Microsoft.FSharp.Core;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using Validated = SydeVel.MessageTypeHelpers.Validated;
using Incoming = SydeVel.MessageTypeHelpers.Validated.Incoming;
using Outgoing = SydeVel.MessageTypeHelpers.Validated.Outgoing;

namespace SydeVel
{
  public static partial class MessageBuilder
  {
    /// <summary>
    /// Copies the caller's messageId and command into the header so the error ack names the request
    /// it answers. Unlike the job builders, it passes DefaultJsonMessage through
    /// transformJsonMessage unchanged, so no job id is added to the body.
    /// </summary>
    public static IJsonDocument buildErrorResponseMessage(string messageId, string command, Workers.Helpers.AckStatus status, int sequenceNumber)
    {
      // Only SequenceNumber comes from the caller and AckRequired is left as None. All six
      // builders rebuild this same record, so a change to its fields or values has to be made in
      // every one of them.
      var metaData = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("SequenceNumber", sequenceNumber),
        new Tuple<string, object>("Source", "PLACEHOLDER"),
        new Tuple<string, object>("Target", "PLACEHOLDER"),
        new Tuple<string, object>("Version", "PLACEHOLDER"),
        new Tuple<string, object>("MessageType", "Ack"),
        new Tuple<string, object>("AckRequired", FSharpOption<bool>.None),
        new Tuple<string, object>("SessionSignature", new Guid()),
      }, "");
      // Body for the header's Message field, produced by the same transform the job builders use.
      // That keeps its shape the same as theirs.
      var body = MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage);

      // The helper returns a pair: Item1 becomes the header Status and Item2 the ErrorDetails. How
      // each AckStatus maps to success or to error details is decided there, not in this class.
      var statusErrorAck = Workers.Helpers.getStatusErrorAck(status);
      FSharpOption<bool> ack = statusErrorAck.Item1;
      FSharpOption<IJsonDocument> errorDetails = statusErrorAck.Item2;
      // None of this class's builders sets Progress. Message wraps the transformed body in Some so
      // that the header carries it.
      FSharpOption<IJsonDocument> progress = FSharpOption<IJsonDocument>.None;
      FSharpOption<IJsonDocument> message = FSharpOption<IJsonDocument>.Some(body);

      // The field names and nesting here are what the receiver reads, so renaming or moving one
      // changes the wire format. MessageDetails is always an empty array of documents.
      var response = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("MetaData", metaData),
        new Tuple<string, object>("MessageHeader", JsonRuntime.CreateRecord(new[]
        {
          new Tuple<string, object>("MessageID", messageId),
          new Tuple<string, object>("Command", command),
          new Tuple<string, object>("ErrorDetails", errorDetails),
          new Tuple<string, object>("Status", ack),
          new Tuple<string, object>("Progress", progress),
          new Tuple<string, object>("Message", message),
        }, "")),
        new Tuple<string, object>("MessageDetails", new IJsonDocument[0])
      }, "");

      return response;
    }

    /// <summary>
    /// Takes no AckStatus and does not call getStatusErrorAck. The only caller input is the
    /// sequence number, and MessageID "Terminate" and Command "Session" are constants.
    /// </summary>
    public static IJsonDocument buildTerminateAckMessage(int sequenceNumber)
    {
      var metaData = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("SequenceNumber", sequenceNumber),
        new Tuple<string, object>("Source", "PLACEHOLDER"),
        new Tuple<string, object>("Target", "PLACEHOLDER"),
        new Tuple<string, object>("Version", "PLACEHOLDER"),
        new Tuple<string, object>("MessageType", "Ack"),
        new Tuple<string, object>("AckRequired", FSharpOption<bool>.None),
        new Tuple<string, object>("SessionSignature", new Guid()),
      }, "");

      // Status is fixed to Some(true) with no ErrorDetails, so this ack always reports success
      // whatever happened before it.
      FSharpOption<IJsonDocument> errorDetails = FSharpOption<IJsonDocument>.None;
      FSharpOption<bool> status = FSharpOption<bool>.Some(true);
      FSharpOption<IJsonDocument> progress = FSharpOption<IJsonDocument>.None;
      // Unlike every other builder here, the terminate ack carries no body, so Message is None.
      FSharpOption<IJsonDocument> message = FSharpOption<IJsonDocument>.None;

      var response = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("MetaData", metaData),
        new Tuple<string, object>("MessageHeader", JsonRuntime.CreateRecord(new[]
        {
          new Tuple<string, object>("MessageID", "Terminate"),
          new Tuple<string, object>("Command", "Session"),
          new Tuple<string, object>("ErrorDetails", errorDetails),
          new Tuple<string, object>("Status", status),
          new Tuple<string, object>("Progress", progress),
          new Tuple<string, object>("Message", message),
        }, "")),
        new Tuple<string, object>("MessageDetails", new IJsonDocument[0])
      }, "");

      return response;
    }

    /// <summary>
    /// Answers a HwDiagList request with the fixed Command "GetDiagsInfo". It returns the job id to
    /// the sender inside the message body.
    /// </summary>
    public static IJsonDocument buildHwDiagListAckMessage(FSharpOption<Guid> jobId, Workers.Helpers.AckStatus status, int sequenceNumber)
    {
      var metaData = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("SequenceNumber", sequenceNumber),
        new Tuple<string, object>("Source", "PLACEHOLDER"),
        new Tuple<string, object>("Target", "PLACEHOLDER"),
        new Tuple<string, object>("Version", "PLACEHOLDER"),
        new Tuple<string, object>("MessageType", "Ack"),
        new Tuple<string, object>("AckRequired", FSharpOption<bool>.None),
        new Tuple<string, object>("SessionSignature", new Guid()),
      }, "");

      // The JsonMessage constructor is positional, so jobId goes first and each remaining field is
      // copied from the default message in declaration order. Four builders repeat this list, so
      // adding, removing or reordering a JsonMessage field means editing all four.
      var basic = MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage;
      var body = MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(new MessageTypeHelpers.Validated.Outgoing.JsonMessage(
            jobId,
            basic.MessageID, basic.Command, basic.CorrelationID, basic.Message, basic.Duration,
            basic.Script, basic.Scripts, basic.DiagCategories, basic.TestsCompleted, basic.TestsRunning, basic.TestsQueued, basic.FullResultsLocation, basic.FilteredResultsLocation,
            basic.Devices, basic.Notifications, basic.StepInformation, basic.TestLog, basic.SystemScans, basic.SystemEvents, basic.SystemChanges, basic.NotificationId,
            basic.Result, basic.DateTime, basic.JobStatus, basic.Extension4, basic.BSODs));
      // The same status mapping as in the error response, so a failed status gives a Status and
      // ErrorDetails pair from the helper while the body still carries the job id.
      var statusErrorAck = Workers.Helpers.getStatusErrorAck(status);
      FSharpOption<bool> ack = statusErrorAck.Item1;
      FSharpOption<IJsonDocument> errorDetails = statusErrorAck.Item2;
      FSharpOption<IJsonDocument> progress = FSharpOption<IJsonDocument>.None;
      FSharpOption<IJsonDocument> message = FSharpOption<IJsonDocument>.Some(body);
      var response = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("MetaData", metaData),
        new Tuple<string, object>("MessageHeader", JsonRuntime.CreateRecord(new[]
        {
          new Tuple<string, object>("MessageID", "HwDiagList"),
          new Tuple<string, object>("Command", "GetDiagsInfo"),
          new Tuple<string, object>("ErrorDetails", errorDetails),
          new Tuple<string, object>("Status", ack),
          new Tuple<string, object>("Progress", progress),
          new Tuple<string, object>("Message", message),
        }, "")),
        new Tuple<string, object>("MessageDetails", new IJsonDocument[0])
      }, "");

      return response;
    }

    /// <summary>
    /// Same as the other job acks, except that Command is taken from the incoming request's command
    /// option instead of being fixed.
    /// </summary>
    public static IJsonDocument buildHwDeviceListAckMessage(FSharpOption<Incoming.HwDeviceList.HwDeviceCommand> command, FSharpOption<Guid> jobId, Workers.Helpers.AckStatus status, int sequenceNumber)
    {
      var metaData = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("SequenceNumber", sequenceNumber),
        new Tuple<string, object>("Source", "PLACEHOLDER"),
        new Tuple<string, object>("Target", "PLACEHOLDER"),
        new Tuple<string, object>("Version", "PLACEHOLDER"),
        new Tuple<string, object>("MessageType", "Ack"),
        new Tuple<string, object>("AckRequired", FSharpOption<bool>.None),
        new Tuple<string, object>("SessionSignature", new Guid()),
      }, "");

      // Body is built the same way as in buildHwDiagListAckMessage: default message fields with
      // jobId in the first position.
      var basic = MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage;
      var body = MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(new MessageTypeHelpers.Validated.Outgoing.JsonMessage(
            jobId,
            basic.MessageID, basic.Command, basic.CorrelationID, basic.Message, basic.Duration,
            basic.Script, basic.Scripts, basic.DiagCategories, basic.TestsCompleted, basic.TestsRunning, basic.TestsQueued, basic.FullResultsLocation, basic.FilteredResultsLocation,
            basic.Devices, basic.Notifications, basic.StepInformation, basic.TestLog, basic.SystemScans, basic.SystemEvents, basic.SystemChanges, basic.NotificationId,
            basic.Result, basic.DateTime, basic.JobStatus, basic.Extension4, basic.BSODs));
      var statusErrorAck = Workers.Helpers.getStatusErrorAck(status);
      FSharpOption<bool> ack = statusErrorAck.Item1;
      FSharpOption<IJsonDocument> errorDetails = statusErrorAck.Item2;
      FSharpOption<IJsonDocument> progress = FSharpOption<IJsonDocument>.None;
      FSharpOption<IJsonDocument> message = FSharpOption<IJsonDocument>.Some(body);
      // Command keeps this initial value when no command option was supplied.
      string commandResult = "";

      // An F# None option is null at run time, so this check tells None from Some before Value is
      // read. Reading Value on None would throw.
      if (command != null)
      {
        // Only two outcomes are possible. Some(GetSysInfoStatus) gives "GetSysInfoStatus", and any
        // other case of HwDeviceCommand gives "GetSysInfo".
        commandResult = command.Value.IsGetSysInfoStatus ? "GetSysInfoStatus" : "GetSysInfo";
      }
      var response = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("MetaData", metaData),
        new Tuple<string, object>("MessageHeader", JsonRuntime.CreateRecord(new[]
        {
          new Tuple<string, object>("MessageID", "HwDeviceList"),
          new Tuple<string, object>("Command", commandResult),
          new Tuple<string, object>("ErrorDetails", errorDetails),
          new Tuple<string, object>("Status", ack),
          new Tuple<string, object>("Progress", progress),
          new Tuple<string, object>("Message", message),
        }, "")),
        new Tuple<string, object>("MessageDetails", new IJsonDocument[0])
      }, "");

      return response;
    }

    /// <summary>
    /// Same shape as the HwDiagList ack, but with MessageID "HardwareTest" and the fixed Command
    /// "RunDiags". The job id again travels in the body.
    /// </summary>
    public static IJsonDocument buildHardwareTestAckMessage(FSharpOption<Guid> jobId, Workers.Helpers.AckStatus status, int sequenceNumber)
    {
      var metaData = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("SequenceNumber", sequenceNumber),
        new Tuple<string, object>("Source", "PLACEHOLDER"),
        new Tuple<string, object>("Target", "PLACEHOLDER"),
        new Tuple<string, object>("Version", "PLACEHOLDER"),
        new Tuple<string, object>("MessageType", "Ack"),
        new Tuple<string, object>("AckRequired", FSharpOption<bool>.None),
        new Tuple<string, object>("SessionSignature", new Guid()),
      }, "");
      // The same positional copy of the default message with the caller's jobId first. It must
      // stay in step with JsonMessage's constructor like the other three copies.
      var basic = MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage;
      var body = MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(new MessageTypeHelpers.Validated.Outgoing.JsonMessage(
            jobId,
            basic.MessageID, basic.Command, basic.CorrelationID, basic.Message, basic.Duration,
            basic.Script, basic.Scripts, basic.DiagCategories, basic.TestsCompleted, basic.TestsRunning, basic.TestsQueued, basic.FullResultsLocation, basic.FilteredResultsLocation,
            basic.Devices, basic.Notifications, basic.StepInformation, basic.TestLog, basic.SystemScans, basic.SystemEvents, basic.SystemChanges, basic.NotificationId,
            basic.Result, basic.DateTime, basic.JobStatus, basic.Extension4, basic.BSODs));
      var statusErrorAck = Workers.Helpers.getStatusErrorAck(status);
      FSharpOption<bool> ack = statusErrorAck.Item1;
      FSharpOption<IJsonDocument> errorDetails = statusErrorAck.Item2;
      FSharpOption<IJsonDocument> progress = FSharpOption<IJsonDocument>.None;
      FSharpOption<IJsonDocument> message = FSharpOption<IJsonDocument>.Some(body);
      var response = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("MetaData", metaData),
        new Tuple<string, object>("MessageHeader", JsonRuntime.CreateRecord(new[]
        {
          new Tuple<string, object>("MessageID", "HardwareTest"),
          new Tuple<string, object>("Command", "RunDiags"),
          new Tuple<string, object>("ErrorDetails", errorDetails),
          new Tuple<string, object>("Status", ack),
          new Tuple<string, object>("Progress", progress),
          new Tuple<string, object>("Message", message),
        }, "")),
        new Tuple<string, object>("MessageDetails", new IJsonDocument[0])
      }, "");

      return response;
    }

    /// <summary>
    /// Mirrors buildHwDeviceListAckMessage, but maps the settings operation to "Set" or "Get" by
    /// its union case tag.
    /// </summary>
    public static IJsonDocument buildPcDrSettingsAckMessage(FSharpOption<Incoming.PcDrSettings.PcDrSettingsOperation> command, FSharpOption<Guid> jobId, Workers.Helpers.AckStatus status, int sequenceNumber)
    {
      var metaData = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("SequenceNumber", sequenceNumber),
        new Tuple<string, object>("Source", "PLACEHOLDER"),
        new Tuple<string, object>("Target", "PLACEHOLDER"),
        new Tuple<string, object>("Version", "PLACEHOLDER"),
        new Tuple<string, object>("MessageType", "Ack"),
        new Tuple<string, object>("AckRequired", FSharpOption<bool>.None),
        new Tuple<string, object>("SessionSignature", new Guid()),
      }, "");

      // The job id goes into the body the same way as in the other job acks.
      var basic = MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage;
      var body = MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(new MessageTypeHelpers.Validated.Outgoing.JsonMessage(
            jobId,
            basic.MessageID, basic.Command, basic.CorrelationID, basic.Message, basic.Duration,
            basic.Script, basic.Scripts, basic.DiagCategories, basic.TestsCompleted, basic.TestsRunning, basic.TestsQueued, basic.FullResultsLocation, basic.FilteredResultsLocation,
            basic.Devices, basic.Notifications, basic.StepInformation, basic.TestLog, basic.SystemScans, basic.SystemEvents, basic.SystemChanges, basic.NotificationId,
            basic.Result, basic.DateTime, basic.JobStatus, basic.Extension4, basic.BSODs));
      var statusErrorAck = Workers.Helpers.getStatusErrorAck(status);
      FSharpOption<bool> ack = statusErrorAck.Item1;
      FSharpOption<IJsonDocument> errorDetails = statusErrorAck.Item2;
      FSharpOption<IJsonDocument> progress = FSharpOption<IJsonDocument>.None;
      FSharpOption<IJsonDocument> message = FSharpOption<IJsonDocument>.Some(body);

      // Command stays at this initial value when the operation option is None.
      string commandResult = "";

      // Null here means the operation option is None. The switch that follows reads Value, which
      // is only valid for Some.
      if (command != null)
      {
        // Tag is the union case index. Only tag 1 gives "Set", while tag 0 and any other case,
        // including ones added to the union later, fall into default and give "Get".
        switch (command.Value.Tag)
        {
          case 1 /* Set */: commandResult = "Set"; break;
          default: commandResult = "Get"; break;
        }
      }

      var response = JsonRuntime.CreateRecord(new[]
      {
        new Tuple<string, object>("MetaData", metaData),
        new Tuple<string, object>("MessageHeader", JsonRuntime.CreateRecord(new[]
        {
          new Tuple<string, object>("MessageID", "PcDrSettings"),
          new Tuple<string, object>("Command", commandResult),
          new Tuple<string, object>("ErrorDetails", errorDetails),
          new Tuple<string, object>("Status", ack),
          new Tuple<string, object>("Progress", progress),
          new Tuple<string, object>("Message", message),
        }, "")),
        new Tuple<string, object>("MessageDetails", new IJsonDocument[0])
      }, "");

      return response;
    }

    /// <summary>
    /// Exposes FSharpx's EitherBuilder, the Choice computation-expression builder, through
    /// MessageBuilder. Callers can then chain Choice-returning steps with it without referring to
    /// FSharpx.Choice directly.
    /// </summary>
    public static FSharpx.Choice.EitherBuilder either { get { return FSharpx.Choice.choose; } }

  }
}
