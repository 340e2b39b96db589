namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum For Driver Type
    /// </summary>
    public enum EDriverType
    {
        /// <summary>
        /// Driver package types: a driver or a BIOS.
        /// </summary>
        DRVR,
        BIOS
    }
}
