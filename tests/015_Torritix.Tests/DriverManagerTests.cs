/*
 * Exercises the driver manager end to end on one shared AgentMachine. Each test calls a manager
 * method through Call or machine.Run and checks the JSON answer, along with what the machine
 * recorded: settings, last-scan drivers, install records, launched commands and posts to the
 * server. The ProductScanEnabled setting picks the scan path. "Supported" uses the update-service
 * catalog built by ScanThroughTheUpdateService, and "SupportedByDND" uses the DnD configuration
 * and catalog. Install tests need a scan first, because Files builds the install request from the
 * drivers that scan stored. Tests that slow the server or change the configuration or an
 * environment variable undo it in finally, since every test of the class shares the machine.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.DriverManager.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit create one AgentMachine for the whole class and hand it to each
    /// test's constructor, so settings, catalog and server speed left by one test are seen by the
    /// next.
    /// </summary>
    public class DriverManagerTests : IClassFixture<AgentMachine>
    {
        private readonly AgentMachine machine;

        public DriverManagerTests(AgentMachine machine)
        {
            this.machine = machine;
        }

        /// <summary>
        /// Runs the named manager method with args inside the machine and parses the answer as a
        /// JSON object; answers that are a bare boolean or number are read with JsonConvert or
        /// JToken in the tests instead.
        /// </summary>
        private JObject Call(string method, params object[] args)
        {
            return JObject.Parse(machine.Run(p => p.Manager(method, args)));
        }

        /// <summary>A package of the update service's catalog, served by the download stand-in (a wrong hash when asked).</summary>
        private object Package(char id, string name, string type, bool reboot = false, bool inventory = true, bool wrongHash = false)
        {
            // The path is built from the id and the name with spaces turned to underscores, so 'A'
            // and "System BIOS" give "bradbury/A/System_BIOS.exe", the URL the scan test expects.
            string file = "bradbury/" + id + "/" + name.Replace(' ', '_') + ".exe";
            // Adding a char adds its code, so each package gets its own size: 'A' (65) gives
            // 307200 + 65 = 307265 bytes.
            int size = 300 * 1024 + id;
            // ServeFile returns the served file's hash; with wrongHash the catalog gets 64 zeros
            // instead, so the downloaded file cannot match its SHA256 value.
            string hash = machine.ServeFile(file, size);
            return new
            {
                Identifier = Guid.NewGuid(), ReleaseId = AgentMachine.ReleaseId(id), Name = name, VendorVersion = "2.0", TorritixVersion = "2.0",
                ReleaseDate = "2024-01-01", Criticality = "Urgent", ComponentType = type, ComponentTypeName = type, Category = "AU", CategoryName = "Audio",
                IsInventoryComponent = inventory, DownloadUri = machine.Server.BaseUrl + file, File = file, FileSize = size,
                HashValue = wrongHash ? new string('0', 64) : hash, HashAlgorithm = "SHA256", Description = name, IsRebootRequiredToContinue = reboot
            };
        }

        /// <summary>The files argument of the driver manager: the last scan's drivers of this source with the given ids.</summary>
        private string Files(string source, params char[] ids)
        {
            // Reads the drivers the last scan stored for this source, as a JSON array carrying
            // DriverId and RecordID.
            JArray drivers = JArray.Parse(machine.Run(p => p.LastScanDrivers(source)));
            // A driver is kept if its DriverId is the release id of a given letter, or starts with
            // "DRV-" whenever at least one letter is given, which is how Files("DXUI", 'N') picks
            // up DRV-NIC. With no letters Any is false and the array is empty. Each kept driver
            // becomes an entry with fileUniqueId "file-" plus its RecordID and isAuto true.
            return new JArray(drivers.Where(d => ids.Any(id => (string)d["DriverId"] == AgentMachine.ReleaseId(id) || ((string)d["DriverId"]).StartsWith("DRV-")))
                .Select(d => new JObject { ["driverId"] = d["DriverId"], ["fileUniqueId"] = "file-" + d["RecordID"], ["recordId"] = d["RecordID"], ["isAuto"] = true })).ToString();
        }

        /// <summary>
        /// Turns an install answer's data, itself a JSON string, into "letter=status" pairs in
        /// FileProgress order. Each pair takes the first character of DriverId, or of FileUniqueId
        /// when DriverId is absent, so ReleaseId('B') with Installed gives "B=Installed". An empty
        /// id would make Substring throw.
        /// </summary>
        private static string[] Statuses(JToken data)
        {
            return JObject.Parse((string)data)["FileProgress"].Select(f => ((string)f["DriverId"] ?? (string)f["FileUniqueId"]).Substring(0, 1) + "=" + f["Status"]).ToArray();
        }

        /// <summary>
        /// The support check answers true on both paths; the path it chose is read back from the
        /// ProductScanEnabled value it stored.
        /// </summary>
        [Fact]
        public void SupportCheckChoosesTheUpdateServiceOrDnDAndStoresIt()
        {
            // With UpdateCatalog(true) the check stores "Supported".
            machine.UpdateCatalog(true);
            Assert.True(machine.Run(p => (bool)JsonConvert.DeserializeObject(p.Manager("CheckSystemSupport", EDriverScanType.Manual, EDriverScanSource.UiClient))));
            Assert.Equal("Supported", machine.Run(p => p.Setting(EAppSetting.ProductScanEnabled)));

            // UpdateCatalog(false) makes the same check fall back and store "SupportedByDND".
            machine.UpdateCatalog(false);
            Assert.True(machine.Run(p => (bool)JsonConvert.DeserializeObject(p.Manager("CheckSystemSupport", EDriverScanType.Manual, EDriverScanSource.UiClient))));
            Assert.Equal("SupportedByDND", machine.Run(p => p.Setting(EAppSetting.ProductScanEnabled)));
        }

        /// <summary>
        /// Each package hits its own case. A needs a reboot, B is a plain driver, C has a wrong
        /// hash, D is an APAC application, and E is not an inventory component.
        /// </summary>
        private void ScanThroughTheUpdateService()
        {
            // Run needs a value back, so the lambda returns 0 after saving the setting.
            machine.Run(p => { p.SaveSetting(EAppSetting.ProductScanEnabled, "Supported"); return 0; });
            machine.UpdateCatalog(true, Package('A', "System BIOS", "BIOS", reboot: true), Package('B', "Audio driver", "DRVR"),
                Package('C', "Touchpad driver", "DRVR", wrongHash: true), Package('D', "Control center", "APAC"),
                Package('E', "Dock firmware", "FRMW", inventory: false));
        }

        [Fact]
        public void ScanThroughTheUpdateServiceListsTheMachinesUpdatesAndSavesThem()
        {
            ScanThroughTheUpdateService();

            // ICSource.NA goes in, and the answer's ICsource reports the path actually used.
            JObject response = Call("ScanDrivers", EDriverScanType.Manual, EDriverScanSource.UiClient, ICSource.NA);

            Assert.Equal("Supported", (string)response["ICsource"]);
            Assert.Null((string)response["Exception"]["Code"]);
            JObject data = (JObject)response["data"];
            Assert.Equal(AgentMachine.Model, (string)data["ProductCode"]);
            Assert.Equal("W764", (string)data["OSCode"]);
            // Applications are kept for the install but not shown; components the inventory lacks are left out.
            Assert.Equal(new[] { 'A', 'B', 'C' }.Select(AgentMachine.ReleaseId), data["Updates"].Select(u => (string)u["DriverId"]));
            // The catalog's Criticality "Urgent" comes back as DriverImportanceLevel.
            Assert.Equal("Urgent", (string)data["Updates"][0]["DriverImportanceLevel"]);
            Assert.Equal(machine.Server.BaseUrl + "bradbury/A/System_BIOS.exe", (string)data["Updates"][0]["DriverFiles"][0]["DownloadUrl"]);
            // The stored last-scan list keeps D, which the answer hides, and still lacks E.
            Assert.Equal(new[] { 'A', 'B', 'C', 'D' }.Select(AgentMachine.ReleaseId),
                JArray.Parse(machine.Run(p => p.LastScanDrivers("UiClient"))).Select(d => (string)d["DriverId"]));
            // After the scan call returns, scan progress reads 100.
            Assert.Equal(100, (int)JToken.Parse(machine.Run(p => p.Manager("GetDriverScanProgress"))));
        }

        /// <summary>
        /// Installs A to D from the last UI-client scan in one call, then checks the answer, what
        /// the update service applied, the install records and a later progress query.
        /// </summary>
        [Fact]
        public void InstallThroughTheUpdateServiceAppliesVerifiedPackagesWithBitLockerSuspended()
        {
            ScanThroughTheUpdateService();
            Call("ScanDrivers", EDriverScanType.Manual, EDriverScanSource.UiClient, ICSource.NA);
            // C, whose file fails the hash check, is downloaded between B and D.
            string files = Files("UiClient", 'A', 'B', 'C', 'D');

            // For the UI client the answer already holds every file's final status, so no polling
            // is needed.
            JObject response = Call("DownloadAndInstallDriver", files, EDriverScanType.Manual, EDriverScanSource.UiClient, ICSource.NA);

            Assert.Null((string)response["Exception"]["Code"]);
            // A ends as RestartRequired because its package sets IsRebootRequiredToContinue. C's
            // failure does not stop the queue, and D after it still installs.
            Assert.Equal(new[] { "A=RestartRequired", "B=Installed", "C=DownloadFailed", "D=Installed" }, Statuses(response["data"]));
            // applied.json in the update-service folder lists the packages handed over for
            // install, in order; C is absent.
            JArray applied = JArray.Parse(File.ReadAllText(Path.Combine(machine.UpdateService, "applied.json")));
            Assert.Equal(new[] { "System BIOS", "Audio driver", "Control center" }, applied.Select(a => (string)a["Name"]));
            // Every applied package carries SUSPEND_BITLOCKER true in its ExtendedParameters.
            Assert.All(applied, a => Assert.True((bool)a["ExtendedParameters"]["SUSPEND_BITLOCKER"]));
            // Records read "releaseId=status/result/last field"; the last field is Normal for
            // UiClient here and FixItNow for OnlineScan in the next test.
            Assert.Equal(new[] { AgentMachine.ReleaseId('A') + "=RestartRequired/RebootRequired/Normal", AgentMachine.ReleaseId('B') + "=Installed/Success/Normal",
                AgentMachine.ReleaseId('C') + "=DownloadFailed/FileError/Normal", AgentMachine.ReleaseId('D') + "=Installed/Success/Normal" }, machine.Run(p => p.InstallRecords("UiClient")));

            // A progress query after the fact reports FinalResponse true with the same statuses.
            JObject progress = Call("GetDriverInstallationProgress", files, EDriverScanSource.UiClient, "Progress", ICSource.NA);
            Assert.True((bool)progress["FinalResponse"]);
            Assert.Equal(new[] { "A=RestartRequired", "B=Installed", "C=DownloadFailed", "D=Installed" }, Statuses(progress["data"]));
        }
    
        /// <summary>
        /// For OnlineScan the install call returns at once with NotStarted for each file and the
        /// work goes on in the background, so the test polls and cancels while A downloads.
        /// </summary>
        [Fact]
        public void InstallForTheWebPageRunsInTheBackgroundReportsProgressAndCancels()
        {
            ScanThroughTheUpdateService();
            Call("ScanDrivers", EDriverScanType.Manual, EDriverScanSource.OnlineScan, ICSource.NA);
            string files = Files("OnlineScan", 'A', 'B');
            // The server is slowed to 100 * 1024 so A is still downloading when the cancel
            // arrives; finally sets it back to 0 for the other tests on the shared machine.
            machine.Server.BytesPerSecond = 100 * 1024;
            try
            {
                JObject started = Call("DownloadAndInstallDriver", files, EDriverScanType.Manual, EDriverScanSource.OnlineScan, ICSource.NA);
                Assert.Equal(new[] { "A=NotStarted", "B=NotStarted" }, Statuses(started["data"]));
                Func<AgentProbe, string> progress = p => p.Manager("GetDriverInstallationProgress", files, EDriverScanSource.OnlineScan, "Progress", ICSource.NA);
                // Polls progress until the first file, A, reports Downloading.
                machine.Until(progress, answer => Statuses(JObject.Parse(answer)["data"])[0] == "A=Downloading");

                // Cancel answers at once with Cancelling for both files, the one in flight and the
                // one not yet begun.
                JObject cancelled = Call("CancelDriverDownloadAndInstallation", files, EDriverScanSource.OnlineScan, ICSource.NA);

                Assert.Equal(new[] { "A=Cancelling", "B=Cancelling" }, Statuses(cancelled["data"]));
                // CancelledFilesCount comes back as the string "2", one for each requested file.
                Assert.Equal("2", (string)JObject.Parse((string)cancelled["data"])["CancelledFilesCount"]);
                // Polls again until FinalResponse, by which time both files have settled on
                // DownloadCancelled.
                JObject final = JObject.Parse(machine.Until(progress, answer => (bool)JObject.Parse(answer)["FinalResponse"]));
                Assert.Equal(new[] { "A=DownloadCancelled", "B=DownloadCancelled" }, Statuses(final["data"]));
                Assert.Equal(new[] { AgentMachine.ReleaseId('A') + "=DownloadCancelled/Cancellation/FixItNow", AgentMachine.ReleaseId('B') + "=DownloadCancelled/Cancellation/FixItNow" },
                    machine.Run(p => p.InstallRecords("OnlineScan")));
                // No applied.json means nothing reached the update service.
                Assert.False(File.Exists(Path.Combine(machine.UpdateService, "applied.json")));
                // The web page's installs are reported to the eSupport log.
                Assert.True(machine.Server.WaitForPost(p => p["Type"] == "AutoInstall" && Uri.UnescapeDataString(p["Data"]) == "Start - System BIOS", TimeSpan.FromSeconds(20)));
                // The second expected post names the Audio driver; each wait gives up after 20
                // seconds, which fails the assertion.
                Assert.True(machine.Server.WaitForPost(p => p["Type"] == "AutoInstall" && Uri.UnescapeDataString(p["Data"]) == "Exit 2-Audio driver-", TimeSpan.FromSeconds(20)));
            }
            finally
            {
                machine.Server.BytesPerSecond = 0;
            }
        }
    
        /// <summary>
        /// Switches to the DnD path and scans from DXUI, so the DXUI last-scan store holds DRV-NIC
        /// for Files.
        /// </summary>
        private void ScanThroughDnD()
        {
            machine.Run(p => { p.SaveSetting(EAppSetting.ProductScanEnabled, "SupportedByDND"); return 0; });
            Call("ScanDrivers", EDriverScanType.Manual, EDriverScanSource.DXUI, ICSource.NA);
        }

        /// <summary>
        /// DnD answers nest their data as a JSON string, so the answer and then its data field are
        /// parsed.
        /// </summary>
        private static JObject DnDProgress(string answer)
        {
            return JObject.Parse((string)JObject.Parse(answer)["data"]);
        }

        [Fact]
        public void ScanThroughDnDMatchesTheInventoryAgainstTheCatalogsOfItsConfiguration()
        {
            machine.Run(p => { p.SaveSetting(EAppSetting.ProductScanEnabled, "SupportedByDND"); return 0; });

            JObject response = Call("ScanDrivers", EDriverScanType.Manual, EDriverScanSource.DXUI, ICSource.NA);

            Assert.Equal("SupportedByDND", (string)response["ICsource"]);
            Assert.Null((string)response["Exception"]["Code"]);
            JObject data = (JObject)response["data"];
            Assert.Equal("lat5490", (string)data["ProductCode"]);
            JToken update = Assert.Single(data["Updates"]);
            Assert.Equal("DRV-NIC", (string)update["DriverId"]);
            Assert.Equal("1.0.0.0", (string)update["ScanVersion"]);
            // The download location comes from Config.xml, which the scan loads first.
            Assert.Equal(machine.Server.BaseUrl + "FOLDER01/nic_x64.exe", (string)update["DriverFiles"][0]["DownloadUrl"]);
            // Only DRV-NIC is saved as the DXUI last scan.
            Assert.Equal(new[] { "DRV-NIC" }, JArray.Parse(machine.Run(p => p.LastScanDrivers("DXUI"))).Select(d => (string)d["DriverId"]));
            Assert.Equal(100, (int)JToken.Parse(machine.Run(p => p.Manager("GetDriverScanProgress"))));
        }

        [Fact]
        public void InstallThroughDnDDownloadsAndTheTrustCheckRefusesTheUnsignedInstaller()
        {
            ScanThroughDnD();
            // The letter 'N' matches no release id; DRV-NIC is selected through its "DRV-" prefix.
            string files = Files("DXUI", 'N');

            JObject response = Call("DownloadAndInstallDriver", files, EDriverScanType.Manual, EDriverScanSource.DXUI, ICSource.NA);

            Assert.Null((string)response["Exception"]["Code"]);
            // Polls until the file reports DOWNLOAD_FAILED; the trust check's refusal of the
            // unsigned installer is reported with ErrorMessage "Invalid File".
            JObject progress = DnDProgress(machine.Until(p => p.Manager("GetDriverInstallationProgress", files, EDriverScanSource.DXUI, "Progress", ICSource.NA),
                answer => (string)DnDProgress(answer)["FileProgress"][0]["Status"] == "DOWNLOAD_FAILED"));
            Assert.Equal("Invalid File", (string)progress["FileProgress"][0]["ErrorMessage"]);
            Assert.Equal(new[] { "DRV-NIC=DOWNLOAD_FAILED/SourceExecutableLaunchnFailedwithouterrorcode/AUTO" }, machine.Run(p => p.InstallRecords("DXUI")));
            // The driver log must hold a tab-separated line marking the entry Auto, with its id
            // and name.
            Assert.Contains(machine.Run(p => p.DriverLogs()), log => log.Contains("\tAuto\t") && log.Contains("\tDRV-NIC\tNetwork driver\t"));
        }

        /// <summary>
        /// Runs the same cancel flow on the DnD path, where statuses are upper-case and the cancel
        /// answer's data is the bare string "True".
        /// </summary>
        [Fact]
        public void DnDDownloadReportsProgressAndIsCancelled()
        {
            ScanThroughDnD();
            string files = Files("DXUI", 'N');
            // Slowed as in the web-page test and reset to 0 in finally.
            machine.Server.BytesPerSecond = 100 * 1024;
            try
            {
                Call("DownloadAndInstallDriver", files, EDriverScanType.Manual, EDriverScanSource.DXUI, ICSource.NA);
                Func<AgentProbe, string> progress = p => p.Manager("GetDriverInstallationProgress", files, EDriverScanSource.DXUI, "Progress", ICSource.NA);
                // Waits for PercentCompleted above 0, which shows the slowed download has begun.
                JObject downloading = JObject.Parse(machine.Until(progress, answer => (int)DnDProgress(answer)["FileProgress"][0]["PercentCompleted"] > 0));
                Assert.Equal("DOWNLOADING", (string)DnDProgress(downloading.ToString())["FileProgress"][0]["Status"]);
                // OverallProgress sits in the outer answer, while FileProgress is inside the
                // nested data string.
                Assert.Equal("DOWNLOADING", (string)downloading["OverallProgress"]["CurrentItemStatus"]);
                Assert.Equal(1, (int)downloading["OverallProgress"]["TotalItemNumber"]);

                JObject cancelled = Call("CancelDriverDownloadAndInstallation", files, EDriverScanSource.DXUI, ICSource.NA);

                Assert.Equal("True", (string)cancelled["data"]);
                Assert.Equal("SupportedByDND", (string)cancelled["ICsource"]);
                // A single progress read, with no polling, must already show DOWNLOAD_CANCELLED
                // and a count of "1".
                JObject final = DnDProgress(machine.Run(progress));
                Assert.Equal("DOWNLOAD_CANCELLED", (string)final["FileProgress"][0]["Status"]);
                Assert.Equal("1", (string)final["CancelledFilesCount"]);
                // The record for a cancel carries the same result field as the failed install and
                // ends with AUTO.
                Assert.Equal(new[] { "DRV-NIC=DOWNLOAD_CANCELLED/SourceExecutableLaunchnFailedwithouterrorcode/AUTO" }, machine.Run(p => p.InstallRecords("DXUI")));
            }
            finally
            {
                machine.Server.BytesPerSecond = 0;
            }
        }

        /// <summary>
        /// Refuses files whose Location is on a host other than the server's, with code INVFILE,
        /// for four download and ISO methods.
        /// </summary>
        [Fact]
        public void DownloadOnlyManualInstallAndIsoRequestsRefuseFilesFromOtherHosts()
        {
            string foreign = "[{\"driverId\":\"X1\",\"fileUniqueId\":\"foreign-1\",\"Name\":\"setup.exe\",\"Location\":\"https://downloads.example.org/setup.exe\"}]";

            // These three take only the files argument and answer with ICsource DND.
            foreach (string method in new[] { "DownloadManualInstall", "CreateIso", "CreateBootableIso" })
            {
                JObject refused = Call(method, foreign);
                Assert.Equal("INVFILE", (string)refused["Exception"]["Code"]);
                Assert.Equal("DND", (string)refused["ICsource"]);
            }
            // DownloadFiles also takes an ICSource and refuses the same entry.
            Assert.Equal("INVFILE", (string)Call("DownloadFiles", foreign, ICSource.NA)["Exception"]["Code"]);

            // Guid format "N" is 32 hex digits without hyphens, giving a fresh folder and
            // fileUniqueId on each run against the shared machine.
            string folder = Path.Combine(machine.Root, "downloads-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string local = new JArray(new JObject
            {
                ["driverId"] = "X2", ["fileUniqueId"] = "local-" + Guid.NewGuid().ToString("N"), ["Name"] = "nic_x64.exe",
                ["Location"] = machine.Server.BaseUrl + "FOLDER01/nic_x64.exe", ["LocalFolder"] = folder
            }).ToString();
            // The same entry shape, with a Location on the server's own host and a LocalFolder, is
            // accepted.
            JObject accepted = Call("DownloadFiles", local, ICSource.NA);
            Assert.Null((string)accepted["Exception"]["Code"]);
            // Polls until the status leaves DOWNLOADING; the file must then be reported as saved
            // in LocalFolder at 100 percent.
            JObject done = DnDProgress(machine.Until(p => p.Manager("GetDriverInstallationProgress", local, EDriverScanSource.UiClient, "Progress", ICSource.NA),
                answer => (string)DnDProgress(answer)["FileProgress"][0]["Status"] != "DOWNLOADING"));
            Assert.Equal(folder, (string)done["FileProgress"][0]["SavedFolder"]);
            Assert.Equal(100, (int)done["FileProgress"][0]["PercentCompleted"]);
        }

        [Fact]
        public void ManualInstallRefusesAnUnsignedFileAndInstallsOnlyBehindTheCheck()
        {
            string file = Path.Combine(machine.Root, "setup.exe");
            File.WriteAllText(file, "unsigned");
            machine.Run(p => { p.TrackDownloadedFile(file); return 0; });

            JObject refused = Call("ManualInstall", file);

            // The refusal carries code SVCMTDFLD and the ArgumentException type name, and nothing
            // named setup.exe may be launched.
            Assert.Equal("SVCMTDFLD", (string)refused["Exception"]["Code"]);
            Assert.Equal(typeof(ArgumentException).FullName, (string)refused["Exception"]["Type"]);
            Assert.DoesNotContain(machine.Run(p => p.Launched()), launched => launched.Contains("setup.exe"));
            // WinTrust confirms the written file itself fails the signature check.
            Assert.False(machine.Run(p => p.WinTrust(file)));

            // Behind the check, the installer runs and its exit code comes back (the stand-in server exits 2 without arguments).
            string installer = Path.Combine(machine.Root, "installer.exe");
            // A real executable copied from the test output folder is launched by
            // InstallBehindTheChecks, and its exit code comes back as text.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CatalogServer.exe"), installer);
            Assert.Equal("2", machine.Run(p => p.InstallBehindTheChecks(installer)));
        }

        /// <summary>
        /// Rebuilds the installer path with a backslash before the file name, and the install must
        /// still find and run it, returning "2".
        /// </summary>
        [Fact]
        public void AnInstallerPathWithBackslashesKeepsItsFolders()
        {
            string installer = Path.Combine(machine.Root, "installer-bs.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CatalogServer.exe"), installer);
            string windowsStyle = Path.GetDirectoryName(installer) + "\\" + Path.GetFileName(installer);

            Assert.Equal("2", machine.Run(p => p.InstallBehindTheChecks(windowsStyle)));
        }

        /// <summary>
        /// An InvalidOperationException thrown by the client action must reach the test, and the
        /// counter shows the action ran once and was not retried.
        /// </summary>
        [Fact]
        public void AnUpdateClientFailureOtherThanCommunicationReachesTheCaller()
        {
            InstanceHandler handler = new InstanceHandler(new Torritix.Obviria.Update.ApplicationInfo("SupportAssist", "1.0", false));
            int calls = 0;

            Assert.Throws<InvalidOperationException>(() => handler.ExecuteClient(client => { calls++; throw new InvalidOperationException("no data"); }));
            Assert.Equal(1, calls);
        }

        /// <summary>
        /// RestartSystem(true) must launch "ShutDown -r" and answer with ICsource DND and no error
        /// code.
        /// </summary>
        [Fact]
        public void RestartGoesThroughTheServiceLauncher()
        {
            JObject response = Call("RestartSystem", true);

            Assert.Null((string)response["Exception"]["Code"]);
            Assert.Equal("DND", (string)response["ICsource"]);
            Assert.Contains("ShutDown -r", machine.Run(p => p.Launched()));
        }

        /// <summary>
        /// GetLastScanResult rebuilds A, B and C from what the scan stored, and GetScanResults
        /// reads product, tag and OS from the inventory.
        /// </summary>
        [Fact]
        public void LastResultsComeFromTheDatabaseAndTheInventory()
        {
            ScanThroughTheUpdateService();
            Call("ScanDrivers", EDriverScanType.Manual, EDriverScanSource.UiClient, ICSource.NA);

            JObject last = Call("GetLastScanResult");

            Assert.Equal("W764", (string)last["data"]["OSCode"]);
            Assert.Equal(AgentMachine.Model, (string)last["data"]["ProductCode"]);
            Assert.Equal(new[] { 'A', 'B', 'C' }.Select(AgentMachine.ReleaseId), last["data"]["Updates"].Select(u => (string)u["DriverId"]));

            JObject inventory = Call("GetScanResults");
            Assert.Equal("lat5490", (string)inventory["data"]["ProductID"]);
            Assert.Equal("TAG0015", (string)inventory["data"]["Tag"]);
            Assert.Equal("W764", (string)inventory["data"]["OS"]["Code"]);
        }

        [Fact]
        public void DnDConfigurationIsReadFromConfigXmlWithDefaultsForWhatItLacks()
        {
            string[] settings = machine.Run(p => p.LoadConfig());

            // LoadConfig returns eight values in a fixed order, compared one by one: the server's
            // base URL in two places and fixed values for the rest.
            Assert.Equal(new[] { machine.Server.BaseUrl, "published/data/", machine.Server.BaseUrl + "{0}", "ON", "30", "60", "ON", "DSD" }, settings);
        }

        [Fact]
        public void ScanFailuresReachTheCallerWithTheirOwnCodes()
        {
            // Points the DnD catalog at published/missing/ so the scan finds no data; finally
            // rewrites the configuration with the base URL alone for the other tests.
            machine.Run(p => { p.SaveSetting(EAppSetting.ProductScanEnabled, "SupportedByDND"); return p.WriteConfig(machine.Server.BaseUrl, "published/missing/"); });
            try
            {
                JObject noCatalog = Call("ScanDrivers", EDriverScanType.Manual, EDriverScanSource.DXUI, ICSource.NA);
                Assert.Equal("DRVDATAEMT", (string)noCatalog["Exception"]["Code"]);
            }
            finally
            {
                machine.Run(p => p.WriteConfig(machine.Server.BaseUrl));
            }

            // Keeps WMI_REPOSITORY so finally can restore it; if it was unset, setting null
            // removes the variable again.
            string wmi = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            // A repository path to a file that does not exist makes GetScanResults fail with
            // WMIFLD.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(machine.Root, "no-such-repository.xml"));
            try
            {
                Assert.Equal("WMIFLD", (string)Call("GetScanResults")["Exception"]["Code"]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WMI_REPOSITORY", wmi);
            }
        }
    }
}
