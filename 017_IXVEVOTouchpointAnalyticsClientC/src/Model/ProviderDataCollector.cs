using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Model
{
    /// <summary>
    /// A collector that asks ProviderConfigResolverPublisher whether it may collect: its name and
    /// the key of the data class it collects.
    /// </summary>
    public class ProviderDataCollector
    {
        public ProviderDataCollector(string name, DataClassKey dataClassKey)
        {
            Name = name;
            DataClassKey = dataClassKey;
        }

        public string Name { get; }

        public DataClassKey DataClassKey { get; }
    }
}
