using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    /// <summary>
    /// One agent per test class: the handlers, their container and the data layer run in an
    /// application domain of their own (the data layer reads its database path once per domain, the
    /// handlers keep their state in statics), whose configuration names a database and a key made
    /// for the run in a temp folder.
    /// </summary>
    public sealed class AgentHost : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "039-" + Guid.NewGuid().ToString("N"));
        private readonly HandlerProbe probe;

        public AgentHost()
        {
            Directory.CreateDirectory(root);
            string config = Path.Combine(root, "agent.config");
            byte[] key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }
            new XDocument(new XElement("configuration", new XElement("appSettings",
                new XElement("add", new XAttribute("key", "DatabasePath"), new XAttribute("value", Path.Combine(root, "agent.db"))),
                new XElement("add", new XAttribute("key", "SupportAssistKey"), new XAttribute("value", Convert.ToBase64String(key)))))).Save(config);
            AppDomain domain = AppDomain.CreateDomain("039-" + Guid.NewGuid().ToString("N"), null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // Not unloaded: Mono crashes unloading a domain that ran NHibernate.
            probe = (HandlerProbe)domain.CreateInstanceAndUnwrap(typeof(HandlerProbe).Assembly.FullName, typeof(HandlerProbe).FullName);
            probe.Start();
        }

        /// <summary>
        /// Runs a job in the agent's domain; a job that hangs fails the test instead of the run.
        /// </summary>
        public T Run<T>(Func<HandlerProbe, T> job)
        {
            Task<T> task = Task.Run(() => job(probe));
            if (!task.Wait(TimeSpan.FromMinutes(2)))
            {
                throw new TimeoutException("The handlers did not answer.");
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
