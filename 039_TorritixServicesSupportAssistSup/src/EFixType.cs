namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for FixType message
    /// </summary>
    public enum EFixType
    {
        /// <summary>
        /// Fix types; None means no fix type.
        /// </summary>
        None,
        Pup,
        Virus
    }
}
