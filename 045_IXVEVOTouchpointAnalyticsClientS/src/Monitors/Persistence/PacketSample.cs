using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Persistence
{
    /// <summary>
    /// One sample of a V1 monitor: the data classes one run gave, kept as a JSON array.
    /// </summary>
    public class PacketSample
    {
        public PacketSample(IEnumerable<object> content)
        {
            Content = content?.ToList() ?? new List<object>();
            DateTime = DateTime.Now;
        }

        public List<object> Content { get; }

        public DateTime DateTime { get; }

        public string Serialize() => JsonConvert.SerializeObject(Content, Formatting.None);
    }
}
