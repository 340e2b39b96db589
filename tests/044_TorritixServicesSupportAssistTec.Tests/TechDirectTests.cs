using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using PhoneHomeServer;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.TechDirectServer.TechDirectServiceReference;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using AddressInfo = Torritix.Services.SupportAssist.TechDirectServer.TechDirectServiceReference.AddressInfo;
using Unity;
using Xunit;

namespace Torritix.Services.SupportAssist.TechDirectServer.Tests
{
    /// <summary>
    /// The TechDirect client against the stand-in server over HTTP on loopback. The client runs in an
    /// application domain whose settings (read once per domain) hold the server address encrypted with
    /// a key made for the run.
    /// </summary>
    public sealed class TechDirectTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "044-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each test instance gets its own server, and its address goes into this instance's config
        /// only.
        /// </summary>
        private readonly PhoneHomeServerStub server = new PhoneHomeServerStub();
        private readonly Probe probe;

        public TechDirectTests()
        {
            Directory.CreateDirectory(root);
            // Two GUIDs make a 32-byte key (16 + 16).
            byte[] key = Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray();
            // The settings pair the key, as Base64, with the server address encrypted under it, so
            // the client must decrypt before it can connect.
            string address = new EncryptionDecryption().EncryptString(server.BaseUrl + "techdirect", new CodeAccessProvider { Key = key });
            string config = Path.Combine(root, "agent.config");
            new XDocument(new XElement("configuration", new XElement("appSettings",
                new XElement("add", new XAttribute("key", "CodeAccessKey"), new XAttribute("value", Convert.ToBase64String(key))),
                new XElement("add", new XAttribute("key", "TechDirectServer"), new XAttribute("value", address))))).Save(config);
            // A new domain for each instance, since settings are read once per domain; a reused
            // domain would keep the first test's server address.
            AppDomain domain = AppDomain.CreateDomain("044-" + Guid.NewGuid().ToString("N"), null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // Not unloaded: Mono crashes building a Unity container in a domain made after an unload.
            probe = (Probe)domain.CreateInstanceAndUnwrap(typeof(Probe).Assembly.FullName, typeof(Probe).FullName);
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(root, true);
        }

        [Fact]
        public void TechDirectUserSeesTheCasesOfTheServiceTag()
        {
            server.AddTechDirectUser("td-token");
            // The case has to exist before the query can find it; its number comes back in
            // responseField and WOCode stays empty.
            Assert.StartsWith("Success|", Run(() => probe.CreateTechSupportCase("TAG0001")));

            Assert.True(Run(() => probe.IsTechDirectUser("td-token")));
            Assert.False(Run(() => probe.IsTechDirectUser("other-token")));
            string[] cases = Run(() => probe.CaseQuery("td-token", "TAG0001"));
            Assert.Single(cases);
            // Fields in Probe.CaseQuery order: id, title, status, tag, source; the title joins
            // IncidentType and CaseNotes.
            Assert.Matches(@"^\d+\|Hardware: Fan noise\|Open\|TAG0001\|TECHDIRECT$", cases[0]);
            // A token the server does not know gets an empty list rather than an error.
            Assert.Empty(Run(() => probe.CaseQuery("other-token", "TAG0001")));
        }

        [Fact]
        public void DispatchNeedsAnEntitledServiceTagWhileASupportCaseAlwaysGetsANumber()
        {
            // Without entitlement the status is NotEntitled, WOCode is empty and responseField
            // holds the message.
            Assert.StartsWith("NotEntitled||The service tag TAG0002 is not entitled", Run(() => probe.CreateDispatch("TAG0002")));
            Assert.Matches(@"^Success\|\d+\|$", Run(() => probe.CreateTechSupportCase("TAG0002")));

            server.Entitle("TAG0002", "ProSupportPlus");
            // Once entitled, WOCode is "WO-" plus digits and responseField holds a number.
            Assert.Matches(@"^Success\|WO-\d+\|\d+$", Run(() => probe.CreateDispatch("TAG0002")));
            // The last request the server saw is this dispatch, and the note must reach its body
            // unchanged.
            XElement dispatch = XDocument.Parse(server.Requests.Last().Body).Descendants(XName.Get("dispatchInfo", "http://www.dosd.torritix.com/")).Single();
            Assert.Equal("Fan rattles on boot", (string)dispatch.Element(XName.Get("TroubleshootingNote", "http://www.dosd.torritix.com/")));
        }

        /// <summary>
        /// A worker task with a two-minute limit, so a hung client fails the test instead of
        /// stalling the run.
        /// </summary>
        private T Run<T>(Func<T> job)
        {
            Task<T> task = Task.Run(job);
            Assert.True(task.Wait(TimeSpan.FromMinutes(2)), "The client did not answer.");
            return task.Result;
        }

        /// <summary>
        /// Runs inside the client's domain: the client as the agent's container builds it.
        /// </summary>
        public sealed class Probe : MarshalByRefObject
        {
            private readonly ITechDirectServer client;

            /// <summary>
            /// Built through CreateInstanceAndUnwrap, so AppSettings here come from this domain's
            /// agent.config.
            /// </summary>
            public Probe()
            {
                var container = new UnityContainer();
                container.RegisterInstance(ApplicationConfiguration.AppSettings);
                container.RegisterType<IBindingProvider, BindingProvider>();
                container.RegisterType<IWebServiceChannelFactory, WebServiceChannelFactory>();
                container.RegisterType<ITechDirectServer, TechDirectServer>();
                client = container.Resolve<ITechDirectServer>();
            }

            public bool IsTechDirectUser(string accessToken) => client.IsTechDirectUser(accessToken);

            /// <summary>
            /// Each case is flattened to a string so only strings cross the domain boundary.
            /// </summary>
            public string[] CaseQuery(string accessToken, string serviceTag)
            {
                return client.CaseQuery(accessToken, new DeviceDetails { ServiceTag = serviceTag })
                    .Select(c => string.Join("|", c.CaseId, c.Title, c.Status, c.ServiceTag, c.CaseSource)).ToArray();
            }

            public string CreateDispatch(string serviceTag)
            {
                SupportAssistCreateDispatchResult result = ((TechDirectServer)client).CreateDispatch(new SupportAssistDispatchInfo
                {
                    ServiceTag = serviceTag,
                    PrimaryContactName = "Ana Lima",
                    PrimaryContactEmail = "ana@example.org",
                    ShipToAddress = new AddressInfo { AddressLine1 = "Rua 1", City = "Sao Paulo", CountryISOCode = "BR" },
                    TroubleshootingNote = "Fan rattles on boot",
                    RequestOnSiteTechnician = true
                });
                // Null-conditionals turn a missing result or response into empty fields; order is
                // status|WOCode|responseField.
                return string.Join("|", result?.responseStatus, result?.response?.WOCode, result?.response?.responseField);
            }

            public string CreateTechSupportCase(string serviceTag)
            {
                SupportAssistCreateDispatchResult result = ((TechDirectServer)client).CreateTechSupportCase(new SupportAssistCreateTechSupportCaseRequest
                {
                    ServiceTag = serviceTag,
                    IncidentType = "Hardware",
                    Priority = "Medium",
                    CaseNotes = "Fan noise",
                    FirstName = "Ana",
                    Email = "ana@example.org"
                });
                // Order differs from CreateDispatch: status|responseField|WOCode.
                return string.Join("|", result?.responseStatus, result?.response?.responseField, result?.response?.WOCode);
            }
        }
    }
}
