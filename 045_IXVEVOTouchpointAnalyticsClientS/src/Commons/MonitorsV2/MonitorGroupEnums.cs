namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Enums
{
    /// <summary>
    /// How a V2 monitor group collects: samples aggregated at aggregation triggers, or one data
    /// class per event trigger. Config "monitorGroupV2[].type".
    /// </summary>
    public enum MonitorGroupType
    {
        Aggregation,
        Event
    }

    /// <summary>
    /// When a V2 group starts aggregating: at once, at the next full hour or at the next half hour.
    /// </summary>
    public enum AggregationType
    {
        HourByHour,
        HourGroup,
        HalfHourGroup
    }

    /// <summary>
    /// When a V2 group's data is sent: at once, or at a random point within the hour.
    /// </summary>
    public enum TransferType
    {
        Immediate,
        Randomly
    }
}
