namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// This enum for click feed feature
    /// </summary>
    public enum EClickFeed
    {
        /// <summary>
        /// Keys for click feed messages.
        /// </summary>
        Log,
        IsApplicationClose
    }
}
