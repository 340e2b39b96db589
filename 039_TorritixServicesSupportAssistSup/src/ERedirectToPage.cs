namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for redirect page
    /// </summary>
    public enum ERedirectToPage
    {
        /// <summary>
        /// Keys for a page redirection: the target page and its data.
        /// </summary>
        Page,
        Data
    }
}
