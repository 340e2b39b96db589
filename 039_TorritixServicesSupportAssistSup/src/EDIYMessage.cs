/*
 * Names the fields of the DIY message, with implicit values 0 (Type) to 25 (ElapsedTime) in
 * declaration order.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for the DIY message
    /// </summary>
    public enum EDIYMessage
    {
        Type,
        JobId,
        Info,
        Users,
        MaxValue,
        CurrValue,
        CurrentTask,
        TroubleshootJobID,
        OptimizationsAvailable,
        OptimizationsDone,
        /// <summary>
        /// Several counters, such as OptimizationsDone, are followed directly by a matching List
        /// member, so each count key sits next to its list key.
        /// </summary>
        OptimizationsDoneList,
        ScannedFiles,
        ScannedFilesList,
        DeletedFiles,
        DeletedFilesList,
        ScannedSpace,
        ScannedSpaceList,
        SpaceRecovered,
        SpaceRecoveredList,
        RebootRequired,
        VirusDetected,
        VirusDeleted,
        SpywareDetected,
        SpywareDeleted,
        VirusDetailList,
        ElapsedTime
    }
}
