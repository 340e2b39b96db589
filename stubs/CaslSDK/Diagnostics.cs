// Stand-in for the vendor CASL SDK (CaslSDK.dll): the battery test command and its three result holders, with the
// members the 003 battery provider reads. The SDK talks to the battery controller through the vendor's firmware
// interface, which this machine does not have: every battery test reports that it could not run (false), so the
// provider goes on to its next source.
namespace Hp.Bridge.Client.SDKs.CaslSDK.Commands
{
    using Hp.Bridge.Client.SDKs.CaslSDK.Helper;

    public class Diagnostics
    {
        /// <summary>
        /// Runs the battery test of the battery at index and fills the holders; false when it could not run.
        /// </summary>
        public bool GetBatteryTest(byte index, ref HPBatteryResults results, ref HPBatteryProperties properties, ref HPBatteryVariables variables)
        {
            return false;
        }
    }
}

namespace Hp.Bridge.Client.SDKs.CaslSDK.Helper
{
    /// <summary>Outcome of a battery test.</summary>
    public class HPBatteryResults
    {
        public uint deviceInstance;
        public uint uiOverallTestResult;
    }

    /// <summary>Readings of the battery's gauge.</summary>
    public class HPBatteryProperties
    {
        public string SerialNumber;
        public string Manufacturer;
        public string CTLabel;
        public int DesignCapacity;
        public int FullChargeCapacity;
        public int RemainingCapacity;
        public int MaxError;
        public int CycleCount;
        public int Temperature;
        public int Voltage;
        public int Current;
        public int DesignVoltage;
        public int StatusWord;
        public int CellVoltage1;
        public int CellVoltage2;
        public int CellVoltage3;
        public int CellVoltage4;
    }

    /// <summary>Platform values of the battery test.</summary>
    public class HPBatteryVariables
    {
        public uint BatteryCount;
        public uint WarrantyLength;
    }
}
