namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for Terminate
    /// </summary>
    public enum ETerminate
    {
        /// <summary>
        /// Keys used in terminate messages.
        /// </summary>
        Reason,
        Users
    }
}
