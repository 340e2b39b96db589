/*
 * Drives one hardware diagnostic job against Phobos by composing F# async workflows from C#. The
 * worker restarts a shared stopwatch and checks for system information, then either runs
 * diagnostics or reports that the information is missing. Starting a script wires each observer
 * result into a mailbox processor, whose receive loop passes results on to a handler. At script
 * completion the XML loggers are flushed and a JSON response carrying elapsed seconds is sent.
 * Cancellation aborts the script and waits for completion, and falls back to the token source on
 * timeout.
 */
using System;
using System.Threading;
using SydeVel;
using FSharp.Data;
using FSharp.Data.Runtime.BaseTypes;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using FSharpx.Control;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Phobos.Reaver.ScriptObserver;
using Phobos.Reaver.JobProcessing;

namespace SydeVel.Workers
{
  using RunDiags = MessageTypeHelpers.Validated.Incoming.HardwareTest.RunDiags;

  public static partial class HardwareTest
  {
    /// <summary>
    /// Exposes F#'s default async builder so that C# can chain Bind, Zero, Return and Using in
    /// place of a computation expression.
    /// </summary>
    private static FSharpAsyncBuilder Async
    {
      get { return ExtraTopLevelOperators.DefaultAsyncBuilder; }
    }

    /// <summary>
    /// F# APIs take FSharpFunc values, so each C# lambda passed to the builder or a mailbox is
    /// wrapped here.
    /// </summary>
    private static FSharpFunc<T, TResult> ToFSharpFunc<T, TResult>(Converter<T, TResult> function)
    {
      return FSharpFunc<T, TResult>.FromConverter(function);
    }

    // Waits for the next script observer result and hands it to the result handler.
    private static FSharpAsync<Unit> ReceiveScriptResult(
      HardwareTestMBPResources mbpResources,
      FSharpMailboxProcessor<ScriptObserverResults> inbox,
      FSharpMap<string, string> resolvedProxyGuids)
    {
      // A null timeout is F#'s None, so the receive waits with no timeout; whether the receive
      // repeats depends on the async that HandleScriptResult returns.
      return Async.Bind(
        inbox.Receive(null),
        ToFSharpFunc<ScriptObserverResults, FSharpAsync<Unit>>(
          result => HandleScriptResult(mbpResources, inbox, resolvedProxyGuids, result)));
    }

    private static Unit FlushAndSendJSONScript(
      FSharpFunc<IJsonDocument, Unit> responseSender,
      PhobosInterface.IPhobos phobos,
      Guid jobId,
      string filteredXmlOutputPath,
      Stopwatch sw,
      ScriptObserverRecords.ScriptComplete scriptCompletion,
      FSharpMap<string, string> resolvedProxyGuids)
    {
      // The flush result is only logged, so a failed flush still lets the response be built and
      // sent.
      bool flushed = phobos.FlushXmlDiagLoggers();
      Logger.Log.Info("Sent XML diaglogappender flush request: {0}", flushed);
      // Partial seconds round up, so 12.3 s becomes 13 and exactly 0 s stays 0; multiplying by 1
      // leaves the value unchanged.
      int elapsedSeconds = (int)Math.Ceiling(sw.Elapsed.TotalSeconds) * 1;
      return responseSender.Invoke(
        buildHardwareTest_ScriptComplete_Response(phobos, scriptCompletion, jobId, elapsedSeconds, filteredXmlOutputPath, resolvedProxyGuids));
    }

    /// <summary>
    /// The logging, stopwatch restart, Phobos check and missing-information message all run when
    /// this method is called, not when the returned async is started; only the work inside
    /// RunDiagnostics's async is deferred.
    /// </summary>
    private static FSharpAsync<Unit> StartHardwareTestWorker(
      FSharpFunc<IJsonDocument, Unit> responseSender,
      PhobosInterface.IPhobos phobos,
      RunDiags diags,
      AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor,
      Guid jobId,
      CancellationTokenSource cancel,
      string filteredXmlOutputPath,
      FSharpFunc<Stopwatch, FSharpFunc<ScriptObserverRecords.ScriptComplete, FSharpFunc<FSharpMap<string, string>, Unit>>> flushAndSendJSONScript,
      Stopwatch sw)
    {
      Logger.Log.Info("HardwareTest async worker started");
      // Restarting from zero makes the elapsed seconds later reported cover only this job.
      sw.Reset();
      sw.Start();
      Logger.Log.Info("Waiting on system information present check from Phobos...");
      bool systemInformationPresent = phobos.CheckSystemInformationPresent();
      Logger.Log.Info("System information present check received from Phobos");

      FSharpAsync<Unit> work;
      if (systemInformationPresent)
      {
        Logger.Log.Info("System information was present, starting diagnostics");
        work = Async.Bind(
          RunDiagnostics(responseSender, phobos, diags, jobProcessor, jobId, cancel, filteredXmlOutputPath, flushAndSendJSONScript, sw),
          ToFSharpFunc<Unit, FSharpAsync<Unit>>(_ =>
          {
            Logger.Log.Info("Diagnostics job completed");
            return Async.Zero();
          }));
      }
      else
      {
        Logger.Log.Warn("Attempted to start diagnostics without system information present");
        SendSystemInformationMissing(responseSender, jobId, sw);
        work = Async.Zero();
      }

      // Both branches already yield unit, so this bind only ends the workflow with an explicit
      // unit result.
      return Async.Bind(work, ToFSharpFunc<Unit, FSharpAsync<Unit>>(_ => Async.Return<Unit>(null)));
    }

    private static Unit CancelHardwareTest(
      PhobosInterface.IPhobos phobos,
      Guid jobId,
      CancellationTokenSource cancel,
      AutoCancelAgent<DiagnosticState> diagnosticState)
    {
      Logger.Log.Info("Cancellation task for HardwareDiag started, aborting current script");
      try
      {
        Logger.Log.Info("AsyncCancelWork: Waiting on script complete from Phobos...");
        bool aborted = phobos.AbortDiagnosticScript();
        Logger.Log.Info("Abort Success : {0}", aborted);
        // Blocking here means TerminateMBP is posted only after the wait returns without throwing.
        FSharpAsync.RunSynchronously(WaitForDiagnosticCompletion(diagnosticState, null), null, null);
        diagnosticState.Post(DiagnosticState.TerminateMBP);
      }
      catch (TimeoutException)
      {
        Logger.Log.Debug("Cancellation task for Job: {0} has timed out.", (object)jobId);
        try
        {
          cancel.Cancel();
        }
        catch (Exception ex)
        {
          Logger.Log.Error(ex, "Error occurred when attempting cancellation of HardwareTest");
        }
      }
      return null;
    }

    private static FSharpAsync<Unit> StartDiagnosticWithResource(
      FSharpAsync<IDisposable> resource,
      PhobosInterface.IPhobos phobos,
      RunDiags diags,
      FSharpMailboxProcessor<ScriptObserverResults> hardwareTestSync)
    {
      // Using disposes the acquired resource when StartDiagnostic's async ends, and the script is
      // started only after the resource has been acquired.
      return Async.Bind(
        resource,
        ToFSharpFunc<IDisposable, FSharpAsync<Unit>>(acquired =>
          Async.Using(
            acquired,
            ToFSharpFunc<IDisposable, FSharpAsync<Unit>>(_ => StartDiagnostic(phobos, diags, hardwareTestSync)))));
    }

    private static FSharpAsync<Unit> StartDiagnostic(
      PhobosInterface.IPhobos phobos,
      RunDiags diags,
      FSharpMailboxProcessor<ScriptObserverResults> hardwareTestSync)
    {
      Logger.Log.Info("Attempting to start diagnostic");
      // Results arrive later through this callback, which posts each one into the mailbox; the
      // returned Async.Zero does not wait for the script.
      FSharpFunc<ScriptObserverResults, Unit> onResult = ToFSharpFunc<ScriptObserverResults, Unit>(result =>
      {
        hardwareTestSync.Post(result);
        return null;
      });

      bool started;
      // DeviceId passes only a device value, ScriptLimitedDevice passes both script and device,
      // and every other case is treated as Script.
      RunDiags.DeviceId device = diags as RunDiags.DeviceId;
      RunDiags.ScriptLimitedDevice limitedDevice = diags as RunDiags.ScriptLimitedDevice;
      if (device != null)
      {
        started = phobos.RunDiagnosticScript(onResult, null, FSharpOption<string>.Some(device.Item1), device.Item2);
      }
      else if (limitedDevice != null)
      {
        started = phobos.RunDiagnosticScript(
          onResult,
          FSharpOption<string>.Some(limitedDevice.Item1),
          FSharpOption<string>.Some(limitedDevice.Item2),
          limitedDevice.Item3);
      }
      else
      {
        // A diags value that is none of the three cases makes this cast throw
        // InvalidCastException.
        RunDiags.Script script = (RunDiags.Script)diags;
        started = phobos.RunDiagnosticScript(onResult, FSharpOption<string>.Some(script.Item1), null, script.Item2);
      }

      // The start result is only logged; a false value does not change the empty async that is
      // returned.
      Logger.Log.Info("Diagnostic start attempt returned: {0}", started);
      return Async.Zero();
    }
  }
}
