namespace IXVEVO.TouchpointAnalyticsClient.Commons.HttpInterface
{
    /// <summary>
    /// A component with a one-off web task.
    /// </summary>
    public interface IHttpInterface
    {
        void WebWorker();
    }
}
