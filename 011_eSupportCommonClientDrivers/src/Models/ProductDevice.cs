/*
 * Holds one device's driver update as plain data: paired scan and catalog values for the PnP ID
 * and version, descriptive driver fields, a list of DriverFile entries and a DriverDependency. No
 * logic runs here, and the list properties start as null until assigned.
 */
using eSupport.Common.Client.Drivers.InventoryCollector;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace eSupport.Common.Client.Drivers.Models
{
    public class ProductDevice
    {
        public String ScanPnpId { get; set; }
        public String CatalogPnpId { get; set; }
        public String DriverTorritixVersion { get; set; }
        public String DeviceDescription { get; set; }
        public String DriverId { get; set; }
        public String DriverTitle { get; set; }
        public String DriverReleaseDate { get; set; }
        public String DriverLastUpdateDate { get; set; }
        public String DriverDescription { get; set; }
        public bool DriverIsCertified { get; set; }
        public String DriverCategory { get; set; }
        public String DriverType { get; set; }
        public String ScanVersion { get; set; }
        public String CatalogVersion { get; set; }
        public bool RebootRequired { get; set; }
        public string DriverImportanceLevel { get; set; }

        public List<DriverFile> DriverFiles { get; set; }

        public DriverDependency DriverDependency { get; set; }
    }

    /// <summary>
    /// Holds three independent string lists; nothing here keeps them consistent with one another.
    /// </summary>
    public class DriverDependency
    {
        public List<String> Requires { get; set; }
        public List<String> RequiredBy { get; set; }
        public List<String> Roots { get; set; }
    }
}
