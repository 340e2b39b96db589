using eSupport.Common.Client.Drivers.InventoryCollector;
using eSupport.Common.Client.OSInformation;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// The operating system as the catalogs name it: the OS code of the inventory (WMI, 011's map of Windows
    /// versions), with the caller's locale and architecture where it gives them.
    /// </summary>
    internal class OSInfo : IOSInfo
    {
        public OSInfoModel GetOsInformation(string pLocale, string pArchitecture, bool isTriggeredBySA)
        {
            OSInfoModel os = SystemInfo.Scan(isTriggeredBySA).OS;
            return new OSInfoModel
            {
                Code = os.Code,
                Locale = string.IsNullOrEmpty(pLocale) ? os.Locale : pLocale,
                Architecture = string.IsNullOrEmpty(pArchitecture) ? os.Architecture : pArchitecture
            };
        }
    }
}
