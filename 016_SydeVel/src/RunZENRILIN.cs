/*
 * Starts the ZENRILIN client as an F# async that returns a return code. When the async is started,
 * it initializes Phobos through the shared agents in `state` and reads the upload/download
 * settings. It may start a loopback notification web server and queue an initial full sync job. It
 * then runs a named pipe server; each pipe connection's JSON config launches a WebSocket client.
 * Any exception raised inside the async is turned into telemetry and `Client_Run_Error` instead of
 * escaping to the caller.
 */
using SydeVel;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static PhobosCommunicator;
using PhobosInterface;
using PhobosTelemetry;
using System;
using System.Net;
using System.Threading;

public static class RunZENRILIN
{
    /// <summary>
    /// Catch handler for `runClient`: logs the exception, sends it to telemetry with the same
    /// label, and returns `Client_Run_Error` as a completed async so the client's result is still a
    /// return code.
    /// </summary>
    internal static FSharpAsync<Helper.returnCode> HandleUnhandledException(TelemetryHelper.TelemetryAutoCancelAgent telemetry, Exception exn)
    {
        Logger.Log.Error(exn, "Unhandled exception");
        telemetry.agent.Post(TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(new System.Tuple<System.Exception, string>(exn, "Unhandled exception")));
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(Helper.returnCode.Client_Run_Error);
    }

    /// <summary>
    /// Only the start log and the pipe callback are created when this is called; all agent work is
    /// deferred by `Delay` until the returned async is run.
    /// </summary>
    public static FSharpAsync<Helper.returnCode> runClient(TelemetryHelper.TelemetryAutoCancelAgent telemetry, AutoCancelAgent<DailySync.DailySyncMsg> dailySyncMBP, MessageHandler.MainState state)
    {
        Logger.Log.Info("ZENRILIN Client started");
        var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

        // Callback handed to the named pipe server; each JSON document it receives launches a
        // separate WebSocket client.
        var newPipeDataConnection = FuncConvert.FromAction<IJsonDocument>(json =>
        {
            var messageArg = state;
            var certificateFile = JsonRuntime.TryGetPropertyUnpackedWithPath(json, "CertificateFile");
            // A missing property makes `GetNonOptionalValue` fail rather than yield a default.
            var certificatePath = JsonRuntime.GetNonOptionalValue(certificateFile.Path, JsonRuntime.ConvertString("", certificateFile.JsonOpt), certificateFile.JsonOpt);
            var portNumber = JsonRuntime.TryGetPropertyUnpackedWithPath(json, "PortNumber");
            // The integer is narrowed to `ushort`, so only values 0–65535 keep their value as a
            // port.
            var port = (ushort)JsonRuntime.GetNonOptionalValue(portNumber.Path, JsonRuntime.ConvertInteger("", portNumber.JsonOpt), portNumber.JsonOpt);
            var securityGuid = JsonRuntime.TryGetPropertyUnpackedWithPath(json, "SecurityGUID");
            var guid = JsonRuntime.GetNonOptionalValue(securityGuid.Path, JsonRuntime.ConvertGuid(securityGuid.JsonOpt), securityGuid.JsonOpt);
            // Started fire-and-forget with no cancellation token, so the callback returns without
            // waiting for the socket to finish.
            FSharpAsync.Start(Communication.WebSocketClient.startWebSocket(messageArg, certificatePath, port, guid, FuncConvert.FromAction<TelemetryHelper.TelemetryMsgs>(arg00 => telemetry.agent.Post(arg00))), FSharpOption<CancellationToken>.None);
        });

        return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Helper.returnCode>>(unitVar =>
        {
            var computation = builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Helper.returnCode>>(initVar =>
            {
                var phobosAgent = state.phobosAgent;
                var notificationMsgAgent = state.notificationMsgAgent;
                // Posted before the `GetPhobos` request so the mailbox handles initialization
                // first; Phobos notifications are forwarded to the notification agent.
                phobosAgent.Post(MessageHandler.PhobosMsgs.NewInitializePhobos(FuncConvert.FromAction<PhobosCommunicationMessages>(msg => notificationMsgAgent.Post(msg)), telemetry));
                // Blocks with no timeout until the agent replies; an F# `None` option arrives here
                // as null.
                var phobosOption = state.phobosAgent.PostAndReply(FuncConvert.FromFunc<FSharpAsyncReplyChannel<FSharpOption<IPhobos>>, MessageHandler.PhobosMsgs>(rc => MessageHandler.PhobosMsgs.NewGetPhobos(rc)), FSharpOption<int>.None);
                if (phobosOption == null)
                {
                    Logger.Log.Info("Phobos class failed to initialize");
                    return builder.Return(Helper.returnCode.Error_Starting_Phobos);
                }

                var p = phobosOption.Value;
                Logger.Log.Info("Phobos class initialized");
                // Settings are initialized from the Phobos instance before being queried, relying
                // on the agent's message order.
                state.jobInitSettingsAgent.Post(MessageInitSettings.InitSettingsData.NewInitSettings(p));
                var settings = state.jobInitSettingsAgent.PostAndReply(FuncConvert.FromFunc<FSharpAsyncReplyChannel<MessageInitSettings.UploadDownloadSettings>, MessageInitSettings.InitSettingsData>(replyChannel => MessageInitSettings.InitSettingsData.NewGetUploadDownloadSetting(replyChannel)), FSharpOption<int>.None);

                var downloadsOptIn = settings.OptInDownloads;
                // A missing opt-in value counts as opted in; only an explicit false skips the web
                // server.
                if (downloadsOptIn == null || downloadsOptIn.Value)
                {
                    // Listens on loopback only, on whatever free TCP port is found at this moment.
                    NotificationWebserver.NotificationWebserver.startWebserver(p, IPAddress.Loopback, TCPUtil.getAvailableTCPPort(), FuncConvert.FromAction<TelemetryHelper.TelemetryMsgs>(arg00 => telemetry.agent.Post(arg00)));
                }
                else
                {
                    Logger.Log.Info("Not starting notification web server; user is not opted in to downloads.");
                }
                var startup = builder.Zero();

                var initSequence = builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Helper.returnCode>>(syncVar =>
                {
                    // The full sync job is queued only outside OOBE and outside the PROM variant;
                    // every path then continues to the pipe server.
                    if (!Helper.Win32.isInOobe())
                    {
                        if (!Helper.isPromVariant())
                        {
                            var newToken = new CancellationTokenSource();
                            // The job gets a fresh id and its own cancellation source; the sync
                            // computation is passed in and is run by the job processor.
                            var job = new JobProcessor.ZENRILINJob(Guid.NewGuid(), null, newToken, true, JobProcessor.JobType.InitFullSync, InitFullSync.launchInitFullSync(p, telemetry, state.jobInitSettingsAgent, ScheduledEventsSettings.initScheduledEventSettingsAsync(dailySyncMBP), state.enumTtlAgent));
                            Logger.Log.Info("Registering InitFullSync job");
                            var result = SydeVel.Workers.Helpers.registerJob(job, state.jobProcessorAgent);
                            // Registered first, then started by id, so the processor knows the job
                            // before the start request arrives.
                            state.jobProcessorAgent.Post(JobProcessor.JobProcessorInfo<object>.NewStartJob(job.Id));
                        }
                        else
                        {
                            Logger.Log.Info("Init full sync will not be run in PROM variant");
                        }
                    }
                    else
                    {
                        Logger.Log.Info("Init full sync will not be run in OOBE mode");
                    }
                    var computation1 = builder.Zero();

                    var computation2 = builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Helper.returnCode>>(pipeVar =>
                    {
                        // The log and telemetry below follow this call, so reaching them means the
                        // server call has returned.
                        Communication.NamedPipeServer.Start<Unit>("Torritix-SupportAssist-HardwareModule", newPipeDataConnection, FuncConvert.FromAction<TelemetryHelper.TelemetryMsgs>(arg00 => telemetry.agent.Post(arg00)), state, p, telemetry);
                        Logger.Log.Info("ZENRILIN has shutdown gracefully");
                        telemetry.agent.Post(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>("complete_process", FSharpOption<string>.None, FSharpOption<string>.Some("success"))));
                        // `Success` is returned only when the pipe server call returns without
                        // throwing.
                        return builder.Return(Helper.returnCode.Success);
                    }));

                    // Binding `Zero` to the next step just sequences the code; the same pattern
                    // appears below.
                    return builder.Bind(computation1, FuncConvert.FromFunc<Unit, FSharpAsync<Helper.returnCode>>(done => computation2));
                }));

                return builder.Bind(startup, FuncConvert.FromFunc<Unit, FSharpAsync<Helper.returnCode>>(done => initSequence));
            }));

            // Covers every step above, including Phobos startup and the pipe server, but not work
            // started separately with `FSharpAsync.Start`.
            return builder.TryWith(computation, FuncConvert.FromFunc<Exception, FSharpAsync<Helper.returnCode>>(edi => HandleUnhandledException(telemetry, edi)));
        }));
    }
}
