/*
 * Names the 47 keys of the extended init message, valued 0 (UserConsent) to 46 (Migration) by
 * declaration order.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public enum EInitExtensionDetails
    {
        UserConsent,
        PrivacyDownload,
        Title,
        SubTitle,
        NewTitle,
        NewSubTitle,
        NewTitleStatus,
        TitleStatus,
        TitleBringToNormal,
        PrimaryButton,
        SecondaryButton,
        /// <summary>
        /// The LastTime keys here and the LastState keys further down cover the same six scan
        /// areas, hardware, clean files, PC tune-up, network optimization, virus and drivers, each
        /// once in each group.
        /// </summary>
        LastHwScanTime,
        LastCleanFilesTime,
        LastPcTuneUpTime,
        LastNetworkOptimizationTime,
        LastVirusScanTime,
        LastDriversScanTime,
        CleanFilesApproxTime,
        PcTuneUpApproxTime,
        NetworkOptimizationApproxTime,
        DriverRecommended,
        DriverCritical,
        DriverOptional,
        HwTileStatus,
        HwTileButton,
        AVTileStatus,
        AVFixCount,
        SwOptimizationEnabled,
        AVScan,
        UserConsentAvailability,
        DriverTileHoverText,
        HwTileHoverText,
        AVTileHoverText,
        UpgradeToPremiumPlusUrl,
        TroubleshootingHwEnabled,
        /// <summary>
        /// VirusScanApproxTime sits apart from the other ApproxTime keys, so its value is 35 rather
        /// than following NetworkOptimizationApproxTime at 19.
        /// </summary>
        VirusScanApproxTime,
        Action,
        UILaunch,
        LastHwScanState,
        LastCleanFilesState,
        LastPcTuneUpState,
        LastNetworkOptimizationState,
        LastVirusScanState,
        LastDriverScanState,
        FeaturesBasedOnPrivilege,
        SubscriptionEnabled,
        Migration
    }
}
