/*
 * Names the fields of the clean-files message; the 26 members take implicit values 0 to 25 in
 * declaration order, so inserting or reordering them shifts the number of every later member.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// This enum for clean files feature
    /// </summary>
    public enum ECleanFiles
    {
        JobId,
        LineNo,
        DateTime,
        LogEntry,
        Level,
        MaxValue,
        CurrValue,
        CurrentTask,
        Users,
        ScanJobId,
        FixParam,
        ElapsedTime,
        FixesAvailable,
        FixesDone,
        FilesScanned,
        VirusDetected,
        VirusDeleted,
        SpywareDetected,
        SpywareDeleted,
        MarkedForDeletion,
        TotalUnknowns,
        UploadedtoSGS,
        RebootRequired,
        SpywareMarkedToDelete,
        NotoficatonJobID,
        ScanName
    }
}
