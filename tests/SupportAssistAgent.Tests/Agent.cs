using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Torritix.Services.SupportAssist.CommonUtilities;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    /// <summary>
    /// An agent service run as the README starts it: SupportAssistAgent.exe --console under Mono, from a
    /// copy of the built program in a temp folder, with its settings file (keys made for the run, the
    /// database in the folder, free ports, the servers encrypted with the run's key), its registry
    /// (Mono's, in the folder), and the pipe, service and task stand-ins' folders there too. Set the
    /// settings and registry values, then Start; Stop ends it as the service's stop does.
    /// </summary>
    public sealed class Agent : IDisposable
    {
        private readonly byte[] codeAccessKey = new byte[32];
        private readonly StringBuilder output = new StringBuilder();
        private Process process;

        public Agent()
        {
            Root = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
            foreach (string folder in new[] { App, Tmp, Registry, Services, Tasks, DdvCollector })
            {
                Directory.CreateDirectory(folder);
            }
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(App, Path.GetFileName(file)));
            }
            byte[] databaseKey = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(databaseKey);
                random.GetBytes(codeAccessKey);
            }
            WssPort = FreePort();
            KatanaPort = FreePort();
            Settings["DatabasePath"] = Path.Combine(Root, "agent.db");
            Settings["SupportAssistKey"] = Convert.ToBase64String(databaseKey);
            Settings["CodeAccessKey"] = Convert.ToBase64String(codeAccessKey);
            Settings["WssPort"] = WssPort.ToString();
            Settings["KatanaPort"] = KatanaPort.ToString();
            Settings["OwinHostName"] = "127.0.0.1";
            Settings["DDVDataDirectory"] = Path.Combine(Root, "DDV");
            // No workflow tick during a test unless it asks for one.
            Settings["WorkflowJobFrequency"] = "600";
        }

        public string Root { get; }

        /// <summary>
        /// The program's folder.
        /// </summary>
        public string App => Path.Combine(Root, "app");

        /// <summary>
        /// The temp folder of the agent (its pipe's socket is there).
        /// </summary>
        public string Tmp => Path.Combine(Root, "tmp");

        public string Registry => Path.Combine(Root, "registry");

        /// <summary>
        /// The service-control stand-in's folder (SERVICE_STUB_DIR).
        /// </summary>
        public string Services => Path.Combine(Root, "services");

        /// <summary>
        /// The Task Scheduler stand-in's folder (SCHTASKS_STUB_DIR).
        /// </summary>
        public string Tasks => Path.Combine(Root, "tasks");

        /// <summary>
        /// The DDV collector stand-in's folder (DDV_COLLECTOR_HOME).
        /// </summary>
        public string DdvCollector => Path.Combine(Root, "ddvcollector");

        public int WssPort { get; }

        public int KatanaPort { get; }

        /// <summary>
        /// The appSettings written over the shipped ones at Start.
        /// </summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Environment variables of the agent's process beside the harness's own.
        /// </summary>
        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();

        /// <summary>
        /// What the agent printed.
        /// </summary>
        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        /// <summary>
        /// The agent's log file, after the backups it rolled over to (oldest first).
        /// </summary>
        public string Log
        {
            get
            {
                string file = Path.Combine(App, "logs", "ApplicationLogs", "SupportAssistAgent.log");
                var log = new StringBuilder();
                foreach (string part in Enumerable.Range(1, 5).Reverse().Select(n => file + "." + n).Concat(new[] { file }).Where(File.Exists))
                {
                    using (var stream = new FileStream(part, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (var reader = new StreamReader(stream))
                    {
                        log.Append(reader.ReadToEnd());
                    }
                }
                return log.ToString();
            }
        }

        public bool HasExited => process.HasExited;

        /// <summary>
        /// A server address setting as the agent keeps it: encrypted with its code access key.
        /// </summary>
        public void ServerSetting(string key, string url)
        {
            Settings[key] = new EncryptionDecryption().EncryptString(url, new CodeAccessProvider { Key = codeAccessKey });
        }

        /// <summary>
        /// Starts the agent and waits until its start has run (servers, DDV watcher, workflow timer) and its
        /// websocket server takes connections.
        /// </summary>
        public void Start()
        {
            string config = Path.Combine(App, "SupportAssistAgent.exe.config");
            XDocument document = XDocument.Load(config);
            XElement appSettings = document.Root.Element("appSettings");
            foreach (KeyValuePair<string, string> setting in Settings)
            {
                appSettings.Elements("add").Where(e => (string)e.Attribute("key") == setting.Key).Remove();
                appSettings.Add(new XElement("add", new XAttribute("key", setting.Key), new XAttribute("value", setting.Value)));
            }
            document.Save(config);
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(App, "SupportAssistAgent.exe") + "\" --console")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Root
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["TMPDIR"] = Tmp;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            start.EnvironmentVariables["SERVICE_STUB_DIR"] = Services;
            start.EnvironmentVariables["SCHTASKS_STUB_DIR"] = Tasks;
            start.EnvironmentVariables["DDV_COLLECTOR_HOME"] = DdvCollector;
            foreach (KeyValuePair<string, string> variable in Variables)
            {
                start.EnvironmentVariables[variable.Key] = variable.Value;
            }
            process = Process.Start(start);
            process.OutputDataReceived += Keep;
            process.ErrorDataReceived += Keep;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!WaitFor(() => process.HasExited || (Log.Contains("Agent started") && Accepts(WssPort)), TimeSpan.FromMinutes(2)) || process.HasExited)
            {
                throw new InvalidOperationException("The agent did not start:\n" + Output + "\n" + Tail());
            }
        }

        /// <summary>
        /// Stops the agent as its console does (a line on its input); its exit code.
        /// </summary>
        public int Stop()
        {
            process.StandardInput.WriteLine();
            if (!process.WaitForExit(60000))
            {
                throw new TimeoutException("The agent did not stop:\n" + Tail());
            }
            return process.ExitCode;
        }

        /// <summary>
        /// The agent's pipe (Mono keeps it as a socket in the temp folder).
        /// </summary>
        public string PipePath => Path.Combine(Tmp, "CoreFxPipe_SupportAssistAgentPipe");

        public static bool Accepts(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Mono keeps HKEY_LOCAL_MACHINE as folders (lower case) with the values in values.xml.
        /// </summary>
        public void SetRegistry(string key, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(KeyFolder(key));
            new XElement("values", values.Select(v => new XElement("value", new XAttribute("name", v.Key), new XAttribute("type", "string"), v.Value)))
                .Save(Path.Combine(KeyFolder(key), "values.xml"));
        }

        public Dictionary<string, string> ReadRegistry(string key)
        {
            string file = Path.Combine(KeyFolder(key), "values.xml");
            return File.Exists(file) ? XDocument.Load(file).Root.Elements("value").ToDictionary(v => (string)v.Attribute("name"), v => v.Value) : new Dictionary<string, string>();
        }

        /// <summary>
        /// The rows of a query of the agent's database, columns joined by ':'.
        /// </summary>
        public string[] Sql(string sql, params object[] values)
        {
            return TestDatabase.Rows(Settings["DatabasePath"], sql, values);
        }

        /// <summary>
        /// The stored value of an app setting (null when none is stored).
        /// </summary>
        public string AppSetting(string key)
        {
            return Sql("SELECT Value FROM AppSettings WHERE Key = @p0", key).FirstOrDefault();
        }

        /// <summary>
        /// Polls the condition until it holds or the time is up; whether it held.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>
        /// The end of the log less its debug lines, for failure messages.
        /// </summary>
        public string Tail()
        {
            bool keep = false;
            string log = string.Join("\n", Log.Split('\n').Where(line =>
            {
                if (line.Length > 4 && char.IsDigit(line[0]) && line[4] == '-')
                {
                    keep = !line.Contains(" DEBUG ") && !line.Contains("NHibernate");
                }
                return keep;
            }));
            return log.Length > 8000 ? log.Substring(log.Length - 8000) : log;
        }

        public void Dispose()
        {
            try
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(10000);
                }
                Directory.Delete(Root, true);
            }
            catch (Exception)
            {
                // Best effort: a temp folder left behind.
            }
        }

        private void Keep(object sender, DataReceivedEventArgs e)
        {
            lock (output)
            {
                output.AppendLine(e.Data);
            }
        }

        private string KeyFolder(string key) => Path.Combine(new[] { Registry, "LocalMachine" }.Concat(key.ToLowerInvariant().Split('\\')).ToArray());

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
