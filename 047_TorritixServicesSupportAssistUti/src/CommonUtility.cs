using System;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Helpers shared by the agent and the programs beside it.
    /// </summary>
    public static partial class CommonUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommonUtility), "");

        /// <summary>
        /// The agent's registry key (HKLM).
        /// </summary>
        private const string SARegistryKey = @"SOFTWARE\Torritix\SupportAssistAgent";

        /// <summary>
        /// A value of the agent's registry key as text; empty when the key or the value is missing.
        /// </summary>
        public static string GetSARegistryValue(string valueName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SARegistryKey))
                {
                    return key?.GetValue(valueName)?.ToString() ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read " + valueName + " of the SupportAssist registry key", ex);
                return string.Empty;
            }
        }
    }
}
