/*
 * Builds a folder tree for one run of the deployment program under Mono and reads back what the
 * run left behind. The constructor copies the program into App. MakePayload, MakeInstalled,
 * Script, SetService and SetRegistry set up the starting state. Run starts the program with every
 * environment variable pointing into the root and returns its exit code. The registry helpers read
 * and write Mono's file-based registry directly. ServiceStatus, ServiceCalls, MsiCalls and Lines
 * read the recorded files back, and return null or an empty array when a file was never written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SupportAssistDeployment.Tests
{
    /// <summary>
    /// A temp root for one run of the deployment program under Mono: a copy of the program (with its
    /// payload beside it), %ProgramFiles%, %ProgramData% and the temp folder under the root, Mono's
    /// registry in root/registry, and the sc, msiexec and schtasks stand-ins recording into root.
    /// </summary>
    public class DeploymentRoot : IDisposable
    {
        /// <summary>
        /// KeyDir lower-cases every key, so this key and a spelling like "SOFTWARE\..." reach the
        /// same folder.
        /// </summary>
        public const string AgentKey = @"Software\Torritix\SupportAssistAgent";
        public const string TaskFile = "Torritix SupportAssistAgent Switch Installer.task";

        /// <summary>
        /// Each test class creates its own instance in a field, so every test gets a separate root.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "036-" + Guid.NewGuid().ToString("N"));

        public string App => Path.Combine(Root, "app");
        /// <summary>
        /// The payload sits beside the copied program, the place the program looks for it.
        /// </summary>
        public string Payload => Path.Combine(App, "SupportAssistBinaries");
        /// <summary>
        /// Run passes root/ProgramFiles as %ProgramFiles%, so this is where an install ends up.
        /// </summary>
        public string InstallDir => Path.Combine(Root, "ProgramFiles", "Torritix", "SupportAssistAgent");
        public string ClientData => Path.Combine(Root, "ProgramData", "SupportAssist", "Client");
        public string Tmp => Path.Combine(Root, "tmp");
        public string Services => Path.Combine(Root, "services");
        public string Tasks => Path.Combine(Root, "tasks");
        public string Msi => Path.Combine(Root, "msi");

        public DeploymentRoot()
        {
            // The pattern "SupportAssistDeployment.exe*" also picks up files that share the exe's
            // name with another extension, such as its config file. The DLLs and XML files are
            // copied with it so the program runs from App alone.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(App);
            Directory.CreateDirectory(Tmp);
            Directory.CreateDirectory(Services);
            Directory.CreateDirectory(Tasks);
            foreach (string file in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "SupportAssistDeployment.exe*")).Concat(Directory.GetFiles(bin, "*.xml")))
            {
                File.Copy(file, Path.Combine(App, Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            // Ignores IOException and UnauthorizedAccessException so a file left locked or
            // protected does not fail a test that already passed.
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        /// <summary>The agent's binaries beside the program: service exe, readme, App\Resources.zip, Pcdr installer.</summary>
        public void MakePayload(string resourceText = "new", int pcdrExitCode = 0)
        {
            Directory.CreateDirectory(Path.Combine(Payload, "bin", "App"));
            File.WriteAllText(Path.Combine(Payload, "bin", "SupportAssistAgent.exe"), "agent");
            File.WriteAllText(Path.Combine(Payload, "bin", "Readme10S.txt"), "readme");
            string zip = Path.Combine(Payload, "bin", "App", "Resources.zip");
            // The archive holds one entry, strings.txt, containing resourceText. An install is
            // expected to unpack it to bin/App/Resources/strings.txt.
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("strings.txt").Open()))
            {
                writer.Write(resourceText);
            }
            // The Pcdr installer is a script, so its arguments and exit code can be checked and
            // controlled.
            Script(Path.Combine(Payload, "Pcdr", "GatewayPcdrInstaller.exe"), "pcdr.log", pcdrExitCode);
        }

        /// <summary>A program that appends its arguments to root/log and exits with the code.</summary>
        public void Script(string path, string log, int exitCode = 0)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // printf '%s\n' "$*" writes all arguments as one line. For example, a call with "/User
            // /FileLoc=x" appends the line "/User /FileLoc=x" to root/pcdr.log.
            File.WriteAllText(path, "#!/bin/sh\nprintf '%s\\n' \"$*\" >> \"" + Path.Combine(Root, log) + "\"\nexit " + exitCode + "\n");
            // Waiting for chmod makes sure the script is executable before the program tries to
            // start it.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        /// <summary>An installed agent: its key, its files, its data folder and its running service.</summary>
        public void MakeInstalled(string version, string resourceText = "old")
        {
            // An empty ISUpgrade and the "agent-id-1" value are what the upgrade and switch tests
            // expect to see restored or backed up.
            SetRegistry(AgentKey, new Dictionary<string, string> { { "Version", version }, { "ISUpgrade", "" }, { "key", "agent-id-1" } });
            Directory.CreateDirectory(Path.Combine(InstallDir, "bin", "App", "Resources"));
            File.WriteAllText(Path.Combine(InstallDir, "bin", "SupportAssistAgent.exe"), "old agent");
            File.WriteAllText(Path.Combine(InstallDir, "bin", "App", "Resources", "strings.txt"), resourceText);
            Directory.CreateDirectory(Path.Combine(ClientData, "Agent", "db"));
            SetService("Running");
        }

        public void SetService(string status) => File.WriteAllText(Path.Combine(Services, "SupportAssistAgent"), status);

        /// <summary>
        /// Returns null once the status file has been removed, which is how the tests detect a
        /// deleted service. Trim drops a trailing newline.
        /// </summary>
        public string ServiceStatus => File.Exists(Path.Combine(Services, "SupportAssistAgent")) ? File.ReadAllText(Path.Combine(Services, "SupportAssistAgent")).Trim() : null;

        public string[] ServiceCalls => Lines(Path.Combine(Services, "calls.log"));

        public string[] MsiCalls => Lines(Path.Combine(Msi, "calls.log"));

        public string[] Lines(string file) => File.Exists(file) ? File.ReadAllLines(file) : new string[0];

        /// <summary>Mono keeps HKLM as folders (lower case) under root/registry/LocalMachine, values in values.xml.</summary>
        private string KeyDir(string key) => Path.Combine(new[] { Root, "registry", "LocalMachine" }.Concat(key.ToLowerInvariant().Split('\\')).ToArray());

        /// <summary>
        /// For example, AgentKey maps to
        /// root/registry/LocalMachine/software/torritix/supportassistagent.
        /// </summary>
        public bool KeyExists(string key) => Directory.Exists(KeyDir(key));

        public Dictionary<string, string> Registry(string key)
        {
            // A key folder without values.xml gives an empty dictionary. A value name written
            // twice would make ToDictionary throw.
            string file = Path.Combine(KeyDir(key), "values.xml");
            if (!File.Exists(file))
                return new Dictionary<string, string>();
            return XDocument.Load(file).Root.Elements("value").ToDictionary(v => (string)v.Attribute("name"), v => v.Value);
        }

        public void SetRegistry(string key, Dictionary<string, string> values)
        {
            // Replaces the whole values.xml file, and every value is stored with type "string".
            Directory.CreateDirectory(KeyDir(key));
            new XElement("values", values.Select(v => new XElement("value", new XAttribute("name", v.Key), new XAttribute("type", "string"), v.Value)))
                .Save(Path.Combine(KeyDir(key), "values.xml"));
        }

        public int Run(params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(App, "SupportAssistDeployment.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = Root
            };
            psi.EnvironmentVariables["ProgramFiles"] = Path.Combine(Root, "ProgramFiles");
            psi.EnvironmentVariables["ProgramData"] = Path.Combine(Root, "ProgramData");
            psi.EnvironmentVariables["TMPDIR"] = Tmp;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            psi.EnvironmentVariables["SERVICE_STUB_DIR"] = Services;
            psi.EnvironmentVariables["SCHTASKS_STUB_DIR"] = Tasks;
            psi.EnvironmentVariables["MSIEXEC_STUB_DIR"] = Msi;
            // Points the program at root/packages.txt. The switch tests write a package name
            // there.
            psi.EnvironmentVariables["WINRT_PACKAGES"] = Path.Combine(Root, "packages.txt");
            psi.EnvironmentVariables["PATH"] = AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(psi))
            {
                // Allows 150 seconds for the run. Disposing the process afterwards does not change
                // the returned exit code.
                Assert.True(process.WaitForExit(150000), "the deployment program did not end");
                return process.ExitCode;
            }
        }
    }
}
