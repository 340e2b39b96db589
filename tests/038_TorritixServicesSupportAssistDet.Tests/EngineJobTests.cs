/*
 * Tests the dashboard requests that the agent's engine answers, against one AgentEngine that xUnit
 * builds once for the class and disposes after its last test. A test first saves data through
 * EngineProbe in the agent's domain, has the engine answer with AskTheEngine or
 * AskThroughTheWrapper, and only then sends the page's HTTP request to engine.BaseUrl. The service
 * builds that reply from what its handler kept. The saved drivers and alerts stay in the shared
 * database for the later tests. The PcDr test instead connects a PcDrEngine to the agent's
 * websocket and reads the wrapper's answer directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.DetectAdminService.Helper;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Xunit;

namespace Torritix.Services.SupportAssist.DetectAdminService.Tests
{
    /// <summary>
    /// The dashboard's requests that the detect service answers through the agent's engine, tried from
    /// just behind the Bootstrapper.dll signature check: the agent's data go in through its own DataAccess,
    /// the engine answers the request from them, and the page's HTTP request reads the service's reply.
    /// </summary>
    public class EngineJobTests : IClassFixture<AgentEngine>
    {
        private readonly AgentEngine engine;

        public EngineJobTests(AgentEngine engine)
        {
            this.engine = engine;
        }

        [Fact]
        public void DriverListComesFromTheAgentsLastScan()
        {
            // The drivers cross into the agent's domain as JSON; one has a release date and one
            // has null, so that both forms of the date are checked.
            Assert.True(engine.Run(p => p.SaveDrivers(JsonConvert.SerializeObject(new[] { Driver("DRV-NIC", "2023-03-01"), Driver("DRV-AUD", null) }))));
            engine.Run(p =>
            {
                // The handler named has to be the one for this request, since it keeps the reply
                // that GetDeviceDriverInfoFromSA later reads. Run needs a result, hence the true.
                p.AskTheEngine("ResponseEventHandler_OnDriverDetails", DetectUtility.DriverInfoForDashboard.MessageID, DetectUtility.DriverInfoForDashboard.Command);
                return true;
            });

            // Data fails unless success is true, then returns the data object.
            JObject data = Data("GetDeviceDriverInfoFromSA");

            // The machine from the service's own inventory scan, the updates from the agent.
            Assert.Equal("lat5490", (string)data["ProductCode"]);
            Assert.Equal("TAG0038", (string)data["ServiceTag"]);
            // The updates are expected in the order they were saved.
            Assert.Equal(new[] { "DRV-NIC", "DRV-AUD" }, data["Updates"].Select(u => (string)u["DriverId"]));
            JToken nic = data["Updates"][0];
            Assert.Equal("DRV-NIC title", (string)nic["DriverTitle"]);
            // The saved 2023-03-01 comes back as a long date; the null date at index 1 comes back
            // as an empty string.
            Assert.Equal("Wednesday, March 01, 2023", (string)nic["DriverReleaseDate"]);
            Assert.Equal("", (string)data["Updates"][1]["DriverReleaseDate"]);
            JToken file = Assert.Single(nic["DriverFiles"]);
            Assert.Equal("DRV-NIC.exe", (string)file["FileName"]);
            Assert.Equal("http://127.0.0.1/DRV-NIC.exe", (string)file["DownloadUrl"]);
            // Id is taken from DriverUniqeID, which Driver sets to 7.
            Assert.Equal("7", (string)file["Id"]);
        }

        [Fact]
        public void HardwareAlertsComeFromTheAgentsAlerts()
        {
            DateTime time = DateTime.Now.AddDays(-1).Date.AddHours(13);
            // One alert per source, each with its own ODE id, under a single batch that SaveAlerts
            // marks not processed.
            Assert.True(engine.Run(p => p.SaveAlerts("batch-038", new[]
            {
                Alert("ePSA", "2000-0141", "event-1", "VC-17", "ODE-1", time),
                Alert("PcDr", "HardDrive", "SmartTest", null, "ODE-2", time),
                Alert("DDV", "{0F8A3C4E-1B2D-4E5F-9A8B-7C6D5E4F3A2B}", "event-3", null, "ODE-3", time),
            })));
            engine.Run(p =>
            {
                p.AskTheEngine("ResponseEventHandler_OnAlertDetails", DetectUtility.HardwareInfoForDashboard.MessageID, DetectUtility.HardwareInfoForDashboard.Command);
                return true;
            });

            JArray alerts = (JArray)JObject.Parse(Get("GetHardwareAlertsInformation"))["data"];

            // The order of the reply isn't relied on: the alerts are sorted by ODE id, so ODE-1,
            // ODE-2 and ODE-3 line up with ePSA, PcDr and DDV.
            JToken[] ordered = alerts.OrderBy(a => (string)a["ODEDiagnosticId"]).ToArray();
            Assert.Equal(new[] { "ODE-1", "ODE-2", "ODE-3" }, ordered.Select(a => (string)a["ODEDiagnosticId"]));
            Assert.Equal(new[] { "ePSA", "PcDr", "DDV" }, ordered.Select(a => (string)a["Type"]));
            Assert.All(ordered, a => Assert.Equal(time.ToString("yyyy-MM-dd HH:mm:ssz"), (string)a["Date"]));
            // Each source's trap id goes where the page looks for it.
            Assert.Equal(("VC-17", "2000-0141"), ((string)ordered[0]["ValidationCode"], (string)ordered[0]["ErrorCode"]));
            // For PcDr the trap id becomes Component and the event id becomes TestName.
            Assert.Equal(("HardDrive", "SmartTest"), ((string)ordered[1]["Component"], (string)ordered[1]["TestName"]));
            Assert.Equal("{0F8A3C4E-1B2D-4E5F-9A8B-7C6D5E4F3A2B}", (string)ordered[2]["GUID"]);
            // For DDV the trap id appears as GUID and no ErrorCode is set.
            Assert.Null((string)ordered[2]["ErrorCode"]);
        }

        [Fact]
        public void SystemInfoAndThenAMemoryDiagnosisComeFromThePcDrEngineThroughTheWrapper()
        {
            // The PcDr engine gets its own temp folder and is disposed at the end of the using
            // block.
            using (var pcdr = new PcDrEngine.PcDrEngine(Path.Combine(Path.GetTempPath(), "038-pcdr-" + Guid.NewGuid().ToString("N"))))
            {
                // From just behind the engine's pipe check: its data connection to the agent's websocket.
                pcdr.Connect(engine.WssPort, Guid.NewGuid().ToString());
                // The request is sent only once the agent's session manager reports the PcDr
                // client as connected (waits up to 30 s).
                Assert.True(engine.Run(p => p.PcDrConnected()));

                // GetSystemInfoFromCore gets no extra arguments; AskThroughTheWrapper puts the
                // request first only when the method's first parameter is a BaseModel.
                string reply = engine.Run(p => p.AskThroughTheWrapper("GetSystemInfo", null, "GetSystemInfoFromCore"));

                Assert.Contains("<SysInfoRetCode>0</SysInfoRetCode>", reply);
                // The machine name in the reply comes from the PcDr engine's answer.
                Assert.Contains("<Value>" + Environment.MachineName + "</Value>", reply);

                // The agent has ended the engine's session; the page's next request, StartDiagnosisFlow?hardware=Memory,
                // has a session of its own (again from just behind the pipe check).
                Assert.True(engine.Run(p => p.PcDrConnected(false)));
                // A new connection id, so that the second request has a session of its own.
                pcdr.Connect(engine.WssPort, Guid.NewGuid().ToString());
                Assert.True(engine.Run(p => p.PcDrConnected()));
                // The message mirrors the page's StartDiagnosisFlow?hardware=Memory query, and
                // hardware=Memory follows the request as the method's argument.
                string diagnosis = engine.Run(p => p.AskThroughTheWrapper("RunDiagnostics",
                    new Dictionary<string, object> { { "Language", "en-US" }, { "HardwareCategory", "Memory" }, { "SoftwareCategory", "" } }, "PerformDiagnosisThroughCore", "hardware=Memory"));

                Assert.Contains("<SysInfoRetCode>0</SysInfoRetCode>", diagnosis);
                Assert.Contains("Memory pattern", diagnosis);
            }
        }

        private static DriverDetails Driver(string id, string released)
        {
            return new DriverDetails
            {
                DriverId = id, DriverTitle = id + " title", DriverReleaseDate = released, DriverTypeName = "Driver", Type = "WIN64",
                FileName = id + ".exe", DownloadUrl = "http://127.0.0.1/" + id + ".exe", DriverUniqeID = "7", DriverFormat = "exe"
            };
        }

        /// <summary>
        /// TAG0038 matches the serial number in the WMI repository; the ODE id rides on a NotNeeded
        /// recommendation and tells the alerts apart.
        /// </summary>
        private static Alert Alert(string source, string trapId, string eventId, string validationCode, string diagnosticId, DateTime time)
        {
            return new Alert("TAG0038")
            {
                EventSource = source, TrapId = trapId, EventId = eventId, EpsaValidationCode = validationCode, TimeStamp = time,
                Severity = ESeverity.CRITICAL, Message = "failing", Commodity = "HardDrive",
                RecommendationDetails = new RecommendationDetails { Status = ERecommendationStatus.NotNeeded, ODEDiagnosticId = diagnosticId }
            };
        }

        private JObject Data(string job)
        {
            JObject reply = JObject.Parse(Get(job));
            Assert.True((bool)reply["success"]);
            return (JObject)reply["data"];
        }

        /// <summary>
        /// Unlike DetectHost.Get, this goes to the agent domain's host and makes no status
        /// assertion of its own; a non-success status still throws from GetResponse.
        /// </summary>
        private string Get(string job)
        {
            var request = (HttpWebRequest)WebRequest.Create(engine.BaseUrl + job);
            request.Timeout = 60000;
            request.ReadWriteTimeout = 60000;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
