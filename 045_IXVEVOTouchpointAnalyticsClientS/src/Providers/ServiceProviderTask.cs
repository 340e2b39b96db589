/*
 * Derives from MonitorGpV1ProviderTask without adding behavior, exposing only a public
 * parameterless constructor.
 */
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Providers
{
    internal class ServiceProviderTask : MonitorGpV1ProviderTask
    {
        public ServiceProviderTask()
        {
        }
    }
}
