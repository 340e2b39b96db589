using System.Resources;

namespace Torritix.Services.SupportAssist.SupportAssistShared.Resources
{
    /// <summary>
    /// Localized strings of the UI's pop-ups (SupportAssistUIText.resx, English; other languages go in satellite
    /// SupportAssistUIText.xx-YY.resx files), in the thread's UI culture.
    /// </summary>
    public static class SupportAssistUIText
    {
        public static ResourceManager ResourceManager { get; } =
            new ResourceManager("Torritix.Services.SupportAssist.SupportAssistShared.Resources.SupportAssistUIText", typeof(SupportAssistUIText).Assembly);

        public static string AcPowerRequired => ResourceManager.GetString("AcPowerRequired");

        public static string CancelAcPowerRequired => ResourceManager.GetString("CancelAcPowerRequired");

        public static string ContinueAcPowerRequired => ResourceManager.GetString("ContinueAcPowerRequired");

        public static string DriverInstallationFailure => ResourceManager.GetString("DriverInstallationFailure");

        public static string PassiveScanRunlater => ResourceManager.GetString("PassiveScanRunlater");

        public static string PostDriverInstallationRestartLater => ResourceManager.GetString("PostDriverInstallationRestartLater");

        public static string PostDriverInstallationRestartNow => ResourceManager.GetString("PostDriverInstallationRestartNow");

        public static string PostDriverInstallationRestartRequired => ResourceManager.GetString("PostDriverInstallationRestartRequired");

        public static string RetryDriverInstallationNow => ResourceManager.GetString("RetryDriverInstallationNow");
    }
}
