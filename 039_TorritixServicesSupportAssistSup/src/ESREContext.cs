namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// for SRE Context
    /// </summary>
    public enum ESREContext
    {
        /// <summary>
        /// Context that SRE runs in; None means no context.
        /// </summary>
        None,
        System,
        UI
    }
}
