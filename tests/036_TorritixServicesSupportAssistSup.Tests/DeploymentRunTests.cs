/*
 * Tests for the deployment program's actions, each run through a fresh DeploymentRoot. The classes
 * cover argument and prerequisite refusals, install, upgrade, uninstall and switch. Each test sets
 * up the payload, an installed agent, registry keys, the task file or a pipe listener, runs the
 * program, and checks its exit code. It then checks the service calls, msiexec calls, registry
 * keys and folders the run left. Several tests make one step fail and check that the earlier steps
 * were rolled back.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using Xunit;
using ExitCode = Torritix.Services.SupportAssist.SupportAssistDeployment.ApplicationConstant.ExitCode;

namespace SupportAssistDeployment.Tests
{
    /// <summary>
    /// Argument check and prerequisites: each refusal has its exit code and touches nothing.
    /// </summary>
    public class ArgumentAndPrerequisiteTests : IDisposable
    {
        /// <summary>
        /// A new root is created for each test, because xUnit makes a new class instance for each
        /// test.
        /// </summary>
        private readonly DeploymentRoot r = new DeploymentRoot();

        public void Dispose() => r.Dispose();

        /// <summary>
        /// The payload is present in every case, so the refusal can only come from the argument.
        /// </summary>
        [Theory]
        [InlineData("Action=REPAIR", ExitCode.InvalidActionArgValue)]
        [InlineData("Factory=2", ExitCode.InvalidFactoryArgValue)]
        [InlineData("Mode=1", ExitCode.InvalidCommandLineArguments)]
        public void InvalidArgumentsEndWithTheirCodeBeforeAnyStep(string argument, ExitCode expected)
        {
            r.MakePayload();

            Assert.Equal((int)expected, r.Run(argument));

            Assert.False(Directory.Exists(r.InstallDir));
            Assert.Empty(r.ServiceCalls);
        }

        /// <summary>
        /// The business client's key needs no values; its existence alone blocks the install. The
        /// lower-case "action=install" still reaches the prerequisite check.
        /// </summary>
        [Fact]
        public void CommercialClientPresentStopsTheInstall()
        {
            r.MakePayload();
            r.SetRegistry(@"SOFTWARE\Torritix\SupportAssistBusinessClient", new System.Collections.Generic.Dictionary<string, string>());

            Assert.Equal((int)ExitCode.CommercialInstalled, r.Run("action=install"));

            Assert.False(Directory.Exists(r.InstallDir));
            Assert.False(r.KeyExists(DeploymentRoot.AgentKey));
        }

        /// <summary>No action given and not in S mode (never under Linux): the switch, here a plain removal.</summary>
        [Fact]
        public void WithoutActionOutsideSModeTheAgentIsRemoved()
        {
            // An installed service, its folders and a pending task file are all set up, so the run
            // has something to remove.
            r.SetService("Running");
            Directory.CreateDirectory(Path.Combine(r.InstallDir, "bin"));
            Directory.CreateDirectory(Path.Combine(r.ClientData, "Agent"));
            File.WriteAllText(Path.Combine(r.Tasks, DeploymentRoot.TaskFile), "task");

            Assert.Equal(0, r.Run());

            // Only stop and delete are called. No msiexec call follows, unlike a real switch.
            Assert.Equal(new[] { "sc stop SupportAssistAgent", "sc delete SupportAssistAgent" }, r.ServiceCalls);
            Assert.False(Directory.Exists(r.InstallDir));
            Assert.False(Directory.Exists(r.ClientData));
            Assert.False(File.Exists(Path.Combine(r.Tasks, DeploymentRoot.TaskFile)));
            Assert.Empty(r.MsiCalls);
        }
    }

    public class InstallTests : IDisposable
    {
        private readonly DeploymentRoot r = new DeploymentRoot();

        public void Dispose() => r.Dispose();

        /// <summary>
        /// Starts from an empty machine with only the payload present.
        /// </summary>
        [Fact]
        public void InstallCreatesFoldersCopiesUnzipsRegistersAndStartsTheService()
        {
            r.MakePayload();

            Assert.Equal(0, r.Run("Action=INSTALL"));

            string bin = Path.Combine(r.InstallDir, "bin");
            Assert.Equal("agent", File.ReadAllText(Path.Combine(bin, "SupportAssistAgent.exe")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(bin, "App", "Resources", "strings.txt")));
            Assert.False(File.Exists(Path.Combine(bin, "App", "Resources.zip")));
            // The readme is expected at the install root, not in bin where the payload keeps it.
            Assert.True(File.Exists(Path.Combine(r.InstallDir, "Readme10S.txt")));
            Assert.True(Directory.Exists(Path.Combine(r.ClientData, "Agent", "logs", "ApplicationLogs")));
            Assert.True(Directory.Exists(Path.Combine(r.ClientData, "Agent", "db")));

            var values = r.Registry(DeploymentRoot.AgentKey);
            Assert.Equal("1.0.0.0", values["Version"]);
            Assert.Equal("Consumer10s", values["Type"]);
            Assert.Equal("True", values["FirstServiceStart"]);
            Assert.Equal("FALSE", values["FullPackageInstalled"]);

            // Only the second word of each recorded call is compared. For example, "sc create
            // SupportAssistAgent ..." becomes "create".
            Assert.Equal(new[] { "create", "description", "failure", "start" }, r.ServiceCalls.Select(c => c.Split(' ')[1]).ToArray());
            Assert.Contains("binpath= " + Path.Combine(bin, "SupportAssistAgent.exe"), r.ServiceCalls[0]);
            Assert.Equal("Running", r.ServiceStatus);
            Assert.StartsWith("/User /FileLoc=", r.Lines(Path.Combine(r.Root, "pcdr.log")).Single());
        }

        /// <summary>
        /// The Pcdr script exits with 1, so the failure comes after the service has been created
        /// and started.
        /// </summary>
        [Fact]
        public void FailedPcdrInstallRollsTheInstallBack()
        {
            r.MakePayload(pcdrExitCode: 1);

            // No step sets a code for the Pcdr failure, so the run ends with None.
            Assert.Equal((int)ExitCode.None, r.Run("Action=INSTALL"));

            // A rollback stops and deletes the service it created, and removes the key and both
            // folders.
            Assert.Contains(r.ServiceCalls, c => c.StartsWith("sc stop"));
            Assert.Contains(r.ServiceCalls, c => c.StartsWith("sc delete"));
            Assert.Null(r.ServiceStatus);
            Assert.False(r.KeyExists(DeploymentRoot.AgentKey));
            Assert.False(Directory.Exists(r.InstallDir));
            Assert.False(Directory.Exists(r.ClientData));
        }
    }

    public class UpgradeTests : IDisposable
    {
        private readonly DeploymentRoot r = new DeploymentRoot();

        public void Dispose() => r.Dispose();

        /// <summary>
        /// The copy of the old install that an upgrade keeps in the temp folder. Both a finished
        /// upgrade and a rollback must remove it.
        /// </summary>
        private string BackupDir => Path.Combine(r.Tmp, "SupportAssistAgent", "SupportAssistBin");

        [Fact]
        public void OlderAgentIsUpgradedInPlace()
        {
            r.MakeInstalled("0.9.0.0");
            r.MakePayload();

            Assert.Equal(0, r.Run("Action=INSTALL"));

            string bin = Path.Combine(r.InstallDir, "bin");
            Assert.Equal("agent", File.ReadAllText(Path.Combine(bin, "SupportAssistAgent.exe")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(bin, "App", "Resources", "strings.txt")));
            var values = r.Registry(DeploymentRoot.AgentKey);
            Assert.Equal("1.0.0.0", values["Version"]);
            Assert.Equal("True", values["ISUpgrade"]);
            // An upgrade only stops and restarts the existing service; it does not delete and
            // recreate it.
            Assert.Equal(new[] { "sc stop SupportAssistAgent", "sc start SupportAssistAgent" }, r.ServiceCalls);
            Assert.Equal("Running", r.ServiceStatus);
            Assert.False(Directory.Exists(BackupDir));
        }

        [Fact]
        public void NewerAgentIsLeftAlone()
        {
            r.MakeInstalled("2.0.0.0");
            r.MakePayload();

            Assert.Equal((int)ExitCode.HigherVersionAlreadyInstalled, r.Run("Action=INSTALL"));

            Assert.Equal("2.0.0.0", r.Registry(DeploymentRoot.AgentKey)["Version"]);
            Assert.Equal("old agent", File.ReadAllText(Path.Combine(r.InstallDir, "bin", "SupportAssistAgent.exe")));
            Assert.Empty(r.ServiceCalls);
        }

        [Fact]
        public void FailedCopyRollsTheUpgradeBack()
        {
            // MakePayload is not called, so the copy finds no payload and fails.
            r.MakeInstalled("0.9.0.0");

            Assert.Equal((int)ExitCode.DirectoryCopyFailed, r.Run("Action=INSTALL"));

            var values = r.Registry(DeploymentRoot.AgentKey);
            Assert.Equal("0.9.0.0", values["Version"]);
            // Restoring ISUpgrade to an empty string shows the rollback put back the old registry
            // values, not only the version.
            Assert.Equal("", values["ISUpgrade"]);
            Assert.Equal("old agent", File.ReadAllText(Path.Combine(r.InstallDir, "bin", "SupportAssistAgent.exe")));
            Assert.Equal(new[] { "sc stop SupportAssistAgent", "sc start SupportAssistAgent" }, r.ServiceCalls);
            Assert.Equal("Running", r.ServiceStatus);
            Assert.False(Directory.Exists(BackupDir));
        }

        [Fact]
        public void FailedResourcesUnzipRollsTheUpgradeBack()
        {
            r.MakeInstalled("0.9.0.0");
            r.MakePayload();
            // Replaces the archive with plain text, so every other payload file copies fine and
            // only the unzip step fails.
            File.WriteAllText(Path.Combine(r.Payload, "bin", "App", "Resources.zip"), "not a zip");

            Assert.Equal((int)ExitCode.DirectoryCopyFailed, r.Run("Action=INSTALL"));

            Assert.Equal("0.9.0.0", r.Registry(DeploymentRoot.AgentKey)["Version"]);
            Assert.Equal("old agent", File.ReadAllText(Path.Combine(r.InstallDir, "bin", "SupportAssistAgent.exe")));
            Assert.Equal("Running", r.ServiceStatus);
        }
    }

    public class UninstallTests : IDisposable
    {
        private readonly DeploymentRoot r = new DeploymentRoot();

        public void Dispose() => r.Dispose();

        [Fact]
        public void UninstallDeregistersAndRemovesServiceFilesAndKey()
        {
            // The payload is set up so the Pcdr uninstall call has a script to run.
            r.MakeInstalled("1.0.0.0");
            r.MakePayload();
            // Unsigned, so the signature check keeps it from being run.
            r.Script(Path.Combine(r.InstallDir, "bin", "SupportAssist.exe"), "supportassist.log");

            // The agent's pipe: under Mono a Unix socket named after the pipe in the program's temp folder.
            string request = null;
            // The absolute path names the socket in the program's temp folder, where the program
            // connects.
            var server = new NamedPipeServerStream(Path.Combine(r.Tmp, "CoreFxPipe_SupportAssistAgentPipe"), PipeDirection.InOut);
            // Reads one request line and replies "{}". IsBackground keeps the test process from
            // hanging if the program never connects.
            var agent = new Thread(() =>
            {
                server.WaitForConnection();
                request = new StreamReader(server).ReadLine();
                var writer = new StreamWriter(server);
                writer.WriteLine("{}");
                writer.Flush();
            }) { IsBackground = true };
            agent.Start();

            Assert.Equal(0, r.Run("Action=UNINSTALL"));

            // Waits up to 10 seconds for the listener to finish.
            Assert.True(agent.Join(10000), "the program did not reach the agent's pipe");
            Assert.Contains("\"RequestType\":\"DeRegisterWithPhomeServer\"", request);
            // No supportassist.log means the script placed in bin was never run.
            Assert.False(File.Exists(Path.Combine(r.Root, "supportassist.log")));
            Assert.Equal(new[] { "sc stop SupportAssistAgent", "sc delete SupportAssistAgent" }, r.ServiceCalls);
            Assert.Null(r.ServiceStatus);
            Assert.StartsWith("/Uninstall /FileLoc=", r.Lines(Path.Combine(r.Root, "pcdr.log")).Single());
            Assert.False(Directory.Exists(r.InstallDir));
            Assert.False(Directory.Exists(r.ClientData));
            Assert.False(r.KeyExists(DeploymentRoot.AgentKey));
            server.Dispose();
        }
    }

    /// <summary>
    /// Covers the switch from the agent to the full application through msiexec.
    /// </summary>
    public class SwitchTests : IDisposable
    {
        private readonly DeploymentRoot r = new DeploymentRoot();

        public void Dispose() => r.Dispose();

        /// <summary>
        /// Sets up everything the switch looks for: an installed agent, the package listed in
        /// packages.txt, the pending task file, and an Installer folder beside the program.
        /// </summary>
        private void MakeSwitchable()
        {
            r.MakeInstalled("1.0.0.0");
            File.WriteAllText(Path.Combine(r.Root, "packages.txt"), "TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2\n");
            File.WriteAllText(Path.Combine(r.Tasks, DeploymentRoot.TaskFile), "task");
            Directory.CreateDirectory(Path.Combine(r.App, "Installer"));
        }

        /// <summary>
        /// Both installer files are present, so the switch can reach msiexec.
        /// </summary>
        [Fact]
        public void SwitchRemovesTheAgentAndRunsTheMsiThenTheMsp()
        {
            MakeSwitchable();
            File.WriteAllText(Path.Combine(r.App, "Installer", "SupportAssistx64.msi"), "msi");
            File.WriteAllText(Path.Combine(r.App, "Installer", "SupportAssistx64.msp"), "msp");

            Assert.Equal(0, r.Run("Action=Switch"));

            // The VARIANT value follows the OS bitness, even though the installer files are named
            // x64.
            string variant = "VARIANT=" + (Environment.Is64BitOperatingSystem ? "x64" : "x86");
            Assert.Equal(2, r.MsiCalls.Length);
            Assert.Contains("/i " + Path.Combine(r.App, "Installer", "SupportAssistx64.msi"), r.MsiCalls[0]);
            // The MSI runs first with SWITCH=1. The patch follows without SWITCH.
            Assert.EndsWith(variant + " SWITCH=1", r.MsiCalls[0]);
            Assert.Contains("/p " + Path.Combine(r.App, "Installer", "SupportAssistx64.msp"), r.MsiCalls[1]);
            Assert.EndsWith(variant, r.MsiCalls[1]);
            Assert.False(File.Exists(Path.Combine(r.Tasks, DeploymentRoot.TaskFile)));
            Assert.Null(r.ServiceStatus);
            Assert.False(Directory.Exists(r.InstallDir));
            Assert.False(r.KeyExists(DeploymentRoot.AgentKey));
            Assert.False(r.KeyExists(@"Software\TorritixSA"));
        }

        /// <summary>
        /// The Installer folder is empty, so the MSI step fails.
        /// </summary>
        [Fact]
        public void MissingMsiKeepsTheBackedUpKey()
        {
            MakeSwitchable();

            Assert.Equal((int)ExitCode.MsiFileNotAvaialable, r.Run("Action=SWITCH"));

            // The agent key is already gone by the time the MSI is looked for, but its values
            // survive under tempbackup. The task file also stays, so the switch can be tried
            // again.
            Assert.Equal("agent-id-1", r.Registry(@"Software\TorritixSA\tempbackup")["key"]);
            Assert.False(r.KeyExists(DeploymentRoot.AgentKey));
            Assert.Empty(r.MsiCalls);
            Assert.True(File.Exists(Path.Combine(r.Tasks, DeploymentRoot.TaskFile)));
        }
    }
}
