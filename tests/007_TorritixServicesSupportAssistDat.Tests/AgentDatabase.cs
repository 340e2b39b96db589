using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Torritix.Services.SupportAssist.DataAccessLayer.Tests
{
    /// <summary>
    /// One agent database per test class. UnitOfWork reads the database path once per application
    /// domain, so the data layer runs in a domain of its own whose configuration file names a
    /// database and a key (random, made for the run) in a temp folder.
    /// </summary>
    public sealed class AgentDatabase : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "007-" + Guid.NewGuid().ToString("N"));
        private readonly DataLayerProbe probe;

        public AgentDatabase()
        {
            Directory.CreateDirectory(root);
            string db = Path.Combine(root, "agent.db");
            string config = Path.Combine(root, "agent.config");
            byte[] key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }
            new XDocument(new XElement("configuration", new XElement("appSettings",
                new XElement("add", new XAttribute("key", "DatabasePath"), new XAttribute("value", db)),
                new XElement("add", new XAttribute("key", "SupportAssistKey"), new XAttribute("value", Convert.ToBase64String(key)))))).Save(config);
            AppDomain domain = AppDomain.CreateDomain("007-" + Guid.NewGuid().ToString("N"), null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // Not unloaded: Mono crashes unloading a domain that ran NHibernate.
            probe = (DataLayerProbe)domain.CreateInstanceAndUnwrap(typeof(DataLayerProbe).Assembly.FullName, typeof(DataLayerProbe).FullName);
        }

        /// <summary>
        /// Runs a job in the data layer's domain; a job that hangs (a transaction left open) fails
        /// the test instead of the run.
        /// </summary>
        public T Run<T>(Func<DataLayerProbe, T> job)
        {
            Task<T> task = Task.Run(() => job(probe));
            if (!task.Wait(TimeSpan.FromMinutes(2)))
            {
                throw new TimeoutException("The data layer did not answer.");
            }
            return task.Result;
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
                // The other domain may still hold the database open.
            }
        }
    }
}
