namespace IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Enums
{
    /// <summary>
    /// Pin type of a discovery request; sent as the lower-cased name.
    /// </summary>
    public enum DSPinTypeEnum
    {
        SnPin,
        DPin
    }
}
