namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// for the Pcdr warranty message
    /// </summary>
    public enum PcdrWarrantyKey
    {
        /// <summary>
        /// Keys used in the PcDr warranty message.
        /// </summary>
        Force,
        FetchDate,
        ShipDate,
        LOB,
        MachineDescription,
        LOBFriendlyName,
        SLCData
    }
}
