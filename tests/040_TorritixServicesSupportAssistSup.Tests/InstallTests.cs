/*
 * Subscribes to the installer's static package and failure events in the constructor and removes
 * the handlers in Dispose, so each test reads only the downloads, progress, installs and failures
 * of its own run. Packages come from a local server whose request log shows which URL and request
 * form reached it. The eSupport test follows an install up to the signature check, and two
 * download theories cover a failed fetch and proxy routing. The msiexec test runs the install step
 * against a logging executable found first on PATH.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.SupportAssistInstaller;
using Torritix.Services.SupportAssist.SupportAssistInstaller.Utility;
using Xunit;

namespace SupportAssistInstaller.Tests
{
    /// <summary>
    /// The install the window's worker runs (InstallSupportAssist), with the package events the window
    /// follows. Packages come from a local server; the signature check stays in force, so an unsigned
    /// package stops there, and the msiexec step is run on its own behind it.
    /// </summary>
    public class InstallTests : IDisposable
    {
        /// <summary>
        /// The package's path on the server; the download URL's path plus the file name must match
        /// it for the server to return the file.
        /// </summary>
        private const string Msi = "/SupportAssist/SupportAssistx64.msi";

        private readonly Machine m = new Machine();
        private readonly PackageServer server = new PackageServer();
        /// <summary>
        /// Filled by OnDownload, with one entry per call: true when a download starts and false
        /// when it ends.
        /// </summary>
        private readonly List<bool> downloads = new List<bool>();
        private readonly List<bool> installs = new List<bool>();
        /// <summary>
        /// Starts at -1, so a final value of 100 shows that progress was reported through to the
        /// end.
        /// </summary>
        private int lastPercentage = -1;
        private int failures;

        public InstallTests()
        {
            // The events are static: handlers added here stay until Dispose removes them, and
            // without that removal a later test's run would also feed this instance's lists.
            SupportAssistInstallerPackage.OnDownload += OnDownload;
            SupportAssistInstallerPackage.OnProgress += OnProgress;
            SupportAssistInstallerPackage.OnInstall += OnInstall;
            InstallSupportAssist.OnFailure += OnFailure;
        }

        public void Dispose()
        {
            SupportAssistInstallerPackage.OnDownload -= OnDownload;
            SupportAssistInstallerPackage.OnProgress -= OnProgress;
            SupportAssistInstallerPackage.OnInstall -= OnInstall;
            InstallSupportAssist.OnFailure -= OnFailure;
            server.Dispose();
            m.Dispose();
        }

        private void OnDownload(bool started) => downloads.Add(started);

        private void OnProgress(int percentage, int length, string extension) => lastPercentage = percentage;

        private void OnInstall(bool success) => installs.Add(success);

        private void OnFailure() => failures++;

        [Fact]
        public void ESupportInstallAcceptsTheEulaDownloadsThePackageAndStopsAtItsSignature()
        {
            // 300000 bytes whose values wrap through 0 to 255 (the byte cast keeps i mod 256), so
            // a truncated or reordered download fails the byte comparison.
            byte[] package = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
            server.Files[Msi] = package;
            m.DownloadFrom("http://127.0.0.1:" + server.Port + "/SupportAssist/");
            // An existing agent version in the registry makes this run an upgrade, which IsUpgrade
            // confirms below.
            m.SetRegistry(Machine.AgentKey, "Version", "3.0.0.0");
            ApplicationConstant.ProcessArgs = ApplicationConstant.ProcessArgument.eSupport;

            new InstallSupportAssist().InstallProduct();

            RegistryValueKind kind;
            // EULA acceptance must be written as the string "TRUE", not as a numeric value.
            Assert.Equal("TRUE", m.GetRegistry(Machine.AgentKey, "IsEulaAccepted", out kind));
            Assert.Equal(RegistryValueKind.String, kind);
            Assert.True(ApplicationInfo.IsUpgrade);
            // Exactly one GET for the package reaches the server.
            Assert.Equal(new[] { "GET " + Msi + " HTTP/1.1" }, server.Requests);
            Assert.Equal(package, File.ReadAllBytes(Path.Combine(m.Downloads, "SupportAssistx64.msi")));
            // One download start and one end, then no install event: the unsigned package stops at
            // validation with ExitApplicationValidationFailed and one failure.
            Assert.Equal(new[] { true, false }, downloads);
            Assert.Equal(100, lastPercentage);
            Assert.Empty(installs);
            Assert.Equal(ApplicationConstant.ExitCode.ExitApplicationValidationFailed, ApplicationConstant.ExitCodeReturned);
            Assert.Equal(1, failures);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AFailedDownloadTellsWhetherAServerAnswered(bool serverUp)
        {
            // When the server is up it has no file at this path; otherwise the port is one nothing
            // listens on. Either way the download fails, and only the closed port is expected to
            // count as no network.
            m.DownloadFrom("http://127.0.0.1:" + (serverUp ? server.Port : PackageServer.ClosedPort()) + "/SupportAssist");

            new InstallSupportAssist().InstallProduct();

            Assert.Equal(ApplicationConstant.ExitCode.ExitApplicationDownloadFailed, ApplicationConstant.ExitCodeReturned);
            Assert.Equal(!serverUp, ApplicationConstant.IsNoNetworkAvailable);
            // No partial package may be left in the download folder.
            Assert.False(File.Exists(Path.Combine(m.Downloads, "SupportAssistx64.msi")));
            Assert.Equal(new[] { true, false }, downloads);
            Assert.Equal(1, failures);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RetryDownloadsThroughTheEnteredProxyElseTheAgentsOne(bool entered)
        {
            server.Files[Msi] = new byte[] { 1, 2, 3 };
            // A name only the proxy sees (requests for loopback addresses skip the proxy).
            string direct = "http://downloads.invalid/SupportAssist/";
            m.DownloadFrom(direct);
            if (entered)
            {
                // What RetryDownload sets from the proxy form.
                ApplicationInfo.Proxy = new WebProxy("http://127.0.0.1:" + server.Port, false);
            }
            else
            {
                // What GetExistingSettingsFromDB sets from the agent's reply.
                ApplicationInfo.ManualProxy = new Proxy { ProxyAddress = "127.0.0.1", ProxyPort = server.Port };
            }

            new InstallSupportAssist().InstallProduct();

            // A request sent through a proxy carries the full URL in its request line, so seeing
            // the direct URL here shows the proxy was used; the three bytes then fail validation.
            Assert.Equal(new[] { "GET " + direct + "SupportAssistx64.msi HTTP/1.1" }, server.Requests);
            Assert.Equal(ApplicationConstant.ExitCode.ExitApplicationValidationFailed, ApplicationConstant.ExitCodeReturned);
        }

        [Fact]
        public void PackagesAreInstalledThroughMsiexec()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string oldPath = Environment.GetEnvironmentVariable("PATH");
            string calls = Path.Combine(m.Root, "msi");
            // The test's bin directory goes first on PATH so that the msiexec found there runs.
            // MSIEXEC_STUB_DIR points to the folder whose calls.log is read below.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + oldPath);
            Environment.SetEnvironmentVariable("MSIEXEC_STUB_DIR", calls);
            try
            {
                string msi = Path.Combine(m.Root, "SupportAssistx64.msi");
                string msp = Path.Combine(m.Root, "SupportAssistx64.msp");
                File.WriteAllText(msi, "msi");
                File.WriteAllText(msp, "msp");
                var installer = new InstallSupportAssist();

                // .msi files are passed with /i and .msp files with /p, both followed by /qn
                // /norestart, as the log check below shows.
                Assert.True(installer.InstallPackage(msi));
                Assert.True(installer.InstallPackage(msp));
                Assert.Equal(ApplicationConstant.ExitCode.ExitSuccess, ApplicationConstant.ExitCodeReturned);
                // A missing file still reaches msiexec (the log has its /i line), yet the call
                // returns false and sets ExitApplicationSetupFailed.
                Assert.False(installer.InstallPackage(Path.Combine(m.Root, "missing.msi")));

                Assert.Equal(ApplicationConstant.ExitCode.ExitApplicationSetupFailed, ApplicationConstant.ExitCodeReturned);
                Assert.Equal(new[] { true, true, false }, installs);
                Assert.Equal(new[] { "/i " + msi + " /qn /norestart", "/p " + msp + " /qn /norestart", "/i " + Path.Combine(m.Root, "missing.msi") + " /qn /norestart" },
                    File.ReadAllLines(Path.Combine(calls, "calls.log")));
            }
            finally
            {
                // PATH and the stub variable are restored even when an assertion fails, so later
                // tests run with the original environment.
                Environment.SetEnvironmentVariable("PATH", oldPath);
                Environment.SetEnvironmentVariable("MSIEXEC_STUB_DIR", null);
            }
        }
    }
}
