/*
 * Serializable proxy description. InstallerUtility.GetExistingSettingsFromDB fills it from the
 * agent's JSON and copies most of its fields into a new instance stored as
 * ApplicationInfo.ManualProxy.
 */
namespace Torritix.Services.SupportAssist.SupportAssistInstaller.Utility
{
    [System.Serializable]
    public class Proxy
    {
        public Torritix.Services.SupportAssist.UtilityFiles.EProxyOption ProxyOption { get; set; }

        public string ProxyAddress { get; set; }

        public string ProxyDomain { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxySecretCode { get; set; }

        public int ProxyPort { get; set; }

        public bool IsAuthenticationRequired { get; set; }

        public string ProxyType { get; set; }

        public System.DateTime ModifiedTime { get; set; }
    }
}
