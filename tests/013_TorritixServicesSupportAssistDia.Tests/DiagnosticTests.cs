using System;
using System.IO;
using Torritix.Services.SupportAssist.Tests;
using Xunit;

namespace Torritix.Services.SupportAssist.DiagnosticDataProvider.Tests
{
    /// <summary>
    /// The diagnostics jobs on system-info and scan logs the tests write: alerts from failed tests,
    /// the aborted and scheduled flags, the manufacturer.
    /// </summary>
    public class DiagnosticTests : IClassFixture<AgentDatabase<DiagnosticsProbe>>
    {
        /// <summary>
        /// Device 3 has its ePPID directly. Device 4's ePPID is empty, so its nested Drive ePPID is
        /// used instead.
        /// </summary>
        private const string SysInfo =
            "<DiagLog><SysInfo><Device index='0'><DeviceType>System</DeviceType><Description>Laptop</Description>" +
            "<Property name='Manufacturer'><Value>Maker Inc.</Value></Property>" +
            "<Device index='3'><DeviceType>HardDrive</DeviceType><Property name='ePPID'><Value>CN0DISK</Value></Property></Device>" +
            "<Device index='4'><DeviceType>HardDrive</DeviceType>" +
            "<Property name='ePPID'><Value></Value><Property name='Drive ePPID'><Value>CN0USB</Value></Property></Property></Device>" +
            "</Device></SysInfo></DiagLog>";

        private readonly AgentDatabase<DiagnosticsProbe> database;
        private readonly DiagnosticDataTransformer transformer = new DiagnosticDataTransformer(new DiagnosticDataReader(), new NoDeviceDetails());

        public DiagnosticTests(AgentDatabase<DiagnosticsProbe> database)
        {
            this.database = database;
        }

        /// <summary>
        /// The GUID's part before the first underscore becomes the alert's test id. Only the error
        /// code's part before the dash appears, so 2000-0141 gives 2000.
        /// </summary>
        private static string Run(string guid, int index, string type, string description, string capability, string result, string code = "2000-0141")
        {
            return $"<TestRun><Test GUID='{guid}'/><Device index='{index}'><DeviceType>{type}</DeviceType><Description>{description}</Description>" +
                   $"<Capability>{capability}</Capability></Device><Action><Time>2024-03-01T10:00:00Z</Time></Action>" +
                   $"<TestResult EnglishResult='{result}'>{result.ToLower()}</TestResult><CustomerErrorCode>{code}</CustomerErrorCode></TestRun>";
        }

        private static string Diags(string test, params string[] diagInfos)
        {
            // A null test leaves out the leading DiagInfo with the requested test. Each further
            // argument becomes its own DiagInfo, so "" gives one with no runs.
            return $"<DiagLog>" + (test == null ? "" : $"<DiagInfo><Tests><Test>{test}</Test></Tests></DiagInfo>") +
                   string.Concat(Array.ConvertAll(diagInfos, runs => $"<DiagInfo>{runs}</DiagInfo>")) + "</DiagLog>";
        }

        private string Write(string xml)
        {
            // Each call gets a fresh name, so logs from different tests in the shared folder never
            // collide.
            string file = Path.Combine(database.Root, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, xml);
            return file;
        }

        [Fact]
        public void FailedTestsBecomeAlertsWithTheStoredTagAndTheDevicesEppid()
        {
            // The LCD result is "Fail" in mixed case and still raises an alert.
            string diags = Write(Diags("ScheduledScan-v2",
                Run("ABCD-1234_hdd", 3, "HardDrive", "Internal disk", "SATA", "FAIL") +
                Run("EF01_usb", 4, "HardDrive", "External disk", "USBMassStorage", "FAIL") +
                Run("AAAA_ok", 3, "HardDrive", "Internal disk", "SATA", "PASS"),
                Run("LCD1_panel", 7, "LCD", "Panel", "Backlight", "Fail", "2000-0511") +
                Run("ODD1_drive", 8, "CD-ROM", "Optical drive", "Read", "FAIL", "2000-0177")));
            string sysInfo = Write(SysInfo);

            // The PASS run gives no alert. The device index links each run to its SysInfo device;
            // devices 7 and 8 are not listed there, so their ePPID is empty.
            string[] alerts = database.Run(probe => probe.Alerts("ABC1234", diags, sysInfo));

            // The time keeps only hours and minutes, without seconds or zone.
            Assert.Equal(new[]
            {
                "ABC1234:PCDR:ABCD-1234:2000:HardDrive:CN0DISK:Internal disk:2024-03-01 10:00:Informational:SSPRequest:True",
                // An external drive's failure is raised without trap and event ids.
                "ABC1234:PCDR:::HardDrive:CN0USB:External disk:2024-03-01 10:00:Informational:SSPRequest:True",
                // A panel is not an optical drive.
                "ABC1234:PCDR:LCD1:2000:LCD::Panel:2024-03-01 10:00:Informational:SSPRequest:True",
                "ABC1234:PCDR:ODD1:2000:OpticalDrive::Optical drive:2024-03-01 10:00:Informational:SSPRequest:True",
            }, alerts);
        }

        [Fact]
        public void RunIsAbortedWhenAnyResultSaysSoOrThereIsNoLog()
        {
            Assert.True(transformer.IsDiagsAborted(Write(Diags(null,
                Run("A_1", 3, "HardDrive", "Internal disk", "SATA", "PASS"),
                Run("B_1", 3, "HardDrive", "Internal disk", "SATA", "User Aborted")))));
            Assert.False(transformer.IsDiagsAborted(Write(Diags(null,
                Run("A_1", 3, "HardDrive", "Internal disk", "SATA", "PASS") + Run("B_1", 3, "HardDrive", "Internal disk", "SATA", "FAIL")))));
            // A missing log counts as aborted.
            Assert.True(transformer.IsDiagsAborted(Path.Combine(database.Root, "missing.xml")));
        }

        [Fact]
        public void RunIsAbortedWhenALaterDiagInfoHasNoTestRuns()
        {
            Assert.True(transformer.IsDiagsAborted(Write(Diags(null,
                Run("A_1", 3, "HardDrive", "Internal disk", "SATA", "PASS"), "",
                Run("B_1", 3, "HardDrive", "Internal disk", "SATA", "User Aborted")))));
        }

        [Fact]
        public void ScanIsScheduledWhenAScheduledScanWasAskedFor()
        {
            string run = Run("A_1", 3, "HardDrive", "Internal disk", "SATA", "PASS");
            Assert.True(transformer.IsScheduledScan(Write(Diags("ScheduledScan", run))));
            Assert.False(transformer.IsScheduledScan(Write(Diags("QuickTest", run))));
            // Unlike IsDiagsAborted, a missing file throws here.
            Assert.Throws<InvalidDataException>(() => transformer.IsScheduledScan(Path.Combine(database.Root, "missing.xml")));
        }

        [Fact]
        public void ManufacturerComesFromTheFirstDeviceWithPropertiesElseTheDefault()
        {
            Assert.Equal("Maker Inc.", transformer.GetManufacturer(Write(SysInfo)));
            // The default applies when no device has properties.
            Assert.Equal("Torritix Inc.", transformer.GetManufacturer(Write(
                "<DiagLog><SysInfo><Device index='0'><DeviceType>System</DeviceType></Device></SysInfo></DiagLog>")));
        }

        [Fact]
        public void ManufacturerIsTheDefaultWhenTheFirstDeviceWithPropertiesNamesNone()
        {
            Assert.Equal("Torritix Inc.", transformer.GetManufacturer(Write(
                "<DiagLog><SysInfo><Device index='0'><DeviceType>System</DeviceType><Property name='Model'><Value>Laptop 9</Value></Property></Device></SysInfo></DiagLog>")));
        }
    }
}
