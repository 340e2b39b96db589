/*
 * Holds process-wide settings as static fields with built-in defaults, which DownloadHelper and
 * LastUpdatedHelper read to build URLs and file paths. Most hand-written setters ignore null or
 * empty input, so an absent setting keeps its default; Url, ScanPath and ScanPathBeta also append
 * a trailing slash. RestrictedOSes reads the RestOS app setting on every access and falls back to
 * a fixed value. Because all state is static, whatever was assigned last is what every caller in
 * the process sees.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace eSupport.Common.Client.Core
{
    //Configuration Settings
    public static class DorreRaConfig
    {
        /// <summary>
        /// Base address that GetDownloadURLbyType puts in front of each scan-path or OS-info
        /// relative path. The two are joined with no separator, so this value must end with a
        /// slash; the Url setter adds one.
        /// </summary>
        private static string _url = "https://downloads.vendor.example/";
        /// <summary>
        /// Relative scan path that GetDownloadURLbyType uses when driverLogicVersion is anything
        /// other than 1. File names are appended to it directly.
        /// </summary>
        private static string _scanPath2 = "published/data/beta/";
        /// <summary>
        /// Relative scan path used when driverLogicVersion is exactly 1.
        /// </summary>
        private static string _scanPath1 = "published/data/";
        /// <summary>
        /// Used as the whole relative path for the OSInfo file type. The scan paths and
        /// driverLogicVersion have no effect on it.
        /// </summary>
        private static string _osFile = "Published/Data/OSInfo/OSInfo.gz";
        /// <summary>
        /// Used as the whole relative path for the OSCodeInfo file type.
        /// </summary>
        private static string _osFileNew = "Published/Data/OSInfo/OSCodeInfo.gz";
        private static string _OSSwitch = "ON";
        private static string _CanLog = "OFF";
        private static string _resourceOsCode = "ON";
        private static string _App = "SA";
        /// <summary>
        /// Read once, when the class is first used. LastUpdatedHelper derives its own file path
        /// from ResourcePath when that type is initialised. A later change to ResourcePath
        /// therefore moves GetXmlDocument's cache folder but not the file that LastUpdatedHelper
        /// has already fixed.
        /// </summary>
        private static string _resourcePath = Application.CommonAppDataPath;
        private static string _hTTPSSwitch = "OFF";
        /// <summary>
        /// Contains {0} and {1} placeholders, so string.Format needs two arguments when it is
        /// applied.
        /// </summary>
        private static string _postTag = "http://vendor.example/support/home/servicetag-support/{0}?oscode={1}";
        private static string _CertVal = "30";

        /// <summary>
        /// Product File of the scan path
        /// </summary>
        public const string Products = "Products";

        /// <summary>
        /// OSCode batching path
        /// </summary>
        public const string OSCodeInfo = "OSCodeInfo";
        /// <summary>
        /// OSInfo batching path
        /// </summary>
        public const string OSInfo = "OSInfo";

        /// <summary>
        /// Drivers File of the scan path
        /// </summary>
        public const string Drivers = "Drivers";
        /// <summary>
        /// Devices File of the scan path
        /// </summary>
        public const string Devices = "Devices";
        /// <summary>
        /// Drivers and Devices Downloaded files extension
        /// </summary>
        public const string FileExtension = ".gz";

        /// <summary>
        /// Plain public field with no default. It stays null until something assigns it.
        /// </summary>
        public static string DriversDownloadLocation;

        public static string DSDHTTPSSwitch
        {
            get { return _hTTPSSwitch; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _hTTPSSwitch = value;
                }
            }
        }


        public static string RestrictedOSes
        {
            get
            {
                // A missing key returns the fallback. The setting is looked up again on each read
                // and is not cached.
                if (ConfigurationManager.AppSettings["RestOS"] == null)
                {
                    return "Windows 10";
                }

                return ConfigurationManager.AppSettings["RestOS"].ToString();
            }
        }
        /// <summary>
        /// URL for downloading the files
        /// </summary>
        public static string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value.EndsWith("/") ? value : value + "/";
            }
        }

        /// <summary>
        /// DownloadHelper appends "client/..." directly to this value, and nothing here adds a
        /// slash. The value must therefore end with one.
        /// </summary>
        public static string Post { get; set; }

        public static string DownloadRetry { get; set; }

        /// <summary>
        /// Current Copyright Year
        /// </summary>
        public static string CopyRightYear { get; set; }

        public static string DsdSession { get; set; }


        public static string DsdLogLimit { get; set; }

        public static string ScanPathBeta
        {
            get
            {
                return _scanPath2;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Example: "published/data/beta" is stored as "published/data/beta/". Null or
                    // empty input leaves the previous path in place.
                    _scanPath2 = value.EndsWith("/") ? value : value + "/";
                }
            }
        }

        public static string ScanPath
        {
            get
            {
                return _scanPath1;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _scanPath1 = value.EndsWith("/") ? value : value + "/";
                }
            }
        }

        public static string OSInfoFilePath
        {
            get
            {
                return _osFile;
            }
            set
            {
                if(!string.IsNullOrEmpty(value)) {
                    _osFile = value;
                }
            }
        }
        public static string OSInfoFilePathNew
        {
            get
            {
                return _osFileNew;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _osFileNew = value;
                }
            }
        }
        public static string OSSwitch
        {
            get
            {
                return _OSSwitch;
            }
            set
            {
                if(!string.IsNullOrEmpty(value))
                {
                    _OSSwitch = value;
                }
            }
        }

        public static string CanLog
        {
            get
            {
                return _CanLog;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _CanLog = value;
                }
            }
        }

        public static string ResourceOsCode
        {
            get
            {
                return _resourceOsCode;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _resourceOsCode = value;
                }
            }
        }

        /// <summary>
        /// Sent as the app query value on every URL that DownloadHelper builds itself.
        /// </summary>
        public static string App
        {
            get
            {
                return _App;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _App = value;
                }
            }
        }

        /// <summary>
        /// GetXmlDocument keeps its cached XML files in a Resources folder under this path.
        /// </summary>
        public static string ResourcePath
        {
            get
            {
                return _resourcePath;
            }
            set
            {
                if(!string.IsNullOrEmpty(value)) {
                    _resourcePath = value;
                }
            }
        }

        public static string PostTag
        {
            get
            {
                return _postTag;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _postTag = value;
                }
            }
        }
        /// <summary>
        /// Certification Number
        /// </summary>
        public static string CertVal
        {
            get
            {
                return _CertVal;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _CertVal = value;
                }
            }
        }

        /// <summary>
        /// Certificate name
        /// </summary>
        public static string CertNamePrefix
        {
            // Auto-property with no default, so it reads as null until set.
            get;
            set;
        }

        public static string EsuppSessionId { get; set; }

        /// <summary>
        /// SA Client version
        /// </summary>
        public static string SAClientVersion { get; set; }
    }
}
