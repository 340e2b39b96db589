using System.Globalization;
using eSupport.Common.Client.OSInformation;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// The OS information the driver manager puts in its scan responses (OSCode): this machine's, in the
    /// current UI culture.
    /// </summary>
    public static class BDBOSInformationWrapper
    {
        public static OSInfoModel GetOSInfo()
        {
            return new OSInfo().GetOsInformation(CultureInfo.CurrentUICulture.Name, null, true);
        }
    }
}
