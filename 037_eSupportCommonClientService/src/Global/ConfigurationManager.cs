/*
 * Gathers a snapshot of the local machine's hardware and software through WMI queries against
 * root\CIMV2. It also asks a separate local service for driver updates and hardware alerts through
 * a message-and-wait exchange. The WMI readers share one static ManagementObjectSearcher:
 * GetCurrentConfiguration opens it once, runs the readers in turn and disposes it in its finally,
 * while a reader called on its own opens the connection when none exists. The two service requests
 * attach a handler to ResponseEventHandler.OnDiagResponse, send a message, block on a shared
 * AutoResetEvent, and then read the reply that the handler stored in a shared static dictionary.
 * Each public method wraps its work in a try/catch that logs and returns whatever it had filled so
 * far, so callers get defaults instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Management;
using System.IO;
using Newtonsoft.Json;
using eSupport.Common.Client.Service.ResponseModels;
using System.Globalization;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.DetectAdminService;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.DomainModel;
using SystemInformation = eSupport.Common.Client.Service.ResponseModels.SystemInformation;

namespace eSupport.Common.Client.Service.Global
{
    /// <summary>
    /// Every member is static, and the shared state lives in static fields, so all callers share
    /// one WMI searcher, one wait handle and one reply slot.
    /// </summary>
    class ConfigurationManager
    {
        /// <summary>
        /// Null means no open connection. InitializeWMIConnection sets it and DisposeWMiConnection
        /// clears it. Each reader checks for null before querying, so a reader running inside
        /// GetCurrentConfiguration reuses the connection already open instead of connecting again.
        /// </summary>
        private static ManagementObjectSearcher searcher;
        private static readonly ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(ConfigurationManager), string.Empty);
        /// <summary>
        /// Builds a new searcher bound to root\CIMV2 with a 20-second timeout in its connection
        /// options and impersonation of the caller, then connects at once so a connection failure
        /// surfaces here and not at the first query. The field is assigned before Connect, so even
        /// when Connect throws, the field is non-null and the caller's finally can still dispose
        /// it.
        /// </summary>
        private static void InitializeWMIConnection()
        {
            searcher = new ManagementObjectSearcher();
            string scope = "root\\CIMV2";
            ConnectionOptions conOps = new ConnectionOptions();
            conOps.Timeout = new TimeSpan(0, 0, 20);
            conOps.Authentication = AuthenticationLevel.Unchanged;
            conOps.EnablePrivileges = false;
            conOps.Impersonation = ImpersonationLevel.Impersonate;
            ManagementScope ms = new ManagementScope(scope);
            ms.Options = conOps;
            searcher.Scope = ms;
            searcher.Scope.Connect();
        }

        /// <summary>
        /// Releases the shared searcher and resets the field to null, so the next reader call opens
        /// a fresh connection. Callers must check for null first, because this calls Dispose on the
        /// field directly.
        /// </summary>
        private static void DisposeWMiConnection()
        {
            searcher.Dispose();
            searcher = null;
        }

        /// <summary>
        /// Fills one CurrentSystemConfiguration by opening the shared connection once and running
        /// each reader in sequence over it. Each reader catches its own errors, so a failed WMI
        /// class leaves only its own field at that reader's default while the rest still fill.
        /// </summary>
        public static CurrentSystemConfiguration GetCurrentConfiguration()
        {
            CurrentSystemConfiguration configuration = new CurrentSystemConfiguration();
            try
            {
                // Opening here first means every reader below finds a non-null searcher and runs
                // over this single connection.
                InitializeWMIConnection();
                configuration.computerSystem = GetComputerSystem();
                configuration.bios = GetBios();
                configuration.operatingSystem = GetOperatingSystem();
                configuration.processor = GetProcessor();
                configuration.physicalMemory = GetPhysicalMemory();
                configuration.physicalMemoryArray = GetPhysicalMemoryArray();
                configuration.floppyDrives = GetFloppyDrives();
                configuration.ideControllers = GetIdeControllers();
                configuration.scsiControllers = GetScsiControllers();
                configuration.videoControllers = GetVideoControllers();
                configuration.soundDevices = GetSoundDevices();
                configuration.diskDrives = GetDiskDrives();
                configuration.cdRomDrives = GetCdRomDrives();
                configuration.tapeDrives = GetTapeDrives();
                configuration.potsModems = GetModems();
                configuration.desktopMonitors = GetMonitors();
                configuration.keyboard = GetKeyboard();
                configuration.pointingDevices = GetPointingDevices();
                configuration.printers = GetPrinters();
                configuration.networkAdapterConfigurations = GetNetworkAdapters();
                configuration.usbControllers = GetUsbControllers();
                configuration._1394Controllers = Get1394Controllers();
                configuration.logicalDisks = GetLogicalDisks();
            }

            catch (Exception ex)
            {
                // Because each reader handles its own exceptions, the failures that reach this
                // catch are in practice those from opening the connection. In that case every
                // field stays as the constructor left it.
                DSDLogger.Instance.Error(Logger, "An exception occured while executing runasAdmin : " + ex.Message);
            }
            finally
            {
                // The null check covers the path where the searcher was never created. When
                // Connect failed, the field is already set and is disposed here too. Resetting it
                // lets later standalone reader calls reconnect.
                if (searcher != null)
                    DisposeWMiConnection();
            }
            return configuration;
        }

         /// <summary>
         /// Runs two queries over the shared searcher. Manufacturer and model come from
         /// Win32_ComputerSystem, and the serial number comes from Win32_SystemEnclosure. With
         /// several instances, the last one enumerated wins, because each pass overwrites the same
         /// fields. When called outside GetCurrentConfiguration, it opens the shared connection and
         /// leaves it open for later calls.
         /// </summary>
         public static CurrentSystemConfiguration.ComputerSystem GetComputerSystem()
        {
            CurrentSystemConfiguration.ComputerSystem computerSystem = new CurrentSystemConfiguration.ComputerSystem();
            try
            {
                // Only the next statement depends on the null check. The indented query lines
                // below run either way.
                if(searcher == null)
                    InitializeWMIConnection();
                    // The query is reassigned before every Get, which is what lets all the readers
                    // share one searcher without depending on a query another reader left behind.
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        // Each property read turns a null WMI value into string.Empty, so these
                        // model fields never hold null after a successful pass.
                        computerSystem.manufacturer = queryObj["Manufacturer"] != null ? queryObj["Manufacturer"].ToString() : string.Empty;
                        computerSystem.model = queryObj["Model"] != null ? queryObj["Model"].ToString() : string.Empty;
                    }
                    // Replacing Query reuses the same connection for the enclosure lookup. If
                    // several enclosures exist, the serial number comes from the last one.
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_SystemEnclosure");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        computerSystem.serialNumber =queryObj["SerialNumber"]!=null? queryObj["SerialNumber"].ToString():string.Empty;
                    }
            }

            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing HasAdminPrivilege : " + ex.Message);
            }
            return computerSystem;
        }

         /// <summary>
         /// Asks the local support service for driver updates and maps its reply into
         /// ProductDeviceUpdates. It waits up to two minutes for the reply handler to signal, but only
         /// when the service takes the message. Any failure is logged, and an empty or partly filled result
         /// is returned.
         /// </summary>
         public static Common.Client.Drivers.Models.ProductDeviceUpdates GetDeviceDriverInfoFromSA()
         {
             Common.Client.Drivers.Models.ProductDeviceUpdates productDeviceUpdates = new Common.Client.Drivers.Models.ProductDeviceUpdates();
             try
             {
                 Torritix.Services.SupportAssist.DomainModel.BaseModel message = Torritix.Services.SupportAssist.DetectAdminService.Helper.DetectUtility.FormBaseModelMessage(Torritix.Services.SupportAssist.DetectAdminService.Helper.DetectUtility.DriverInfoForDashboard.MessageID, Torritix.Services.SupportAssist.DetectAdminService.Helper.DetectUtility.DriverInfoForDashboard.Command);
                 // The handler is attached before IsWorkFlowEngineAvaialble is handed the message.
                 // A reply that arrives before WaitOne is reached therefore still sets the
                 // AutoResetEvent, which stays set until WaitOne consumes it.
                 ResponseEventHandler.OnDiagResponse += ResponseEventHandler_OnDriverDetails;
                 // When this returns false there is no wait, and responseMessage keeps whatever
                 // the last reply or timeout left in it. At startup that is an empty dictionary.
                 if (Torritix.Services.SupportAssist.DetectAdminService.Helper.DetectUtility.IsWorkFlowEngineAvaialble(message))
                 {
                     // Waits at most two minutes for ResponseEventHandler_OnDriverDetails to receive
                     // a reply that passes its null checks. With none, the reply is taken as empty,
                     // like a failed one without drivers.
                     if (!waitHandle.WaitOne(120000))
                         responseMessage = new Dictionary<string, object>();
                 }
                 // Detaching stops later OnDiagResponse events from overwriting responseMessage
                 // through this handler. The alert request uses the same event and the same shared
                 // fields.
                 ResponseEventHandler.OnDiagResponse -= ResponseEventHandler_OnDriverDetails;
                 // An empty dictionary has no "Drivers" key, so the indexer throws
                 // KeyNotFoundException and the catch returns the empty result. A value of another
                 // type becomes null through as, and GetDriverDetailsForDashboard then turns it
                 // into output that holds only the inventory fields.
                 var driverDetail = responseMessage["Drivers"] as List<Torritix.Services.SupportAssist.DomainModel.DriverDetails>;
                 productDeviceUpdates = GetDriverDetailsForDashboard(driverDetail);
             }
             catch (Exception ex)
             {
                 DSDLogger.Instance.Error(Logger, "An exception occured while gettting driver details  from SA: " + ex.Message);
             }
             return productDeviceUpdates;
         }

         /// <summary>
         /// Builds the dashboard result in two stages. Product and OS fields come from a fresh
         /// local inventory scan, and then each reply driver becomes one ProductDevice. The scan
         /// runs outside the try, so its exceptions reach GetDeviceDriverInfoFromSA's catch and the
         /// caller returns an empty object. Failures in the mapping stage are caught here and keep
         /// the inventory fields.
         /// </summary>
         private static Common.Client.Drivers.Models.ProductDeviceUpdates GetDriverDetailsForDashboard(List<Torritix.Services.SupportAssist.DomainModel.DriverDetails> drivers)
         {
             Common.Client.Drivers.Models.ProductDeviceUpdates productDeviceUpdates = new Common.Client.Drivers.Models.ProductDeviceUpdates();
             var inventory = Common.Client.Drivers.InventoryCollector.InternalIC.Scan(false);
             productDeviceUpdates.ProductCode = inventory.ProductID;
             productDeviceUpdates.ServiceTag = inventory.Tag;
             productDeviceUpdates.OSCode = inventory.OS.Code;
             productDeviceUpdates.OSLocale = inventory.OS.Locale;
             productDeviceUpdates.ProductScanEnabled = inventory.ScanEnabled;
             var productDevices = new List<Common.Client.Drivers.Models.ProductDevice>();
             try
             {
                 // A null driver list throws here. The catch then leaves Updates and
                 // TorritixUpdate unset while the inventory fields stay filled.
                 foreach (var driver in drivers)
                 {
                     Common.Client.Drivers.Models.ProductDevice device = new Common.Client.Drivers.Models.ProductDevice();
                     device.ScanPnpId = driver.ScanPnpId;
                     device.CatalogPnpId = driver.CatalogPnpId;
                     device.DriverTorritixVersion = driver.DriverTorritixVersion;
                     device.DeviceDescription = driver.DeviceDescription;
                     device.DriverId = driver.DriverId;
                     device.DriverTitle = driver.DriverTitle;
                     // The source text is parsed with Convert.ToDateTime, which uses the current
                     // culture. It is rewritten in the invariant culture as full weekday name,
                     // full month name, two-digit day and four-digit year, so the weekday and
                     // month always appear in English. A null or empty source becomes an empty
                     // string. Text that does not parse throws FormatException, which ends the
                     // loop and leaves Updates unset.
                     device.DriverReleaseDate = string.IsNullOrEmpty(driver.DriverReleaseDate) ? "" : Convert.ToDateTime(driver.DriverReleaseDate).ToString("dddd, MMMM dd, yyyy", CultureInfo.InvariantCulture);
                     // Follows the same parse, format and failure rules as the release date above.
                     device.DriverLastUpdateDate = string.IsNullOrEmpty(driver.DriverLastUpdateDate) ? "" : Convert.ToDateTime(driver.DriverLastUpdateDate).ToString("dddd, MMMM dd, yyyy", CultureInfo.InvariantCulture);
                     device.DriverDescription = driver.DriverDescription;
                     device.DriverIsCertified = driver.DriverIsCertified;
                     device.DriverCategory = driver.DriverCategory;
                     device.DriverType = driver.DriverType;
                     device.ScanVersion = driver.ScanVersion;
                     device.CatalogVersion = driver.CatalogVersion;
                     device.RebootRequired = driver.RebootRequired;
                     device.DriverImportanceLevel = driver.DriverImportanceLevel;
                     // Each driver yields a one-element DriverFiles list. The file fields come
                     // from the same flat DriverDetails record, and IsManual is stored as IsMup.
                     device.DriverFiles = new List<Common.Client.Drivers.Models.DriverFile>();
                     Common.Client.Drivers.Models.DriverFile file = new Common.Client.Drivers.Models.DriverFile();
                     file.Id = driver.DriverUniqeID;
                     file.Type = driver.Type;
                     file.Size = driver.DriverSize;
                     file.Format = driver.DriverFormat;
                     file.FileName = driver.FileName;
                     file.DownloadUrl = driver.DownloadUrl;
                     file.IsMup = driver.IsManual;
                     device.DriverFiles.Add(file);
                     // Devices are appended in reply order, so Updates keeps the service's
                     // ordering and any duplicate entries it sends.
                     productDevices.Add(device);
                 }
                 // Updates is assigned before the installer check, so a throw from
                 // HasTorritixUpdate still leaves the device list in place.
                 productDeviceUpdates.Updates = productDevices;
                 // HasTorritixUpdate reads the local registry, not the reply, so its result does
                 // not depend on the driver list.
                 productDeviceUpdates.TorritixUpdate = HasTorritixUpdate();
             }
             catch (Exception ex)
             {
                 DSDLogger.Instance.Error(Logger, "An exception occured while parsing driver details  from SA: " + ex.Message);
             }
             return productDeviceUpdates;
         }

         /// <summary>
         /// Looks through the Windows Installer product registrations under HKEY_CLASSES_ROOT for
         /// one whose ProductName contains "torritix update", ignoring case. The first match sets
         /// the flag and the decoded version and stops the search. With no match, or no
         /// Installer\Products key, a default object is returned.
         /// </summary>
         private static Common.Client.Drivers.Models.TorritixUpdate HasTorritixUpdate()
         {
             Common.Client.Drivers.Models.TorritixUpdate torritixUpdate = new Common.Client.Drivers.Models.TorritixUpdate();
             RegistryKey installerProducts = Registry.ClassesRoot.OpenSubKey(@"Installer\Products", RegistryKeyPermissionCheck.ReadSubTree);
           
             if (installerProducts != null)
             {
                 // Subkey names are listed once. The loop stops at the first match, so when
                 // several products match, the first one in enumeration order supplies the
                 // version.
                 foreach (string product in installerProducts.GetSubKeyNames())
                 {
                     // Each product key is reopened by its full path from the root. A subkey that
                     // disappears between listing and opening comes back null and is skipped.
                     RegistryKey currentKey = Registry.ClassesRoot.OpenSubKey(@"Installer\Products\" + product, RegistryKeyPermissionCheck.ReadSubTree);

                     if (currentKey == null)
                     {
                         continue;
                     }

                     // A missing ProductName is treated as an empty string, so the ToString call
                     // and the match below never run on null.
                     object productValue = (currentKey.GetValue("ProductName")) ?? string.Empty;

                     // ToLower uses the current culture. The test is a substring search, so any
                     // product name that contains the phrase anywhere counts as a match.
                     if (productValue.ToString().ToLower().Contains("torritix update"))
                     {                         
                         torritixUpdate.HasTorritixUpdate = true;
                         // Version is read from the same key. If it is absent, GetValue returns
                         // null and ToString throws NullReferenceException. That exception leaves
                         // this method and is caught by GetDriverDetailsForDashboard after Updates
                         // has already been set.
                         productValue = currentKey.GetValue("Version");
                         torritixUpdate.Version = ConvertToSystemVersion(productValue.ToString()).ToString();
                         // Closing before break is needed because the loop's own Close call below
                         // is skipped on this path.
                         currentKey.Close();                        
                         break;                                       
                     }
                     currentKey.Close();
                 }
                 // The parent key is closed after the search ends, whether it ended on a match or
                 // by running out of subkeys.
                 installerProducts.Close();
             }

             return torritixUpdate;
           
         }


         /// <summary>
         /// Decodes the installer's packed Version value. The high byte gives the major part, the
         /// next byte gives the minor part, and the low 16 bits give the build. For example,
         /// "16908291" is hex "1020003": major 1, minor 2 and build 3, giving 1.2.3.
         /// </summary>
         private static Version ConvertToSystemVersion(string regVersion)
         {
             String build = string.Empty;
             String major = string.Empty;
             String minor = string.Empty;
             int majorVersion = -1;
             int minorVersion = -1;
             int buildVersion = -1;

             try
             { 
                 // Int32.Parse accepts values only up to Int32.MaxValue. A packed value with a
                 // major part of 128 or more, such as 2164260864 (hex 81000000), therefore throws
                 // OverflowException, and the catch returns an empty Version, which prints as 0.0.
                 // Non-numeric text throws FormatException with the same result.
                 int iValAfterParsing = Int32.Parse(regVersion);
                 // X formats with uppercase hex digits and no leading zeros, so the length of the
                 // string grows with the size of the value.
                 String hexValAfterParsing = iValAfterParsing.ToString("X");
                 // Fewer than five hex digits means the value is below 65536 (hex 10000), so major
                 // and minor would both be zero. Such values, zero included, return 0.0 instead of
                 // a version carrying only a build number. For example, 300 is hex 12C and returns
                 // 0.0.
                 if (string.IsNullOrEmpty(hexValAfterParsing) || hexValAfterParsing.Length < 5)
                 {
                     return new Version();                 
                 }

                 build  = hexValAfterParsing.Substring(0, 2);
                 major  = hexValAfterParsing.Substring(2, 2);
                 minor  = hexValAfterParsing.Substring(4, hexValAfterParsing.Length - 4) ;
                 //reversing
                 build  = build.Substring(1, 1) + build.Substring(0, 1);
                 major  = major.Substring(1, 1) + major.Substring(0, 1);
                
                 // The mask keeps each part between 0 and 255 even when the parsed value is
                 // negative, and the build mask keeps the build between 0 and 65535. The Version
                 // constructor therefore never sees a negative part. For example, -1 formats as
                 // FFFFFFFF and decodes to 255.255.65535.
                 majorVersion    = (iValAfterParsing >> 24) & 0xFF;
                 minorVersion    = (iValAfterParsing >> 16) & 0xFF;
                 buildVersion    = iValAfterParsing & 0xFFFF;
                 return new Version(majorVersion, minorVersion, buildVersion);
             }
             catch (Exception)
             {
                 // Any exception from parsing or from building the Version ends in 0.0, so callers
                 // always get a non-null Version whose text form they can store.
                 return new Version();             
             }            
         }

        /// <summary>
        /// Reads the version, manufacturer and release date from Win32_BIOS, with SMBIOSBIOSVersion
        /// supplying the version string. The release date is kept as the raw WMI text and is not
        /// converted to a DateTime. As with the other single-object readers, the last instance
        /// enumerated wins.
        /// </summary>
        public static CurrentSystemConfiguration.Bios GetBios()
        {
            CurrentSystemConfiguration.Bios bios = new CurrentSystemConfiguration.Bios();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_BIOS");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        bios.biosVersion = queryObj["SMBIOSBIOSVersion"] != null ? queryObj["SMBIOSBIOSVersion"].ToString() : string.Empty;
                        bios.manufacturer = queryObj["Manufacturer"] != null ? queryObj["Manufacturer"].ToString() : string.Empty;
                        bios.releaseDate = queryObj["ReleaseDate"] != null ? queryObj["ReleaseDate"].ToString() : string.Empty;
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while Geting Bios : " + ex.Message);
            }
            return bios;
        }

        /// <summary>
        /// Copies each Win32_OperatingSystem property as its ToString text. Memory and paging
        /// figures therefore stay in the units WMI reports, and the install date stays as raw WMI
        /// text. The WMI property SizeStoredInPagingFiles feeds the model field
        /// sizeStoredInPagingFile.
        /// </summary>
        public static CurrentSystemConfiguration.OperatingSystem GetOperatingSystem()
        {
            CurrentSystemConfiguration.OperatingSystem operatingSystem = new CurrentSystemConfiguration.OperatingSystem();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        operatingSystem.caption = queryObj["Caption"] != null ? queryObj["Caption"].ToString() : string.Empty;
                        operatingSystem.version = queryObj["Version"] != null ? queryObj["Version"].ToString() : string.Empty;
                        operatingSystem.csdVersion = queryObj["CSDVersion"] != null ? queryObj["CSDVersion"].ToString() : string.Empty;
                        operatingSystem.installDate = queryObj["InstallDate"] != null ? queryObj["InstallDate"].ToString() : string.Empty;
                        operatingSystem.freePhysicalMemory = queryObj["FreePhysicalMemory"] != null ? queryObj["FreePhysicalMemory"].ToString() : string.Empty;
                        operatingSystem.freeSpaceInPagingFiles = queryObj["FreeSpaceInPagingFiles"] != null ? queryObj["FreeSpaceInPagingFiles"].ToString() : string.Empty;
                        operatingSystem.freeVirtualMemory = queryObj["FreeVirtualMemory"] != null ? queryObj["FreeVirtualMemory"].ToString() : string.Empty;
                        operatingSystem.totalSwapSpaceSize = queryObj["TotalSwapSpaceSize"] != null ? queryObj["TotalSwapSpaceSize"].ToString() : string.Empty;
                        operatingSystem.totalVirtualMemorySize = queryObj["TotalVirtualMemorySize"] != null ? queryObj["TotalVirtualMemorySize"].ToString() : string.Empty;
                        operatingSystem.totalVisibleMemorySize = queryObj["TotalVisibleMemorySize"] != null ? queryObj["TotalVisibleMemorySize"].ToString() : string.Empty;
                        operatingSystem.sizeStoredInPagingFile = queryObj["SizeStoredInPagingFiles"] != null ? queryObj["SizeStoredInPagingFiles"].ToString() : string.Empty;
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while Geting OperatingSystem : " + ex.Message);
            }
            return operatingSystem;
        }

        /// <summary>
        /// Returns a single Processor object even when WMI lists several processor instances. Each
        /// instance overwrites all four fields, so the values come from the last one enumerated.
        /// Clock speeds and cache size stay as the numeric text WMI returns.
        /// </summary>
        public static CurrentSystemConfiguration.Processor GetProcessor()
        {
            CurrentSystemConfiguration.Processor processor = new CurrentSystemConfiguration.Processor();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_Processor");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    processor.name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty;
                    processor.currentClockSpeed = queryObj["CurrentClockSpeed"] != null ? queryObj["CurrentClockSpeed"].ToString() : string.Empty;
                    processor.l2CacheSize = queryObj["L2CacheSize"] != null ? queryObj["L2CacheSize"].ToString() : string.Empty;
                    processor.maxClockSpeed = queryObj["MaxClockSpeed"] != null ? queryObj["MaxClockSpeed"].ToString() : string.Empty;
                }
            }

            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetProcessor : " + ex.Message);
            }
            return processor;
        }

        /// <summary>
        /// Unlike the single-object readers, this adds one entry per memory module instance, so two
        /// modules give a two-element list. If enumeration throws midway, the entries added before
        /// the failure are kept and returned.
        /// </summary>
        public static List<CurrentSystemConfiguration.PhysicalMemory> GetPhysicalMemory()
        {
            List<CurrentSystemConfiguration.PhysicalMemory> physicalMemories = new List<CurrentSystemConfiguration.PhysicalMemory>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_PhysicalMemory");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        // TrimEnd removes trailing whitespace only from these memory values. The
                        // other readers keep WMI text exactly as returned.
                        physicalMemories.Add(new CurrentSystemConfiguration.PhysicalMemory
                        {
                            capacity = queryObj["Capacity"] != null ? queryObj["Capacity"].ToString().TrimEnd() : string.Empty,
                            memoryType = queryObj["MemoryType"] != null ? queryObj["MemoryType"].ToString().TrimEnd() : string.Empty,
                            typeDetail = queryObj["TypeDetail"] != null ? queryObj["TypeDetail"].ToString().TrimEnd() : string.Empty,
                            deviceLocator = queryObj["DeviceLocator"] != null ? queryObj["DeviceLocator"].ToString().TrimEnd() : string.Empty
                        });
                    }
            }

            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetPhysicalMemory : " + ex.Message);
            }
            return physicalMemories;
        }

        /// <summary>
        /// Keeps only MemoryDevices, and only from the last Win32_PhysicalMemoryArray instance. On
        /// a system that reports several arrays, the earlier counts are overwritten rather than
        /// summed.
        /// </summary>
        public static CurrentSystemConfiguration.PhysicalMemoryArray GetPhysicalMemoryArray()
        {
            CurrentSystemConfiguration.PhysicalMemoryArray physicalMemoryArray = new CurrentSystemConfiguration.PhysicalMemoryArray();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_PhysicalMemoryArray");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        physicalMemoryArray.memoryDevices = queryObj["MemoryDevices"] != null ? queryObj["MemoryDevices"].ToString() : string.Empty;
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetPhysicalMemoryArray : " + ex.Message);
            }
            return physicalMemoryArray;
        }

        /// <summary>
        /// The list readers from here on share one shape. Each sets the query on the shared
        /// searcher, adds one model entry per returned instance, turns null properties into
        /// string.Empty, and returns the list built so far even when an exception interrupts it. A
        /// class with no instances yields an empty list, never null.
        /// </summary>
        public static List<CurrentSystemConfiguration.FloppyDrive> GetFloppyDrives()
        {
            List<CurrentSystemConfiguration.FloppyDrive> floppyDrives = new List<CurrentSystemConfiguration.FloppyDrive>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_FloppyDrive");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        floppyDrives.Add(new CurrentSystemConfiguration.FloppyDrive
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetFloppyDrives : " + ex.Message);
            }
            return floppyDrives;
        }

        /// <summary>
        /// Collects the name, DeviceID and PNPDeviceID of each Win32_IDEController instance, and
        /// the list follows WMI enumeration order.
        /// </summary>
        public static List<CurrentSystemConfiguration.IdeController> GetIdeControllers()
        {
            List<CurrentSystemConfiguration.IdeController> ideControllers = new List<CurrentSystemConfiguration.IdeController>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_IDEController");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        ideControllers.Add(new CurrentSystemConfiguration.IdeController
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetIdeControllers : " + ex.Message);
            }
            return ideControllers;
        }

        /// <summary>
        /// Takes the same three identity fields as the IDE reader, read from Win32_SCSIController.
        /// On machines without such controllers the list is empty.
        /// </summary>
        public static List<CurrentSystemConfiguration.ScsiController> GetScsiControllers()
        {
            List<CurrentSystemConfiguration.ScsiController> scsiControllers = new List<CurrentSystemConfiguration.ScsiController>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_SCSIController");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        scsiControllers.Add(new CurrentSystemConfiguration.ScsiController
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetScsiControllers : " + ex.Message);
            }
            return scsiControllers;
        }

        /// <summary>
        /// AdapterRAM and the installed display driver value are copied with ToString and no
        /// conversion, so adapterRam holds the raw number as text and no unit conversion is
        /// applied.
        /// </summary>
        public static List<CurrentSystemConfiguration.VideoController> GetVideoControllers()
        {
            List<CurrentSystemConfiguration.VideoController> videoControllers = new List<CurrentSystemConfiguration.VideoController>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_VideoController");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        videoControllers.Add(new CurrentSystemConfiguration.VideoController
                        {
                            caption = queryObj["Caption"] != null ? queryObj["Caption"].ToString() : string.Empty,
                            adapterRam = queryObj["AdapterRAM"] != null ? queryObj["AdapterRAM"].ToString() : string.Empty,
                            installedDisplayDriver = queryObj["InstalledDisplayDrivers"] != null ? queryObj["InstalledDisplayDrivers"].ToString() : string.Empty,
                            driverVersion = queryObj["DriverVersion"] != null ? queryObj["DriverVersion"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetVideoControllers : " + ex.Message);
            }
            return videoControllers;
        }


        /// <summary>
        /// Adds productName next to the name for each Win32_SoundDevice instance. Devices with
        /// identical text still appear as separate entries.
        /// </summary>
        public static List<CurrentSystemConfiguration.SoundDevice> GetSoundDevices()
        {
            List<CurrentSystemConfiguration.SoundDevice> soundDevices = new List<CurrentSystemConfiguration.SoundDevice>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_SoundDevice");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        soundDevices.Add(new CurrentSystemConfiguration.SoundDevice
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            productName = queryObj["ProductName"] != null ? queryObj["ProductName"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetSoundDevices : " + ex.Message);
            }
            return soundDevices;
        }

        /// <summary>
        /// size is the raw Size text, unlike getSystemInformation, which rounds the system drive to
        /// GB. Drives whose properties are null still get an entry with empty strings.
        /// </summary>
        public static List<CurrentSystemConfiguration.DiskDrive> GetDiskDrives()
        {
            List<CurrentSystemConfiguration.DiskDrive> diskDrives = new List<CurrentSystemConfiguration.DiskDrive>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_DiskDrive");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        diskDrives.Add(new CurrentSystemConfiguration.DiskDrive
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                            interfaceType = queryObj["InterfaceType"] != null ? queryObj["InterfaceType"].ToString() : string.Empty,
                            size = queryObj["Size"] != null ? queryObj["Size"].ToString() : string.Empty,
                            model = queryObj["Model"] != null ? queryObj["Model"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetDiskDrives : " + ex.Message);
            }
            return diskDrives;
        }


        /// <summary>
        /// mediaType is the WMI MediaType text copied unchanged. Each instance becomes its own
        /// entry, even when its properties are all null.
        /// </summary>
        public static List<CurrentSystemConfiguration.CDRomDrive> GetCdRomDrives()
        {
            List<CurrentSystemConfiguration.CDRomDrive> cdRomDrives = new List<CurrentSystemConfiguration.CDRomDrive>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_CDROMDrive");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        cdRomDrives.Add(new CurrentSystemConfiguration.CDRomDrive
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                            mediaType = queryObj["MediaType"] != null ? queryObj["MediaType"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetCdRomDrives : " + ex.Message);
            }
            return cdRomDrives;
        }


        /// <summary>
        /// Uses the same seven fields as the disk drive reader, read from Win32_TapeDrive.
        /// </summary>
        public static List<CurrentSystemConfiguration.TapeDrive> GetTapeDrives()
        {
            List<CurrentSystemConfiguration.TapeDrive> tapeDrives = new List<CurrentSystemConfiguration.TapeDrive>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_TapeDrive");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        tapeDrives.Add(new CurrentSystemConfiguration.TapeDrive
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                            interfaceType = queryObj["InterfaceType"] != null ? queryObj["InterfaceType"].ToString() : string.Empty,
                            size = queryObj["Size"] != null ? queryObj["Size"].ToString() : string.Empty,
                            model = queryObj["Model"] != null ? queryObj["Model"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetTapeDrives : " + ex.Message);
            }
            return tapeDrives;
        }


        /// <summary>
        /// Reads Win32_POTSModem into the list, which is empty when WMI returns no instances.
        /// </summary>
        public static List<CurrentSystemConfiguration.PotsModem> GetModems()
        {
            List<CurrentSystemConfiguration.PotsModem> potModems = new List<CurrentSystemConfiguration.PotsModem>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_POTSModem");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        potModems.Add(new CurrentSystemConfiguration.PotsModem
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetModems : " + ex.Message);
            }
            return potModems;
        }


        /// <summary>
        /// systemName is copied for each monitor, so every entry repeats the machine name that WMI
        /// reports.
        /// </summary>
        public static List<CurrentSystemConfiguration.DesktopMonitor> GetMonitors()
        {
            List<CurrentSystemConfiguration.DesktopMonitor> desktopMonitors = new List<CurrentSystemConfiguration.DesktopMonitor>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_DesktopMonitor");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        desktopMonitors.Add(new CurrentSystemConfiguration.DesktopMonitor
                        {
                            monitorManufacturer = queryObj["MonitorManufacturer"] != null ? queryObj["MonitorManufacturer"].ToString() : string.Empty,
                            monitorType = queryObj["MonitorType"] != null ? queryObj["MonitorType"].ToString() : string.Empty,
                            systemName = queryObj["SystemName"] != null ? queryObj["SystemName"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetMonitors : " + ex.Message);
            }
            return desktopMonitors;
        }


        /// <summary>
        /// Unlike the other device readers, this returns a single object. Each instance replaces
        /// the whole Keyboard, so with two keyboards only the last one enumerated is returned. With
        /// none, the empty object created on the first line is returned.
        /// </summary>
        public static CurrentSystemConfiguration.Keyboard GetKeyboard()
        {
            CurrentSystemConfiguration.Keyboard keyboard = new CurrentSystemConfiguration.Keyboard();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_Keyboard");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    keyboard = new CurrentSystemConfiguration.Keyboard
                    {
                        description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                    };
                }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetKeyboard : " + ex.Message);
            }
            return keyboard;
        }


        /// <summary>
        /// Adds one entry per Win32_PointingDevice instance, holding only the description, DeviceID
        /// and PNPDeviceID.
        /// </summary>
        public static List<CurrentSystemConfiguration.PointingDevice> GetPointingDevices()
        {
            List<CurrentSystemConfiguration.PointingDevice> pointingDevices = new List<CurrentSystemConfiguration.PointingDevice>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_PointingDevice");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        pointingDevices.Add(new CurrentSystemConfiguration.PointingDevice
                        {
                            description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetPointingDevices : " + ex.Message);
            }
            return pointingDevices;
        }


        /// <summary>
        /// Collects every printer instance WMI returns, with its driver name, DeviceID and
        /// PNPDeviceID. PNPDeviceID is empty wherever WMI gives null.
        /// </summary>
        public static List<CurrentSystemConfiguration.Printer> GetPrinters()
        {
            List<CurrentSystemConfiguration.Printer> printers = new List<CurrentSystemConfiguration.Printer>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_Printer");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    printers.Add(new CurrentSystemConfiguration.Printer
                    {
                        driverName = queryObj["DriverName"] != null ? queryObj["DriverName"].ToString() : string.Empty,
                        deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                        pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                    });
                }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetPrinters : " + ex.Message);
            }
            return printers;
        }


        /// <summary>
        /// Includes every Win32_NetworkAdapterConfiguration row, including rows without a MAC
        /// address, whose macAddress becomes string.Empty.
        /// </summary>
        public static List<CurrentSystemConfiguration.NetworkAdapterConfiguration> GetNetworkAdapters()
        {
            List<CurrentSystemConfiguration.NetworkAdapterConfiguration> networkAdapters = new List<CurrentSystemConfiguration.NetworkAdapterConfiguration>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_NetworkAdapterConfiguration");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        networkAdapters.Add(new CurrentSystemConfiguration.NetworkAdapterConfiguration
                        {
                            description = queryObj["Description"] != null ? queryObj["Description"].ToString() : string.Empty,
                            macAddress = queryObj["MACAddress"] != null ? queryObj["MACAddress"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetNetworkAdapters : " + ex.Message);
            }
            return networkAdapters;
        }


        /// <summary>
        /// Adds the manufacturer alongside the name for each USB controller instance.
        /// </summary>
        public static List<CurrentSystemConfiguration.UsbController> GetUsbControllers()
        {
            List<CurrentSystemConfiguration.UsbController> usbControllers = new List<CurrentSystemConfiguration.UsbController>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_USBController");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        usbControllers.Add(new CurrentSystemConfiguration.UsbController
                        {
                            manufacturer = queryObj["Manufacturer"] != null ? queryObj["Manufacturer"].ToString() : string.Empty,
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetUsbControllers : " + ex.Message);
            }
            return usbControllers;
        }

        /// <summary>
        /// Takes the same four fields as the USB reader, read from Win32_1394Controller.
        /// </summary>
        public static List<CurrentSystemConfiguration._1394Controller> Get1394Controllers()
        {
            List<CurrentSystemConfiguration._1394Controller> _1394Controllers= new List<CurrentSystemConfiguration._1394Controller>();
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_1394Controller");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    _1394Controllers.Add(new CurrentSystemConfiguration._1394Controller
                        {
                            manufacturer = queryObj["Manufacturer"] != null ? queryObj["Manufacturer"].ToString() : string.Empty,
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing Get1394Controllers : " + ex.Message);
            }
            return _1394Controllers;
        }

        /// <summary>
        /// Adds one entry per logical disk, with sizes kept as raw byte strings. A disk whose Size
        /// or FreeSpace is null gets empty strings for them.
        /// </summary>
        public static List<CurrentSystemConfiguration.LogicalDisk> GetLogicalDisks()
        {
            List<CurrentSystemConfiguration.LogicalDisk> logicalDisks = new List<CurrentSystemConfiguration.LogicalDisk>();
            double totalSpace = 0;
            double freeSpace = 0;
            try
            {
                if (searcher == null)
                    InitializeWMIConnection();
                    searcher.Query = new ObjectQuery("SELECT * FROM Win32_LogicalDisk");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        if (queryObj["Size"] != null)
                        {
                            // Size and FreeSpace are divided by 2^30 and rounded to two places, so
                            // 536870912000 bytes gives 500 and 1610612736 gives 1.5. The entry
                            // below still stores the raw byte strings.
                            totalSpace = Math.Round(Convert.ToDouble(queryObj["Size"]) / Math.Pow(2, 30), 2);
                        }
                        if (queryObj["FreeSpace"] != null)
                        {
                            freeSpace = Math.Round(Convert.ToDouble(queryObj["FreeSpace"]) / Math.Pow(2, 30), 2);
                        }
                        // DriveType is stored as the numeric WMI code in text form. The name and
                        // device ID come through unchanged.
                        logicalDisks.Add(new CurrentSystemConfiguration.LogicalDisk
                        {
                            name = queryObj["Name"] != null ? queryObj["Name"].ToString() : string.Empty,
                            size = queryObj["Size"] != null ? queryObj["Size"].ToString() : string.Empty,
                            freeSpace = queryObj["FreeSpace"] != null ? queryObj["FreeSpace"].ToString() : string.Empty,
                            fileSystem = queryObj["FileSystem"] != null ? queryObj["FileSystem"].ToString() : string.Empty,
                            driveType = queryObj["DriveType"] != null ? queryObj["DriveType"].ToString() : string.Empty,
                            deviceId = queryObj["DeviceID"] != null ? queryObj["DeviceID"].ToString() : string.Empty,
                            pnpDeviceId = queryObj["PNPDeviceID"] != null ? queryObj["PNPDeviceID"].ToString() : string.Empty,
                        });
                    }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing GetLogicalDisks : " + ex.Message);
            }

            return logicalDisks;
        }

        /// <summary>
        /// Builds the summary for the system drive and physical memory without WMI, then adds the
        /// WMI-based computer system fields. Each figure is bytes divided by 2^30, rounded to two
        /// places and followed by "GB". double.ToString uses the current culture, so the decimal
        /// separator may be a comma.
        /// </summary>
        public static SystemInformation getSystemInformation()
        {
            SystemInformation system = new SystemInformation();
            try
            {
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                string varName = "%SystemDrive%";
                string totalSpace = string.Empty;
                string freeSpace = string.Empty;
                string userSpace = string.Empty;
                // If the variable is undefined, the text comes back unchanged. Its first
                // character, '%', then matches no drive letter, and the space fields stay unset.
                string pathValue = Environment.ExpandEnvironmentVariables(varName);
                foreach (DriveInfo d in allDrives)
                {
                    string driveName = d.Name;
                    // Compares the single character before the first colon with the first
                    // character of the expansion, and the test is case-sensitive. A drive name
                    // without a colon makes IndexOf return -1, so Substring throws and the catch
                    // skips the memory and computer system fields as well.
                    if (driveName.Substring(driveName.IndexOf(':') - 1, 1) == pathValue.Substring(0, 1))
                    {
                        system.totalSpace = (Math.Round(d.TotalSize / Math.Pow(2, 30), 2)).ToString() + "GB";
                        system.freeSpace = (Math.Round(d.TotalFreeSpace / Math.Pow(2, 30), 2)).ToString() + "GB";
                        // Used space is the difference of the two rounded values, so a total of
                        // 476.5 and free space of 100.25 give 376.25GB. The break stops the search
                        // after the first matching drive.
                        system.usedSpace = (Math.Round(d.TotalSize / Math.Pow(2, 30), 2) - Math.Round(d.TotalFreeSpace / Math.Pow(2, 30), 2)).ToString() + "GB";
                        break;
                    }
                }
                // Total and available physical memory come from two separate ComputerInfo
                // instances. Both are byte counts converted like the disk figures, so 17179869184
                // bytes reads as 16GB.
                ulong totalMemory = new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory;
                ulong freeMemory = new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory;
                system.totalMemory = (Math.Round(totalMemory / Math.Pow(2.0, 30.0), 2)).ToString() + "GB";
                system.freeMemory = (Math.Round(freeMemory / Math.Pow(2.0, 30.0), 2)).ToString() + "GB";
                system.usedMemory = (Math.Round(totalMemory / Math.Pow(2.0, 30.0), 2) - Math.Round(freeMemory / Math.Pow(2.0, 30.0), 2)).ToString() + "GB";
                // GetComputerSystem opens the shared WMI connection if needed, and when called
                // from here it leaves that connection open.
                system.computerSystem = GetComputerSystem();
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing getSystemInformation : " + ex.Message);
            }
            return system;
        }
        /// <summary>
        /// Shared by both service requests. It starts unsignaled, a reply handler sets it, and a
        /// successful WaitOne resets it automatically, so the next request waits afresh.
        /// </summary>
        private static AutoResetEvent waitHandle = new AutoResetEvent(false);
         /// <summary>
         /// The reply slot is written by whichever handler is attached and by the timeout paths,
         /// and readers index it by "Drivers" or "Alerts". It starts as an empty dictionary, and
         /// only non-null dictionaries are ever assigned to it here.
         /// </summary>
         private static Dictionary<string, object> responseMessage = new Dictionary<string, object>();
        /// <summary>
        /// Public and static, it holds the ErrorDetails of the most recent reply whose Status was
        /// false. A later successful reply does not clear it, so it reflects the last failure
        /// rather than the last reply.
        /// </summary>
        public static Object errorDetails = new Object();
        /// <summary>
        /// Accepts any OnDiagResponse message whose message, header, header payload and Command are
        /// all non-null. It does not compare MessageID or Command with the request. On a failed
        /// status it records ErrorDetails but still stores the payload and signals, so the waiting
        /// request goes on with whatever the payload contains.
        /// </summary>
        private static void ResponseEventHandler_OnAlertDetails(object sender, Torritix.Services.SupportAssist.DomainModel.MessageEventArguments e)
        {
            if (e.Message != null && e.Message.MessageHeader != null && e.Message.MessageHeader.Message != null && e.Message.MessageHeader.Command != null)//Just to check message is null
            {
                DSDLogger.Instance.Info(Logger, string.Format("Acknowledge send for Message: {0} and Command: {1}", e.Message.MessageHeader.MessageID, e.Message.MessageHeader.Command));
                if (!(e.Message.MessageHeader.Status))
                    errorDetails = e.Message.MessageHeader.ErrorDetails;
                if (e.Message.MessageHeader.Message != null)
                    responseMessage = e.Message.MessageHeader.Message;
                // Signalling happens only inside the null check, so a reply missing any of those
                // parts leaves the requester blocked until its two-minute timeout.
                waitHandle.Set();
            }
        }
        /// <summary>
        /// Follows the same logic as the alert handler. It is a separate method so that each
        /// request attaches and detaches its own delegate on the shared event.
        /// </summary>
        private static void ResponseEventHandler_OnDriverDetails(object sender, Torritix.Services.SupportAssist.DomainModel.MessageEventArguments e)
        {
            if (e.Message != null && e.Message.MessageHeader != null && e.Message.MessageHeader.Message != null && e.Message.MessageHeader.Command != null)//Just to check message is null
            {
                DSDLogger.Instance.Info(Logger, string.Format("Acknowledge send for Message: {0} and Command: {1}", e.Message.MessageHeader.MessageID, e.Message.MessageHeader.Command));
                if (!(e.Message.MessageHeader.Status))
                    errorDetails = e.Message.MessageHeader.ErrorDetails;
                if (e.Message.MessageHeader.Message != null)
                    responseMessage = e.Message.MessageHeader.Message;
                waitHandle.Set();
            }
        }
        /// <summary>
        /// Maps service alerts to dashboard rows, skipping any alert with a null or empty
        /// EventSource, and a null list gives an empty list. Every row gets the date, the
        /// diagnostic ID and the source. TrapId then goes into a different field for each source,
        /// with the source compared case-insensitively through ToLower.
        /// </summary>
        private static List<Common.Client.Service.ResponseModels.HardwareAlertData> GetAlertDetailsForDashboard(List<Alert> alertsdetail)
        {

            List<Common.Client.Service.ResponseModels.HardwareAlertData> hardwareAlertDetails = new List<Common.Client.Service.ResponseModels.HardwareAlertData>();
            if(alertsdetail!=null)
            {
                foreach (var alertsdata in alertsdetail)
                {
                    if (!string.IsNullOrEmpty(alertsdata.EventSource))
                    {
                        Common.Client.Service.ResponseModels.HardwareAlertData hardwareAlert = new Common.Client.Service.ResponseModels.HardwareAlertData();
                        // z appends the offset from UTC in whole hours, without a leading zero or
                        // minutes, such as +5 or -8.
                        hardwareAlert.Date = alertsdata.TimeStamp.ToString("yyyy-MM-dd HH:mm:ssz");
                        // RecommendationDetails is read without a null check. A null here throws
                        // out of this method to GetHardwareAlertsInformation's catch, which then
                        // returns an empty array even if earlier alerts had been mapped.
                        hardwareAlert.ODEDiagnosticId = alertsdata.RecommendationDetails.ODEDiagnosticId;
                        hardwareAlert.Type = alertsdata.EventSource;
                        // For epsa, TrapId is the error code next to the validation code. For
                        // pcdr, TrapId is the component and EventId is the test name. For ddv,
                        // TrapId is the GUID. Any other source keeps only the three common fields.
                        if (alertsdata.EventSource.ToLower() == "epsa")
                        {
                            hardwareAlert.ValidationCode = alertsdata.EpsaValidationCode;
                            hardwareAlert.ErrorCode = alertsdata.TrapId;
                        }
                        else if (alertsdata.EventSource.ToLower() == "pcdr")
                        {
                            hardwareAlert.Component = alertsdata.TrapId;
                            hardwareAlert.TestName = alertsdata.EventId;
                        }
                        else if (alertsdata.EventSource.ToLower() == "ddv")
                        {
                            hardwareAlert.GUID = alertsdata.TrapId;
                        }
                        hardwareAlertDetails.Add(hardwareAlert);
                    }
                }
            }
            return hardwareAlertDetails;
        }

       
        /// <summary>
        /// Runs the same request-and-wait exchange as GetDeviceDriverInfoFromSA, using the hardware
        /// info command and the alert handler, and then maps the "Alerts" entry. It always returns
        /// an array, never null, and the array is empty when any step throws or the reply holds no
        /// usable alert list.
        /// </summary>
        public static HardwareAlertData[] GetHardwareAlertsInformation()
        {
            List<Common.Client.Service.ResponseModels.HardwareAlertData> hardwareAlertDetails = new List<Common.Client.Service.ResponseModels.HardwareAlertData>();
            try
            {
                Torritix.Services.SupportAssist.DomainModel.BaseModel message = Torritix.Services.SupportAssist.DetectAdminService.Helper.DetectUtility.FormBaseModelMessage(Torritix.Services.SupportAssist.DetectAdminService.Helper.DetectUtility.HardwareInfoForDashboard.MessageID, Torritix.Services.SupportAssist.DetectAdminService.Helper.DetectUtility.HardwareInfoForDashboard.Command);
                ResponseEventHandler.OnDiagResponse += ResponseEventHandler_OnAlertDetails;
                // When the service is unavailable there is no wait, and the dictionary left by the
                // last exchange is read, which may hold an earlier reply.
                if (Torritix.Services.SupportAssist.DetectAdminService.Helper.DetectUtility.IsWorkFlowEngineAvaialble(message))
                {
                    // Uses the same two-minute wait as the driver request. On timeout the slot is
                    // replaced by an empty dictionary, so the lookup below fails into the catch.
                    if (!waitHandle.WaitOne(120000))
                        responseMessage = new Dictionary<string, object>();
                }
                ResponseEventHandler.OnDiagResponse -= ResponseEventHandler_OnAlertDetails;
                List<Alert> alertsdetails = null;
                // An empty dictionary still throws KeyNotFoundException at the indexer, and the
                // catch logs it before an empty array is returned. An "Alerts" value of another
                // type becomes null through as and maps to an empty list.
                if (responseMessage != null)
                    alertsdetails = responseMessage["Alerts"] as List<Torritix.Services.SupportAssist.DomainModel.Alert>;
                DSDLogger.Instance.Error(Logger, "alerts message got from SA.");
                hardwareAlertDetails = GetAlertDetailsForDashboard(alertsdetails);
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(Logger, "An exception occured while executing getSystemInformation : " + ex.Message);
            }
            // ToArray runs outside the try, on the list that was either mapped or left as the
            // initial empty list, so the result is never null.
            return hardwareAlertDetails.ToArray();
        } 

    }
}
