/*
 * Plain data types describe a client machine's hardware and software inventory, and the envelope
 * that wraps replies from the service. CurrentSystemConfiguration keeps one nested object for each
 * single component and a list for each repeatable component. SystemInformation reuses its nested
 * ComputerSystem type, and ClientSystemInformation bundles the service tag, summary figures, full
 * configuration and hardware alerts into one object. ServiceResponse carries status flags, an
 * untyped data payload and an error record. The types hold no logic; the only behaviour is two
 * constructors that create members ahead of time so they start empty instead of null.
 */
using System.Collections.Generic;

namespace eSupport.Common.Client.Service.ResponseModels
{
    /// <summary>
    /// Inventory snapshot: the nested classes define the shape of each component, and the
    /// properties below hold one instance or a list of them. Sizes, speeds and dates are kept as
    /// strings, so no parsing or unit conversion happens in these types.
    /// </summary>
    public class CurrentSystemConfiguration
    {
        /// <summary>
        /// Creates the listed members at construction time, so code that fills the snapshot can set
        /// fields or call Add without first checking for null.
        /// </summary>
        public CurrentSystemConfiguration()
        {
            computerSystem = new ComputerSystem();
            bios = new Bios();
            operatingSystem = new OperatingSystem();
            processor = new Processor();
            // Lists start with a count of zero, so a zero count alone cannot tell a machine with
            // no such device apart from a snapshot that was never filled in.
            physicalMemory = new List<PhysicalMemory>();
            physicalMemoryArray = new PhysicalMemoryArray();
            floppyDrives = new List<FloppyDrive>();
            scsiControllers = new List<ScsiController>();
            videoControllers = new List<VideoController>();
            soundDevices = new List<SoundDevice>();
            diskDrives = new List<DiskDrive>();
            cdRomDrives = new List<CDRomDrive>();
            tapeDrives = new List<TapeDrive>();
            potsModems = new List<PotsModem>();
            desktopMonitors = new List<DesktopMonitor>();
            keyboard = new Keyboard();
            pointingDevices = new List<PointingDevice>();
            printers = new List<Printer>();
            networkAdapterConfigurations = new List<NetworkAdapterConfiguration>();
            usbControllers = new List<UsbController>();
            // The leading underscore is needed because a C# identifier cannot begin with a digit;
            // the nested type below carries the same prefix for the same reason.
            _1394Controllers = new List<_1394Controller>();
            logicalDisks = new List<LogicalDisk>();
        }

        public ComputerSystem computerSystem { get; set; }
        public Bios bios { get; set; }
        /// <summary>
        /// Inside this class the name OperatingSystem resolves to the nested type declared below,
        /// not to System.OperatingSystem, so code here that needs the framework type must qualify
        /// it fully.
        /// </summary>
        public OperatingSystem operatingSystem { get; set; }
        public Processor processor { get; set; }
        public List<PhysicalMemory> physicalMemory { get; set; }
        /// <summary>
        /// A single object rather than a list, unlike physicalMemory, which holds one entry per
        /// module.
        /// </summary>
        public PhysicalMemoryArray physicalMemoryArray { get; set; }
        public List<FloppyDrive> floppyDrives { get; set; }
        public List<IdeController> ideControllers { get; set; }
        public List<ScsiController> scsiControllers { get; set; }
        public List<VideoController> videoControllers { get; set; }
        public List<SoundDevice> soundDevices { get; set; }
        public List<DiskDrive> diskDrives { get; set; }
        public List<CDRomDrive> cdRomDrives { get; set; }
        public List<TapeDrive> tapeDrives { get; set; }
        public List<PotsModem> potsModems { get; set; }
        public List<DesktopMonitor> desktopMonitors { get; set; }
        public Keyboard keyboard { get; set; }
        public List<PointingDevice> pointingDevices { get; set; }
        public List<Printer> printers { get; set; }
        public List<NetworkAdapterConfiguration> networkAdapterConfigurations { get; set; }
        public List<UsbController> usbControllers { get; set; }
        public List<_1394Controller> _1394Controllers { get; set; }
        public List<LogicalDisk> logicalDisks { get; set; }

        /// <summary>
        /// Also referenced from outside as CurrentSystemConfiguration.ComputerSystem by
        /// SystemInformation, so any change to its members affects both places.
        /// </summary>
        public class ComputerSystem
        {
            public string model { get; set; }
            public string manufacturer { get; set; }
            public string serialNumber { get; set; }
        }

        public class Bios
        {
            public string biosVersion { get; set; }
            public string manufacturer { get; set; }
            public string releaseDate { get; set; }
        }

        public class OperatingSystem
        {
            public string caption { get; set; }
            public string version { get; set; }
            public string csdVersion { get; set; }
            public string installDate { get; set; }
            /// <summary>
            /// The memory and paging figures are strings, so any arithmetic on them, such as
            /// working out used memory, needs parsing first.
            /// </summary>
            public string freePhysicalMemory { get; set; }
            public string freeSpaceInPagingFiles { get; set; }
            public string freeVirtualMemory { get; set; }
            public string totalSwapSpaceSize { get; set; }
            public string totalVirtualMemorySize { get; set; }
            public string totalVisibleMemorySize { get; set; }
            public string sizeStoredInPagingFile { get; set; }
        }

        public class Processor
        {
            public string name { get; set; }
            public string currentClockSpeed { get; set; }
            public string l2CacheSize { get; set; }
            public string maxClockSpeed { get; set; }
        }

        public class PhysicalMemory
        {
            /// <summary>
            /// Capacity, type and locator are kept per module; any total has to be summed across
            /// the physicalMemory list by the caller.
            /// </summary>
            public string capacity { get; set; }
            public string memoryType { get; set; }
            public string typeDetail { get; set; }
            public string deviceLocator { get; set; }
        }

        public class PhysicalMemoryArray
        {
            public string memoryDevices { get; set; }
        }

        public class FloppyDrive
        {
            public string name { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class IdeController
        {
            public string name { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class ScsiController
        {
            public string name { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class VideoController
        {
            public string caption { get; set; }
            /// <summary>
            /// Adapter RAM is a string like every other size here, so it can be compared only after
            /// conversion.
            /// </summary>
            public string adapterRam { get; set; }
            public string installedDisplayDriver { get; set; }
            public string driverVersion { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class SoundDevice
        {
            public string name { get; set; }
            public string productName { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class DiskDrive
        {
            public string name { get; set; }
            public string description { get; set; }
            public string interfaceType { get; set; }
            public string size { get; set; }
            public string model { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class CDRomDrive
        {
            public string name { get; set; }
            public string description { get; set; }
            public string mediaType { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class TapeDrive
        {
            public string name { get; set; }
            public string description { get; set; }
            public string interfaceType { get; set; }
            public string size { get; set; }
            public string model { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class PotsModem
        {
            public string name { get; set; }
            public string description { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class DesktopMonitor
        {
            /// <summary>
            /// Most device types end with the deviceId and pnpDeviceId pair, which lets entries
            /// from different lists be matched on the same identifiers.
            /// </summary>
            public string monitorManufacturer { get; set; }
            public string monitorType { get; set; }
            public string systemName { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class Keyboard
        {
            public string description { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class PointingDevice
        {
            public string description { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class Printer
        {
            public string driverName { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class NetworkAdapterConfiguration
        {
            public string description { get; set; }
            /// <summary>
            /// Only a description and MAC address are kept per adapter, so a machine with several
            /// adapters yields several list entries that are told apart by these two strings.
            /// </summary>
            public string macAddress { get; set; }
        }

        public class UsbController
        {
            public string manufacturer { get; set; }
            public string name { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class _1394Controller
        {
            public string manufacturer { get; set; }
            public string name { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }

        public class LogicalDisk
        {
            public string name { get; set; }
            public string size { get; set; }
            public string freeSpace { get; set; }
            public string fileSystem { get; set; }
            public string driveType { get; set; }
            public string deviceId { get; set; }
            public string pnpDeviceId { get; set; }
        }
    }

    /// <summary>
    /// Envelope for a reply: status flags and identity fields sit next to an untyped payload and an
    /// error record.
    /// </summary>
    public class ServiceResponse
    {
        /// <summary>
        /// Exception is created here, so a new response already holds an error record whose Code,
        /// Message and Type are null; callers reading Exception.Code do not need a null check on
        /// Exception itself.
        /// </summary>
        public ServiceResponse()
        {
            Exception = new ServiceException();
        }

        public bool isAlive { get; set; }
        public string clientVersion { get; set; }
        public bool success { get; set; }
        /// <summary>
        /// Typed as object, so a reader must cast or convert it to the expected model; nothing here
        /// checks which type was stored.
        /// </summary>
        public object data { get; set; }
        public string serviceTag { get; set; }
        public int localTime { get; set; }
        /// <summary>
        /// This Type is a separate value from Exception.Type; setting one does not change the
        /// other.
        /// </summary>
        public string Type { get; set; }
        public ServiceException Exception { get; set; }

        public class ServiceException
        {
            public string Code { get; set; }
            public string Message { get; set; }
            public string Type { get; set; }
        }
    }

    /// <summary>
    /// Holds only the tag string, kept as its own type so it can be nested inside
    /// ClientSystemInformation.
    /// </summary>
    public class ServiceTagData
    {
        public string serviceTag { get; set; }
    }

    /// <summary>
    /// Summary figures for disk and memory are strings, so used, free and total values are not
    /// checked against each other here.
    /// </summary>
    public class SystemInformation
    {
        public string totalSpace { get; set; }
        public string freeSpace { get; set; }
        public string usedSpace { get; set; }
        public string totalMemory { get; set; }
        public string freeMemory { get; set; }
        public string usedMemory { get; set; }
        /// <summary>
        /// Shares the ComputerSystem type with the full configuration, so one instance can be
        /// assigned to both places.
        /// </summary>
        public CurrentSystemConfiguration.ComputerSystem computerSystem { get; set; }
    }

    /// <summary>
    /// Has no constructor, so every reference member stays null until assigned, unlike
    /// CurrentSystemConfiguration, which creates its members up front.
    /// </summary>
    public class ClientSystemInformation
    {
        public string OSCode { get; set; }
        public ServiceTagData serviceTagData { get; set; }
        public SystemInformation systemInformation { get; set; }
        public CurrentSystemConfiguration currentSystemConfiguration { get; set; }
        /// <summary>
        /// An array rather than a list, so its length is fixed once assigned; adding alerts means
        /// building a new array.
        /// </summary>
        public HardwareAlertData[] hardwareAlerts { get; set; }
    }

    /// <summary>
    /// One hardware alert record; every field is a string, including Date, so ordering alerts by
    /// time needs parsing first.
    /// </summary>
    public class HardwareAlertData
    {
        public string Type { get; set; }
        public string Date { get; set; }
        public string Component { get; set; }
        public string TestName { get; set; }
        public string ValidationCode { get; set; }
        public string ErrorCode { get; set; }
        public string GUID { get; set; }
        public string ODEDiagnosticId { get; set; }
    }
}
