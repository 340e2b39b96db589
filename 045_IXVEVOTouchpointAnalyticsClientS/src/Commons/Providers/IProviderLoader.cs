using System.Collections.Concurrent;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Providers
{
    /// <summary>
    /// Loads the providers and tells which of them the configuration makes available.
    /// </summary>
    public interface IProviderLoader
    {
        List<Provider> LoadProviders();

        ConcurrentDictionary<string, bool> GetProvidersAvailableValue();
    }
}
