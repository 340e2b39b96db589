/*
 * Lists 19 features, numbered 0 to 18 by declaration order; GetDriversAndDownloads is 0 and TTK is
 * 18, so features appended at the end leave existing numbers unchanged.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for Privilege type feature
    /// </summary>
    public enum EFeaturesBasedOnPrivilege
    {
        GetDriversAndDownloads,
        ScanHardware,
        CleanFiles,
        TunePerformance,
        OptimizeNetwork,
        VirusMalware,
        ComponentScan,
        StressScan,
        BSOD,
        InternetIssues,
        StorageSpace,
        SystemActivityHistory,
        ContactOption,
        OpenSupportRequest,
        SendFilestoTechSupport,
        UploadLogFiles,
        StartTorritixConnectSession,
        Registration,
        TTK
    }
}
