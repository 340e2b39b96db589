using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;

namespace TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.MonitorsV2
{
    /// <summary>
    /// The data classes a V2 monitor made, kept until they are sent:
    /// MonitorsV2\Cache\&lt;monitor name&gt;.json under the data folder.
    /// </summary>
    public class MonitorCache : SerializedCache
    {
        private MonitorCache(string path, System.Type itemType, string identifier, int maxFileSize) : base(path, itemType, identifier, maxFileSize)
        {
        }

        /// <summary>
        /// Default size cap 10 * 1024 * 1024 bytes.
        /// </summary>
        public static MonitorCache ForMonitor(IMonitor monitor, int maxFileSize = 10 * 1024 * 1024)
        {
            return new MonitorCache(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "MonitorsV2", "Cache", monitor.Name + ".json"), monitor.DataClassType, monitor.Name, maxFileSize);
        }
    }
}
