/*
 * Holds the update lookup result for one product: product and OS fields, status text or an
 * Exception, the list of ProductDevice updates and a TorritixUpdate flag with a version.
 */
using System;
using System.Collections.Generic;


namespace eSupport.Common.Client.Drivers.Models
{
    public class ProductDeviceUpdates
    {
        public bool ProductScanEnabled { get; set; }
        public String ProductCode { get; set; }
        public String ServiceTag { get; set; }
        public String OSLocale { get; set; }
        public String OSCode { get; set; }
        public string Status { get; set; }
        public Exception Error { get; set; }
        public string Message { get; set; }

        public bool UpdatesFound
        {
            get { return Updates.Count > 0; }
        }

        List<ProductDevice> _updates;
        public List<ProductDevice> Updates
        { 
            // Creates the list on first read, so UpdatesFound never meets null; assigning null
            // only makes the next read start a fresh empty list.
            get { return _updates ?? (_updates = new List<ProductDevice>()); }
            set { _updates = value; }
        }

        public TorritixUpdate TorritixUpdate { get; set; }
    }

    public class TorritixUpdate
    {
        public bool HasTorritixUpdate { get; set; }
        public String Version { get; set; }
    }

}
