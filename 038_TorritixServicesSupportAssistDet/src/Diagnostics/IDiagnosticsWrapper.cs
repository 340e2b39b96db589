/*
 * Declares the contract for diagnostic operations: starting and cancelling scans, running tips,
 * fixes and tools, rebooting, and reading alerts or system information. Every member except
 * CancelDiagScan returns its result as a string.
 */
namespace Torritix.Services.SupportAssist.DetectAdminService.Diagnostics
{
    public interface IDiagnosticsWrapper
    {
        string StartDiagnosisFlow(string hardwareCategory, string softwareCategory, string lang, long browserPId);
        bool CancelDiagScan();
        string ExecuteTip(string tipGuid);
        string ExecuteSoftwareFixes(string issues, long browserPId);
        string LaunchTool(string tool, string language);
        string RebootSystem(string sessionId);
        string GetAlertsAndNotifications(string lang);
        string GetSystemInfo(string lang);
        string PerformInstallation(long browserPId);
        string GetSystemInfoWithAppCrashInfo(string lang);
    }
}
