namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// This enum for schedule scan settings
    /// </summary>
    public enum EScheduleScanSettings
    {
        /// <summary>
        /// Keys used in schedule scan settings.
        /// </summary>
        IsAutoScanEnabled,
        FrequencyType,
        FrequencyPeriod,
        FrequencyTime,
        ModifiedTime
    }
}
