/*
 * Names the ten prep-step fields, Users 0 to JobId 9, by declaration order.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for user repair
    /// </summary>
    public enum EPrepStep
    {
        Users,
        MaxValue,
        CurrValue,
        ApproxTime,
        PrepType,
        /// <summary>
        /// FileCleanup through VirusScan, values 5 to 8, are the four task keys.
        /// </summary>
        FileCleanup,
        PerformanceTuneup,
        NetworkTuneup,
        VirusScan,
        JobId
    }
}
