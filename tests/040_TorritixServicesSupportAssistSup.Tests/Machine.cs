/*
 * Gives each test a fresh temporary root and resets the installer's statics, and it fakes what the
 * installer reaches outside the process: the Mono registry, a WMI repository file, an agent pipe
 * and an HTTP package server. A test builds a Machine first. The constructor clears the registry
 * keys and static flags, and Dispose restores the download settings, clears WMI_REPOSITORY and
 * deletes the root. RunChild runs this test assembly under mono in a child process that uses the
 * same registry folder and has TMPDIR set to the root's tmp folder, so an Agent started in that
 * folder is the pipe the child finds. PackageServer answers GETs from its Files map on a loopback
 * port and records each request line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.SupportAssistInstaller;
using Torritix.Services.SupportAssist.SupportAssistInstaller.ApplicationSettings;
using Torritix.Services.SupportAssist.SupportAssistInstaller.Utility;
using Torritix.Services.SupportAssist.UtilityFiles;
using ApplicationConstant = Torritix.Services.SupportAssist.SupportAssistInstaller.ApplicationConstant;
using Xunit;

// The installer's state is static (as in the program): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupportAssistInstaller.Tests
{
    /// <summary>
    /// A temp root for one test: downloads go to it, WMI answers from root/wmi.xml, the installer's static
    /// state starts fresh. Mono's registry (HKLM included) lies in one folder for the whole test process,
    /// cleared of the keys the tests use (bin/registry).
    /// </summary>
    public sealed class Machine : IDisposable
    {
        /// <summary>
        /// HKLM paths the tests pass to SetRegistry and GetRegistry; the constructor deletes the
        /// framework key and the whole parent tree of the agent key, so each test starts without
        /// either.
        /// </summary>
        public const string AgentKey = @"SOFTWARE\Torritix\SupportAssistAgent";
        public const string FrameworkKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        // Read once, at the first registry access of this process.
        private static readonly string RegistryRoot = SetRegistryRoot();

        /// <summary>
        /// An explicit static constructor, even empty, makes the static initializers run exactly at
        /// the first use of Machine instead of at a time the runtime may choose, so
        /// MONO_REGISTRY_PATH is set just before the first Machine opens the registry.
        /// </summary>
        static Machine()
        {
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so this holds the settings in
        /// force before the test; DownloadFrom replaces them and Dispose puts these back.
        /// </summary>
        private readonly IAutoUpdateSettings oldSettings = ApplicationConfiguration.AppSettings.AutoUpdateSettings;

        /// <summary>
        /// A GUID in N format (32 hex digits, no hyphens) gives each Machine its own root, so a
        /// root whose deletion failed is never reused.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "040-" + Guid.NewGuid().ToString("N"));

        public string Tmp => Path.Combine(Root, "tmp");

        public string Downloads => Path.Combine(Root, "SupportAssistInstaller");

        public Machine()
        {
            Directory.CreateDirectory(Tmp);
            using (RegistryKey machine = BootstrapperUtility.GetBaseRegistryValue())
            {
                // Because throwOnMissingSubKey is false, a key that is already gone is not an
                // error, so the first test of a run starts from the same empty keys as later ones.
                machine.DeleteSubKeyTree(@"SOFTWARE\Torritix", false);
                machine.DeleteSubKeyTree(FrameworkKey, false);
            }
            // These statics keep their values from one test to the next, so each is set back to
            // its starting value: no arguments, success exit code, network present, no MSP
            // download, no proxy, fresh install, consumer project.
            ApplicationConstant.ProcessArgs = ApplicationConstant.ProcessArgument.None;
            ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.ExitSuccess;
            ApplicationConstant.IsNoNetworkAvailable = false;
            ApplicationConstant.IsMspBeingDownloaded = false;
            ApplicationInfo.Proxy = null;
            ApplicationInfo.ManualProxy = null;
            ApplicationInfo.IsUpgrade = false;
            Torritix.Services.SupportAssist.FactoryHelper.FactoryHelper.ProjectType = EProjectType.Consumer;
        }

        public void Dispose()
        {
            ApplicationConfiguration.AppSettings.AutoUpdateSettings = oldSettings;
            // Clears what SetWmi set, so a later test that does not call SetWmi has no repository
            // file.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
            // Failures to delete, such as files still open, are ignored; the unique root name
            // keeps what is left apart from other tests.
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static string SetRegistryRoot()
        {
            // The folder sits beside the test assembly, so every test in the process shares it,
            // and RunChild passes it on to each child.
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", root);
            return root;
        }

        /// <summary>The installer downloads from this address into the root.</summary>
        public void DownloadFrom(string url)
        {
            // Replaces the whole settings object: downloads come from the URL and land in the
            // root. Dispose restores the earlier object.
            ApplicationConfiguration.AppSettings.AutoUpdateSettings = new AutoUpdateSettings { FtpServerUrl = url, TemporaryDownloadPath = Root };
        }

        public void SetRegistry(string key, string name, object value)
        {
            // CreateSubKey creates every missing key along the path, so a value can be set under
            // keys the constructor deleted.
            using (RegistryKey machine = BootstrapperUtility.GetBaseRegistryValue())
            using (RegistryKey subKey = machine.CreateSubKey(key))
            {
                subKey.SetValue(name, value);
            }
        }

        public object GetRegistry(string key, string name, out RegistryValueKind kind)
        {
            using (RegistryKey machine = BootstrapperUtility.GetBaseRegistryValue())
            using (RegistryKey subKey = machine.OpenSubKey(key))
            {
                // An absent key gives kind Unknown and a null value instead of an exception.
                kind = subKey == null ? RegistryValueKind.Unknown : subKey.GetValueKind(name);
                return subKey?.GetValue(name);
            }
        }

        /// <summary>WMI describes a machine of this maker running this Windows version.</summary>
        public void SetWmi(string manufacturer, string version)
        {
            string file = Path.Combine(Root, "wmi.xml");
            // Instance wraps the properties in a class element holding one instance; Property
            // makes a string-typed property whose text is the value.
            XElement Instance(string className, params XElement[] properties) =>
                new XElement("class", new XAttribute("name", className), new XElement("instance", properties));
            XElement Property(string name, string value) =>
                new XElement("property", new XAttribute("name", name), new XAttribute("type", "string"), value);
            // Writes a root\CIMV2 namespace with Win32_OperatingSystem.Version set to the given
            // version, and Win32_ComputerSystem with the given manufacturer and a fixed model.
            new XElement("repository", new XElement("namespace", new XAttribute("name", @"root\CIMV2"),
                Instance("Win32_OperatingSystem", Property("Version", version)),
                Instance("Win32_ComputerSystem", Property("Manufacturer", manufacturer), Property("Model", "Inspiron 5000")))).Save(file);
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", file);
        }

        /// <summary>
        /// Runs Program.Main with these arguments in a child process whose temp folder is root/tmp (so its
        /// pipe client looks for the agent there), with this process's registry and WMI. Its output lines.
        /// </summary>
        public string[] RunChild(params string[] args)
        {
            string self = typeof(Machine).Assembly.Location;
            // Each argument is put in double quotes with any inner quote escaped by a backslash;
            // for example, showui written with its own quotes reaches Main with those quotes kept.
            var psi = new ProcessStartInfo("mono", "\"" + self + "\" " + string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Root
            };
            // On Unix, Mono takes the temp folder from TMPDIR, so the child builds its pipe path
            // inside this tmp folder, where StartAgent listens.
            psi.EnvironmentVariables["TMPDIR"] = Tmp;
            // The child uses this process's registry folder, so values from SetRegistry are what
            // it reads, and what it writes can be checked with GetRegistry.
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryRoot;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(psi))
            {
                // Output is read asynchronously before the wait, so a child that fills the pipe
                // buffer cannot block while this process waits for it to exit.
                var output = process.StandardOutput.ReadToEndAsync();
                // If the child is still running after 60 seconds, the test fails.
                Assert.True(process.WaitForExit(60000), "the child run did not end");
                // Splitting on line feeds with empty entries removed drops blank lines; a carriage
                // return before a line feed stays at the end of its line.
                return output.Result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// The agent's pipe as Mono keeps it for the child (a Unix socket in its temp folder): takes one
        /// request line and answers it.
        /// </summary>
        public Agent StartAgent(string reply)
        {
            return new Agent(Path.Combine(Tmp, "CoreFxPipe_SupportAssistAgentPipe"), reply);
        }

        public sealed class Agent : IDisposable
        {
            private readonly NamedPipeServerStream server;
            private readonly Thread thread;
            private string request;

            public Agent(string path, string reply)
            {
                server = new NamedPipeServerStream(path, PipeDirection.InOut);
                // The background thread serves one connection only: it reads one request line,
                // writes the reply followed by a line feed, and ends. A failure at any step is
                // swallowed.
                thread = new Thread(() =>
                {
                    try
                    {
                        server.WaitForConnection();
                        request = new StreamReader(server, new UTF8Encoding(false)).ReadLine();
                        // UTF8Encoding(false) writes no byte order mark, so the client's first
                        // line is the reply itself.
                        var writer = new StreamWriter(server, new UTF8Encoding(false)) { NewLine = "\n" };
                        writer.WriteLine(reply);
                        writer.Flush();
                    }
                    catch (Exception) { }
                }) { IsBackground = true };
                thread.Start();
            }

            /// <summary>The request line the agent got, or null.</summary>
            public string Request => thread.Join(10000) ? request : null;

            /// <summary>
            /// Closes the pipe; an exception this causes in a thread still waiting is swallowed by
            /// its catch, and Request then gives null.
            /// </summary>
            public void Dispose() => server.Dispose();
        }
    }

    /// <summary>
    /// A download server (or proxy) on 127.0.0.1: answers GET with the file at the path, 404 otherwise, and
    /// keeps each request line.
    /// </summary>
    public sealed class PackageServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        /// <summary>
        /// Response bodies keyed by absolute path such as /SupportAssist/file.exe; any other path
        /// gets 404 with an empty body.
        /// </summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        /// <summary>
        /// First line of each request in arrival order; Serve adds to it under a lock on the list.
        /// </summary>
        public readonly List<string> Requests = new List<string>();

        public PackageServer()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>A port nothing listens on.</summary>
        public static int ClosedPort()
        {
            // Binds a free port, reads its number and releases it, so a connection to that port is
            // refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                // AcceptTcpClient throws once Dispose stops the listener; that ends the loop and
                // the thread.
                try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string line = reader.ReadLine() ?? string.Empty;
                    lock (Requests) Requests.Add(line);
                    // Skips the headers up to the blank line that ends them; no request body is
                    // read.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    // The target is the second token split on spaces; a line with fewer tokens
                    // falls back to /.
                    string target = line.Split(' ').ElementAtOrDefault(1) ?? "/";
                    string path = target.StartsWith("http") ? new Uri(target).AbsolutePath : target;
                    byte[] body;
                    bool found = Files.TryGetValue(path, out body);
                    body = body ?? new byte[0];
                    // Connection: close matches the loop, which disposes each client after one
                    // response.
                    byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                        "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
        }

        public void Dispose() => listener.Stop();
    }
}
