using IXVEVO.TouchpointAnalyticsClient.Commons.Json;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport
{
    /// <summary>
    /// <para> Class to keep all Toggle values for Smart-Support (fetched from config file)</para> <br></br>
    /// </summary>    
    public sealed class SmartSupportConfigToggle
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(SmartSupportConfigToggle));

        /// <summary>
        /// Private Constructor
        /// </summary>
        private SmartSupportConfigToggle()
        {
            // Default used when the config omits the list; if JSON populates this list instead of
            // replacing it, configured names would be added after this entry.
            AllowedEntitlement = new List<string> { "Techpulse" };
        }

        /// <summary>
        /// Configuration property to say whether the Smart-Support is enabled or not
        /// </summary>
        [JsonProperty("enable")]
        public bool Enable { get; set; }

        /// <summary>
        /// Configuration property for timespan at which the configuration should polled again
        /// </summary>
        [JsonProperty("configPoolingTime")]
        [JsonConverter(typeof(TouchpointAnalyticsClientTimeSpanConverter))]
        public TimeSpan ConfigPoolTime { get; set; }

        /// <summary>
        /// Allowed entitlement values
        /// </summary>
        [JsonProperty("allowedEntitlement")]
        public List<String> AllowedEntitlement { get; set; }


        /// <summary>
        /// Static method to get the instance of SmartSupportConfigToggle which contains values related to Smart-Support configurations set in file.
        /// </summary>
        /// <returns>Instance of SmartSupportConfigToggle read from the config file, or a default instance.</returns>
        public static SmartSupportConfigToggle GetInstance()
        {
            try
            {
                var strJson = TaConfigurationFile.Instance.ReadObject("smartSupport.v1");

                // Any read or parse failure falls back to defaults: disabled, zero polling time,
                // and the default entitlement list.
                return strJson?.ConvertFromObject<SmartSupportConfigToggle>(true) ?? new SmartSupportConfigToggle();
            }
            catch (Exception e)
            {
                LOG.Debug($"{e}");
            }
            return new SmartSupportConfigToggle();
        }
    }

    /// <summary>
    /// <para>
    /// Class to keep all Toggle values for Entitlement used by Smart-Support (fetched from config file).
    /// </para>
    /// </summary>

    public class Entitlement
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Entitlement));
        /// <summary>
        /// Name of healthcheck techpulse
        /// </summary>
        [JsonProperty("techpulse")]
        public string TechpulseName { get; set; } = "Techpulse";

        /// <summary>
        /// List of ignored CC config for healthcheck techpulse
        /// </summary>
        [JsonProperty("ignoreCCConfig")]
        public List<List<string>> IgnoreCCConfig { get; set; } = new List<List<string>>();


        /// <summary>
        /// Directs the entitlement name from config file
        /// </summary>
        /// <returns>Instance of Entitlement read from the config file, or a default instance.</returns>
        public static Entitlement GetEntitlement()
        {
            try
            {
                var strJson = TaConfigurationFile.Instance.ReadObject("entitlement.v1");
                // Like the toggle, a missing section or a bad read returns the defaults rather
                // than throwing.
                return strJson?.ConvertFromObject<Entitlement>(true) ?? new Entitlement();
            }
            catch (Exception ex)
            {
                LOG.Debug($"{ex}");
            }
            return new Entitlement();
        }

        /// <summary>
        /// Private Constructor
        /// </summary>
        private Entitlement()
        {
        }
    }

    /// <summary>
    /// SmartHealth service configuration
    /// </summary>
    public class SmartHealthAppInfo
    {
        /// <summary>
        /// Static common path format for the SmartHealth config file
        /// </summary>
        static readonly string _shAppConfigPath = @"{0}\IXVEVO\IXVEVO TechPulse SmartHealth\HpSmarthHealth.json";

        /// <summary>
        /// Config provider file path
        /// </summary>
        [JsonProperty("configPath")]
        public string ConfigPath { get; set; } = string.Format(_shAppConfigPath, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

        /// <summary>
        /// Service name
        /// </summary>
        [JsonProperty("serviceName")]
        public string ServiceName { get; set; } = "hptpsmarthealthservice";

        /// <summary>
        /// maximum Restart count
        /// </summary>
        [JsonProperty("maxRetry")]
        public int MaxRetry { get; set; } = 3;


        private static readonly ILog LOG = LogManager.GetLogger(typeof(SmartHealthAppInfo));

        /// <summary>
        /// Directs the SmartHealth Service file from config file
        /// </summary>
        /// <returns>Instance of SmartHealthAppInfo read from the config file, or a default instance.</returns>
        public static SmartHealthAppInfo GetInstance()
        {
            try
            {
                var strJson = TaConfigurationFile.Instance.ReadObject("smartHealthApp.v1");
                var obj = strJson?.ConvertFromObject<SmartHealthAppInfo>(true);

                if (obj != null)
                {
                    // A configured configPath may contain {0} for the common application data
                    // folder; a path with no placeholder is returned unchanged, while stray braces
                    // make Format throw and fall back to defaults.
                    obj.ConfigPath = string.Format(obj.ConfigPath, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                    return obj;
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"{ex}");
            }
            return new SmartHealthAppInfo();
        }

        /// <summary>
        /// Private Contructor
        /// </summary>
        private SmartHealthAppInfo()
        {
        }
    }

    /// <summary>
    /// Class for Entitlement Section which has Name and List of Apps
    /// </summary>
    public class EntitlementInfo
    {
        /// <summary>
        /// Name of Entitlement
        /// </summary>
        [JsonProperty("EntitlementName")]
        public string EntitlementName { get; set; }
        /// <summary>
        /// List of Apps for the Entitlement and their individual whitelisted entities
        /// </summary>
        [JsonProperty("IncludedApps")]
        public IEnumerable<EntitlementBasedApps> EntitlementBasedApps { get; set; } = new EntitlementBasedApps[0];
    }

    /// <summary>
    /// Class for App based whitelisted providers list
    /// </summary>
    public class EntitlementBasedApps
    {
        /// <summary>
        /// Name of the app / System
        /// </summary>
        [JsonProperty("Name")]
        public string AppName { get; set; }

        /// <summary>
        /// Whitelisted provider Lists
        /// </summary>
        [JsonProperty("WhitelistedDataClasses")]
        public IEnumerable<string> WhitelistedDataClasses { get; set; } = new string[0];
    }

    /// <summary>
    /// Class for Manufacturer Information for both Techpulse and Dependents
    /// </summary>
    public sealed class HpManufacturerInfo
    {
        /// <summary>
        /// Name of IXVEVO entities
        /// </summary>
        [JsonProperty("name")]
        public IEnumerable<string> Name { get; set; } = new string[] { "IXVEVO", "Velvito Calmelix", "Velvito-Calmelix" };
    }
}
