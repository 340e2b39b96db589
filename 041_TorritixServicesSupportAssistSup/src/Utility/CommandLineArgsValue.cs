/*
 * Values a command-line argument can carry, numbered implicitly from zero in declaration order, so
 * Home is 0 and PassiveDriverScanNotification is 15. Inserting or reordering members shifts every
 * later number.
 */
namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    public enum CommandLineArgsValue
    {
        Home,

        ScheduleScanConfirm,

        ScheduleScanRun,

        eSupportDefaultScan,

        eSupportFullScan,

        eSupportComponentScan,

        UpdateDriver,

        Troubleshoot,

        HwIssueDetails,

        GetSupport,

        Settings,

        Restart,

        MigrationHome,

        ScheduleScanProgress,

        PassiveMaintenanceScanConfirmation,

        PassiveDriverScanNotification,
    }
}
