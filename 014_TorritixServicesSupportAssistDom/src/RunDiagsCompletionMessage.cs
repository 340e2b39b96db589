/*
 * Shapes a run-diagnostics completion message: a job id, a RunDiagsCompletionScript summary and a
 * list of per-device results, each with its tests. These classes repeat the fields of DiagResult,
 * DeviceResult and DiagResultTest under separate names.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.DomainModel;
    public class RunDiagsCompletionTest
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Duration { get; set; }
        public string Result { get; set; }
        public string ResultKey { get; set; }
        public string CustomerErrorCode { get; set; }
    }
    public class RunDiagsCompletionDeviceResult
    {
        public string DeviceID { get; set; }
        public string Result { get; set; }
        public string ResultKey { get; set; }
        public string Tips { get; set; }
        /// <summary>
        /// Each device lists its own test outcomes, and the device Result sits beside them.
        /// </summary>
        public List<RunDiagsCompletionTest> Tests { get; set; }
    }

    public class RunDiagsCompletionMessage
    {
        public string JobID { get; set; }
        public RunDiagsCompletionScript Script { get; set; }
        public List<RunDiagsCompletionDeviceResult> DeviceResults { get; set; }
    }
}
