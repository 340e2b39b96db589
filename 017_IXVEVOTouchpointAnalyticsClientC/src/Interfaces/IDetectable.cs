namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// A data class of an item that may be present or not (e.g. a battery), known by its ID.
    /// </summary>
    public interface IDetectable
    {
        string ID { get; }

        string Detected { get; set; }
    }
}
