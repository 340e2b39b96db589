using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Uninstaller.CustomActions;
using Uninstaller.Util;
using Xunit;

namespace Uninstaller.Tests
{
    /// <summary>
    /// The uninstaller's pieces called in this process: the services of the stand-in, AppData and the Mono
    /// registry are pointed at a temp root for each test.
    /// </summary>
    public class UninstallerPartsTests : IDisposable
    {
        private const string ServiceName = "Torritix Hardware Support";
        private readonly string root = Path.Combine(Path.GetTempPath(), "046-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so Dispose can restore them, since environment variables are process-wide.
        /// </summary>
        private readonly string oldServices = Environment.GetEnvironmentVariable("SERVICE_STUB_DIR");
        private readonly string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private string Services => Path.Combine(root, "services");

        public UninstallerPartsTests()
        {
            Directory.CreateDirectory(Services);
            Environment.SetEnvironmentVariable("SERVICE_STUB_DIR", Services);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            // Read once, at the first registry access of this process.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SERVICE_STUB_DIR", oldServices);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            // Files left open must not fail the test.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void ParseReadsNamesAndValues()
        {
            var parser = new CommandLineParser();
            // Both "-" and "--" prefixes are taken; keep_programdata maps to KeepProgramData.
            parser.Parse(new[] { "C:\\MelvaTo\\Uninstaller.exe", "-silent", "-root=C:\\MelvaTo", "--keep_programdata", "-loglevel=Debug" });

            Assert.True(parser.HasArgument(CommandLineParser.Arg.Silent));
            Assert.True(parser.HasArgument(CommandLineParser.Arg.KeepProgramData));
            Assert.Equal("C:\\MelvaTo", parser[CommandLineParser.Arg.Root]);
            Assert.Equal("Debug", parser[CommandLineParser.Arg.LogLevel]);
            // An argument that is absent reads as null.
            Assert.Null(parser[CommandLineParser.Arg.Factory]);
            Assert.False(parser.HasArgument(CommandLineParser.Arg.KeepLog));
        }

        [Fact]
        public void ParseTakesAQuotedValueOrATrailingBlankOnce()
        {
            var parser = new CommandLineParser();
            // The quotes around a value are stripped, and one trailing blank after a name is
            // removed.
            parser.Parse(new[] { "-root=\"C:\\Program Files\\MelvaTo\"", "-silent " });

            Assert.Equal("C:\\Program Files\\MelvaTo", parser[CommandLineParser.Arg.Root]);
            Assert.True(parser.HasArgument(CommandLineParser.Arg.Silent));
        }

        [Fact]
        public void UninstallOutsideAMelvaToFolderDoesNothing()
        {
            string dir = Path.Combine(root, "Other", "app");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "keep.dll"), "dll");
            // A file named after the service, holding its state, marks the service as installed
            // and running.
            File.WriteAllText(Path.Combine(Services, ServiceName), "Running");

            // Outside a MelvaTo folder it returns false and touches neither the files nor the
            // service.
            Assert.False(RunUninstall.DoUninstall(dir));

            Assert.True(File.Exists(Path.Combine(dir, "keep.dll")));
            Assert.True(File.Exists(Path.Combine(Services, ServiceName)));
        }

        [Fact]
        public void ZenrilinActionUninstallsTheServiceAndPassesWhenItIsGone()
        {
            File.WriteAllText(Path.Combine(Services, ServiceName), "Running");

            Assert.True(ZenrilinUninstaller.UninstallZenrilin(null));
            Assert.False(File.Exists(Path.Combine(Services, ServiceName)));
            Assert.Contains("Uninstall " + ServiceName, File.ReadAllLines(Path.Combine(Services, "calls.log")));

            // With the service already gone, a second call still passes.
            Assert.True(ZenrilinUninstaller.UninstallZenrilin(null));
        }

        [Fact]
        public void RegistryCleanupRemovesTheCustomerIdAndTheEmptyKeys()
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = hklm.CreateSubKey(@"Software\PelviMex\PelviMex for Windows"))
            {
                key.SetValue("CustID", "1234");
            }
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\SystemCertificates\PelviMex, Inc.\Certificates").Dispose();
            Registry.LocalMachine.CreateSubKey(@"Software\Policies\Microsoft\SystemCertificates\PelviMex, Inc.\CRLs").Dispose();
            using (var kept = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\EnterpriseCertificates\PelviMex, Inc."))
            {
                kept.SetValue("Other", 1);
            }

            // Removes CustID, then the PelviMex trees left with no values.
            Assert.True(CustomRegistry.RegistryCleanup(null));

            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                Assert.Null(hklm.OpenSubKey(@"Software\PelviMex"));
            }
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\SystemCertificates\PelviMex, Inc."));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Policies\Microsoft\SystemCertificates\PelviMex, Inc."));
            // A tree that holds a value stays.
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\EnterpriseCertificates\PelviMex, Inc."));
            // The registry path is read once per process, so this key would outlive the test.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Microsoft\EnterpriseCertificates\PelviMex, Inc.");
        }

        [Fact]
        public void DeleteAllKeepsTheInstallerFolderWhateverItsCaseAndReportsSuccess()
        {
            // The folder is named MelvaTo; the lower-case "installer" folder checks that the match
            // ignores case.
            string install = Path.Combine(root, "MelvaTo");
            Directory.CreateDirectory(Path.Combine(install, "bin", "sub"));
            Directory.CreateDirectory(Path.Combine(install, "installer"));
            File.WriteAllText(Path.Combine(install, "bin", "sub", "data.txt"), "data");
            File.WriteAllText(Path.Combine(install, "installer", "setup.log"), "log");

            Assert.True(FileDeletor.DeleteAll(new UninstallerInfo(install)));

            Assert.False(Directory.Exists(Path.Combine(install, "bin")));
            Assert.True(File.Exists(Path.Combine(install, "installer", "setup.log")));
        }
    }
}
