/*
 * Checks the DDV jobs against XML files written by the tests. Alert and Alerts build the alert
 * XML, Write puts each file in a fresh folder under the database root, and Transformer builds a
 * reader with default settings. The summary test alone goes through the probe, because the device
 * details must be saved to and read from the agent database. The watcher and performance-mode
 * tests work on fixed folders and an environment variable instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DDVCollectorSvcApiLib2;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.Tests;
using Xunit;

namespace Torritix.Services.SupportAssist.LormeNo.Tests
{
    /// <summary>
    /// The DDV jobs on files the tests write into a DDV data folder: the archive-folder watcher,
    /// alert files to alerts, the summary to stored device details, the collector's performance mode.
    /// </summary>
    public class DdvTests : IClassFixture<AgentDatabase<DdvProbe>>
    {
        /// <summary>
        /// Shared by the class; only Root and Run are used here.
        /// </summary>
        private readonly AgentDatabase<DdvProbe> database;

        public DdvTests(AgentDatabase<DdvProbe> database)
        {
            this.database = database;
        }

        /// <summary>
        /// Builds one alert with id 1 and type PeriodicData, and appends the payload after the
        /// message. Unless a time is passed, every alert gets the same default time, which appears
        /// in the expected TimeStamp column.
        /// </summary>
        private static string Alert(string ruleGuid, string payload, string time = "2024-03-01T10:00:00Z")
        {
            return $"<Alert><AlertId>1</AlertId><RuleGuid>{ruleGuid}</RuleGuid><RuleType>PeriodicData</RuleType>" +
                   $"<DateTime>{time}</DateTime><Message>message of {ruleGuid}</Message>{payload}</Alert>";
        }

        /// <summary>
        /// A null tag leaves out the ServiceTag element altogether rather than writing it empty.
        /// The refusal test depends on that.
        /// </summary>
        private static string Alerts(string serviceTag, params string[] alerts)
        {
            return "<GandalfAlerts>" + (serviceTag == null ? "" : $"<ServiceTag>{serviceTag}</ServiceTag>") + string.Concat(alerts) + "</GandalfAlerts>";
        }

        /// <summary>
        /// Each call gets a new folder, so the repeated file name PC_Alerts_1.xml never collides.
        /// The summary test also passes the folder as the DDV data directory, and that folder holds
        /// only its own file.
        /// </summary>
        private string Write(string name, string xml)
        {
            string folder = Path.Combine(database.Root, "ddv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, xml);
            return file;
        }

        private static DDVDataTransformer Transformer()
        {
            // Default AppSettings, so the service tag comes from the file or the caller. The
            // probe, by contrast, switches on UseSystemServiceTag.
            return new DDVDataTransformer(new DDVAlertReader()) { AppSettings = new AppSettings() };
        }

        [Fact]
        public void NewAlertFilesInTheArchiveFolderAreReportedAndListedFromATimeStamp()
        {
            string folder = Path.Combine(database.Root, "archive");
            var watcher = new DDVFileWatcher(new DDVSettings { DDVDataDirectory = folder });
            // Checked straight after construction, before Start, so it is the constructor that
            // creates the missing folder.
            Assert.True(Directory.Exists(folder));
            var seen = new List<string>();
            // Set only for the alert file, so an event for the summary file cannot end the wait
            // early.
            var alertSeen = new ManualResetEventSlim();
            using (watcher)
            using (watcher.Start().Subscribe(path => { lock (seen) { seen.Add(path); } if (path.EndsWith("Alerts_2.xml")) alertSeen.Set(); }))
            {
                File.WriteAllText(Path.Combine(folder, "PC_Summary_1.xml"), "<DCSA_Summary_Log/>");
                File.WriteAllText(Path.Combine(folder, "PC_Alerts_2.xml"), Alerts("ABC1234"));
                Assert.True(alertSeen.Wait(TimeSpan.FromSeconds(30)), "the new alert file was not reported");
                // Stops the watcher inside the using block, before the subscription and watcher
                // are disposed.
                watcher.Stop();
            }
            lock (seen)
            {
                // Distinct absorbs repeated events for a single write. The summary file must not
                // appear at all.
                Assert.Equal(new[] { Path.Combine(folder, "PC_Alerts_2.xml") }, seen.Distinct());
            }

            // After a restart the files newer than the last one handled are replayed, summaries left out.
            Assert.Equal(new[] { Path.Combine(folder, "PC_Alerts_2.xml") }, watcher.GetFilesFromTimeStamp(DateTime.Now.AddMinutes(-5)));
            // A time five minutes ahead is newer than every file, so nothing is returned.
            Assert.Empty(watcher.GetFilesFromTimeStamp(DateTime.Now.AddMinutes(5)));
        }

        [Fact]
        public void AlertFileGivesOneAlertPerEntryWithWhatItsPayloadCarries()
        {
            // One alert per payload kind: battery, BIOS log, cable, EPSA, BSOD and a summary path.
            // Each maps its data to a different alert field.
            string file = Write("PC_Alerts_1.xml", Alerts("ABC1234",
                Alert("{11111111-1111-1111-1111-111111111111}", "<PeriodicDataBattery><ePPID>CN0BATTERY</ePPID></PeriodicDataBattery>"),
                Alert("{22222222-2222-2222-2222-222222222222}", "<PeriodicDataBiosLog><EventCode>2000-0141</EventCode></PeriodicDataBiosLog>"),
                Alert("{33333333-3333-3333-3333-333333333333}", "<PeriodicDataCableStatus><CableName>HDD0</CableName></PeriodicDataCableStatus>"),
                Alert("{44444444-4444-4444-4444-444444444444}",
                    "<PeriodicDataEPSA><Time>2024-03-02T08:30:00Z</Time><ValidationCode>VC77</ValidationCode><ErrorCode>2000:0142</ErrorCode></PeriodicDataEPSA>"),
                Alert("{55555555-5555-5555-5555-555555555555}",
                    "<PeriodicDataBSOD><BugCheck_String>0x9F (0x3, 0x1, 0x2)</BugCheck_String><BugCheck_TopDriver_FriendlyName>net</BugCheck_TopDriver_FriendlyName>" +
                    "<BugCheck_TopDriver_Version>1.2</BugCheck_TopDriver_Version><BugCheck_TopDriver_ImagePath>net.sys</BugCheck_TopDriver_ImagePath></PeriodicDataBSOD>"),
                Alert("{66666666-6666-6666-6666-666666666666}",
                    "<SingleSummary><SummaryData><Path>Hardware_Info/Battery/ePPID</Path><Data>CN0SUMMARY</Data></SummaryData></SingleSummary>")));

            // ToList reads the whole file once, so the indexes below refer to file order.
            List<Alert> alerts = Transformer().GetAlerts(file).ToList();

            Assert.All(alerts, alert =>
            {
                Assert.Equal("ABC1234", alert.ServiceTag);
                Assert.Equal(ESeverity.Normal, alert.Severity);
                Assert.Equal(ECaseSeverity.NotDefined, alert.CaseSeverity);
                Assert.True(alert.IsScheduledOrMonitoredAlert);
            });
            // Battery and summary payloads fill EPpid, while BIOS event code and cable name go to
            // TrapId. EPSA is reported with its own source and its own Time element, and TrapId is
            // the part of the error code after the colon ("2000:0142" gives "0142"). The BSOD
            // alert fills none of these fields.
            Assert.Equal(new[]
            {
                "DDV:11111111-1111-1111-1111-111111111111::CN0BATTERY:2024-03-01 10:00",
                "DDV:22222222-2222-2222-2222-222222222222:2000-0141::2024-03-01 10:00",
                "DDV:33333333-3333-3333-3333-333333333333:HDD0::2024-03-01 10:00",
                "EPSA:0142:::2024-03-02 08:30",
                "DDV:55555555-5555-5555-5555-555555555555:::2024-03-01 10:00",
                "DDV:66666666-6666-6666-6666-666666666666::CN0SUMMARY:2024-03-01 10:00",
            }, alerts.Select(a => $"{a.EventSource}:{a.TrapId}:{a.EventId}:{a.EPpid}:{a.TimeStamp:yyyy-MM-dd HH:mm}"));
            Assert.Equal("VC77", alerts[3].EpsaValidationCode);
            BSoDAlert bsod = alerts[4].BsoDAlert;
            // The bug-check string "0x9F (0x3, 0x1, 0x2)" splits into the code and three
            // parameters, so Parameter4 stays empty. The driver fields come from the three
            // TopDriver elements.
            Assert.Equal("0x9F|0x3|0x1|0x2||net|1.2|net.sys",
                string.Join("|", bsod.BugCheckCode, bsod.Parameter1, bsod.Parameter2, bsod.Parameter3, bsod.Parameter4, bsod.DeviceName, bsod.DriverVersion, bsod.DriverPath));
        }

        [Fact]
        public void AlertsTakeTheCallersTagAndWithoutAnyTagAreRefused()
        {
            string payload = "<PeriodicDataCableStatus><CableName>HDD0</CableName></PeriodicDataCableStatus>";

            // This overload takes the XML text and a tag. The caller's tag wins over the one in
            // the file.
            Alert alert = Transformer().GetAlerts(Alerts("FILE123", Alert("{11111111-1111-1111-1111-111111111111}", payload)), "CALL123").Single();
            Assert.Equal("CALL123", alert.ServiceTag);

            string untagged = Write("PC_Alerts_1.xml", Alerts(null, Alert("{11111111-1111-1111-1111-111111111111}", payload)));
            // ToList forces the reading, so the ArgumentException is raised inside the Throws call
            // even if GetAlerts reads lazily.
            Assert.Throws<ArgumentException>(() => Transformer().GetAlerts(untagged).ToList());
        }

        [Fact]
        public void SummaryFillsTheDeviceDetailsThatAreStoredAndAlertsThenCarryTheStoredTag()
        {
            string summary = Write("PC_DCSA_Summary_1.xml",
                "<DCSA_Summary_Log><Hardware_Info><System_Service_Tag>ABC1234</System_Service_Tag><System_Type>Laptop</System_Type>" +
                "<System_RAM_GB>16</System_RAM_GB><Processor_Information>Core i7</Processor_Information>" +
                "<Operating_System_Information><EditionID>Professional</EditionID><OSArchitecture>64-bit</OSArchitecture></Operating_System_Information>" +
                "</Hardware_Info></DCSA_Summary_Log>");
            string alerts = Write("PC_Alerts_1.xml", Alerts("FILE123",
                Alert("{11111111-1111-1111-1111-111111111111}", "<PeriodicDataCableStatus><CableName>HDD0</CableName></PeriodicDataCableStatus>")));

            // The folder and the file name go in separately because the summary reader takes the
            // name relative to the DDV data directory.
            string[] read = database.Run(probe => probe.DeviceDetailsFromSummary(Path.GetDirectoryName(summary), Path.GetFileName(summary), alerts));

            // RAM "16" is stored as "16 GB". The last line shows the alert taking ABC1234 from the
            // stored details, not FILE123 from the file.
            Assert.Equal(new[]
            {
                "saved=True",
                "ABC1234:Laptop:16 GB:Core i7:Professional:64-bit",
                // The service tag read as a base-36 number, in groups of three digits.
                "224-531-560-48",
                "ABC1234",
            }, read);
        }

        [Fact]
        public void PerformanceModeIsOnAtTheCollectorWhileItsPeriodLasts()
        {
            string home = Path.Combine(database.Root, "collector");
            // Process-wide variable that points the collector home at a test folder, where the
            // requests file is expected.
            Environment.SetEnvironmentVariable("DDV_COLLECTOR_HOME", home);
            string requests = Path.Combine(home, "PerformanceMode.txt");
            var mode = new DDVPerformanceMode();
            // PeriodInWeek 2 is 14 days, and an update 13 days ago is still inside the period, so
            // the mode is on and the file lists the SupportAssist request.
            var settings = new DDVPerfSettings { PerformanceModeEnabled = true, PeriodInWeek = 2, SettingUpdatedOn = DateTime.Now.AddDays(-13) };

            Assert.True(mode.SetDDVPerformanceMode(mode.IsDDVPerformanceModeEnabled(settings)));
            Assert.Equal(new[] { "SupportAssist" }, File.ReadAllLines(requests));

            // At 15 days the period has passed, so the mode is off and the request line is
            // removed, leaving the file empty.
            settings.SettingUpdatedOn = DateTime.Now.AddDays(-15);
            Assert.True(mode.SetDDVPerformanceMode(mode.IsDDVPerformanceModeEnabled(settings)));
            Assert.Empty(File.ReadAllLines(requests));

            // No period: on for as long as it is enabled.
            settings.PeriodInWeek = 0;
            Assert.True(mode.IsDDVPerformanceModeEnabled(settings));
            settings.PerformanceModeEnabled = false;
            Assert.False(mode.IsDDVPerformanceModeEnabled(settings));
            // Null settings count as disabled rather than throwing.
            Assert.False(mode.IsDDVPerformanceModeEnabled(null));
        }
    }
}
