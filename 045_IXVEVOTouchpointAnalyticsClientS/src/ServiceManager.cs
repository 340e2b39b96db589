using System;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler.Monitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces.Monitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors;
using IXVEVO.TouchpointAnalyticsClient.Service.MonitorsV2;
using IXVEVO.TouchpointAnalyticsClient.Service.Providers;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Service
{
    /// <summary>
    /// What the Touchpoint Analytics service runs: the orchestrators (V1 and V2 monitor groups,
    /// service providers, event monitors, and the ones the host adds) on the hub, the driver-crash
    /// recorder, the client's schedule (checked every minute) and the control commands
    /// (TaServiceCommand values).
    /// </summary>
    public class ServiceManager
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ServiceManager));
        private readonly ServiceMonitorOrchestratorImpl _hub = new ServiceMonitorOrchestratorImpl();
        private readonly MiniDumpWatcher _miniDumpWatcher = new MiniDumpWatcher();
        private readonly ClientScheduler _scheduler;
        private TimerActionUtils _scheduleTimer;

        public ServiceManager(params IServiceMonitorOrchestrator[] additionalOrchestrators) : this(new ClientScheduler(), additionalOrchestrators)
        {
        }

        public ServiceManager(ClientScheduler scheduler, params IServiceMonitorOrchestrator[] additionalOrchestrators)
        {
            _scheduler = scheduler;
            var orchestrators = new List<IServiceMonitorOrchestrator>
            {
                new MonitorsOrchestrator(),
                new MonitorGroupV2Orchestrator(),
                new ServiceProvidersOrchestrator(),
                new EventMonitorGroupOrchestrator()
            };
            orchestrators.AddRange(additionalOrchestrators ?? new IServiceMonitorOrchestrator[0]);
            orchestrators.ForEach(_hub.AttachOrchestrator);
        }

        public void Start()
        {
            LOG.Info("Starting the service's orchestrators.");
            _hub.LoadAndStartOrchestrator();
            _hub.WaitOrchestratorTaskAndNotify();
            _miniDumpWatcher.Start();
            _scheduleTimer = new TimerActionUtils(TimeSpan.Zero, TimeSpan.FromMinutes(1), () => _scheduler.ExecuteIfDue(), new object());
            _scheduleTimer.Start();
        }

        public void Stop()
        {
            LOG.Info("Stopping the service's orchestrators.");
            _scheduleTimer?.Stop();
            _hub.StopOrchestrator();
        }

        /// <summary>
        /// A control command sent to the service (sc control &lt;service&gt; &lt;value&gt;); values that
        /// are not TaServiceCommand ones are ignored.
        /// </summary>
        public void OnCustomCommand(int command)
        {
            if (Enum.IsDefined(typeof(TaServiceCommand), command))
                _scheduler.OnCommand((TaServiceCommand)command);
            else
                LOG.Warn($"Unknown service command [{command}]");
        }
    }
}
