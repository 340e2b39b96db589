/*
 * Tests that query the detect service, hosted in this test process, over HTTP. The first use of
 * BaseUrl writes a WMI repository XML to a temp folder, exports its path as WMI_REPOSITORY, and
 * starts the host. Both tests then share that one host. Data sends a job name as a GET request and
 * returns the reply's data object after checking that the reply reports success. Class, Instance
 * and Memory build the repository's XML elements.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace eSupport.Common.Client.Service.Tests
{
    /// <summary>
    /// The support page's configuration requests to the detect service running in this process (first free port
    /// of 10000-10009), over a WMI repository of the test's own.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// Runs only once per test process. The environment variable is set before the host starts
        /// so that the service reads this repository.
        /// </summary>
        private static readonly Lazy<string> BaseUrl = new Lazy<string>(() =>
        {
            string root = Path.Combine(Path.GetTempPath(), "037-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            string wmi = Path.Combine(root, "wmi.xml");
            new XDocument(new XElement("repository", new XElement("namespace", new XAttribute("name", @"root\CIMV2"),
                Class("Win32_ComputerSystem", Instance(("Manufacturer", "Test Maker"), ("Model", "Test Model 7"))),
                Class("Win32_SystemEnclosure", Instance(("SerialNumber", "TAG0037"))),
                Class("Win32_BIOS", Instance(("SMBIOSBIOSVersion", "2.4.1"), ("Manufacturer", "Test BIOS"), ("ReleaseDate", "20240101000000.000000+000"))),
                Class("Win32_Processor", Instance(("Name", "Test CPU"), ("CurrentClockSpeed", "800"), ("L2CacheSize", "512"), ("MaxClockSpeed", "3100"))),
                Class("Win32_PhysicalMemory", Memory("DIMM 1  "), Memory("DIMM 2")),
                Class("Win32_LogicalDisk", Instance(("Name", "C:"), ("Size", "256060514304"), ("FreeSpace", "1000"), ("FileSystem", "NTFS"),
                    ("DriveType", "3"), ("DeviceID", "C:"), ("PNPDeviceID", null))))))
                .Save(wmi);
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", wmi);
            // The first prefix of the started host is the base URL, and job names are appended to
            // it directly.
            return DetectServiceHost.Start().Prefixes.First();
        });

        /// <summary>
        /// Compares reply fields with the values written into the repository.
        /// </summary>
        [Fact]
        public void FullConfigurationComesFromWmi()
        {
            JObject data = Data("GetCurrentConfiguration");

            Assert.Equal("Test Model 7", (string)data["computerSystem"]["model"]);
            Assert.Equal("TAG0037", (string)data["computerSystem"]["serialNumber"]);
            Assert.Equal("2.4.1", (string)data["bios"]["biosVersion"]);
            Assert.Equal("3100", (string)data["processor"]["maxClockSpeed"]);
            // The first locator is stored with trailing spaces, but the reply gives "DIMM 1", so
            // the service trims it.
            Assert.Equal(new[] { "DIMM 1", "DIMM 2" }, data["physicalMemory"].Select(m => (string)m["deviceLocator"]));
            Assert.Equal("256060514304", (string)data["logicalDisks"].Single()["size"]);
            // A class the machine lacks leaves an empty list.
            Assert.Empty(data["printers"]);
        }

        /// <summary>
        /// Only the reply's shape is checked here, not the figures.
        /// </summary>
        [Fact]
        public void DiskAndMemorySummaryIsAnswered()
        {
            // Under Linux no drive is named with a letter, so the system drive is not found and the figures stay
            // empty; the reply still carries the summary's fields.
            JObject data = Data("GetSystemInformation");

            // The names must match in this exact order.
            Assert.Equal(new[] { "totalSpace", "freeSpace", "usedSpace", "totalMemory", "freeMemory", "usedMemory", "computerSystem" },
                data.Properties().Select(p => p.Name));
        }

        /// <summary>
        /// Allows 60 seconds each for the response and for reading it. A reply whose success field
        /// is not true fails the test before data is read.
        /// </summary>
        private static JObject Data(string job)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl.Value + job);
            request.Timeout = 60000;
            request.ReadWriteTimeout = 60000;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                JObject reply = JObject.Parse(reader.ReadToEnd());
                Assert.True((bool)reply["success"]);
                return (JObject)reply["data"];
            }
        }

        private static XElement Class(string name, params XElement[] instances)
        {
            return new XElement("class", new XAttribute("name", name), instances);
        }

        /// <summary>
        /// Both memory modules differ only in DeviceLocator. Their capacity 4294967296 is 2^32
        /// bytes.
        /// </summary>
        private static XElement Memory(string locator)
        {
            return Instance(("Capacity", "4294967296"), ("MemoryType", "0"), ("TypeDetail", "128"), ("DeviceLocator", locator));
        }

        /// <summary>
        /// A null value becomes a null="true" attribute with no text. For example, ("PNPDeviceID",
        /// null) gives &lt;property name="PNPDeviceID" type="string" null="true"/&gt;.
        /// </summary>
        private static XElement Instance(params (string Name, string Value)[] properties)
        {
            return new XElement("instance", properties.Select(p =>
                new XElement("property", new XAttribute("name", p.Name), new XAttribute("type", "string"),
                    p.Value == null ? (object)new XAttribute("null", "true") : p.Value)));
        }
    }
}
