namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// for the saved CommunicationPipePreferences in settings
    /// </summary>
    public enum ESettings
    {
        /// <summary>
        /// Keys for the saved privacy preferences.
        /// </summary>
        IsAccepted,
        PrivacyDownload,
        PrivacyUpload
    }

}
