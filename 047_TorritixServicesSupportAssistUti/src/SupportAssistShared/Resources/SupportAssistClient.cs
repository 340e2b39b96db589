/*
 * Serves the client's localized texts from one shared ResourceManager over the embedded
 * SupportAssistClient resources. Each property is a fixed key looked up anew on every read, in the
 * thread's current UI culture, with no caching. Culture fallback goes from a satellite file to the
 * neutral English resources. A key absent from every culture reads as null.
 */
using System.Resources;

namespace Torritix.Services.SupportAssist.SupportAssistShared.Resources
{
    /// <summary>
    /// The SupportAssist client's localized strings, shared by the agent's handlers and the UI (SupportAssistClient.resx,
    /// English; other languages go in satellite SupportAssistClient.xx-YY.resx files): the properties in the thread's UI
    /// culture, ResourceManager.GetString in the culture the caller gives.
    /// </summary>
    public static class SupportAssistClient
    {
        /// <summary>
        /// The base name must equal the embedded resource's manifest name, which is this namespace
        /// plus the file name. If that name no longer matches, every property below throws
        /// MissingManifestResourceException instead of returning a text. The manager is built once,
        /// on the type's first use.
        /// </summary>
        public static ResourceManager ResourceManager { get; } =
            new ResourceManager("Torritix.Services.SupportAssist.SupportAssistShared.Resources.SupportAssistClient", typeof(SupportAssistClient).Assembly);

        /// <summary>
        /// Because the lookup runs at each read, a UI culture switched at run time shows on the
        /// next read. Text that was read earlier keeps its old language.
        /// </summary>
        public static string AboutSA => ResourceManager.GetString("AboutSA");

        public static string AccountDetails => ResourceManager.GetString("AccountDetails");

        public static string BrowseFiles => ResourceManager.GetString("BrowseFiles");

        public static string Close => ResourceManager.GetString("Close");

        public static string CompleteProfile => ResourceManager.GetString("CompleteProfile");

        public static string DeRegister => ResourceManager.GetString("DeRegister");

        public static string DeRegisterText => ResourceManager.GetString("DeRegisterText");

        public static string KickStartMessage => ResourceManager.GetString("KickStartMessage");

        public static string Language => ResourceManager.GetString("Language");

        public static string Minimize => ResourceManager.GetString("Minimize");

        public static string PassiveScanConfirmDialogMessage => ResourceManager.GetString("PassiveScanConfirmDialogMessage");

        public static string PassiveScanDetails => ResourceManager.GetString("PassiveScanDetails");

        public static string PassiveScanDetailsText => ResourceManager.GetString("PassiveScanDetailsText");

        public static string PassiveScanRunNow => ResourceManager.GetString("PassiveScanRunNow");

        /// <summary>
        /// Keys are matched by ordinal case, so the lowercase "l" in Runlater must be spelled the
        /// same way in every resx file.
        /// </summary>
        public static string PassiveScanRunlater => ResourceManager.GetString("PassiveScanRunlater");

        public static string Preferences => ResourceManager.GetString("Preferences");

        public static string PrivacySettings => ResourceManager.GetString("PrivacySettings");

        public static string RegisterFirstUse => ResourceManager.GetString("RegisterFirstUse");

        public static string RegisterSecondUse => ResourceManager.GetString("RegisterSecondUse");

        public static string RegisterText => ResourceManager.GetString("RegisterText");

        public static string ScheduleScanConfirmationTitle => ResourceManager.GetString("ScheduleScanConfirmationTitle");

        public static string ScheduleScansAndOptimizations => ResourceManager.GetString("ScheduleScansAndOptimizations");

        public static string Settings => ResourceManager.GetString("Settings");

        public static string SupportAssist => ResourceManager.GetString("SupportAssist");

        public static string UserNameText => ResourceManager.GetString("UserNameText");

        /// <summary>
        /// To add a text, add an entry under the same key to the English resx and to each satellite
        /// file, plus one property of this same form.
        /// </summary>
        public static string WhyRegister => ResourceManager.GetString("WhyRegister");
    }
}
