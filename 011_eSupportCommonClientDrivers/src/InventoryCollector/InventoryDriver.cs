using System;

namespace eSupport.Common.Client.Drivers.InventoryCollector
{
    /// <summary>
    /// A driver version record; TorritixOriginalVersion keeps the firmware version as scanned.
    /// </summary>
    [Serializable]
    public class InventoryDriver
    {
        public string Name;
        public string Version;
        public DateTime? Released { get; set; }
        public string TorritixOriginalVersion;
    }
}
