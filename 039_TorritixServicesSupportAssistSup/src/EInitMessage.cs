/*
 * Names the 41 keys of the init message, from IsRegistered at 0 through WarrantyList at 40, by
 * declaration order.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for Init Message
    /// </summary>
    public enum EInitMessage
    {
        IsRegistered,
        KickStartRegistered,
        Firstname,
        Lastname,
        ServiceTag,
        OS,
        ModelNumber,
        ServiceCode,
        DeviceType,
        ExpireDate,
        Entitlement,
        Processor,
        Platform,
        Memory,
        SystemId,
        Language,
        Version,
        IsRegisteredUsingKickStart,
        JobId,
        WarrantyDisplayName,
        ServicePack,
        OSType,
        LOB,
        HistorySummary,
        IsCommercialUser,
        IsDriverEnabled,
        Context,
        Locale,
        /// <summary>
        /// The five Proxy keys are consecutive, ProxyType 28 to ProxyPassword 32.
        /// </summary>
        ProxyType,
        ProxyURL,
        ProxyPort,
        ProxyUser,
        ProxyPassword,
        Upload,
        Download,
        /// <summary>
        /// The three notification levels run Low 35, Medium 36, High 37.
        /// </summary>
        NotificationLow,
        NotificationMedium,
        NotificationHigh,
        Schedule,
        ScheduleEnabled,
        WarrantyList
    }

}
