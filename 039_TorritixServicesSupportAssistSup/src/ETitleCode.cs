namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// For the keys in title code
    /// </summary>
    public enum ETitleCode
    {
        /// <summary>
        /// Key used in title code messages.
        /// </summary>
        ValidatingResult
    }

}
