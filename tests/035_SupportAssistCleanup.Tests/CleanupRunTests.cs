/*
 * Tests that run the cleanup program under Mono, each in a fresh root folder. The tests set the
 * program's Windows folder, temp folder, PATH and the two recording folders through environment
 * variables before starting it. Afterwards they read the task file, calls.log, the service status
 * file and the program's log to judge what the run did. Most tests wait for the program to exit
 * with code 0 and then check the result. The retry test starts the program, watches the log for a
 * failed delete, and creates the binaries before the program tries again.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SupportAssistCleanup.Tests
{
    /// <summary>
    /// Each test starts the cleanup program under Mono against its own temp root: %windir% and the temp
    /// folder under the root, schtasks.exe and the service control manager through the stand-ins.
    /// </summary>
    public class CleanupRunTests : IDisposable
    {
        /// <summary>
        /// Name of the status file under Services, and the name after Stop and Uninstall in
        /// calls.log.
        /// </summary>
        private const string Service = "TorritixSupportAssistGatewaySvc";
        private const string TaskFile = "Torritix SupportAssistAgent Switch Installer.task";
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test gets its own root: "035-"
        /// followed by 32 hex digits.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "035-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Lies under root/Windows, which Start passes as windir, so this is where the program
        /// finds the binaries it copies and deletes.
        /// </summary>
        private string Binaries => Path.Combine(root, "Windows", "Torritix", "SupportAssist");
        /// <summary>
        /// Start passes root/tmp as TMPDIR, which Mono uses as the temp path, so the program's copy
        /// folder lands here.
        /// </summary>
        private string CopyDir => Path.Combine(root, "tmp", "SupportAssistAgent");
        private string Services => Path.Combine(root, "services");
        private string Tasks => Path.Combine(root, "tasks");
        /// <summary>
        /// The program writes its log inside the copy folder, so clearing that folder must not
        /// remove it.
        /// </summary>
        private string LogFile => Path.Combine(CopyDir, "SupportAssistCleanUp.log");

        /// <summary>
        /// The temp folder must exist before the run because TMPDIR points at it. Services must
        /// exist so SetService can write its status file.
        /// </summary>
        public CleanupRunTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "tmp"));
            Directory.CreateDirectory(Services);
        }

        public void Dispose()
        {
            // Only IOException is ignored, so files still in use do not fail a test that already
            // passed. Any other exception still propagates.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>
        /// The file contents "installer" and "msi" are what the tests compare against the copies in
        /// CopyDir.
        /// </summary>
        private void MakeBinaries()
        {
            Directory.CreateDirectory(Path.Combine(Binaries, "Payload"));
            File.WriteAllText(Path.Combine(Binaries, "SupportAssistDeployment.exe"), "installer");
            File.WriteAllText(Path.Combine(Binaries, "Payload", "agent.msi"), "msi");
        }

        /// <summary>
        /// Writes the service status file. After an uninstall the tests expect this file to be
        /// gone.
        /// </summary>
        private void SetService(string status) => File.WriteAllText(Path.Combine(Services, Service), status);

        /// <summary>
        /// Returns an empty array until the program has created its log, so the polling loop can
        /// call it from the very start of a run.
        /// </summary>
        private string[] Log() => File.Exists(LogFile) ? File.ReadAllLines(LogFile) : new string[0];

        /// <summary>
        /// Returns without waiting, so a test can act while the program is still running. Finish
        /// does the waiting.
        /// </summary>
        private Process Start(params string[] args)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Only the program path is quoted. The arguments are joined with spaces, so no
            // argument may contain a space.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "035_SupportAssistCleanup.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = root
            };
            psi.EnvironmentVariables["windir"] = Path.Combine(root, "Windows");
            psi.EnvironmentVariables["TMPDIR"] = Path.Combine(root, "tmp");
            // MONO_IOMAP=all tells Mono to accept Windows-style backslashes and case-insensitive
            // file names.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["SCHTASKS_STUB_DIR"] = Tasks;
            psi.EnvironmentVariables["SERVICE_STUB_DIR"] = Services;
            // The test output folder goes first on PATH, so its schtasks and service-control
            // programs are found before any system copy.
            psi.EnvironmentVariables["PATH"] = bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            return Process.Start(psi);
        }

        private static void Finish(Process process)
        {
            // 90 seconds is long enough to cover the retry wait in
            // DeleteRetriesAfterFailureAndLogLinesCarryTheirOwnTime.
            Assert.True(process.WaitForExit(90000), "the cleanup program did not end");
            Assert.Equal(0, process.ExitCode);
        }

        /// <summary>
        /// Passing the service name with no task present takes the full path: create the task, copy
        /// the installer, stop and uninstall the service, delete the binaries.
        /// </summary>
        [Fact]
        public void RunWithoutTaskSchedulesReinstallCopiesInstallerAndRemovesServiceAndBinaries()
        {
            MakeBinaries();
            SetService("Running");

            Finish(Start("SupportAssistGatewayService"));

            // The task must start the installer from its copy in the temp folder, because the
            // original under the Windows folder is deleted later in the run.
            string task = File.ReadAllText(Path.Combine(Tasks, TaskFile));
            Assert.Contains(Path.Combine(CopyDir, "SupportAssistDeployment.exe"), task);
            Assert.Equal("installer", File.ReadAllText(Path.Combine(CopyDir, "SupportAssistDeployment.exe")));
            Assert.Equal("msi", File.ReadAllText(Path.Combine(CopyDir, "Payload", "agent.msi")));
            // The order matters: the service is stopped before it is uninstalled.
            Assert.Equal(new[] { "Stop " + Service, "Uninstall " + Service }, File.ReadAllLines(Path.Combine(Services, "calls.log")));
            Assert.False(File.Exists(Path.Combine(Services, Service)));
            Assert.False(Directory.Exists(Binaries));
            string[] log = Log();
            Assert.Contains(log, l => l.EndsWith("Info: Deleted binaries"));
            Assert.Contains(log, l => l.EndsWith("Info: Removing driver..."));
            // The mutex is released as the very last step, after the deletion has been logged.
            Assert.EndsWith("Info: Mutex Release", log.Last());
        }

        /// <summary>
        /// Files placed in the copy folder beforehand, including one in a subfolder, must not
        /// survive next to the copied installer.
        /// </summary>
        [Fact]
        public void FilesLeftInTheCopyFolderAreRemovedBeforeTheInstallerIsCopied()
        {
            MakeBinaries();
            SetService("Running");
            Directory.CreateDirectory(Path.Combine(CopyDir, "Payload"));
            File.WriteAllText(Path.Combine(CopyDir, "version.dll"), "planted");
            File.WriteAllText(Path.Combine(CopyDir, "Payload", "extra.msi"), "planted");

            Finish(Start("SupportAssistGatewayService"));

            Assert.True(File.Exists(Path.Combine(Tasks, TaskFile)));
            Assert.Equal("installer", File.ReadAllText(Path.Combine(CopyDir, "SupportAssistDeployment.exe")));
            Assert.False(File.Exists(Path.Combine(CopyDir, "version.dll")));
            Assert.False(File.Exists(Path.Combine(CopyDir, "Payload", "extra.msi")));
            // The run's own log, kept in the same folder, stays whole.
            Assert.Contains(Log(), l => l.EndsWith("Info: Mutex Lock"));
        }

        /// <summary>
        /// The first run, with no argument and the service stopped, only has to leave the task file
        /// behind for the second run to find.
        /// </summary>
        [Fact]
        public void RunWithTaskPresentLeavesServiceAndBinariesAlone()
        {
            MakeBinaries();
            SetService("Stopped");
            Finish(Start());
            Assert.True(File.Exists(Path.Combine(Tasks, TaskFile)));

            // The task from the first run is still pending: a second run must change nothing.
            MakeBinaries();
            SetService("Running");
            // Removing calls.log means that if it is still absent after the run, the second run
            // made no service call at all.
            File.Delete(Path.Combine(Services, "calls.log"));
            Finish(Start("SupportAssistGatewayService"));

            Assert.True(File.Exists(Path.Combine(Binaries, "Payload", "agent.msi")));
            Assert.Equal("Running", File.ReadAllText(Path.Combine(Services, Service)));
            Assert.False(File.Exists(Path.Combine(Services, "calls.log")));
            string[] log = Log();
            // The task check is the second-to-last log line and the mutex release is the last, so
            // the run stopped right after the check.
            Assert.EndsWith("Info: Switch install task exists : True", log[log.Length - 2]);
            Assert.EndsWith("Info: Mutex Release", log.Last());
            Assert.DoesNotContain(log, l => l.Contains("Cleanup exe is called from"));
        }

        /// <summary>
        /// The program is started with neither binaries nor a service file, so its first attempts
        /// fail. The binaries are created only once the failure shows up in the log.
        /// </summary>
        [Fact]
        public void DeleteRetriesAfterFailureAndLogLinesCarryTheirOwnTime()
        {
            // No binaries and no service: the copy, the service removal and the first delete fail.
            Process process = Start();
            // Polls every 100 ms for at most 30 seconds until the failed delete appears in the
            // log.
            DateTime until = DateTime.Now.AddSeconds(30);
            while (!Log().Any(l => l.Contains("Error: Error occurred while deleting binaries")))
            {
                Assert.True(DateTime.Now < until, "no failed delete was logged");
                Thread.Sleep(100);
            }
            // Must happen during the program's wait so that its second delete attempt succeeds.
            MakeBinaries();
            Finish(process);

            Assert.False(Directory.Exists(Binaries));
            // There is no service file, so the uninstall fails and nothing is ever written to
            // calls.log.
            Assert.False(File.Exists(Path.Combine(Services, "calls.log")));
            string[] log = Log();
            Assert.Contains(log, l => l.Contains("Error: An error occurred while copying directory"));
            Assert.Contains(log, l => l.Contains("Error: Error occurred while uninstalling service"));
            // Exactly one failed delete means the second attempt succeeded.
            Assert.Single(log, l => l.Contains("Error occurred while deleting binaries"));
            // The time stamp is the first 23 characters: "dd-MM-yyyy" (10), a space (1), and
            // "HH:mm:ss.fff" (12).
            Func<string, DateTime> time = line => DateTime.ParseExact(line.Substring(0, 23), "dd-MM-yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
            DateTime failed = time(log.First(l => l.Contains("Error occurred while deleting binaries")));
            DateTime deleted = time(log.First(l => l.EndsWith("Info: Deleted binaries")));
            // For example, a failure stamped 10:00:01.500 and a deletion stamped 10:00:11.520 are
            // 10.02 s apart and pass. If both lines carried the same stale time, they would be 0 s
            // apart and fail.
            Assert.True(deleted - failed >= TimeSpan.FromSeconds(9), "the retry came without its wait, or the log time is stale");
        }
    }
}
