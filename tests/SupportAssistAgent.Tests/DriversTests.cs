using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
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
                string service = Path.Combine(agent.Root, "update-service");
                Directory.CreateDirectory(service);
                File.WriteAllText(Path.Combine(service, "catalog.json"), JsonConvert.SerializeObject(new { Supported = true, Updates = new[] { Package(server, 'B', "Audio driver", false), Package(server, 'C', "Touchpad driver", true), Package(server, 'D', "Dock driver", false) } }));
                File.WriteAllText(Path.Combine(server.Root, "connected"), "yes");
                agent.Variables["OBVIRIA_UPDATE_SERVICE"] = service;
                agent.ServerSetting("ConnectivityTestUrl", server.BaseUrl + "connected");
                // The first-run set-up leaves the proxy setting that the connectivity check reads.
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                agent.Start();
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
