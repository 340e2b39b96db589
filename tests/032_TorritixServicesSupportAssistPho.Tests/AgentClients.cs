using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using PhoneHomeServer;
using Torritix.Services.SupportAssist.CommonUtilities;

namespace Torritix.Services.SupportAssist.PhoneHomeServer.Tests
{
    /// <summary>
    /// A phone home server stand-in on a free loopback port and an application domain whose agent
    /// settings point the clients at it. The settings are read once per domain, so each instance
    /// writes its own configuration file: a key made for the run and the server addresses encrypted
    /// with it, as the agent's settings give them.
    /// </summary>
    public sealed class AgentClients : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "032-" + Guid.NewGuid().ToString("N"));
        private readonly ClientProbe probe;

        public AgentClients(string environment = "UAT", params string[] settings)
        {
            Directory.CreateDirectory(root);
            Server = new PhoneHomeServerStub();
            byte[] key = Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray();
            var keyProvider = new CodeAccessProvider { Key = key };
            var encrypter = new EncryptionDecryption();
            var values = new Dictionary<string, string>
            {
                { "CodeAccessKey", Convert.ToBase64String(key) },
                { "IsCommercial", "false" },
                { "IsPromanage", "false" },
                { "EnvironmentType", environment },
                { "PhoneHomeServer", Server.BaseUrl + "soap" },
                { "PhoneHomeServerClientServicesRest", Server.BaseUrl + "rest/client" },
                { "PhoneHomeServerCreateCaseRest", Server.BaseUrl + "rest/case" },
                { "PhoneHomeServerRecommendationServicesRest", Server.BaseUrl + "rest/recommendation" },
                { "PhoneHomeServerAssetRest", Server.BaseUrl + "rest/asset" }
            };
            foreach (string name in values.Keys.Where(name => name.StartsWith("PhoneHomeServer")).ToList())
            {
                values[name] = encrypter.EncryptString(values[name], keyProvider);
            }

            for (int i = 0; i < settings.Length; i += 2)
            {
                values[settings[i]] = settings[i + 1];
            }

            string config = Path.Combine(root, "agent.config");
            new XDocument(new XElement("configuration", new XElement("appSettings",
                values.Select(v => new XElement("add", new XAttribute("key", v.Key), new XAttribute("value", v.Value)))))).Save(config);
            AppDomain domain = AppDomain.CreateDomain("032-" + Guid.NewGuid().ToString("N"), null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // Not unloaded: Mono crashes building a Unity container in a domain made after an unload.
            probe = (ClientProbe)domain.CreateInstanceAndUnwrap(typeof(ClientProbe).Assembly.FullName, typeof(ClientProbe).FullName);
        }

        public PhoneHomeServerStub Server { get; }

        /// <summary>
        /// Runs a job in the clients' domain; a job that hangs fails the test.
        /// </summary>
        public T Run<T>(Func<ClientProbe, T> job)
        {
            Task<T> task = Task.Run(() => job(probe));
            if (!task.Wait(TimeSpan.FromMinutes(2)))
            {
                throw new TimeoutException("The clients did not answer.");
            }

            return task.Result;
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(root, true);
        }
    }
}
