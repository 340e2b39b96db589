/*
 * Holds a product's name, its code and whether scanning is enabled for it.
 */
namespace eSupport.Common.Client.Drivers.Models
{
    public class MappedProduct
    {
        public string ProductName { get; set; }
        public string ProductCode { get; set; }
        public bool IsScanEnabled { get; set; }
    }
}
