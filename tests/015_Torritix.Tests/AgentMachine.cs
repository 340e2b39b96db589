using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Xunit;

// The driver manager's state, the download manager, the settings and the environment are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Services.SupportAssist.DriverManager.Tests
{
    /// <summary>
    /// The machine the driver manager runs on: a temp folder with the agent database, the registry, the WMI
    /// repository (a Latitude 5490 on Windows 7 64-bit with an outdated network driver), the update service's
    /// folder and the catalog/download stand-in. The agent's side (data layer, driver manager, Unity) runs in an
    /// application domain of its own, since the data layer reads its database path once per domain.
    /// </summary>
    public sealed class AgentMachine : IDisposable
    {
        public const string Model = "Latitude 5490";
        private readonly AgentProbe probe;

        public AgentMachine()
        {
            Root = Path.Combine(Path.GetTempPath(), "015-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "www"));
            Directory.CreateDirectory(UpdateService);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("OBVIRIA_UPDATE_SERVICE", UpdateService);
            // The download manager's auto-install folder is under the user's local application data.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "user-data"));
            Server = new CatalogServer.CatalogServer(Path.Combine(Root, "www"));
            Wmi(Path.Combine(Root, "wmi.xml"));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(Root, "wmi.xml"));
            ServeCatalogs();

            string config = Path.Combine(Root, "agent.config");
            byte[] key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }
            new XDocument(new XElement("configuration", new XElement("appSettings",
                new XElement("add", new XAttribute("key", "DatabasePath"), new XAttribute("value", Path.Combine(Root, "agent.db"))),
                new XElement("add", new XAttribute("key", "SupportAssistKey"), new XAttribute("value", Convert.ToBase64String(key))),
                // The eSupport settings and remote log server.
                new XElement("add", new XAttribute("key", "Environment"), new XAttribute("value", "PROD")),
                new XElement("add", new XAttribute("key", "PRODPOST"), new XAttribute("value", Server.BaseUrl))))).Save(config);
            AppDomain domain = AppDomain.CreateDomain("015-" + Guid.NewGuid().ToString("N"), null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // Not unloaded: Mono crashes unloading a domain that ran NHibernate.
            probe = (AgentProbe)domain.CreateInstanceAndUnwrap(typeof(AgentProbe).Assembly.FullName, typeof(AgentProbe).FullName, false, 0, null,
                new object[] { Root, Server.BaseUrl }, null, null);
        }

        public string Root { get; }

        public string UpdateService => Path.Combine(Root, "update-service");

        public CatalogServer.CatalogServer Server { get; }

        /// <summary>Runs a job in the agent's domain; a job that hangs fails the test instead of the run.</summary>
        public T Run<T>(Func<AgentProbe, T> job)
        {
            Task<T> task = Task.Run(() => job(probe));
            Assert.True(task.Wait(TimeSpan.FromMinutes(2)), "The agent did not answer.");
            return task.Result;
        }

        /// <summary>Waits until the job's answer passes the check, up to 30 seconds; returns the last answer.</summary>
        public T Until<T>(Func<AgentProbe, T> job, Func<T, bool> done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            T answer;
            while (!done(answer = Run(job)))
            {
                Assert.True(DateTime.UtcNow < end, "Timed out; last answer: " + JsonConvert.SerializeObject(answer));
                Thread.Sleep(100);
            }
            return answer;
        }

        /// <summary>Puts a file of the given size on the download server; returns its SHA-256.</summary>
        public string ServeFile(string relativePath, int size)
        {
            byte[] content = new byte[size];
            new Random(size).NextBytes(content);
            string path = Path.Combine(Server.Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(content)).Replace("-", "");
            }
        }

        /// <summary>A fresh update service with this catalog for the machine: (supported, packages).</summary>
        public void UpdateCatalog(bool supported, params object[] packages)
        {
            File.Delete(Path.Combine(UpdateService, "applied.json"));
            File.WriteAllText(Path.Combine(UpdateService, "catalog.json"), JsonConvert.SerializeObject(new { Supported = supported, Updates = packages }));
        }

        public static string ReleaseId(char c)
        {
            return new string(c, 40);
        }

        private void ServeCatalogs()
        {
            Serve("published/data/Products.gz",
                "<Catalog><Product ID=\"LAT5490\" Name=\"Latitude 5490\" BiosSysID=\"007A\" ScanEnabled=\"Y\" DriverLogicVersion=\"1\"/></Catalog>");
            Serve("published/data/Devices/lat5490.gz",
                "<Product><Devices><Device PnP=\"PCI\\VEN_8086&amp;DEV_15D7\" OS=\"W764\" DriverID=\"DRV-NIC\" Version=\"2.1.0.0\"/></Devices><Packages/></Product>");
            Serve("published/data/Drivers/lat5490.gz",
                "<Product><Drivers><Driver ID=\"DRV-NIC\" OS=\"W764\" Devices=\"DRV-NIC\" Category=\"NI\" Type=\"Driver\" Title=\"Network driver\"" +
                " TorritixVersion=\"2.1.0.0\" VendorVersion=\"2.1.0.0\" Description=\"Network\" Importance=\"Recommended\" Released=\"3/1/2023\">" +
                "<File FileName=\"FOLDER01/nic_x64.exe\" Type=\"WIN64\" ID=\"501\" Format=\"exe\" Size=\"2\"/></Driver></Drivers></Product>");
            ServeFile("FOLDER01/nic_x64.exe", 2 * 1024 * 1024);
        }

        private void Serve(string relativePath, string xml)
        {
            string path = Path.Combine(Server.Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream output = File.Create(path))
            using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(xml);
                zip.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// The machine as WMI describes it: BIOS with its SMBIOS system ID 0x7A, model, Windows 7 64-bit, an
        /// outdated network driver, and system restore with one restore point.
        /// </summary>
        private static void Wmi(string path)
        {
            StringBuilder xml = new StringBuilder("<repository><namespace name=\"root\\CIMV2\">");
            xml.Append("<class name=\"Win32_BIOS\"><instance><property name=\"SerialNumber\" type=\"string\">TAG0015</property>" +
                "<property name=\"SMBIOSBIOSVersion\" type=\"string\">1.2.0</property>" +
                "<property name=\"ReleaseDate\" type=\"datetime\">20220301000000.000000+000</property></instance></class>");
            xml.Append("<class name=\"Win32_ComputerSystemProduct\"><instance><property name=\"Name\" type=\"string\">" + Model + "</property></instance></class>");
            xml.Append("<class name=\"Win32_OperatingSystem\"><instance><property name=\"Version\" type=\"string\">6.1.7601</property>" +
                "<property name=\"OSArchitecture\" type=\"string\">64-bit</property></instance></class>");
            xml.Append("<class name=\"Win32_PnPSignedDriver\">");
            foreach (string property in new[] { "HardWareID", "CompatID", "Description", "DeviceName", "DriverVersion", "DeviceID" })
                xml.Append("<property name=\"" + property + "\" type=\"string\" null=\"true\"/>");
            xml.Append("<instance><property name=\"HardWareID\" type=\"string\">PCI\\VEN_8086&amp;DEV_15D7&amp;SUBSYS_07A01028&amp;REV_21</property>" +
                "<property name=\"Description\" type=\"string\">Ethernet Connection</property>" +
                "<property name=\"DriverVersion\" type=\"string\">1.0.0.0</property></instance>");
            xml.Append("</class></namespace><namespace name=\"root\\WMI\"><class name=\"MSSmBios_RawSMBiosTables\"><instance>" +
                "<property name=\"SMBiosMajorVersion\" type=\"uint8\">3</property><property name=\"SMBiosMinorVersion\" type=\"uint8\">1</property>" +
                "<property name=\"SMBiosData\" type=\"uint8[]\">");
            foreach (byte b in new byte[] { 208, 10, 0, 1, 0, 0, 0x7A, 0, 0, 0, 0, 0 })
                xml.Append("<value>" + b + "</value>");
            xml.Append("</property></instance></class></namespace>");
            xml.Append("<namespace name=\"root\\default\"><class name=\"SystemRestore\">" +
                "<property name=\"SequenceNumber\" type=\"uint32\"/><property name=\"Description\" type=\"string\"/>" +
                "<method name=\"CreateRestorePoint\"><in name=\"Description\" type=\"string\"/><in name=\"RestorePointType\" type=\"uint32\"/>" +
                "<in name=\"EventType\" type=\"uint32\"/><out name=\"ReturnValue\" type=\"uint32\">0</out></method>" +
                "<instance><property name=\"SequenceNumber\" type=\"uint32\">41</property>" +
                "<property name=\"Description\" type=\"string\">Windows Update</property></instance></class></namespace></repository>");
            File.WriteAllText(path, xml.ToString());
        }

        public void Dispose()
        {
            Server.Dispose();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
                // The agent's domain may still hold the database open.
            }
        }
    }
}
