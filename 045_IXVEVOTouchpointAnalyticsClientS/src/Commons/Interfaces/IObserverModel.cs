namespace IXVEVO.Code.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// A subscriber of monitor events.
    /// </summary>
    public interface IObserverModel
    {
        string Name { get; }
    }

    /// <summary>
    /// A plug-in that collects one data class.
    /// </summary>
    public interface IHasDataclass
    {
        string DataClassKey { get; }
    }
}
