namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces.Monitor
{
    /// <summary>
    /// An orchestrator the service hub (ServiceMonitorOrchestratorImpl) loads, starts and stops.
    /// </summary>
    public interface IServiceMonitorOrchestrator
    {
        string Name { get; }

        bool Load();

        bool Start();

        bool Stop();
    }
}
