using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Service;
using eSupport.Common.Client.Service.Core;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DetectAdminService.Diagnostics;
using Torritix.Services.SupportAssist.DetectAdminService.Helper;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Newtonsoft.Json;
using Unity;
using MessageEventArguments = Torritix.Services.SupportAssist.DomainModel.MessageEventArguments;

namespace Torritix.Services.SupportAssist.DetectAdminService.Tests
{
    /// <summary>
    /// A second detect service with the agent's engine in it, in an application domain of its own whose
    /// configuration file holds the agent's settings (keys made for the run, the database, free ports and
    /// folders in a temp folder), with its own registry, a WMI repository and the catalog stand-in for the
    /// service's inventory scan. Bootstrapper.dll beside the service can't pass its signature check under
    /// Mono: the engine is loaded and started as the service does just behind that check.
    /// </summary>
    public sealed class AgentEngine : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "038-agent-" + Guid.NewGuid().ToString("N"));
        private readonly string wmiBefore = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
        private readonly CatalogServer.CatalogServer catalog;

        public AgentEngine()
        {
            Directory.CreateDirectory(Path.Combine(root, "catalog"));
            catalog = new CatalogServer.CatalogServer(Path.Combine(root, "catalog"));
            Catalog("published/data/Products.gz", "<Catalog><Product ID=\"LAT5490\" Name=\"Latitude 5490\" BiosSysID=\"007A\" ScanEnabled=\"Y\" DriverLogicVersion=\"1\"/></Catalog>");
            Wmi();

            byte[] databaseKey = new byte[32], codeAccessKey = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(databaseKey);
                random.GetBytes(codeAccessKey);
            }
            var settings = new Dictionary<string, string>
            {
                { "DatabasePath", Path.Combine(root, "agent.db") },
                { "SupportAssistKey", Convert.ToBase64String(databaseKey) },
                { "CodeAccessKey", Convert.ToBase64String(codeAccessKey) },
                { "WssPort", (WssPort = FreePort()).ToString() },
                { "KatanaPort", FreePort().ToString() },
                { "OwinHostName", "127.0.0.1" },
                { "SupportAssistAppDataPath", Path.Combine(root, "appdata") },
                { "DDVDataDirectory", Path.Combine(root, "DDV") },
                // No workflow tick during the test.
                { "WorkflowJobFrequency", "600" },
            };
            // The agent's shipped settings with the run's over them, and this assembly's binding redirects.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            XDocument config = XDocument.Load(Path.Combine(bin, "SupportAssistAgent.exe.config"));
            XElement appSettings = config.Root.Element("appSettings");
            foreach (KeyValuePair<string, string> setting in settings)
            {
                appSettings.Elements("add").Where(e => (string)e.Attribute("key") == setting.Key).Remove();
                appSettings.Add(new XElement("add", new XAttribute("key", setting.Key), new XAttribute("value", setting.Value)));
            }
            string own = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (File.Exists(own))
            {
                config.Root.Add(XDocument.Load(own).Root.Elements("runtime"));
            }
            string configFile = Path.Combine(root, "agent.config");
            config.Save(configFile);

            string registryBefore = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            try
            {
                AppDomain domain = AppDomain.CreateDomain("038-agent-" + Guid.NewGuid().ToString("N"), null,
                    new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = configFile });
                // Not unloaded: Mono crashes unloading a domain that ran NHibernate.
                Probe = (EngineProbe)domain.CreateInstanceAndUnwrap(typeof(EngineProbe).Assembly.FullName, typeof(EngineProbe).FullName);
                BaseUrl = Run(p => p.Start(root, catalog.BaseUrl));
            }
            finally
            {
                // The domain has read its registry's folder; the default domain keeps its own.
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryBefore);
            }
        }

        public EngineProbe Probe { get; }

        /// <summary>
        /// The agent's websocket, where the PcDr engine opens its data connection.
        /// </summary>
        public int WssPort { get; }

        public string BaseUrl { get; }

        /// <summary>
        /// Runs a job in the agent's domain; one that hangs fails the test instead of the run.
        /// </summary>
        public T Run<T>(Func<EngineProbe, T> job)
        {
            Task<T> task = Task.Run(() => job(Probe));
            if (!task.Wait(TimeSpan.FromMinutes(2)))
            {
                throw new TimeoutException("The agent's domain did not answer.");
            }
            return task.Result;
        }

        public void Dispose()
        {
            Run(p => p.Stop());
            catalog.Dispose();
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", wmiBefore);
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
                // The other domain may still hold the database open.
            }
        }

        /// <summary>
        /// The machine for the service's inventory scan: its BIOS (system ID 007A in the SMBIOS tables),
        /// model, operating system and no signed device drivers.
        /// </summary>
        private void Wmi()
        {
            XElement Property(string name, string type, object value) => new XElement("property", new XAttribute("name", name), new XAttribute("type", type), value);
            byte[] smbios = { 208, 10, 0, 1, 0, 0, 0x7A, 0, 0, 0, 0, 0 };
            string path = Path.Combine(root, "wmi.xml");
            new XElement("repository",
                new XElement("namespace", new XAttribute("name", @"root\CIMV2"),
                    new XElement("class", new XAttribute("name", "Win32_BIOS"), new XElement("instance",
                        Property("SerialNumber", "string", "TAG0038"), Property("SMBIOSBIOSVersion", "string", "1.2.0"),
                        Property("ReleaseDate", "datetime", "20220301000000.000000+000"))),
                    new XElement("class", new XAttribute("name", "Win32_ComputerSystemProduct"), new XElement("instance", Property("Name", "string", "Latitude 5490"))),
                    new XElement("class", new XAttribute("name", "Win32_OperatingSystem"), new XElement("instance",
                        Property("Version", "string", "6.1.7601"), Property("OSArchitecture", "string", "64-bit"))),
                    // No signed device drivers.
                    new XElement("class", new XAttribute("name", "Win32_PnPSignedDriver"),
                        new[] { "HardWareID", "CompatID", "Description", "DeviceName", "DriverVersion", "DeviceID" }.Select(name =>
                            new XElement("property", new XAttribute("name", name), new XAttribute("type", "string"), new XAttribute("null", "true"))))),
                new XElement("namespace", new XAttribute("name", @"root\WMI"),
                    new XElement("class", new XAttribute("name", "MSSmBios_RawSMBiosTables"), new XElement("instance",
                        Property("SMBiosMajorVersion", "uint8", "3"), Property("SMBiosMinorVersion", "uint8", "1"),
                        Property("SMBiosData", "uint8[]", smbios.Select(b => new XElement("value", b))))))).Save(path);
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", path);
        }

        private void Catalog(string relativePath, string xml)
        {
            string path = Path.Combine(catalog.Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream output = File.Create(path))
            using (var zip = new GZipStream(output, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(xml);
                zip.Write(bytes, 0, bytes.Length);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// What runs in the agent's domain: the detect service's host, the agent's engine loaded and started
    /// from Bootstrapper.dll beside the service as DiagnosticWrapper.LoadMSPService does once the file's
    /// signature check passed, the agent's own DataAccess, and the engine calls that
    /// DetectUtility.IsWorkFlowEngineAvaialble makes once the same check passed.
    /// </summary>
    public sealed class EngineProbe : MarshalByRefObject
    {
        private HttpListener host;
        private Type bootStrapperType;
        private object bootStrapper;

        public override object InitializeLifetimeService() => null;

        public string Start(string root, string catalogUrl)
        {
            // The eSupport client's catalog and log server, and the agent's pipe, in the run's folders.
            DorreRaConfig.ResourcePath = Path.Combine(root, "resources");
            DorreRaConfig.Url = catalogUrl;
            DorreRaConfig.Post = catalogUrl;
            CommunicationPipeServerHelper.Instance.PipeName = Path.Combine(root, "agent.pipe");
            host = DetectServiceHost.Start();

            string bootstrapper = Path.Combine(Path.GetDirectoryName(typeof(DetectUtility).Assembly.Location), "Bootstrapper.dll");
            bootStrapperType = Assembly.LoadFile(bootstrapper).GetTypes().FirstOrDefault(x => x.Name == "BootStrapper");
            bootStrapper = Activator.CreateInstance(bootStrapperType);
            bootStrapperType.GetMethod("SupportAssistAgentServiceStart").Invoke(bootStrapper, null);
            return host.Prefixes.First();
        }

        /// <summary>
        /// The drivers (as JSON: not all their parts cross domains) of the agent's last background (Lite) scan.
        /// </summary>
        public bool SaveDrivers(string drivers)
        {
            return DataAccess.SaveDriverDetails(new DriverScanDetails { ScanType = EDriverScanType.Hidden, ScanSource = EDriverScanSource.Lite.ToString(), Status = EDriverScanStatus.Completed },
                JsonConvert.DeserializeObject<List<DriverDetails>>(drivers));
        }

        /// <summary>
        /// Alerts of a batch, marked as not processed (those the dashboard lists).
        /// </summary>
        public bool SaveAlerts(string batchId, Alert[] alerts)
        {
            bool saved = DataAccess.SaveAlertDetails(alerts, false, batchId, false);
            DataAccess.UpdateAlertStatus(batchId, EAlertStatus.NotProcessed);
            return saved;
        }

        /// <summary>
        /// A dashboard request handed to the engine: ConfigurationManager's request method listens for the
        /// reply with its handler (the one named), IsWorkFlowEngineAvaialble, past the check, hands the
        /// message to a new BootStrapper, and the request method waits for its handler's signal; the request
        /// method then reads the reply the handler kept.
        /// </summary>
        public void AskTheEngine(string replyHandler, string messageId, string command)
        {
            Type configuration = typeof(DetectServiceHost).Assembly.GetType("eSupport.Common.Client.Service.Global.ConfigurationManager");
            var handler = (EventHandler<MessageEventArguments>)Delegate.CreateDelegate(typeof(EventHandler<MessageEventArguments>),
                configuration.GetMethod(replyHandler, BindingFlags.NonPublic | BindingFlags.Static));
            var replied = (AutoResetEvent)configuration.GetField("waitHandle", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ResponseEventHandler.OnDiagResponse += handler;
            try
            {
                DetectUtility.ServiceInstance = Activator.CreateInstance(bootStrapperType);
                bootStrapperType.GetMethod("WorkFlowEngineManagerExecute", new[] { typeof(BaseModel) })
                    .Invoke(DetectUtility.ServiceInstance, new object[] { DetectUtility.FormBaseModelMessage(messageId, command) });
                if (!replied.WaitOne(TimeSpan.FromMinutes(1)))
                {
                    throw new TimeoutException("The engine did not answer " + messageId + "/" + command);
                }
            }
            finally
            {
                ResponseEventHandler.OnDiagResponse -= handler;
            }
        }

        /// <summary>
        /// True once the PcDr engine's data connection is the agent's, or with false once it has ended (waits up to 30 s).
        /// </summary>
        public bool PcDrConnected(bool connected = true)
        {
            return SpinWait.SpinUntil(() => DependencyResolver.Container.Resolve<IWorkflowSessionManager>().IsClientConnected(ClientSource.PcDr) == connected, TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// A diagnostics request of the page (HardwareDiags/command with the message) as DiagnosticWrapper
        /// makes it once the check passed: the wrapper listens with its reply handler, IsWorkFlowEngineAvaialble
        /// hands the message to a new BootStrapper, the wrapper waits for the reply. Then the wrapper's own
        /// method (its request first where it takes one) builds the page's answer from the reply it kept: its
        /// own hand-over stops at the check.
        /// </summary>
        public string AskThroughTheWrapper(string command, Dictionary<string, object> message, string method, params object[] arguments)
        {
            var wrapper = new DiagnosticWrapper();
            BaseModel request = DetectUtility.FormBaseModelMessage(DetectUtility.GetSystemInfo.MessageID, command);
            request.MessageHeader.Message = message;
            var handler = (EventHandler<MessageEventArguments>)Delegate.CreateDelegate(typeof(EventHandler<MessageEventArguments>), wrapper,
                typeof(DiagnosticWrapper).GetMethod("ApplicationConstant_OnDiagResponse", BindingFlags.NonPublic | BindingFlags.Instance));
            var replied = (AutoResetEvent)typeof(DiagnosticWrapper).GetField("waitHandle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wrapper);
            ResponseEventHandler.OnDiagResponse += handler;
            try
            {
                DetectUtility.ServiceInstance = Activator.CreateInstance(bootStrapperType);
                bootStrapperType.GetMethod("WorkFlowEngineManagerExecute", new[] { typeof(BaseModel) }).Invoke(DetectUtility.ServiceInstance, new object[] { request });
                if (!replied.WaitOne(TimeSpan.FromMinutes(1)))
                {
                    throw new TimeoutException("The engine did not answer HardwareDiags/" + command);
                }
            }
            finally
            {
                ResponseEventHandler.OnDiagResponse -= handler;
            }
            MethodInfo reply = typeof(DiagnosticWrapper).GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return (string)reply.Invoke(wrapper, reply.GetParameters()[0].ParameterType == typeof(BaseModel) ? new object[] { request }.Concat(arguments).ToArray() : arguments);
        }

        public bool Stop()
        {
            bootStrapperType.GetMethod("SupportAssistAgentServiceStop").Invoke(bootStrapper, null);
            host.Close();
            return true;
        }

        private static IDataAccess DataAccess => DependencyResolver.Container.Resolve<IDataAccess>();
    }
}
