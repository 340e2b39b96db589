namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Keys for Manual Update
    /// </summary>
    public enum EManualUpdate
    {
        /// <summary>
        /// Keys used in manual update replies.
        /// </summary>
        IsInternetavailable,
        IsUpdateAvailable
    }
}
