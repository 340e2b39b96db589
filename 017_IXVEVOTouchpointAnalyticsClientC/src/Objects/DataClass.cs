using System;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// One record a provider or monitor collects; its key is the DataClassKey attribute of the type.
    /// </summary>
    public abstract class DataClass
    {
        [JsonProperty("0")]
        public abstract string ClassVersion { get; }

        [JsonProperty("1")]
        public abstract DateTime DateTime { get; set; }

        /// <summary>
        /// Number of the item among the items of one collection, from 1 (0: an item reported missing).
        /// </summary>
        [JsonProperty("instance")]
        public int Instance { get; set; }
    }
}
