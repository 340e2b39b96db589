/*
 * Builds the inventory's OS record from one WMI query of Win32_OperatingSystem, then matches the
 * major version, minor version and 64-bit flag against OperatingSystemsMap to get the OS code. A
 * ManagementException is rethrown as WMIFailureException. Any other error is logged unless
 * isTriggeredBySA is set, and the partly filled result is still returned.
 */
using System;
using System.Globalization;
using System.Management;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Drivers.Scan.Exceptions;
using eSupport.Common.Client.OSInformation;

namespace eSupport.Common.Client.Drivers.InventoryCollector
{
    /// <summary>
    /// The operating system and service tag of the inventory. The OS code comes from
    /// OperatingSystemsMap by the Windows version and architecture that WMI reports ("" for a
    /// version the map lacks); the locale is the installed UI culture.
    /// </summary>
    [Serializable]
    public class SystemInfo
    {
        public OSInfoModel OS;
        public string ServiceTag;

        public static SystemInfo Scan(bool isTriggeredBySA)
        {
            SystemInfo oData = new SystemInfo();
            // Code starts as "", so an unmapped version or a failed query leaves it empty rather
            // than null.
            oData.OS = new OSInfoModel() { Code = string.Empty, Locale = CultureInfo.InstalledUICulture.Name };
            oData.ServiceTag = ServiceTagInformation.GetServiceTag();
            CustomManagementObjectSearcher searcher = null;
            try
            {
                searcher = new CustomManagementObjectSearcher(@"\root\CIMV2", "SELECT Version,OSArchitecture FROM Win32_OperatingSystem");
                foreach (ManagementObject mo in searcher.Get())
                {
                    // A version such as "10.0.19045" splits into "10", "0" and "19045"; only the
                    // first two parts are matched.
                    string[] version = ((mo["Version"] as string) ?? string.Empty).Split('.');
                    // Any OSArchitecture containing "64", such as "64-bit", gives x64; anything
                    // else, including a missing value, gives x32.
                    bool is64 = ((mo["OSArchitecture"] as string) ?? string.Empty).Contains("64");
                    oData.OS.Architecture = is64 ? "x64" : "x32";
                    // The length check guards version[1]: an empty Version splits into one empty
                    // part and matches nothing.
                    OperatingSystem os = OperatingSystemsMap.OperatingSystems.Find(o => version.Length > 1
                        && o.MajorVersion == version[0] && o.MinorVersion == version[1] && o.Architecture.EndsWith("64") == is64);
                    if (os != null)
                        oData.OS.Code = os.OSCode;
                }
            }
            catch (ManagementException ex)
            {
                ex.Data.Add("Method Name: ", "SystemInfo.Scan()");
                throw new WMIFailureException(ex);
            }
            catch (Exception ex)
            {
                if (!isTriggeredBySA)
                    ErrorLog.WriteLog(ex, "SystemInfo.Scan()");
            }
            finally { if (searcher != null) { searcher.Dispose(); } }

            return oData;
        }
    }
}
