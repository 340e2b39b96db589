using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// Takes the data classes a provider collects (the provider runner hands it in).
    /// </summary>
    public interface IDataClassCollector
    {
        void Collect(DataClass dataClass);
    }
}
