using System;
using System.Threading;
using log4net;
using Microsoft.Win32;

namespace TouchpointAnalyticsClientCore.Code.TouchpointAnalyticsClient.Core
{
    /// <summary>
    /// The Windows Installer product code of the installed client: the name of its entry under
    /// SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall (64-bit, then 32-bit view).
    /// </summary>
    public class MSIProductCode
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MSIProductCode));
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string ProductName = "IXVEVO Touchpoint Analytics Client";

        /// <summary>
        /// The product code, empty when the client is not registered; a failing registry read is
        /// tried again, up to retries times in all, a second apart.
        /// </summary>
        public string GetTaClientProductcodeOnExeStart(int retries)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return Find(RegistryView.Registry64) ?? Find(RegistryView.Registry32) ?? string.Empty;
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Unable to read the product code (attempt {attempt}) :: {ex.Message}");
                    if (attempt >= retries)
                        return string.Empty;
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }
        }

        private static string Find(RegistryView view)
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (RegistryKey uninstall = hklm.OpenSubKey(UninstallPath))
            {
                if (uninstall == null)
                    return null;
                foreach (string productCode in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey product = uninstall.OpenSubKey(productCode))
                    {
                        if (string.Equals(product?.GetValue("DisplayName") as string, ProductName, StringComparison.OrdinalIgnoreCase))
                            return productCode;
                    }
                }
                return null;
            }
        }
    }
}
