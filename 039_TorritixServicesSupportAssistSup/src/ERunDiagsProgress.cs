/*
 * Names the 19 run-diagnostics progress fields, MaxValue 0 to HardwareErrorCodeList 18.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for Run diag progress message
    /// </summary>
    public enum ERunDiagsProgress
    {
        MaxValue,
        CurrValue,
        JobID,
        OverallProgress,
        /// <summary>
        /// TestsCompleted, TestsRunning and TestsQueued are 4, 5 and 6.
        /// </summary>
        TestsCompleted,
        TestsRunning,
        TestsQueued,
        CurrentTask,
        Result,
        Duration,
        ParentPID,
        Type,
        Script,
        Scripts,
        FullResultsLocation,
        ResultKey,
        DeviceResults,
        IsRemediationAvailable,
        HardwareErrorCodeList
    }
}
