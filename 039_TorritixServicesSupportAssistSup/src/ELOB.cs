namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for LOB Message
    /// </summary>
    public enum ELOB
    {
        /// <summary>
        /// Line of business values.
        /// </summary>
        Consumer,
        Commercial,
        Alienware
    }
}
