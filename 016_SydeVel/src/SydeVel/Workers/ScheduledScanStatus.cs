/*
 * Builds and registers a job that reports whether the system is idle for a scheduled scan.
 * createScheduledScanStatusAsync creates a job id and a delayed async, StatusWorker, which on
 * start awaits Helpers.asyncIdleCheck and hands the boolean to SendStatus. SendStatus builds the
 * JSON reply with buildScheduledScanStatus_Response and passes it to the sender function. The job
 * reaches a job processor only when the returned RegisterJob function is invoked with that
 * processor, and the idle check does not run when the job is created.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using FSharpx.Control;
using PhobosInterface;
using FSharp.Data.Runtime.BaseTypes;
using FSharp.Data.Runtime;

namespace SydeVel.Workers
{
  public static class ScheduledScanStatus
  {
    /// <summary>
    /// The result is one record of three parts: MetaData, MessageHeader and an empty MessageDetails
    /// array. Only jobId and systemIdle vary between calls.
    /// </summary>
    public static IJsonDocument buildScheduledScanStatus_Response(Guid jobId, bool systemIdle)
    {
      Logger.Log.Trace("buildScheduledScanStatus_Response");
      // MetaData uses only fixed values: sequence number 0, MessageType "New", AckRequired null
      // and Guid.Empty as SessionSignature, so nothing in it depends on the inputs.
      var metaData = (IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[] { new Tuple<string, object>("SequenceNumber", (object)0), new Tuple<string, object>("Source", (object)"PLACEHOLDER"), new Tuple<string, object>("Target", (object)"PLACEHOLDER"), new Tuple<string, object>("Version", (object)"PLACEHOLDER"), new Tuple<string, object>("MessageType", (object)"New"), new Tuple<string, object>("AckRequired", (object)null), new Tuple<string, object>("SessionSignature", (object)Guid.Empty) }
        , "");
      // Only the job id is set on the outgoing message, and every other field is taken from
      // DefaultJsonMessage. transformJsonMessage turns it into a JSON document, which is nested
      // below as MessageHeader.Message rather than used as the header itself.
      var messageHeader = MessageTypeHelpers.Validated.Outgoing.transformJsonMessage(new MessageTypeHelpers.Validated.Outgoing.JsonMessage(FSharpOption<Guid>.Some(jobId), MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.MessageID, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Command, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.CorrelationID, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Message, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Duration, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Script, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Scripts, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DiagCategories, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsCompleted, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsRunning, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestsQueued, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FullResultsLocation, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.FilteredResultsLocation, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Devices, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Notifications, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.StepInformation, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.TestLog, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemScans, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemEvents, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.SystemChanges, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.NotificationId, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Result, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.DateTime, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.JobStatus, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.Extension4, MessageTypeHelpers.Validated.Outgoing.DefaultJsonMessage.BSODs));

      // Status carries systemIdle wrapped in Some, so true means the idle check reported idle.
      // Command is "Ready" whatever the check returned, and ErrorDetails and Progress are null.
      return (IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[] { new Tuple<string, object>("MetaData", (object)metaData), new Tuple<string, object>("MessageHeader", (object)((IJsonDocument)JsonRuntime.CreateRecord(new Tuple<string, object>[] { new Tuple<string, object>("MessageID", (object)"ScheduledScan"), new Tuple<string, object>("Command", (object)"Ready"), new Tuple<string, object>("ErrorDetails", (object)null), new Tuple<string, object>("Status", (object)FSharpOption<bool>.Some(systemIdle)), new Tuple<string, object>("Progress", (object)null), new Tuple<string, object>("Message", (object)FSharpOption<IJsonDocument>.Some(messageHeader)) }
        , ""))), new Tuple<string, object>("MessageDetails", (object)new IJsonDocument[]{}) }
        , "");
    }

    /// <summary>
    /// Each call yields a new job id, so calling it twice gives two separate jobs. The
    /// isInternalJob flag is passed to the job unchanged.
    /// </summary>
    public static FSharpFunc<AutoCancelAgent<JobProcessor.JobProcessorInfo<object>>, Helpers.RegistrationResponse> createScheduledScanStatusAsync(FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, bool isInternalJob)
    {
      Logger.Log.Info("createScheduledScanStatusAsync");
      var job_id = Guid.NewGuid();
      // Delay wraps the worker so the idle check and the send happen only when the async is
      // started, not while the job is being built.
      FSharpAsync<Unit> canJobStart_Async = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new StatusWorker(torritixSender, phobos, job_id));
      // The token source is handed to the job; this method keeps no reference to it and never
      // cancels it.
      var tokenSource = new CancellationTokenSource();
      var job = new JobProcessor.ZENRILINJob(job_id, null, tokenSource, isInternalJob, JobProcessor.JobType.ScheduledScan, canJobStart_Async);
      // Registration is deferred: the caller supplies the job processor agent later, and
      // RegisterJob forwards the job and that agent to Helpers.registerJob.
      return new RegisterJob(job);
    }

    [Serializable]
    internal sealed class SendStatus : FSharpFunc<bool, FSharpAsync<Unit>>
    {
      public FSharpFunc<IJsonDocument, Unit> torritixSender;
      public Guid jobId;

      internal SendStatus(FSharpFunc<IJsonDocument, Unit> torritixSender, Guid jobId)
      {
        this.torritixSender = torritixSender;
        this.jobId = jobId;
      }

      /// <summary>
      /// Sending is synchronous through torritixSender; the returned async only completes with unit
      /// afterward.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(bool systemIdle)
      {
        // One response is sent for each invocation, carrying the idle flag produced by the idle
        // check.
        torritixSender.Invoke(buildScheduledScanStatus_Response(jobId, systemIdle));
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<Unit>(null);
      }
    }

    [Serializable]
    internal sealed class StatusWorker : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public FSharpFunc<IJsonDocument, Unit> torritixSender;
      public IPhobos phobos;
      public Guid jobId;

      internal StatusWorker(FSharpFunc<IJsonDocument, Unit> torritixSender, IPhobos phobos, Guid jobId)
      {
        this.torritixSender = torritixSender;
        this.phobos = phobos;
        this.jobId = jobId;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        Logger.Log.Info("ScheduledScanStatus async worker started");
        // The check uses the phobos instance captured when the job was created.
        FSharpAsync<bool> idleCheck = Helpers.asyncIdleCheck(phobos);
        // Bind feeds the boolean from idleCheck to SendStatus, so the response is built only after
        // the check completes; if the check fails, nothing is sent.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<bool, Unit>(idleCheck, new SendStatus(torritixSender, jobId));
      }
    }

    [Serializable]
    internal sealed class RegisterJob : FSharpFunc<AutoCancelAgent<JobProcessor.JobProcessorInfo<object>>, Helpers.RegistrationResponse>
    {
      public JobProcessor.ZENRILINJob job;

      internal RegisterJob(JobProcessor.ZENRILINJob job)
      {
        this.job = job;
      }

      /// <summary>
      /// Returns whatever Helpers.registerJob reports for this job and agent, without inspecting
      /// it.
      /// </summary>
      public override Helpers.RegistrationResponse Invoke(AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor)
      {
        return Helpers.registerJob(job, jobProcessor);
      }
    }
  }
}
