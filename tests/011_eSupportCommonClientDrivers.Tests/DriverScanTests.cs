/*
 * Tests for the driver scan and the inventory. A shared fixture moves the Mono registry into a
 * temp folder and writes an installed MSI product and a recorded driver into it. It then serves
 * gzip XML catalogs (the product list, plus the devices and drivers of one product) from a local
 * catalog server that the settings point at. Each test first calls Wmi to write a fresh repository
 * describing the model, the SMBIOS table, the PnP drivers and the OS, and only then runs
 * ProductDrivers.GetDriversByScan or Scan.GetInventoryResult. The outcome therefore depends on the
 * catalogs, the registry and the WMI file together. Further tests call the protected mapping of
 * tool-scan results through a subclass and check version comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Drivers.DataAdapters.PublishedObjects.Devices;
using eSupport.Common.Client.Drivers.DataAdapters.PublishedObjects.Drivers;
using eSupport.Common.Client.Drivers.Exceptions;
using eSupport.Common.Client.Drivers.InventoryCollector;
using eSupport.Common.Client.Drivers.Models;
using Microsoft.Win32;
using Xunit;

// The settings, the WMI repository variable and the registry are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eSupport.Common.Client.Drivers.Tests
{
    /// <summary>
    /// A machine for the scan: its registry (Mono's, in a temp folder), a WMI repository file per
    /// test, and the catalog stand-in serving the catalogs the tests write.
    /// </summary>
    public sealed class ScanMachine : IDisposable
    {
        /// <summary>
        /// The installed product's code. Inventory must report it as the package ID.
        /// </summary>
        public const string ProductGuid = "6A1D2F3E-4B5C-4D6E-8F90-A1B2C3D4E5F6";
        /// <summary>
        /// The upgrade code. The devices catalog's InstalledMsi entry names it, and inventory
        /// reports it as UpgradeID.
        /// </summary>
        public const string UpgradeGuid = "0F1E2D3C-4B5A-4978-8695-A4B3C2D1E0F9";
        /// <summary>
        /// Counts served catalogs so each new one gets a later write time.
        /// </summary>
        private int catalogVersion;

        public ScanMachine()
        {
            Root = Path.Combine(Path.GetTempPath(), "esupport-drivers-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "www"));
            Directory.CreateDirectory(Path.Combine(Root, "data"));
            // Set before any Registry call, so every key written below lands in the temp folder
            // that Dispose removes.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Server = new CatalogServer.CatalogServer(Path.Combine(Root, "www"));
            DorreRaConfig.ResourcePath = Path.Combine(Root, "data");
            DorreRaConfig.Url = Server.BaseUrl;
            DorreRaConfig.Post = Server.BaseUrl;
            // The placeholder takes a catalog file path, so "FOLDER01/nic_x64.exe" becomes BaseUrl
            // followed by that path.
            DorreRaConfig.DriversDownloadLocation = Server.BaseUrl + "{0}";
            DorreRaConfig.CanLog = "ON";
            DorreRaConfig.DsdLogLimit = "1000";

            // An installed MSI product, and the driver that the download manager recorded as installed.
            using (RegistryKey uninstall = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + ProductGuid + "}"))
            {
                // DisplayVersion 2.0.0 is what inventory reports as the package's installed
                // version, below the catalog's 3.0.0.
                uninstall.SetValue("DisplayName", "Control Center");
                uninstall.SetValue("DisplayVersion", "2.0.0");
                uninstall.SetValue("Publisher", "Maker");
            }
            // The key is named by the packed upgrade code and holds a value named by the packed
            // product code. This links the installed product to its upgrade code.
            using (RegistryKey upgrade = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\" + Pack(UpgradeGuid)))
                upgrade.SetValue(Pack(ProductGuid), string.Empty);
            // Records the touchpad driver as installed, so the scan leaves it out even though the
            // touchpad reports 1.0 against the catalog's 2.0.
            using (RegistryKey installed = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\DNDInstalled"))
                installed.SetValue("Driver", "DRV-TP");

            // The BIOS system IDs pick the product. OLD100 has scanning disabled for the refusal
            // test, and XPS9360 is reached by model name when the table is empty.
            Serve("published/data/Products.gz",
                "<Catalog>" +
                "<Product ID=\"LAT5490\" Name=\"Latitude 5490\" BiosSysID=\"007A\" ScanEnabled=\"Y\" DriverLogicVersion=\"1\"/>" +
                "<Product ID=\"XPS9360\" Name=\"XPS 13 9360\" BiosSysID=\"075B\" ScanEnabled=\"Y\"/>" +
                "<Product ID=\"XPS9560\" Name=\"XPS 15 9560\" BiosSysID=\"07BE\" ScanEnabled=\"Y\"/>" +
                "<Product ID=\"OLD100\" Name=\"Old 100\" BiosSysID=\"0100\" ScanEnabled=\"N\"/>" +
                "</Catalog>");
            // Devices are listed by PnP ID and OS code. The InstalledMsi entry ties the installed
            // product's upgrade code to DRV-APP version 3.0.0.
            Serve("published/data/Devices/lat5490.gz",
                "<Product><Devices>" +
                "<Device PnP=\"PCI\\VEN_8086&amp;DEV_15D7\" OS=\"W764\" DriverID=\"DRV-NIC\" Version=\"2.1.0.0\"/>" +
                "<Device PnP=\"HDAUDIO\\FUNC_01&amp;VEN_10EC&amp;DEV_0256\" OS=\"W764\" DriverID=\"DRV-AUD\" Version=\"6.0.1.0\"/>" +
                "<Device PnP=\"ACPI\\DLL07A0\" OS=\"W764\" DriverID=\"DRV-TP\" Version=\"2.0\"/>" +
                "</Devices><Packages><InstalledMsi Code=\"{" + UpgradeGuid + "}\" DriverID=\"DRV-APP\" Version=\"3.0.0\"/></Packages></Product>");
            // The NIC driver carries 64-bit, 32-bit and text files so the scan's file filtering
            // can be checked. DRV-BIOS 1.5.0 is newer than the BIOS's 1.2.0.
            Serve("published/data/Drivers/lat5490.gz",
                "<Product><Drivers>" +
                Driver("DRV-NIC", "NI", "Driver", "2.1.0.0", "3/1/2023",
                    File("FOLDER01/nic_x64.exe", "WIN64") + File("FOLDER01/nic_x86.exe", "WIN32") + File("FOLDER01/readme.txt", "TXT")) +
                Driver("DRV-AUD", "AU", "Driver", "6.0.1.0", "3/1/2023", File("FOLDER03/audio.exe", "WIN64")) +
                Driver("DRV-TP", "IN", "Driver", "2.0", "3/1/2023", File("FOLDER04/touchpad.exe", "WIN64")) +
                Driver("DRV-APP", "AP", "Application", "3.0.0", "3/1/2023", File("FOLDER05/center.exe", "WIN64")) +
                Driver("DRV-BIOS", "BI", "BIOS", "1.5.0", "6/1/2023", File("FOLDER02/bios.exe", "WIN64")) +
                "</Drivers></Product>");
        }

        public string Root { get; }
        public CatalogServer.CatalogServer Server { get; }

        /// <summary>Installer registry form of a GUID: each segment's characters reversed.</summary>
        private static string Pack(string guid)
        {
            // The 32 hex digits are reversed in groups of 8, 4 and 4, then in eight pairs. For
            // example "12345678" becomes "87654321" and the pair "AB" becomes "BA".
            char[] chars = guid.Replace("-", "").ToCharArray();
            int start = 0;
            foreach (int length in new[] { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 })
            {
                Array.Reverse(chars, start, length);
                start += length;
            }
            return new string(chars);
        }

        private static string Driver(string id, string category, string type, string version, string released, string files)
        {
            // The id also serves as the Devices reference, which is how device entries find their
            // driver. Every driver is listed for both W732 and W764.
            return "<Driver ID=\"" + id + "\" OS=\"W732,W764\" Devices=\"" + id + "\" Category=\"" + category + "\" Type=\"" + type +
                "\" Title=\"" + id + " title\" TorritixVersion=\"" + version + "\" VendorVersion=\"" + version + "\" Description=\"" + id +
                " description\" Importance=\"Recommended\" Released=\"" + released + "\">" + files + "</Driver>";
        }

        private static string File(string name, string type)
        {
            // Hashing the path gives each file a distinct ID within one run. String hash codes can
            // differ between processes.
            return "<File FileName=\"" + name + "\" Type=\"" + type + "\" ID=\"" + name.GetHashCode() + "\" Format=\"exe\" Size=\"100\"/>";
        }

        /// <summary>Serves a gzip catalog, dated later than any catalog served before it.</summary>
        public void Serve(string relativePath, string xml)
        {
            string path = Path.Combine(Server.Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The using blocks close the gzip stream before the file, so all compressed data is
            // written before the time stamp is set.
            using (FileStream output = System.IO.File.Create(path))
            using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(xml);
                zip.Write(bytes, 0, bytes.Length);
            }
            // The write time is set last, because any later write would overwrite it. The first
            // catalog gets the base time plus one hour, the third plus three hours.
            System.IO.File.SetLastWriteTimeUtc(path, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddHours(++catalogVersion));
        }

        /// <summary>
        /// Describes the machine to WMI: the BIOS (with its SMBIOS tables), the model name, the
        /// signed PnP drivers and the operating system.
        /// </summary>
        public void Wmi(string model, byte[] smbios, params string[][] drivers)
        {
            // root\CIMV2 holds the BIOS, the model, the OS and the PnP drivers, and root\WMI holds
            // the raw SMBIOS table. Version 6.1.7601 with 64-bit is what the tests expect to see
            // as W764 and x64.
            StringBuilder xml = new StringBuilder("<repository><namespace name=\"root\\CIMV2\">");
            xml.Append("<class name=\"Win32_BIOS\"><instance><property name=\"SerialNumber\" type=\"string\">TAG0011</property>" +
                "<property name=\"SMBIOSBIOSVersion\" type=\"string\">1.2.0</property>" +
                "<property name=\"ReleaseDate\" type=\"datetime\">20220301000000.000000+000</property></instance></class>");
            xml.Append("<class name=\"Win32_ComputerSystemProduct\"><instance><property name=\"Name\" type=\"string\">" + model + "</property></instance></class>");
            xml.Append("<class name=\"Win32_OperatingSystem\"><instance><property name=\"Version\" type=\"string\">6.1.7601</property>" +
                "<property name=\"OSArchitecture\" type=\"string\">64-bit</property></instance></class>");
            // The class declares every PnP property as a nullable string, while instances fill in
            // only the hardware ID, description and driver version.
            xml.Append("<class name=\"Win32_PnPSignedDriver\">");
            foreach (string property in new[] { "HardWareID", "CompatID", "Description", "DeviceName", "DriverVersion", "DeviceID" })
                xml.Append("<property name=\"" + property + "\" type=\"string\" null=\"true\"/>");
            foreach (string[] driver in drivers)
                xml.Append("<instance><property name=\"HardWareID\" type=\"string\">" + driver[0].Replace("&", "&amp;") + "</property>" +
                    "<property name=\"Description\" type=\"string\">" + driver[1] + "</property>" +
                    "<property name=\"DriverVersion\" type=\"string\">" + driver[2] + "</property></instance>");
            xml.Append("</class></namespace><namespace name=\"root\\WMI\"><class name=\"MSSmBios_RawSMBiosTables\"><instance>" +
                "<property name=\"SMBiosMajorVersion\" type=\"uint8\">3</property><property name=\"SMBiosMinorVersion\" type=\"uint8\">1</property>" +
                "<property name=\"SMBiosData\" type=\"uint8[]\">");
            // One value element per byte. An empty table writes none, which leaves the BIOS
            // without a system ID.
            foreach (byte b in smbios)
                xml.Append("<value>" + b + "</value>");
            xml.Append("</property></instance></class></namespace></repository>");
            // Each call writes a new file and points the variable at it last, so a scan only sees
            // the repository of its own test.
            string path = Path.Combine(Root, "wmi-" + Guid.NewGuid().ToString("N") + ".xml");
            System.IO.File.WriteAllText(path, xml.ToString());
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", path);
        }

        /// <summary>An SMBIOS table of one OEM (type 208) structure carrying the system ID.</summary>
        public static byte[] SystemId(byte id, ushort longId = 0)
        {
            // With longId zero, id sits in one byte. Otherwise id is ignored and longId is written
            // low byte first, so 0x0100 gives bytes 0 then 1.
            return longId == 0
                ? new byte[] { 208, 10, 0, 1, 0, 0, id, 0, 0, 0, 0, 0 }
                : new byte[] { 208, 10, 0, 1, 0, 0, 254, 0, (byte)longId, (byte)(longId >> 8), 0, 0 };
        }

        public void Dispose()
        {
            Server.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    public class DriverScanTests : IClassFixture<ScanMachine>
    {
        private static readonly string[] Nic = { @"PCI\VEN_8086&DEV_15D7&SUBSYS_07A01028&REV_21", "Ethernet Connection", "1.0.0.0" };
        private static readonly string[] Audio = { @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0256", "Realtek Audio", "6.0.1.0" };
        private static readonly string[] Touchpad = { @"ACPI\DLL07A0", "Touchpad", "1.0" };
        private readonly ScanMachine machine;

        public DriverScanTests(ScanMachine machine)
        {
            this.machine = machine;
        }

        [Fact]
        public void ScanListsNewerDriversForThisMachineOnly()
        {
            // System ID 0x7A matches the BiosSysID 007A in the product list.
            machine.Wmi("Latitude 5490", ScanMachine.SystemId(0x7A), Nic, Audio, Touchpad);

            ProductDeviceUpdates updates = new ProductDrivers().GetDriversByScan(false);

            Assert.Equal("lat5490", updates.ProductCode);
            Assert.Equal("TAG0011", updates.ServiceTag);
            Assert.Equal("W764", updates.OSCode);
            Assert.True(updates.ProductScanEnabled);
            // Audio is current, the touchpad driver is recorded as installed.
            Assert.Equal(new[] { "DRV-NIC", "DRV-APP", "DRV-BIOS" }, updates.Updates.Select(u => u.DriverId));
            ProductDevice nic = updates.Updates[0];
            Assert.Equal(Nic[0], nic.ScanPnpId);
            Assert.Equal("1.0.0.0", nic.ScanVersion);
            // The catalog's Released value comes back as a long date string with the weekday.
            Assert.Equal("Wednesday, March 01, 2023", nic.DriverReleaseDate);
            // Text files dropped, and only the 64-bit file for a 64-bit system.
            DriverFile file = Assert.Single(nic.DriverFiles);
            // The text file and the WIN32 file are dropped. The URL is the download location
            // filled with the catalog path.
            Assert.Equal(machine.Server.BaseUrl + "FOLDER01/nic_x64.exe", file.DownloadUrl);
            Assert.False(file.IsMup);
            // Only the application's file is flagged IsMup here.
            Assert.True(updates.Updates[1].DriverFiles[0].IsMup);
            // The BIOS update's scanned version is the SMBIOSBIOSVersion from WMI.
            Assert.Equal("1.2.0", updates.Updates[2].ScanVersion);
            Assert.Equal(100, Utility.ScanProgress);
            // The scan result reaches the server as a post after the call returns, so the test
            // waits for it.
            Assert.True(machine.Server.WaitForPost(p => p["Type"] == "ScanResult" && p["Data"].Contains("DRV-BIOS"), TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void InventoryCollectsBiosDevicesPackagesAndSystem()
        {
            // No audio device this time. The device list below follows the order of the WMI
            // instances.
            machine.Wmi("Latitude 5490", ScanMachine.SystemId(0x7A), Nic, Touchpad);

            InventoryResult inventory = new Scan.Scan().GetInventoryResult();

            Assert.Equal("1.2.0", inventory.BiosVersion);
            Assert.Equal("007A", inventory.SystemID);
            Assert.Equal("lat5490", inventory.ProductID);
            Assert.Equal("TAG0011", inventory.Tag);
            Assert.Equal("W764", inventory.OS.Code);
            Assert.Equal("x64", inventory.OS.Architecture);
            Assert.Equal(new[] { Nic[0], Touchpad[0] }, inventory.Devices.Select(d => d.ID));
            Assert.Equal("1.0", ((InventoryDriver)inventory.Devices[1].Existing).Version);
            InventoryPackage package = Assert.Single(inventory.Packages);
            Assert.Equal(ScanMachine.ProductGuid, package.ID);
            Assert.Equal(ScanMachine.UpgradeGuid, package.UpgradeID);
            Assert.Equal("2.0.0", ((InventoryDriver)package.Existing).Version);
            // The BIOS release date comes from the WMI datetime, with the time part dropped.
            Assert.Equal(new DateTime(2022, 3, 1), ((InventoryDriver)inventory.BiosDevice.Existing).Released);
        }

        [Fact]
        public void ProductIsFoundByModelNameWhenTheBiosHasNoSystemId()
        {
            // The table is empty, so no system ID can be read. The model name carries extra text
            // before the catalog's Name.
            machine.Wmi("Torritix XPS 13 9360", new byte[0], Nic);

            InventoryResult inventory = new Scan.Scan().GetInventoryResult();

            Assert.Equal("xps9360", inventory.ProductID);
            // The system ID is filled in from the catalog entry found by name.
            Assert.Equal("075B", inventory.SystemID);
            // As the expected string shows, the first word must be contained, and the other terms,
            // with "2 in 1" kept whole, are joined with the operator passed in.
            Assert.Equal("[contains(@Name,'XPS') and (contains(@Name,'2 in 1') or contains(@Name,'13'))]",
                BaseIC.GetSearchCondition("XPS 13 2 in 1", null, "or"));
        }

        [Fact]
        public void ScanOfAModelTheCatalogDisablesIsRefused()
        {
            // The id argument is ignored because longId is nonzero, and 0x0100 matches OLD100,
            // whose ScanEnabled is N.
            machine.Wmi("Old 100", ScanMachine.SystemId(0, 0x0100), Nic);

            ScanningException refused = Assert.Throws<ScanningException>(() => new ProductDrivers().GetDriversByScan(true));
            // The refusal message names the product code and the BIOS ID.
            Assert.Contains("pCode:old100,Bios:0100", refused.Message);
        }

        /// <summary>
        /// The mapping is protected, so this subclass exposes it to the test.
        /// </summary>
        private class IcToolDrivers : AbstractProductDrivers
        {
            public List<ProductDevice> Map(string osCode, staticinventory scan, List<ProductDevicesDevice> devices, List<ProductDriversDriver> drivers)
            {
                return MapScannedDrivers(osCode, scan, devices, drivers);
            }
        }

        [Fact]
        public void IcToolScanIsMappedToNewerCatalogDrivers()
        {
            // The tool's inventory XML in its own namespace. One device reports an old NIC version
            // and the other a current audio version.
            string icXml = "<staticinventory xmlns=\"http://schemas.torritix.com/openmanage/cm/2009/1/1/staticinventory.xsd\"><pnpdevices>" +
                "<pnpdevice><driverversion>1.0.0.0</driverversion><pnpidstring>PCI\\VEN_8086&amp;DEV_15D7</pnpidstring><display>Ethernet</display></pnpdevice>" +
                "<pnpdevice><driverversion>6.0.1.0</driverversion><pnpidstring>HDAUDIO\\FUNC_01</pnpidstring><display>Audio</display></pnpdevice>" +
                "</pnpdevices></staticinventory>";
            staticinventory scan = (staticinventory)new XmlSerializer(typeof(staticinventory)).Deserialize(new StringReader(icXml));
            // OLD matches only a longer PnP ID, NEW matches exactly for W764, OTHER-OS has the
            // highest version but is for W732, and AUD equals the installed version. The single
            // result must be NEW.
            List<ProductDevicesDevice> devices = new List<ProductDevicesDevice>
            {
                new ProductDevicesDevice { PnP = "PCI\\VEN_8086&DEV_15D7&REV_21", OS = "W764", Version = "1.5.0.0", DriverID = "OLD" },
                new ProductDevicesDevice { PnP = "PCI\\VEN_8086&DEV_15D7", OS = "W764", Version = "10.0.0.0", DriverID = "NEW" },
                new ProductDevicesDevice { PnP = "PCI\\VEN_8086&DEV_15D7", OS = "W732", Version = "11.0.0.0", DriverID = "OTHER-OS" },
                new ProductDevicesDevice { PnP = "HDAUDIO\\FUNC_01", OS = "W764", Version = "6.0.1.0", DriverID = "AUD" },
            };
            List<ProductDriversDriver> drivers = new List<ProductDriversDriver>
            {
                new ProductDriversDriver { ID = "NEW", Version = "10.0.0.0", Released = "2023-03-01", Category = "NI", Title = "NIC", Type = "Driver",
                    File = new[] { new ProductDriversDriverFile { FileName = "FOLDER01/nic.exe", ID = "F1", Size = "10", Type = "WIN64", Format = "exe" } } },
                new ProductDriversDriver { ID = "AUD", Version = "6.0.1.0", File = new ProductDriversDriverFile[0] },
            };
            // Set again here, so this test does not rely on the fixture having set it.
            DorreRaConfig.DriversDownloadLocation = machine.Server.BaseUrl + "{0}";

            ProductDevice update = Assert.Single(new IcToolDrivers().Map("W764", scan, devices, drivers));

            Assert.Equal("NEW", update.DriverId);
            Assert.Equal("1.0.0.0", update.ScanVersion);
            Assert.Equal("10.0.0.0", update.CatalogVersion);
            // The file name keeps only the last path segment, while the download URL uses the full
            // catalog path.
            Assert.Equal("nic.exe", update.DriverFiles[0].FileName);
            Assert.Equal(machine.Server.BaseUrl + "FOLDER01/nic.exe", update.DriverFiles[0].DownloadUrl);
        }

        [Fact]
        public void VersionsCompareByNumericPartsWhateverTheirCount()
        {
            // Parts compare as numbers, so 10 beats 9. A further part makes a version larger, and
            // trailing zero parts make no difference.
            Assert.True(new Version("10.0").CompareTo(new Version("9.5")) > 0);
            Assert.True(new Version("1.2.3.4.1").CompareTo(new Version("1.2.3.4")) > 0);
            Assert.True(new Version("1.2.3.4").CompareTo(new Version("1.2.3.4.1")) < 0);
            Assert.Equal(0, new Version("1.2").CompareTo(new Version("1.2.0.0.0")));
        }
    }
}
