using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Test
{
    /// <summary>
    /// In-process switches of the client's test mode: configuration values that win over the
    /// downloaded ones, and whether stored files are plain text.
    /// </summary>
    public sealed class TestingProperties
    {
        public static TestingProperties Instance { get; } = new TestingProperties();

        private TestingProperties()
        {
        }

        public List<ConfigurationOverride> ConfigurationOverrides { get; } = new List<ConfigurationOverride>();

        public bool TestMode { get; set; }

        public bool AlreadyDecrypted { get; set; }
    }
}
