using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// One record of the device identity the client keeps in History\Unit.json.
    /// </summary>
    public class Unit
    {
        public string SerialNumber { get; set; }

        public string Uuid { get; set; }

        public string ProductID { get; set; }

        public DateTime DateTime { get; set; }
    }
}
