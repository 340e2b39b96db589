using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// The part of a provider the Touchpoint Analytics service runs: set up once it may collect,
    /// run at each sample, closed when it may no longer collect or the service stops.
    /// </summary>
    public interface IServiceMonitorModule<out T>
    {
        /// <summary>
        /// provider: the provider the module belongs to (null when the module is the provider).
        /// </summary>
        void Setup(Provider provider = null);

        T Run();

        void Close();
    }
}
