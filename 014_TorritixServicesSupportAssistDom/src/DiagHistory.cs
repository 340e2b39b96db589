/*
 * Stores a diagnostics run for the history. Run-level script fields sit on DiagHistory, and each
 * device test gets one DiagHistoryList entry in DiagDetails. Apart from CreatedDateTime, every
 * value here is kept as text, including durations and flags.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A diagnostics run kept in the history, with one line per device test.
    /// </summary>
    public class DiagHistory
    {
        public string SourceType { get; set; }
        public string LaunchContext { get; set; }
        public string ScriptResult { get; set; }
        public string ScriptResultKey { get; set; }
        public string ScriptDuration { get; set; }
        public string ScriptFullResultsLocation { get; set; }
        public string IndividualScanType { get; set; }
        /// <summary>
        /// This is the only typed date. A new DiagHistory holds DateTime.MinValue until it is set.
        /// </summary>
        public DateTime CreatedDateTime { get; set; }
        /// <summary>
        /// The class never creates this list, so it stays null until a caller assigns one.
        /// </summary>
        public List<DiagHistoryList> DiagDetails { get; set; }
    }

    public class DiagHistoryList
    {
        public string DeviceId { get; set; }
        public string ParentDeviceId { get; set; }
        public string ParentPID { get; set; }
        public string TestName { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string Capabilities { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string CatagoryId { get; set; }
        public string Category { get; set; }
        public string ScriptKey { get; set; }
        public string ScriptName { get; set; }
        /// <summary>
        /// Duration and TestDuration are separate text fields, and nothing here relates them.
        /// </summary>
        public string Duration { get; set; }
        public string TestDuration { get; set; }
        public string FullResultsLocation { get; set; }
        public string DeviceResult { get; set; }
        public string DeviceResultKey { get; set; }
        public string TestResult { get; set; }
        public string TestResultKey { get; set; }
        public string CustomerErrorCode { get; set; }
        /// <summary>
        /// This is a text flag, not a bool, so callers must parse it.
        /// </summary>
        public string IsLogicalDevice { get; set; }
    }
}
