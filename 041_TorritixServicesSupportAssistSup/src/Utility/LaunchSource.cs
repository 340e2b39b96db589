/*
 * Launch origins, numbered implicitly from DESKTOP 0 to LANGUAGECHANGE 6; default(LaunchSource) is
 * DESKTOP.
 */
namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    public enum LaunchSource
    {
        DESKTOP,
        NOTIFICATION,
        SCHEDULESCANRUN,
        SCHEDULESCANCONFIRM,
        ESUPPORT,
        TTK,
        LANGUAGECHANGE
    }


}
