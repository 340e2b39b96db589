/*
 * Tests for the download manager. A shared fixture points the eSupport settings, the WMI
 * repository variable and a local catalog server at a temp folder. The tests start one-file
 * downloads through DownloadManager.StartDownload and poll the JSON that DLMCommand returns until
 * a status appears. They also pause, resume and cancel downloads by command, check that an
 * untrusted install shows up as a post at the server, count request-completion events and read
 * generated ISO images back with DiscUtils. The fixture is shared, so each test uses its own file
 * id and folder and sets the server's throttle itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DiscUtils.Iso9660;
using eSupport.Common.Client.Core;
using Newtonsoft.Json.Linq;
using Xunit;
using DlmFile = eSupport.Common.Client.DownloadManager.File;

// The download manager keeps its requests and downloaders in process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eSupport.Common.Client.DownloadManager.Tests
{
    /// <summary>
    /// The catalog and download stand-in on a free port, a WMI repository, and the eSupport
    /// settings pointed at them.
    /// </summary>
    public sealed class DownloadMachine : IDisposable
    {
        /// <summary>
        /// The WMI file and its variable are set before the server starts, and the server is
        /// created before the settings read its BaseUrl.
        /// </summary>
        public DownloadMachine()
        {
            // Each fixture gets its own random folder under the temp path, which Dispose deletes
            // with everything the tests put in it.
            Root = Path.Combine(Path.GetTempPath(), "esupport-dlm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "www"));
            Directory.CreateDirectory(Path.Combine(Root, "data"));
            string wmi = Path.Combine(Root, "wmi.xml");
            // The repository holds only the BIOS serial number.
            System.IO.File.WriteAllText(wmi, "<repository><namespace name=\"root\\CIMV2\"><class name=\"Win32_BIOS\"><instance>" +
                "<property name=\"SerialNumber\" type=\"string\">TAG0010</property></instance></class></namespace></repository>");
            // Process-wide, so every WMI lookup made during these tests reads this file.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", wmi);
            Server = new CatalogServer.CatalogServer(Path.Combine(Root, "www"));
            DorreRaConfig.ResourcePath = Path.Combine(Root, "data");
            // The server's address takes the posts, which is how the installer test finds its
            // logged refusal through WaitForPost.
            DorreRaConfig.Post = Server.BaseUrl;
            // Logging is switched on so that refusal is posted at all.
            DorreRaConfig.CanLog = "ON";
            DorreRaConfig.DsdLogLimit = "1000";
        }

        public string Root { get; }
        public CatalogServer.CatalogServer Server { get; }

        /// <summary>Puts a file of the given size on the server and returns its URL.</summary>
        public string Serve(string name, int size)
        {
            byte[] content = new byte[size];
            // The generator is seeded with the size, so a given size always yields the same bytes
            // within one runtime.
            new Random(size).NextBytes(content);
            System.IO.File.WriteAllBytes(Path.Combine(Server.Root, name), content);
            // The returned URL is the server's base address with the name appended.
            return Server.BaseUrl + name;
        }

        public string NewFolder()
        {
            // Folders sit under Root so the fixture's Dispose removes them.
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose()
        {
            Server.Dispose();
            // A failed delete is ignored so cleanup cannot fail the run.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// xUnit builds one DownloadMachine for all tests in this class. Tests that download therefore
    /// pick distinct file ids, because the manager's state outlives each test.
    /// </summary>
    public class DownloadManagerTests : IClassFixture<DownloadMachine>
    {
        /// <summary>
        /// Upper bound for every polling loop and event wait below.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        private readonly DownloadMachine machine;

        public DownloadManagerTests(DownloadMachine machine)
        {
            this.machine = machine;
        }

        private static string Ids(string id)
        {
            // The id is placed in the JSON unescaped, so it must contain no quote or backslash.
            return "[{\"FileUniqueId\":\"" + id + "\"}]";
        }

        /// <summary>
        /// Sends a PROGRESS command for one id and returns the first FileProgress entry, or null
        /// when the manager reports no entry for it yet.
        /// </summary>
        private static JObject Progress(string id)
        {
            JObject progress = JObject.Parse(DownloadManager.DLMCommand("PROGRESS$" + Ids(id), true));
            JArray files = (JArray)progress["FileProgress"];
            return files.Count == 0 ? null : (JObject)files[0];
        }

        /// <summary>
        /// Polls every 50 ms until an entry exists and the predicate holds. It asserts the deadline
        /// before each sleep, so a timeout fails with the last entry seen, which may be null.
        /// </summary>
        private static JObject ProgressUntil(string id, Func<JObject, bool> done)
        {
            DateTime end = DateTime.UtcNow + Wait;
            JObject progress;
            while (!((progress = Progress(id)) != null && done(progress)))
            {
                Assert.True(DateTime.UtcNow < end, "timed out; last progress: " + progress);
                Thread.Sleep(50);
            }
            return progress;
        }

        /// <summary>
        /// Waits up to the limit for the file to disappear, since removal can happen after the
        /// status changes. It returns whether the file is gone.
        /// </summary>
        private static bool Gone(string path)
        {
            DateTime end = DateTime.UtcNow + Wait;
            while (System.IO.File.Exists(path) && DateTime.UtcNow < end)
                Thread.Sleep(50);
            return !System.IO.File.Exists(path);
        }

        /// <summary>
        /// Builds a request with a single file whose name is the last segment of the URL and whose
        /// folder is the one given.
        /// </summary>
        private static void Start(DownloadAction action, string id, string url, string folder)
        {
            DownloadManager.StartDownload(new DownloadEventArgs
            {
                Action = action,
                Files = new List<DlmFile> { new DlmFile { Name = Path.GetFileName(url), Location = url, FileUniqueId = id, LocalFolder = folder } }
            });
        }

        [Fact]
        public void DownloadReportsProgressPausesResumesAndUntrustedFileIsRemoved()
        {
            // At 400 KiB/s the 1 MiB file takes about 2.5 s, which leaves time to see partial
            // progress and pause mid-file.
            machine.Server.BytesPerSecond = 400 * 1024;
            string url = machine.Serve("driver-a.exe", 1024 * 1024);
            string folder = machine.NewFolder();
            string target = Path.Combine(folder, "driver-a.exe");

            Start(DownloadAction.DownloadManualInstall, "file-a", url, folder);
            JObject progress = ProgressUntil("file-a", p => (int)p["PercentCompleted"] > 0);
            Assert.Equal("Downloading", (string)progress["Status"]);
            // The 1024*1024-byte file is reported as 1.0.
            Assert.Equal(1.0, (double)progress["TotalFileSize"]);
            Assert.Equal(folder, (string)progress["SavedFolder"]);

            // Without file ids the command applies to every download.
            Assert.Equal("True", DownloadManager.DLMCommand("PAUSE", true));
            Assert.Equal("Paused", (string)Progress("file-a")["Status"]);
            // The first wait lets bytes already in flight land. The file must then stay the same
            // length over a further 700 ms and be shorter than the full file.
            Thread.Sleep(500);
            long pausedLength = new FileInfo(target).Length;
            Thread.Sleep(700);
            Assert.Equal(pausedLength, new FileInfo(target).Length);
            Assert.True(pausedLength < 1024 * 1024);

            Assert.Equal("True", DownloadManager.DLMCommand("RESUME", true));
            // Stops on any status other than Downloading, so an error or a completion both end the
            // wait.
            progress = ProgressUntil("file-a", p => (string)p["Status"] != "Downloading");

            // Complete, but unsigned: the post-download trust check rejects and deletes it.
            Assert.Equal("Error", (string)progress["Status"]);
            Assert.Equal("Invalid File", (string)progress["ErrorMessage"]);
            // Percent reaches 100 because the whole file arrived before the check rejected it.
            Assert.Equal(100, (int)progress["PercentCompleted"]);
            Assert.True(Gone(target));
        }

        [Fact]
        public void CancelledDownloadStopsAndLeavesNoFile()
        {
            // At 200 KiB/s the 2 MiB file needs about 10 s, so the cancel lands well before the
            // end.
            machine.Server.BytesPerSecond = 200 * 1024;
            string url = machine.Serve("driver-b.exe", 2 * 1024 * 1024);
            string folder = machine.NewFolder();

            Start(DownloadAction.DownloadManualInstall, "file-b", url, folder);
            ProgressUntil("file-b", p => (int)p["PercentCompleted"] > 0);
            // The service sends its own command names (EDLMCommand).
            Assert.Equal("True", DownloadManager.DLMCommand("CancelInstall$" + Ids("file-b"), true));

            // Read straight after the command returns, with no polling, so the Cancelled status
            // must already be set.
            JObject progress = Progress("file-b");
            Assert.Equal("Cancelled", (string)progress["Status"]);
            Assert.True((int)progress["PercentCompleted"] < 100);
            Assert.True(Gone(Path.Combine(folder, "driver-b.exe")));
            // GetProgress answers in another shape, with a count of cancelled files given as the
            // string "1".
            Assert.Equal("1", (string)JObject.Parse(DownloadManager.DLMCommand("GetProgress$" + Ids("file-b"), true))["CancelledFilesCount"]);
        }

        [Fact]
        public void MissingServerFileEndsInFileNotFound()
        {
            machine.Server.BytesPerSecond = 0;
            string folder = machine.NewFolder();

            Start(DownloadAction.DownloadManualInstall, "file-c", machine.Server.BaseUrl + "absent.exe", folder);

            JObject progress = ProgressUntil("file-c", p => (string)p["Status"] == "Error");
            // A file the server lacks ends with this message key, and nothing is left on disk.
            Assert.Equal("ErrorMsg_4", (string)progress["ErrorMessage"]);
            Assert.False(System.IO.File.Exists(Path.Combine(folder, "absent.exe")));
        }

        [Fact]
        public void ControlCommandsAnswerInTheirFormats()
        {
            // Each command has its own answer. A pause naming an unknown id gives "False",
            // SHUTDOWN gives an empty string, ids that are not valid JSON give "DLMCE" and
            // ISOFILES gives null here.
            Assert.Equal("False", DownloadManager.DLMCommand("PAUSE$" + Ids("no-such-file"), true));
            Assert.Equal(string.Empty, DownloadManager.DLMCommand("SHUTDOWN", true));
            Assert.Equal("DLMCE", DownloadManager.DLMCommand("PROGRESS$[{not json", true));
            Assert.Null(DownloadManager.DLMCommand("ISOFILES", true));
        }

        [Fact]
        public void UntrustedPackageIsNotInstalledAndTheRefusalIsLogged()
        {
            string folder = machine.NewFolder();
            // The file holds plain text, so it cannot pass the trust check.
            System.IO.File.WriteAllText(Path.Combine(folder, "update.exe"), "unsigned");
            InstallHelper.AddFile(Path.Combine(folder, "update.exe"));
            DlmFile package = new DlmFile { Name = "update.exe", LocalFolder = folder, DriverId = "DRV1" };
            ManualResetEvent done = new ManualResetEvent(false);

            // The installer runs on a pool thread and sets the event when it finishes, whatever
            // the outcome.
            ThreadPool.QueueUserWorkItem(new DupInstaller(package, done).ThreadPoolCallback, null);

            Assert.True(done.WaitOne(Wait));
            Assert.Equal(DupReturnCodes.ERROR, package.InstallReturnCode);
            Assert.Equal(FileState.Error, package.Status);
            Assert.False(package.FileInstallSuccess());
            // The refusal is posted with Type AutoInstall. Its Data is URL-escaped, so it is
            // unescaped before the text search.
            Assert.True(machine.Server.WaitForPost(p => p["Type"] == "AutoInstall" && Uri.UnescapeDataString(p["Data"]).Contains("File Download check points not met!-ERROR-update.exe"), Wait));
        }

        /// <summary>
        /// Builds a request over a fresh folder and initialises its files before the test attaches
        /// handlers, so events raised afterwards reach them.
        /// </summary>
        private DownloadRequest Request(DownloadAction action, params DlmFile[] files)
        {
            string folder = machine.NewFolder();
            DownloadRequest request = new DownloadRequest(new DownloadManagerRequestData { Action = action, Files = files }, folder);
            request.InitializeFiles(folder);
            return request;
        }

        [Fact]
        public void RequestCompletesOnceEveryFileIsAccountedFor()
        {
            // A file paused and then completed counts once, so the request completes after its last file.
            DlmFile a = new DlmFile { Name = "a.exe", Location = machine.Server.BaseUrl + "a.exe" };
            DlmFile b = new DlmFile { Name = "b.exe", Location = machine.Server.BaseUrl + "b.exe" };
            DownloadRequest manual = Request(DownloadAction.DownloadManualInstall, a, b);
            int completed = 0;
            manual.RequestCompleted += (sender, e) => completed++;
            manual.DownloadPaused += (sender, e) => { };
            a.SendPause();
            a.SendComplete();
            // With b still outstanding, the request must not complete yet.
            Assert.Equal(0, completed);
            b.SendComplete();
            Assert.Equal(1, completed);

            // A failed download in an auto-install request is skipped and the request still completes.
            DlmFile failed = new DlmFile { Name = "c.exe", Location = machine.Server.BaseUrl + "c.exe", SuccessfulDownload = false };
            // The file is marked unsuccessful before the request is built.
            DownloadRequest auto = Request(DownloadAction.DownloadAndAutoInstall, failed);
            int autoCompleted = 0;
            auto.RequestCompleted += (sender, e) => autoCompleted++;
            failed.SendComplete();
            Assert.Equal(1, autoCompleted);
        }

        [Fact]
        public void ABootImageWithoutOtherFilesIsTracked()
        {
            string folder = machine.NewFolder();
            DlmFile boot = new DlmFile { Name = "boot.img", Location = machine.Server.BaseUrl + "boot.img" };
            DownloadRequest request = new DownloadRequest(new DownloadManagerRequestData { Action = DownloadAction.DownloadAndCreateBootableIso, BootImage = boot }, folder);

            request.InitializeFiles(folder);

            // A boot image with no other files becomes the single requested file and is flagged as
            // the bootable image.
            Assert.Same(boot, Assert.Single(request.RequestedFiles));
            Assert.True(boot.IsBootableIso);
        }

        [Fact]
        public void AnIsoThatCannotBeWrittenIsReportedAsFailed()
        {
            // The target folder does not exist, so writing the image fails and only IsoFailed
            // should fire.
            IsoDisk disk = new IsoDisk { Name = "BROKEN", SaveToPath = Path.Combine(machine.Root, "no-such-folder") };
            IsoGenerator generator = new IsoGenerator();
            ManualResetEvent created = new ManualResetEvent(false);
            ManualResetEvent failed = new ManualResetEvent(false);
            generator.IsoCreated += (sender, e) => created.Set();
            generator.IsoFailed += (sender, e) => failed.Set();

            generator.CreateIso(disk);

            Assert.True(failed.WaitOne(Wait));
            // A zero timeout checks, without waiting, that IsoCreated was never raised.
            Assert.False(created.WaitOne(0));
        }

        [Fact]
        public void IsoImageHoldsTheDownloadedFiles()
        {
            string folder = machine.NewFolder();
            System.IO.File.WriteAllText(Path.Combine(folder, "readme.txt"), "driver notes");
            System.IO.File.WriteAllText(Path.Combine(folder, "skipped.txt"), "not downloaded");
            // Both files exist on disk, but only the one with status Downloaded should go into the
            // image.
            IsoDisk disk = new IsoDisk { Name = "DRIVERS", SaveToPath = folder };
            disk.Files.Add(new DlmFile { Name = "readme.txt", LocalFolder = folder, Status = FileState.Downloaded });
            disk.Files.Add(new DlmFile { Name = "skipped.txt", LocalFolder = folder, Status = FileState.Error });
            IsoGenerator generator = new IsoGenerator();
            ManualResetEvent created = new ManualResetEvent(false);
            generator.IsoCreated += (sender, e) => created.Set();

            generator.CreateIso(disk);

            Assert.True(created.WaitOne(Wait));
            // The image is written to SaveToPath under the disk name plus ".iso".
            using (FileStream iso = System.IO.File.OpenRead(Path.Combine(folder, "DRIVERS.iso")))
            using (CDReader reader = new CDReader(iso, true))
            {
                // The volume label comes from the disk's Name.
                Assert.Equal("DRIVERS", reader.VolumeLabel);
                Assert.True(reader.FileExists("readme.txt"));
                Assert.False(reader.FileExists("skipped.txt"));
                using (StreamReader content = new StreamReader(reader.OpenFile("readme.txt", FileMode.Open)))
                    Assert.Equal("driver notes", content.ReadToEnd());
            }
        }
    }
}
