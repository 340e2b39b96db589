/*
 * Checks the client's maintenance switches against the machine that the shared "Client" collection
 * provides. Each test seeds the installer registry key or the data folders, runs one switch, and
 * then checks what that switch recorded or removed. The uninstall and prepare-update tests run the
 * client as a child process, and the other tests call the task methods directly. The tests share
 * one machine, so any test that deletes the stored configuration writes it back in a finally
 * block. Later tests then still find the configuration.
 */
using System;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using Microsoft.Win32;
using TouchpointAnalyticsClientCore.Code.TouchpointAnalyticsClient.Core;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Core.Tests
{
    /// <summary>
    /// --uninstall and --prepare-update skip the integrity gate and run from the start; the other
    /// switches are read after it, so their tasks are run from just behind it.
    /// </summary>
    [Collection("Client")]
    public class MaintenanceSwitchTests
    {
        /// <summary>
        /// Path of the installer key, relative to the LocalMachine hive. Install and FinalizeUpdate
        /// write Version and Deployers under it, and SetAccountName writes AccountName.
        /// </summary>
        private const string InstallerKey = @"SOFTWARE\MellaDor\IXVEVO Touchpoint Analytics Client";
        private readonly ClientMachine _machine;

        public MaintenanceSwitchTests(ClientMachine machine)
        {
            _machine = machine;
        }

        private static string Client => Path.Combine(ClientMachine.InstallFolder, "TouchpointAnalyticsClient.exe");

        /// <summary>
        /// Opens the 64-bit view of LocalMachine and uses CreateSubKey, which opens the key or
        /// creates it if it is absent, so seeding works on a fresh machine. The caller must dispose
        /// the returned key.
        /// </summary>
        private static RegistryKey Installer() =>
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(InstallerKey);

        /// <summary>
        /// The "as string" cast yields null when the value is missing or is not a string, so a test
        /// that expects text fails on a clear mismatch instead of throwing.
        /// </summary>
        private static string Read(string name)
        {
            using (RegistryKey key = Installer())
                return key.GetValue(name) as string;
        }

        [Fact]
        public void UninstallRemovesWhatTheInstallationRecorded()
        {
            // Records a Version so that uninstall finds an installation to remove.
            using (RegistryKey key = Installer())
                key.SetValue("Version", "1.0.0.0");
            string schedule = Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Scheduler", "NextSchedule.json");
            Directory.CreateDirectory(Path.GetDirectoryName(schedule));
            File.WriteAllText(schedule, "{}");
            // The folder on the machine's root that backs the installer key, with each name
            // lowercased as the path shows. Asserting that it exists first means its absence
            // afterwards proves the uninstall removed it.
            string registryFolder = Path.Combine(_machine.Root, "registry", "LocalMachine", "software", "mellador", "ixvevo touchpoint analytics client");
            Assert.True(Directory.Exists(registryFolder));
            try
            {
                ClientMachine.Run run = ClientMachine.Mono(Client, "--uninstall");

                Assert.Equal(0, run.ExitCode);
                Assert.False(Directory.Exists(registryFolder));
                Assert.False(File.Exists(schedule));
                Assert.False(File.Exists(ClientMachine.StoredConfiguration));
            }
            finally
            {
                // Writes the configuration back even when an assertion fails, because the other
                // tests in the collection expect it to exist.
                _machine.StoreConfiguration(true);
            }
        }

        [Fact]
        public void PrepareUpdateDropsTheStoredConfiguration()
        {
            // Precondition check: without it, the later absence of the file would prove nothing.
            Assert.True(File.Exists(ClientMachine.StoredConfiguration));
            try
            {
                ClientMachine.Run run = ClientMachine.Mono(Client, "--prepare-update");

                Assert.Equal(0, run.ExitCode);
                Assert.False(File.Exists(ClientMachine.StoredConfiguration));
            }
            finally
            {
                _machine.StoreConfiguration(true);
            }
        }

        [Fact]
        public void InstallRecordsTheProgramsVersionAndAddsTheSubpackage()
        {
            // An entry is seeded already, so the expected "Other,TPM" shows that Install appends
            // the subpackage after a comma rather than replacing the list.
            using (RegistryKey key = Installer())
                key.SetValue("Deployers", "Other");

            // The client path comes first and the subpackage name second. Only "TPM" reaches
            // Deployers; the account switch that follows leaves no trace there.
            CommandLineStandaloneTasks.Install(new[] { Client, "TPM", "--set-account", "Acme" });

            Assert.Equal(typeof(Program).Assembly.GetName().Version.ToString(), Read("Version"));
            Assert.Equal("Other,TPM", Read("Deployers"));
        }

        [Fact]
        public void FinalizeUpdateRecordsTheUpdatedVersionOnceForEachSubpackage()
        {
            using (RegistryKey key = Installer())
            {
                key.SetValue("Version", "0.9");
                key.SetValue("Deployers", "TPM");
            }

            // The name is lowercase, yet Deployers stays "TPM". This shows the match ignores case
            // and no duplicate entry is added, while Version still moves up from 0.9.
            CommandLineStandaloneTasks.FinalizeUpdate(new[] { "tpm" });

            Assert.Equal(typeof(Program).Assembly.GetName().Version.ToString(), Read("Version"));
            Assert.Equal("TPM", Read("Deployers"));
        }

        [Fact]
        public void SetAccountKeepsTheAccountName()
        {
            CommandLineStandaloneTasks.SetAccountName("Contoso Ltd");

            Assert.Equal("Contoso Ltd", Read("AccountName"));
        }

        [Fact]
        public void FarewellRemovesTheCollectedDataAndKeepsTheConfiguration()
        {
            string data = Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, "Battery", "1.json");
            string history = Path.Combine(TouchpointAnalyticsClientConstants.HistoryFolder, "Unit.json");
            // Places one file in each of the three folders that the farewell task must remove.
            foreach (string file in new[] { data, history, Path.Combine(Program.ProviderStateFolder, "Battery.json") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "[]");
            }

            // Runs in-process. The assertions expect whole folders to be deleted, not just the
            // files in them, while the stored configuration stays in place.
            FarewellTask.Begin();

            Assert.False(Directory.Exists(TouchpointAnalyticsClientConstants.ProviderDataFolderPath));
            Assert.False(Directory.Exists(TouchpointAnalyticsClientConstants.HistoryFolder));
            Assert.False(Directory.Exists(Program.ProviderStateFolder));
            Assert.True(File.Exists(ClientMachine.StoredConfiguration));
        }
    }
}
