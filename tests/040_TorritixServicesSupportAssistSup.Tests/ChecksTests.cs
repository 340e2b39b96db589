/*
 * Each test sets registry values or WMI data on the machine fixture, adds an agent reply for the
 * prerequisite check, then calls an installer check directly or through a child run. The
 * prerequisite run prints two lines: whether the checks passed, and the exit code chosen. Each
 * theory row therefore covers one outcome: success, or one of the failure codes.
 */
using System.Collections.Generic;
using Torritix.Services.SupportAssist.SupportAssistInstaller;
using Torritix.Services.SupportAssist.SupportAssistInstaller.Utility;
using Xunit;

namespace SupportAssistInstaller.Tests
{
    /// <summary>
    /// The checks the window makes before it installs: the OS, the framework (registry), the device and the
    /// products already there (WMI, registry, the agent's pipe), and the system facts they read.
    /// </summary>
    public class ChecksTests : System.IDisposable
    {
        private readonly Machine m = new Machine();

        public void Dispose() => m.Dispose();

        [Fact]
        public void OsCheckRefusesThisSystem()
        {
            Assert.False(new InstallSupportAssist().IsOSCompatibile());
            // A failed OS check also leaves its exit code in the static ExitCodeReturned.
            Assert.Equal(ApplicationConstant.ExitCode.ExitOSUnSupported, ApplicationConstant.ExitCodeReturned);
        }

        [Theory]
        [InlineData(528040, true)]
        [InlineData(533320, true)]
        [InlineData(461808, false)]
        [InlineData(null, false)]
        public void FrameworkCheckWantsRelease48(int? release, bool installed)
        {
            // A null row leaves the Release value unset, which the check treats as not installed.
            if (release != null)
            {
                m.SetRegistry(Machine.FrameworkKey, "Release", release.Value);
            }

            Assert.Equal(installed, new InstallSupportAssist().IsRequiredDotNetFrameworkInstalled());
        }

        [Theory]
        [InlineData("Torritix Inc.", null, "False", "True", "ExitSuccess")]
        [InlineData("Cyberel", null, "False", "True", "ExitSuccess")]
        [InlineData("Generic Corp.", null, "False", "False", "ExitPlatformUnSupported")]
        [InlineData("Torritix Inc.", @"SOFTWARE\Torritix\SupportAssistBusinessClient", "False", "False", "ExitCommercialClientInstalled")]
        [InlineData("Torritix Inc.", @"SOFTWARE\Torritix\SupportAssist ProManage", "False", "False", "ExitCommercialServerInstalled")]
        [InlineData("Torritix Inc.", null, "True", "False", "ExitMultipleInstanceMaster")]
        public void PrerequisitesWantATorritixDeviceWithoutOtherProductsOrARunningUI(string maker, string productKey, string uiRunning, string passed, string exitCode)
        {
            // Only the maker varies across rows; the OS version stays fixed.
            m.SetWmi(maker, "10.0.19045");
            // A product key gets a Version value, which makes that product look installed and
            // gives its own exit code.
            if (productKey != null)
            {
                m.SetRegistry(productKey, "Version", "1.0");
            }

            // The agent's reply is the uiRunning text; a reply of "True" leads to
            // ExitMultipleInstanceMaster.
            using (Machine.Agent agent = m.StartAgent(uiRunning))
            {
                Assert.Equal(new[] { passed, exitCode }, m.RunChild("prerequisites"));
            }
        }

        [Theory]
        [InlineData("10.0.17134", true)]
        [InlineData("10.0.16299", true)]
        [InlineData("10.0.15063", false)]
        [InlineData("6.3.9600", false)]
        public void SystemFactsComeFromWmi(string version, bool storeAppOS)
        {
            m.SetWmi("Torritix Inc.", version);

            // Builds 17134 and 16299 count as store-app OS; 15063 and a 6.3 version do not.
            Assert.Equal(storeAppOS, InstallerUtility.IsUWPOS());
            // The maker comes from the WMI data set above; the model value is expected from the
            // fixture's own WMI data.
            Assert.Equal(new Dictionary<string, object> { { "Manufacturer", "Torritix Inc." }, { "Model", "Inspiron 5000" } },
                InstallerUtility.GetSystemComponents(new[] { "Manufacturer", "Model" }));
        }
    }
}
