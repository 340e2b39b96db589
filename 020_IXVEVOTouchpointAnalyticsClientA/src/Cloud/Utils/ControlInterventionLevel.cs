namespace IXVEVO.TouchpointAnalyticsClient.API.Cloud.Utils
{
    /// <summary>
    /// Control Intervention Level is how the end points communicated that the touchpoint/DataTransferObject
    /// must staop collecting metrics and data.
    /// </summary>
    public enum ControlInterventionLevel
    {

        /// <summary>
        /// NONE is zero, so an unset or default value means no intervention.
        /// </summary>
        NONE,
        HOLD,
        STOP,
        UNINSTALL,
        /// <summary>
        /// Order follows position; comparing levels numerically depends on this order.
        /// </summary>
        DISABLE

    }
}
