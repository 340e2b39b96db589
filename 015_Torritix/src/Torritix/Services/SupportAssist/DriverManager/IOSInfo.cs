/*
 * Contract for fetching OS information for a locale and architecture.
 */
using eSupport.Common.Client.OSInformation;

namespace Torritix.Services.SupportAssist.DriverManager
{
    interface IOSInfo
    {
        OSInfoModel GetOsInformation(string pLocale, string pArchitecture, bool isTriggeredBySA);
    }
}
