/*
 * Groups fixed string values for the data access layer; because they are const, their values are
 * copied into each assembly that reads them at compile time.
 */
namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public class DataAccessConstants
    {
        public const string CleanFiles = "CLEANFILES";
        public const string Scan = "SCAN";
        public const string ManualContext = "MANUAL";
        public const string ScanStatusComplete = "COMPLETE";
        public const string OptimizeNetwork = "OPTIMIZENETWORK";
        public const string TunePerformance = "TUNEPERFORMANCE";
        public const string TechDirect = "TECHDIRECT";
        public const string ScheduledLaunchContext = "SCHEDULED";
        public const string Security = "SECURITY";
        /// <summary>
        /// Unlike the upper-case codes around it, this value is a mixed-case phrase, so code that
        /// matches it case-sensitively needs the text exactly as written.
        /// </summary>
        public const string SecurityForHB = "Remove Viruses and Malware";
        public const string BSODScan = "BSOD";
        public const string ScanError = "ERROR";
        public const string HardwareTest = "HARDWARETEST";
        public const string EsupportWebContext = "WEB";
    }
}
