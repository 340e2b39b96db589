/*
 * Shapes a diagnostics job result. DiagResult carries the job id, one DiagResultScript summary and
 * a list of DeviceResult entries, and each entry lists its DiagResultTest outcomes. All values,
 * including start times and durations, are strings.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.DomainModel;

    public class DiagResult
    {
        public string JobID { get; set; }
        public DiagResultScript Script { get; set; }
        /// <summary>
        /// One entry per device, each with its own Result and ResultKey next to its per-test
        /// results.
        /// </summary>
        public List<DeviceResult> DeviceResults { get; set; }
    }
    public class DiagResultScript
    {
        public string Start { get; set; }
        public string Duration { get; set; }
        public string Result { get; set; }
        public string ResultKey { get; set; }
        public string FullResultsLocation { get; set; }
    }
    /// <summary>
    /// Has the same fields as RunDiagsCompletionTest.
    /// </summary>
    public class DiagResultTest
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Duration { get; set; }
        public string Result { get; set; }
        public string ResultKey { get; set; }
        public string CustomerErrorCode { get; set; }
    }
    public class DeviceResult
    {
        public string DeviceID { get; set; }
        public string Result { get; set; }
        public string ResultKey { get; set; }
        public string Tips { get; set; }
        public List<DiagResultTest> Tests { get; set; }
    }
}
