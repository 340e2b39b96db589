using eSupport.Common.Client.Drivers.InventoryCollector;

namespace eSupport.Common.Client.Drivers.Scan
{
    /// <summary>
    /// The system inventory of the driver scan (BIOS, devices, packages, OS), as the service shows
    /// it.
    /// </summary>
    public class Scan
    {
        public InventoryResult GetInventoryResult()
        {
            return InternalIC.Scan(false);
        }
    }
}
