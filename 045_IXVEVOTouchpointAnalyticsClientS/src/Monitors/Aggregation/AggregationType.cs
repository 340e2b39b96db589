/*
 * Lists three aggregation choices, NotAligned, Hour and HalfHour, numbered 0 to 2 by default.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation
{
    public enum AggregationType
    {
        NotAligned,
        Hour,
        HalfHour
    }
}
