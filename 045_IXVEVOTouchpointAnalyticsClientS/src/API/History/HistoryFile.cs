using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2;

namespace IXVEVO.TouchpointAnalyticsClient.API.History
{
    /// <summary>
    /// A file of the history folder that keeps what a monitor or provider collected (a JSON array,
    /// capped at maxFileSize bytes, oldest items dropped first).
    /// </summary>
    public abstract class HistoryFile : SerializedCache
    {
        protected HistoryFile(string path, System.Type itemType, string identifier, int maxFileSize) : base(path, itemType, identifier, maxFileSize)
        {
        }
    }
}
