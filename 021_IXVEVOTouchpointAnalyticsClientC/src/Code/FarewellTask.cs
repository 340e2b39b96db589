using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using log4net;

namespace TouchpointAnalyticsClientCore.Code.TouchpointAnalyticsClient.Core
{
    /// <summary>
    /// The client's last task on a device it leaves (--farewell): what it collected about the
    /// device goes: the providers' data and state and the history.
    /// </summary>
    public static class FarewellTask
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(FarewellTask));

        public static void Begin()
        {
            CommandLineStandaloneTasks.DeleteFolder(TouchpointAnalyticsClientConstants.ProviderDataFolderPath);
            CommandLineStandaloneTasks.DeleteFolder(IXVEVO.TouchpointAnalyticsClient.Core.Program.ProviderStateFolder);
            CommandLineStandaloneTasks.DeleteFolder(TouchpointAnalyticsClientConstants.HistoryFolder);
            LOG.Info("Collected data removed.");
        }
    }
}
