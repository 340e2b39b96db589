using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IXVEVO.TouchpointAnalyticsClient.API;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery;
using IXVEVO.TouchpointAnalyticsClient.Providers.Battery;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Core.Tests
{
    /// <summary>
    /// Tests in the Client collection share one ClientMachine.
    /// </summary>
    [Collection("Client")]
    public class ClientTests
    {
        private readonly ClientMachine _machine;

        public ClientTests(ClientMachine machine)
        {
            _machine = machine;
        }

        private static string Client => Path.Combine(ClientMachine.InstallFolder, "TouchpointAnalyticsClient.exe");

        private static string ProvidersFolder => Path.Combine(ClientMachine.InstallFolder, "Providers");

        private static void InstallBatteryProvider()
        {
            Directory.CreateDirectory(ProvidersFolder);
            // The provider's dependencies are copied beside it. Overwriting lets every test
            // reinstall.
            foreach (string file in new[] { "TouchpointAnalyticsClientBatteryProvider.dll", "CaslSDK.dll", "OxyPlot.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(ProvidersFolder, file), true);
        }

        private void LoadConfiguration(bool batteryAvailable)
        {
            // The configuration is stored and then reloaded so the in-process downloader holds the
            // new value.
            _machine.StoreConfiguration(batteryAvailable);
            TaConfigDownloader.Instance.ProcessLocalConfig();
        }

        [Fact]
        public void RunBehindTheGateCollectsWhatTheAllowedProvidersFind()
        {
            InstallBatteryProvider();
            LoadConfiguration(batteryAvailable: true);

            new Program(new string[0], true, true, true).Run();

            var batteries = new DataSource<BatteryProvider, BatteryDataClass>(false, null).ToList();
            BatteryDataClass battery = Assert.Single(batteries);
            Assert.Equal("detected", battery.Detected);
            Assert.Equal(1, battery.Instance);
            Assert.True(File.Exists(Path.Combine(Program.ProviderStateFolder, "Battery.json")));
        }

        [Fact]
        public void AProviderTheConfigurationDoesNotMakeAvailableDoesNotCollect()
        {
            InstallBatteryProvider();
            string folder = Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, "Battery");
            // The files are counted first so data left by earlier tests doesn't matter.
            int before = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
            LoadConfiguration(batteryAvailable: false);
            try
            {
                new Program(new string[0], true, true, true).Run();

                Assert.Equal(before, Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0);
            }
            finally
            {
                // This restores the setting so later tests on the shared machine see the battery
                // available.
                LoadConfiguration(batteryAvailable: true);
            }
        }

        [Fact]
        public void TheIntegrityGateRefusesLibrariesWhoseCatalogHashDiffers()
        {
            // A real library under the name of the first one checked: its hash is computed and differs.
            File.Copy(Path.Combine(ClientMachine.InstallFolder, "log4net.dll"), Path.Combine(ClientMachine.InstallFolder, "Aws4RequestSigner.dll"), true);
            string data = TouchpointAnalyticsClientConstants.CommonDataFolderPath;
            // The traces are counted before the run: exactly one new trace must appear.
            int traces = ClientMachine.FatalTraces(data).Length;

            ClientMachine.Run run = ClientMachine.Mono(Client, "");

            Assert.Equal((int)TouchpointAnalyticsClientApplication.ExitCode.INVALID_ASSEMBLY, run.ExitCode);
            Assert.Contains(ClientMachine.FatalTraces(data), t => t.Contains("Invalid or tampered assembly: ") && t.Contains("Aws4RequestSigner.dll"));
            Assert.Equal(traces + 1, ClientMachine.FatalTraces(data).Length);
            string log = File.ReadAllText(Path.Combine(data, "Logs", "TouchpointAnalyticsClient.log"));
            // 8 fixed digits + 56 = 64 hex digits, the same length as the actual hash.
            Assert.Matches(new Regex("Aws4RequestSigner.dll :: Expected-HASH : '95E318BF[0-9A-F]{56}', Actual-HASH : '[0-9A-F]{64}'"), log);
            // The client refuses before any run starts.
            Assert.DoesNotContain("Client run", log);
        }

        [Fact]
        public void AnUnhandledExceptionLeavesAFatalTraceAndEndsTheClient()
        {
            // A broken key makes the start's first step throw.
            string data = Path.Combine(_machine.Root, "broken-data");
            string key = Path.Combine(data, "IXVEVO", "IXVEVO Touchpoint Analytics Client", "Security", "enigma.key");
            Directory.CreateDirectory(Path.GetDirectoryName(key));
            // A 7-byte key, on which the start throws a CryptographicException.
            File.WriteAllText(key, Convert.ToBase64String(new byte[7]));

            ClientMachine.Run run = ClientMachine.Mono(Client, "", null, ("ProgramData", data));

            Assert.Equal((int)TouchpointAnalyticsClientApplication.ExitCode.UNHANDLED_EXCEPTION, run.ExitCode);
            string trace = Assert.Single(ClientMachine.FatalTraces(data));
            Assert.StartsWith("Unhandled Exception. Application will terminate immediately.", trace);
            Assert.Contains("Type: System.Security.Cryptography.CryptographicException", trace);
            Assert.Contains("Name: TouchpointAnalyticsClientCommons", trace);
        }

        [Fact]
        public void AResourceThisBuildLacksEndsTheClientBeforeItsSwitchRuns()
        {
            // Without pin lists on disk the embedded copies are asked for; this build has none.
            string pinsets = TouchpointAnalyticsClientConstants.PINSET_FOLDER;
            // The folder is moved aside here and moved back in finally.
            Directory.Move(pinsets, pinsets + ".aside");
            string data = TouchpointAnalyticsClientConstants.CommonDataFolderPath;
            int traces = ClientMachine.FatalTraces(data).Length;
            try
            {
                ClientMachine.Run run = ClientMachine.Mono(Client, "--prepare-update");

                Assert.Equal((int)TouchpointAnalyticsClientApplication.ExitCode.UNRESOLVED_RESOURCE, run.ExitCode);
                Assert.Contains(ClientMachine.FatalTraces(data), t => t.StartsWith("Unable to link to a resource.") && t.Contains("pinset"));
                Assert.Equal(traces + 1, ClientMachine.FatalTraces(data).Length);
                // The stored configuration is still in place after the client ends.
                Assert.True(File.Exists(ClientMachine.StoredConfiguration));
            }
            finally
            {
                // The client may have recreated the folder. It has to be removed first, because
                // the move back needs the target to be absent.
                if (Directory.Exists(pinsets))
                    Directory.Delete(pinsets, true);
                Directory.Move(pinsets + ".aside", pinsets);
            }
        }
    }
}
