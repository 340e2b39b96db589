using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.API.Cloud
{
    /// <summary>
    /// What is sent to the cloud: the device and the data classes collected on it.
    /// </summary>
    public class Event
    {
        [JsonProperty("unit")]
        public Unit Unit { get; set; }

        [JsonProperty("dataClasses")]
        public List<DataClass> DataClasses { get; set; } = new List<DataClass>();
    }
}
