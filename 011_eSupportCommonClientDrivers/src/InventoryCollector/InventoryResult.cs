/*
 * Holds one scan's outcome; the lists and BiosDevice start initialised so callers can add to them
 * directly.
 */
using eSupport.Common.Client.OSInformation;
using System.Collections.Generic;

namespace eSupport.Common.Client.Drivers.InventoryCollector
{
    public class InventoryResult
    {
        public string BiosVersion;
        public string SystemID;
        public string Tag;
        public OSInfoModel OS;

        /*For base systems, return with ScanEnabled, ProductID and System ID filled only*/
        public string ProductID;
        public bool ScanEnabled;

        public int DriverLogicVersion
        {
            get { return _driverLogicVersion; }
            // Zero or negative values are ignored, so the value stays at the default 1 unless a
            // positive number is set.
            set { if (value > 0) _driverLogicVersion = value; }
        }
        private int _driverLogicVersion = 1; // new code = 2,old code =1,

        public List<InventoryDevice> Devices = new List<InventoryDevice>();
        public List<InventoryPackage> Packages = new List<InventoryPackage>();
        public InventoryDevice BiosDevice = new InventoryDevice();
    }
}
