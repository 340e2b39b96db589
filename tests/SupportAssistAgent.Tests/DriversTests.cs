using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class DriversTests
    {
        /// <summary>
        /// The UI's drivers page: a scan through the update service (its stand-in, with three packages on the
        /// download server) reports its progress and stores the drivers found; the page asks to install all three: each
        /// is downloaded from the server, the middle one, whose file fails the hash check, is not applied and
        /// shows as failed, and the UI gets each driver's status, which is stored too.
        /// </summary>
        [Fact]
        public void DriversAreScannedDownloadedAndOnlyTheVerifiedOnesInstalled()
        {
            using (var agent = new Agent())
            using (var server = new CatalogServer.CatalogServer(Path.Combine(agent.Root, "www")))
            {
                string service = StartWithUpdateService(agent, server, Package(server, 'B', "Audio driver", false), Package(server, 'C', "Touchpad driver", true), Package(server, 'D', "Dock driver", false));
                using (var ui = new AgentClient(agent, ClientSource.UIProcess))
                {
                    ui.Send("DriversDownload", "Start");
                    BaseModel scanned = ui.Receive(m => m.MessageHeader.Command == "ScanStatus" && "100".Equals(m.MessageHeader.Progress?["CurrentProgress"]), TimeSpan.FromMinutes(1));
                    Assert.True(scanned != null, string.Join(",", ui.Received) + agent.Tail());
                    Assert.True(scanned.MessageHeader.Status);

                    // The drivers found, as the page selects them (its list, DNDDetails, reads the scans of
                    // another source: see the report).
                    string[] records = agent.Sql("SELECT RecordID FROM DriverDetails ORDER BY RecordID");
                    Assert.Equal(3, records.Length);

                    ui.Send("DriversDownload", "DownloadAutoInstallDrivers", new Dictionary<string, object> { { "DriversListToAction", new JArray(records.Select(r => new JObject { ["RecordID"] = r })) } });
                    BaseModel installed = ui.Receive(m => m.MessageHeader.Command == "InstallationStatus" && m.MessageHeader.Message != null && m.MessageHeader.Message.ContainsKey("DriversInstallCompleted") && true.Equals(m.MessageHeader.Message["DriversInstallCompleted"]), TimeSpan.FromMinutes(1));
                    Assert.True(installed != null, string.Join(",", ui.Received) + agent.Tail());
                    Assert.Equal(new[] { "Audio driver=Installed", "Dock driver=Installed", "Touchpad driver=DownloadFailed" },
                        ((JArray)installed.MessageHeader.Message["FileProgress"]).Select(f => f["DriverTitle"] + "=" + f["Status"]).OrderBy(s => s));
                }
                // The run's records are stored once the update service's apply call returns.
                Agent.WaitFor(() => agent.Sql("SELECT ID FROM DriverInstallDetails").Length == 3, TimeSpan.FromSeconds(20));
                Assert.Equal(new[] { "Installed:Success", "DownloadFailed:FileError", "Installed:Success" }, agent.Sql("SELECT InstallationStatus, InstallationErrorCode FROM DriverInstallDetails ORDER BY ID"));
                Assert.Equal(new[] { "Audio driver", "Dock driver" }, JArray.Parse(File.ReadAllText(Path.Combine(service, "applied.json"))).Select(a => (string)a["Name"]));
                agent.Stop();
            }
        }

        /// <summary>
        /// A manual driver's install: the scan (through the update service, whose packages are manual ones) stores
        /// each driver with the manual driver folder (the common application data folder and the shipped
        /// ManualDriverLocalFolder); the page's InstallManualDrivers takes the driver's file from there and hands it
        /// to the installer through the download checks, which refuse a file the download manager did not fetch, so
        /// no status is answered. An empty selection is not acted on.
        /// </summary>
        [Fact]
        public void ManualDriversAreInstalledFromTheManualDriverFolder()
        {
            using (var agent = new Agent())
            using (var server = new CatalogServer.CatalogServer(Path.Combine(agent.Root, "www")))
            {
                StartWithUpdateService(agent, server, Package(server, 'B', "Audio driver", false));
                using (var ui = new AgentClient(agent, ClientSource.UIProcess))
                {
                    ui.Send("DriversDownload", "Start");
                    Assert.True(ui.Receive(m => m.MessageHeader.Command == "ScanStatus" && "100".Equals(m.MessageHeader.Progress?["CurrentProgress"]), TimeSpan.FromMinutes(1)) != null, agent.Tail());
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"SupportAssist\Client\Drivers");
                    string record = Assert.Single(agent.Sql("SELECT RecordID FROM DriverDetails WHERE IsManual = 1 AND LocalFolder = @p0", folder));

                    ui.Send("DriversDownload", "InstallManualDrivers", new Dictionary<string, object> { { "DriversListToAction", new JArray() } });
                    ui.Send("DriversDownload", "InstallManualDrivers", new Dictionary<string, object> { { "DriversListToAction", new JArray(new JObject { ["RecordID"] = record }) } });
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("File check points not met!"), TimeSpan.FromSeconds(30)), agent.Tail());
                    Assert.Contains("with arguments as : " + folder.Replace(@"\", "//") + "/Audio_driver.exe is System.ArgumentException", agent.Log);
                    Assert.Single(Regex.Matches(agent.Log, "Installing manual drivers"));
                    Assert.Null(ui.Receive(m => m.MessageHeader.Command == "ManualInstallationStatus", TimeSpan.FromSeconds(2)));
                }
                agent.Stop();
            }
        }

        /// <summary>
        /// Starts the agent (first run) with the update service's stand-in offering these packages and the
        /// connectivity check answered by the server; the service's folder.
        /// </summary>
        private static string StartWithUpdateService(Agent agent, CatalogServer.CatalogServer server, params object[] packages)
        {
            string service = Path.Combine(agent.Root, "update-service");
            Directory.CreateDirectory(service);
            File.WriteAllText(Path.Combine(service, "catalog.json"), JsonConvert.SerializeObject(new { Supported = true, Updates = packages }));
            File.WriteAllText(Path.Combine(server.Root, "connected"), "yes");
            agent.Variables["OBVIRIA_UPDATE_SERVICE"] = service;
            agent.ServerSetting("ConnectivityTestUrl", server.BaseUrl + "connected");
            // The first-run set-up leaves the proxy setting that the connectivity check reads.
            agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
            agent.Start();
            return service;
        }

        /// <summary>
        /// A package of the update service's catalog whose file the download server serves (with a wrong hash
        /// when asked).
        /// </summary>
        private static object Package(CatalogServer.CatalogServer server, char id, string name, bool wrongHash)
        {
            string file = "packages/" + id + "/" + name.Replace(' ', '_') + ".exe";
            byte[] content = new byte[300 * 1024 + id];
            new Random(id).NextBytes(content);
            Directory.CreateDirectory(Path.Combine(server.Root, "packages", id.ToString()));
            File.WriteAllBytes(Path.Combine(server.Root, file), content);
            string hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = BitConverter.ToString(sha.ComputeHash(content)).Replace("-", "");
            }
            return new
            {
                Identifier = Guid.NewGuid(), ReleaseId = new string(id, 40), Name = name, VendorVersion = "2.0", TorritixVersion = "2.0",
                ReleaseDate = "2024-01-01", Criticality = "Urgent", ComponentType = "DRVR", ComponentTypeName = "Driver", Category = "AU", CategoryName = "Audio",
                IsInventoryComponent = true, DownloadUri = server.BaseUrl + file, File = file, FileSize = content.Length,
                HashValue = wrongHash ? new string('0', 64) : hash, HashAlgorithm = "SHA256", Description = name, IsRebootRequiredToContinue = false
            };
        }
    }
}
