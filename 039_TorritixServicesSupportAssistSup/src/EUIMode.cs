namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for UI Mode
    /// </summary>
    public enum EUIMode
    {
        /// <summary>
        /// Lower case names, unlike the other enums, so string forms of these values are lower
        /// case.
        /// </summary>
        minimized,
        maximized,
        custom
    }
}
