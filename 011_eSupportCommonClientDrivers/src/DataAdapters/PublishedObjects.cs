/*
 * Plain records of a product's device and driver catalogs. Every field is kept as the string that
 * was read, dates, sizes and versions included, so callers must parse before comparing or doing
 * arithmetic. Devices and drivers sit in separate namespaces.
 */
namespace eSupport.Common.Client.Drivers.DataAdapters.PublishedObjects.Devices
{
    /// <summary>A Device entry of a product's devices catalog.</summary>
    public class ProductDevicesDevice
    {
        public string PnP { get; set; }
        public string OS { get; set; }
        public string Version { get; set; }
        public string DriverID { get; set; }
    }
}

namespace eSupport.Common.Client.Drivers.DataAdapters.PublishedObjects.Drivers
{
    /// <summary>A Driver entry of a product's drivers catalog.</summary>
    public class ProductDriversDriver
    {
        public string ID { get; set; }
        public string Released { get; set; }
        public string Version { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string Importance { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// An array property starts as null until it is set, so check it before iterating.
        /// </summary>
        public ProductDriversDriverFile[] File { get; set; }
    }

    /// <summary>A File of a catalog driver.</summary>
    public class ProductDriversDriverFile
    {
        public string FileName { get; set; }
        public string ID { get; set; }
        /// <summary>
        /// Text, not a number: convert it before summing file sizes.
        /// </summary>
        public string Size { get; set; }
        public string Type { get; set; }
        public string Format { get; set; }
    }
}
