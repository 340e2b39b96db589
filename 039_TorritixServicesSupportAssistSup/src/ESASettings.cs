namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for Saving User Settings
    /// </summary>
    public enum ESASettings
    {
        /// <summary>
        /// Groups of user settings that can be saved.
        /// </summary>
        NotificationSettings,
        ProxyConnectionSettings,
        ScheduledScanSettings,
        PrivacySettings,
        ExcaliburSettings
    }
}
