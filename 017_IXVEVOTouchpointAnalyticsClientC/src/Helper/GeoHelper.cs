namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text;
    using Commons.Utils;
    using log4net;

    /// <summary>
    /// Geo helper.
    /// </summary>
    public class GeoHelper
    {
        /// <summary>
        /// The hp log
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(GeoHelper));

        /// <summary>
        /// Enum geo class.
        /// </summary>
        private enum GeoClass
        {
            /// <summary>
            /// These are the GEOCLASS values that the kernel32 GetUserGeoID call takes.
            /// </summary>
            Nation = 16,
            Region = 14
        }

        /// <summary>
        /// enum system geo type
        /// </summary>
        private enum SYSGEOTYPE : int
        {
            GEO_NATION = 0x0001, /* nation code (Live.com ID) */
            GEO_LATITUDE = 0x0002, /* latitude. Use GetGeoInfoEx */
            GEO_LONGITUDE = 0x0003, /* longitude. Use GetGeoInfoEx */
            GEO_ISO2 = 0x0004, /* 2 letter ISO country/region code. */
            GEO_ISO3 = 0x0005, /* 3 letter ISO country/region code. */
            GEO_RFC1766 = 0x0006, /* RFC 1766 code for the language. */
            GEO_LCID = 0x0007, /* user default LCID for this GeoID. */
            GEO_FRIENDLYNAME = 0x0008, /* friendly name of the locale. */
            GEO_OFFICIALNAME = 0x0009, /* official name of the geographic region. */
            GEO_TIMEZONES = 0x000A, /* List of all of the time zone IDs (REG_MULTI_SZ). Use GetGeoInfoEx. */
            GEO_OFFICIALLANGUAGES = 0x000B, /* All the official languages in this geographic region (REG_MULTI_SZ). Use GetGeoInfoEx. */
            GEO_ISO_UN_NUMBER = 0x000C, /* UN assigned country/region number. */
            GEO_PARENT = 0x000D, /* Parent ID for this country/region. new on Win8 */
            GEO_DIALINGCODE = 0x000E, /* The country/region code for telephone dialing purposes. Same number also found in GEO_HASH on Vista and before */
            GEO_CURRENCYCODE = 0x000F, /* The three letter abbreviation as specified by ISO 4217 for the currency used in this country/region. */
            GEO_CURRENCYSYMBOL = 0x0010, /* The local symbol for the currency used in this country/region (may be multiple characters).*/
                                         /* For instance, the symbol used for the United States dollar is formatted as "$", while the symbol used for the Greek drachma is denoted as "Drx". */
            GEO_NAME = 0x0011, /* The two-letter ISO 3166 code for a specified country/region. */
            /// <summary>
            /// This shares the value 0x000E with GEO_DIALINGCODE.
            /// </summary>
            GEO_ID = 0x000E
        }

        /// <summary>
        /// Gets the user geo id by nation.
        /// </summary>
        /// <value>
        /// The user geo identifier by nation.
        /// </value>
        private static int GetUserGeoIDByNation { get { return GetUserGeoID(GeoClass.Nation); } }

        /// <summary>
        /// Gets the user geo id by region.
        /// </summary>
        /// <value>
        /// The user geo identifier by region.
        /// </value>
        private static int GetUserGeoIDByRegion { get { return GetUserGeoID(GeoClass.Region); } }

        /// <summary>
        /// function get user geo identifier.
        /// </summary>
        /// <param name="geoClass">The geo class.</param>
        /// <returns>user geo identifier.</returns>
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetUserGeoID(GeoHelper.GeoClass geoClass);

        [DllImport("kernel32.dll")]
        private static extern int GetUserDefaultLCID();

        [DllImport("kernel32.dll")]
        private static extern int GetGeoInfo(int geoid, int geoType, StringBuilder lpGeoData, int cchData, int langid);

        /// <summary>
        /// Gets the country isO.
        /// </summary>
        /// <returns>The ISO code for the system region.</returns>
        private static string GetCountryISO()
        {
            string countryISO = string.Empty;

            try
            {
                int geoId = GetUserGeoIDByNation;
                int lCid = GetUserDefaultLCID();
                // The buffer capacity is the StringBuilder default, and that capacity is passed as
                // cchData. An empty result sends GetCountryCode to the WMI fallback.
                var data = new StringBuilder();
                // GetHashCode of an int-backed enum returns its numeric value, so this passes
                // GEO_ISO2, the value 4.
                GetGeoInfo(geoId, GeoHelper.SYSGEOTYPE.GEO_ISO2.GetHashCode(), data, data.Capacity, lCid);

                if (data != null)
                {
                    countryISO = Convert.ToString(data);
                    if (!string.IsNullOrEmpty(countryISO))
                    {
                        countryISO = countryISO.Trim();
                    }
                    else
                    {
                        countryISO = string.Empty;
                    }
                }
            }
            catch (Exception innerException)
            {
                LOG.Error($"Error while Getting Country-ISO using UserGeoIdUtils.\nEx : {innerException}");
            }

            return countryISO;
        }

        /// <summary>
        /// Gets the country code.
        /// </summary>
        /// <returns>Country code</returns>
        public static string GetCountryCode()
        {
            // A blank result from the geo call falls back to WMI. The final result is therefore
            // never null, and "__" marks that both lookups failed.
            string countryCode = GetCountryISO();
            if (string.IsNullOrEmpty(countryCode))
            {
                countryCode = GetCountryISOWmi();
            }

            return countryCode;
        }

        /// <summary>
        /// Gets the country isO WMI.
        /// </summary>
        /// <returns>Country code</returns>
        public static string GetCountryISOWmi()
        {
            string countryisowmi = "";
            try
            {
                int temp;

                // Win32_OperatingSystem.Locale is a hex LCID string, so a value of "0409" parses
                // to 1033.
                if (int.TryParse(WmiUtils.GetSingleWmiValue<string>("root\\cimv2:Win32_OperatingSystem", "Locale"), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out temp))
                {
                    // A culture that is not specific makes RegionInfo throw, which the catch turns
                    // into "__".
                    countryisowmi = new RegionInfo(temp).TwoLetterISORegionName;
                }
                else
                {
                    countryisowmi = "__";
                }
            }
            catch
            {
                countryisowmi = "__";
            }

            return countryisowmi;
        }
    }
}
