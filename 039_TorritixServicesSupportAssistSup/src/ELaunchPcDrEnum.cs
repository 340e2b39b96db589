/*
 * Three launch-related keys: PrivacyUpload 0, PrivacyDownload 1, PcDrInstall 2.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public enum ELaunchPcDrEnum
    {
        PrivacyUpload,
        PrivacyDownload,
        PcDrInstall
    }
}
