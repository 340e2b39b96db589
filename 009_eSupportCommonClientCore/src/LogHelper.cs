/*
 * Static holders for browser and OS details. ServiceTag is fetched from ServiceTagInformation on
 * first read and cached. It is fetched again on later reads for as long as the result is null or
 * empty.
 */
namespace eSupport.Common.Client.Core
{
    public static class LogHelper
    {
        public static string BrowserName { get; set; }

        public static string BrowserVersion { get; set; }

        public static string OSName { get; set; }

        public static string OSVersion { get; set; }

        public static string OSbit { get; set; }

        private static string _sTag { get; set; }
        public static string ServiceTag
        {
            get
            {
                if (string.IsNullOrEmpty(_sTag))
                {
                    _sTag = ServiceTagInformation.GetServiceTag();
                }
                return _sTag;
            }
        }
    }
}
