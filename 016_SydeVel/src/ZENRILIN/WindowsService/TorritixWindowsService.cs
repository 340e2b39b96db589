using System;
using System.Diagnostics;
using System.ServiceProcess;

using SydeVel;
using System.Net.NetworkInformation;
using PhobosTelemetry;
using FSharp.Data;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace ZENRILIN.WindowsService
{
    /// <summary>
    /// Class that is used by Windows Service startup executable when the service starts.
    /// </summary>
    public partial class TorritixWindowsService : ServiceBase
    {
        internal TelemetryHelper.TelemetryAutoCancelAgent telemetry;
        internal MessageHandler.MainState state;
        internal FSharpx.Control.AutoCancelAgent<DailySync.DailySyncMsg> dailySyncMBP;
        /// <summary>
        /// Tells server to shut down gracefully
        /// </summary>
        protected override void OnStop()
        {
            Logger.Log.Info("OnStop");

            if(!Helper.Win32.isInOobe())
            {
                // Post only queues the event; shutdownProcess below gives telemetry time to send
                // it before it stops.
                telemetry.agent.Post(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>("stop_service", null, null)));
            }
            this.shutdownProcess();
            base.OnStop();
        }

        /// <summary>
        /// Handles system shutdown
        /// </summary>
        protected override void OnShutdown()
        {
            Logger.Log.Info("OnShutdown");

            if(!Helper.Win32.isInOobe())
            {
                telemetry.agent.Post(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>("shutdown_service", null, null)));
            }
            this.shutdownProcess();
            base.OnShutdown();
        }

        /// <summary>
        /// Logs every power event
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            var powerString = String.Format("{0}", powerStatus);
            Logger.Log.Info("OnPowerEvent: {0}", powerString);
            // Returning true accepts every power event, including suspend queries.
            return true;
        }

        /// <summary>
        /// Starts the service; the startup work runs asynchronously
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Logger.Log.Info("OnStart entered");
            base.OnStart(args);
            // Delay wraps the workflow so that none of it runs on the service control thread;
            // OnStart returns at once and startup errors do not fail the start.
            var startupTask = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unit => this.startupWorkflow(unit)));
            // No cancellation token is given, so the default one is used.
            FSharpAsync.Start(startupTask, null);
            Logger.Log.Info("OnStart completed");
        }
        
        internal void shutdownProcess()
        {
            Logger.Log.Debug("shutdownProcess");

            //timeout for five seconds
            if (!Helper.Win32.isInOobe())
            {
                // Each worker gets at most 5000 ms to reply; TryPostAndReply returns None on
                // timeout, so a stalled worker cannot hold up service stop. The phobos agent
                // replies once Phobos is terminated and disposed.
                this.state.phobos.TryPostAndReply<Unit>(FSharpFunc<FSharpAsyncReplyChannel<Unit>, MessageHandler.PhobosMsgs>.FromConverter(rc => MessageHandler.PhobosMsgs.NewDispose(rc)), FSharpOption<int>.Some(5000));

                // The message handler is shut down before telemetry, so the stop or shutdown event
                // posted earlier is still queued ahead of telemetry's own Shutdown.
                this.telemetry.agent.TryPostAndReply<Unit>(FSharpFunc<FSharpAsyncReplyChannel<Unit>, TelemetryHelper.TelemetryMsgs>.FromConverter(rc => TelemetryHelper.TelemetryMsgs.Shutdown), FSharpOption<int>.Some(5000));
            }
            Logger.Log.Debug("shutdownProcess complete");
        }

    }

    /// <summary>
    /// Installer for the Windows service.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer, IDisposable
    {
        internal ServiceProcessInstaller processInstaller;
        internal ServiceInstaller serviceInstaller;

        /// <summary>
        /// serviceInstaller is disposed before processInstaller; both must be set before Dispose
        /// runs.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            this.serviceInstaller.Dispose();
            this.processInstaller.Dispose();
        }
    }
}
