using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Torritix.Services.SupportAssist.Tests
{
    /// <summary>
    /// One agent database for the test class, in a temp folder. UnitOfWork reads the database path
    /// once per application domain, so the data layer runs in a domain of its own whose
    /// configuration file names the database and a key made for the run; the test project's probe
    /// runs its jobs there. Shared by the test projects that link it.
    /// </summary>
    public sealed class AgentDatabase<TProbe> : IDisposable where TProbe : MarshalByRefObject
    {
        private readonly TProbe probe;

        public AgentDatabase()
        {
            Directory.CreateDirectory(Root);
            string config = Path.Combine(Root, "agent.config");
            byte[] key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }
            new XDocument(new XElement("configuration", new XElement("appSettings",
                new XElement("add", new XAttribute("key", "DatabasePath"), new XAttribute("value", Path.Combine(Root, "agent.db"))),
                new XElement("add", new XAttribute("key", "SupportAssistKey"), new XAttribute("value", Convert.ToBase64String(key)))))).Save(config);
            AppDomain domain = AppDomain.CreateDomain(Prefix + Guid.NewGuid().ToString("N"), null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // Not unloaded: Mono crashes unloading a domain that ran NHibernate.
            probe = (TProbe)domain.CreateInstanceAndUnwrap(typeof(TProbe).Assembly.FullName, typeof(TProbe).FullName);
        }

        /// <summary>The test project's part number, naming the domain and the folder.</summary>
        private static string Prefix => typeof(TProbe).Assembly.GetName().Name.Substring(0, 3) + "-";

        public string Root { get; } = Path.Combine(Path.GetTempPath(), Prefix + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs a job in the data layer's domain; a job that hangs fails the test instead of the run.
        /// </summary>
        public T Run<T>(Func<TProbe, T> job)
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
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
                // The other domain may still hold the database open.
            }
        }
    }
}
