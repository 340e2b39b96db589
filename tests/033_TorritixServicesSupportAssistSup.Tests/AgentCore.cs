using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PhoneHomeServer;
using Torritix.Services.SupportAssist.CommonUtilities;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Tests
{
    /// <summary>
    /// One agent per test class: a database and settings of its own in a temp folder, the phone home
    /// server stand-in and a connectivity page on loopback. The data layer reads its database path once
    /// per application domain, so the agent's classes run in a domain whose configuration names them
    /// (keys made for the run, the server addresses encrypted as the agent's settings give them).
    /// </summary>
    public class AgentCore : IDisposable
    {
        private static readonly object DomainLock = new object();

        private readonly HttpListener connectivityPage = new HttpListener();
        private readonly MarshalByRefObject probe;

        public AgentCore() : this(false, typeof(AgentCoreProbe))
        {
        }

        /// <summary>
        /// commercial: the settings of the commercial edition (IsCommercial); probeType: the class that
        /// runs the jobs in the agent's domain (constructed with the root and the connectivity page).
        /// </summary>
        protected AgentCore(bool commercial, Type probeType)
        {
            Root = Path.Combine(Path.GetTempPath(), "033-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Server = new PhoneHomeServerStub();
            ConnectivityUrl = StartConnectivityPage();
            byte[] databaseKey = new byte[32];
            byte[] codeAccessKey = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(databaseKey);
                random.GetBytes(codeAccessKey);
            }
            var keyProvider = new CodeAccessProvider { Key = codeAccessKey };
            var encrypter = new EncryptionDecryption();
            var values = new Dictionary<string, string>
            {
                { "DatabasePath", Path.Combine(Root, "agent.db") },
                { "SupportAssistKey", Convert.ToBase64String(databaseKey) },
                { "CodeAccessKey", Convert.ToBase64String(codeAccessKey) },
                { "IsCommercial", commercial ? "true" : "false" },
                { "IsPromanage", "false" },
                { "PhoneHomeServer", encrypter.EncryptString(Server.BaseUrl + "soap", keyProvider) },
                { "TechDirectServer", encrypter.EncryptString(Server.BaseUrl + "techdirect", keyProvider) },
            };
            string config = Path.Combine(Root, "agent.config");
            new XDocument(new XElement("configuration", new XElement("appSettings",
                values.Select(v => new XElement("add", new XAttribute("key", v.Key), new XAttribute("value", v.Value)))))).Save(config);
            AppDomain domain;
            // One at a time: Mono's remoting fails when the test classes' domains are made at once.
            lock (DomainLock)
            {
                domain = AppDomain.CreateDomain("033-" + Guid.NewGuid().ToString("N"), null,
                    new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            }
            // Not unloaded: Mono crashes unloading a domain that ran NHibernate.
            probe = (MarshalByRefObject)domain.CreateInstanceAndUnwrap(probeType.Assembly.FullName, probeType.FullName,
                false, 0, null, new object[] { Root, ConnectivityUrl }, null, null);
        }

        public string Root { get; }

        public PhoneHomeServerStub Server { get; }

        /// <summary>
        /// A page that answers 200 to any request, as the connectivity test address the agent checks.
        /// </summary>
        public string ConnectivityUrl { get; }

        /// <summary>
        /// Runs a job in the agent's domain; a job that hangs fails the test instead of the run.
        /// </summary>
        public T Run<T>(Func<AgentCoreProbe, T> job)
        {
            return Run(() => job((AgentCoreProbe)probe));
        }

        protected T Run<T>(Func<T> job)
        {
            Task<T> task = Task.Run(job);
            if (!task.Wait(TimeSpan.FromMinutes(2)))
            {
                throw new TimeoutException("The agent did not answer.");
            }
            return task.Result;
        }

        private string StartConnectivityPage()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            connectivityPage.Prefixes.Add(url);
            connectivityPage.Start();
            new Thread(() =>
            {
                while (connectivityPage.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = connectivityPage.GetContext();
                        context.Response.StatusCode = 200;
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        // Stopped.
                    }
                }
            }) { IsBackground = true, Name = "ConnectivityPage" }.Start();
            return url;
        }

        protected object Probe => probe;

        public void Dispose()
        {
            Server.Dispose();
            connectivityPage.Stop();
            connectivityPage.Close();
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
