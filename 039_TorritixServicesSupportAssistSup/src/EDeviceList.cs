namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for the device list message
    /// </summary>
    public enum EDeviceList
    {
        /// <summary>
        /// Keys used in device list messages.
        /// </summary>
        JobId,
        Duration,
        FullResultsLocation,
        FilteredResultsLocation,
        Devices
    }
}
