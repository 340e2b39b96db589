/*
 * Holds the server API keys as writable properties of a lazily created singleton. The first
 * Instance access runs the constructor, which seeds every public writable property from the
 * appSettings entry of the same name. Later InjectValues calls overwrite properties by name.
 * SetValue is the single conversion path, so a key reads the same whether it came from
 * configuration or was injected.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// The API-key store of the server clients. No key ships with the code: each property starts
    /// from the appSettings entry of its name (a list: comma-separated) and is replaced by the values
    /// InjectValues is handed (the agent core's access-provider resources), matched by name.
    /// </summary>
    public sealed class TorritixServerAccessProvider
    {
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so concurrent first calls to
        /// Instance build the store only once.
        /// </summary>
        private static readonly Lazy<TorritixServerAccessProvider> instance = new Lazy<TorritixServerAccessProvider>(() => new TorritixServerAccessProvider());

        /// <summary>
        /// Because the constructor is private, Instance is the only way in. appSettings are read
        /// once, at first access, and later changes to the configuration are not picked up.
        /// </summary>
        private TorritixServerAccessProvider()
        {
            foreach (PropertyInfo property in KeyProperties)
            {
                string value = ConfigurationManager.AppSettings[property.Name];
                // A missing entry leaves the property at its initializer: null for strings, an
                // empty array for lists. An entry that is present but empty gives an empty string
                // or an empty array.
                if (value != null)
                {
                    SetValue(property, value);
                }
            }
        }

        public static TorritixServerAccessProvider Instance => instance.Value;

        /// <summary>
        /// The UAT, DIT and SIT sets each have an EApi key and a SAC key for the case, client,
        /// recommendation and warranty services. The PROD set has only the SAC keys as strings; its
        /// EApi keys are the lists below.
        /// </summary>
        public string UATProManageCaseServicesEApiKey { get; set; }
        public string UATProManageCaseServicesSACKey { get; set; }
        public string UATProManageClientServicesEApiKey { get; set; }
        public string UATProManageClientServicesSACKey { get; set; }
        public string UATProManageRecommendationServicesEApiKey { get; set; }
        public string UATProManageRecommendationServicesSACKey { get; set; }
        public string UATProManageWarrantyServicesEApiKey { get; set; }
        public string UATProManageWarrantyServicesSACKey { get; set; }
        public string DITProManageCaseServicesEApiKey { get; set; }
        public string DITProManageCaseServicesSACKey { get; set; }
        public string DITProManageClientServicesEApiKey { get; set; }
        public string DITProManageClientServicesSACKey { get; set; }
        public string DITProManageRecommendationServicesEApiKey { get; set; }
        public string DITProManageRecommendationServicesSACKey { get; set; }
        public string DITProManageWarrantyServicesEApiKey { get; set; }
        public string DITProManageWarrantyServicesSACKey { get; set; }
        public string SITProManageCaseServicesEApiKey { get; set; }
        public string SITProManageCaseServicesSACKey { get; set; }
        public string SITProManageClientServicesEApiKey { get; set; }
        public string SITProManageClientServicesSACKey { get; set; }
        public string SITProManageRecommendationServicesEApiKey { get; set; }
        public string SITProManageRecommendationServicesSACKey { get; set; }
        public string SITProManageWarrantyServicesEApiKey { get; set; }
        public string SITProManageWarrantyServicesSACKey { get; set; }
        public string PRODProManageCaseServicesSACKey { get; set; }
        public string PRODProManageClientServicesSACKey { get; set; }
        public string PRODProManageRecommendationServicesSACKey { get; set; }
        public string PRODProManageWarrantyServicesSACKey { get; set; }

        /// <summary>
        /// Lists a key is picked from at random.
        /// </summary>
        public string[] PRODProManagePHServicesEApiKey { get; set; } = new string[0];
        /// <summary>
        /// Like every string[] property, this list is filled from one comma-separated value, so "a,
        /// b,,c" becomes ["a","b","c"].
        /// </summary>
        public string[] PRODProManageHBServicesEApiKey { get; set; } = new string[0];
        public string[] UATEnvironmentHeartBeatETorritixAccessCard { get; set; } = new string[0];
        public string[] PreProdEnvironmentHeartBeatETorritixAccessCard { get; set; } = new string[0];
        public string[] PerformanceEnvironmentHeartBeatETorritixAccessCard { get; set; } = new string[0];

        public string AssetETorritixApiKey { get; set; }

        public string AssetGeneratedKey { get; set; }

        /// <summary>
        /// Recomputed by reflection on each use. BindingFlags.Instance leaves out the static
        /// Instance, and the CanWrite filter keeps only properties with setters, so any new public
        /// settable property becomes a key automatically.
        /// </summary>
        private static PropertyInfo[] KeyProperties => typeof(TorritixServerAccessProvider).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToArray();

        /// <summary>
        /// Sets each key whose name matches an entry; entries of other names are left alone.
        /// </summary>
        public void InjectValues(KeyValueMapperInfo keyValueMapperInfo)
        {
            // A null mapper or a null KeyValue collection returns at once and leaves every current
            // value in place.
            if (keyValueMapperInfo?.KeyValue == null)
            {
                return;
            }

            foreach (var entry in keyValueMapperInfo.KeyValue)
            {
                // Names match case-sensitively. If a key repeats, the later entry wins because
                // each one sets the property again.
                PropertyInfo property = KeyProperties.FirstOrDefault(p => p.Name == entry.Key);
                if (property != null)
                {
                    // A null value clears the key to an empty string or an empty array instead of
                    // keeping the value read from appSettings.
                    SetValue(property, entry.Value ?? string.Empty);
                }
            }
        }

        private void SetValue(PropertyInfo property, string value)
        {
            // Every writable property is either string or string[], so these two branches cover
            // all keys. Lists are split on commas, trimmed, and empty items are dropped.
            property.SetValue(this, property.PropertyType == typeof(string[])
                ? value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToArray()
                : (object)value);
        }
    }
}
