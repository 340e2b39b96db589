namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for Upload Message
    /// </summary>
    public enum EUpload
    {
        /// <summary>
        /// Keys used in upload messages.
        /// </summary>
        Path,
        Action
    }
}
