namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// For the keys in history
    /// </summary>
    public enum EHistory
    {
        /// <summary>
        /// Keys used in history messages.
        /// </summary>
        RestoreID,
        Details
    }
}
