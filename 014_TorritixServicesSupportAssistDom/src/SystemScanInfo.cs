/*
 * Nests the scan history in three levels: a SystemScanInfo lists its Scans, each Scan lists the
 * HardwareScans of its devices, and each HardwareScan lists its Tests. Every value, dates and
 * results included, is held as a string, so callers parse or compare the text themselves.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Hardware scan history reported by the diagnostics engine: runs, their scripts, the devices
    /// tested and the tests.
    /// </summary>
    public class SystemScanInfo
    {
        public string DateTime { get; set; }
        public string Status { get; set; }
        public List<Scan> Scans { get; set; }
    }

    public class Scan
    {
        public string ScriptName { get; set; }
        public string ScanType { get; set; }
        public string OveralResult { get; set; }
        public string ScanDateTimeFinished { get; set; }
        public string ScriptId { get; set; }
        public List<HardwareScan> HardwareScans { get; set; }
    }

    public class HardwareScan
    {
        public string Device { get; set; }
        /// <summary>
        /// DeviceTestResult is kept apart from the per-test results in Tests; no code here derives
        /// one from the other.
        /// </summary>
        public string DeviceTestResult { get; set; }
        public List<HardwareScanTest> Tests { get; set; }
    }

    public class HardwareScanTest
    {
        public string TestName { get; set; }
        public string TestResult { get; set; }
        public string ErrorCode { get; set; }
    }
}
