using System.Threading;
using System.Threading.Tasks;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors
{
    /// <summary>
    /// A provider's collection loop: the task (created, started when the provider may collect),
    /// its cancellation, and whether it was started.
    /// </summary>
    internal class MonitorGpV1ProviderTask
    {
        public Provider Provider { get; set; }

        public Task ProviderTask { get; set; }

        public CancellationTokenSource TaskCancellationToken { get; set; }

        public bool ProviderStarted { get; set; }
    }
}
