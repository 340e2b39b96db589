/*
 * Names the 20 security-scan fields, valued 0 (ScanType) to 19 (ApplyRemnant) in declaration
 * order, so new members must go at the end to keep existing values.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for the security scan
    /// </summary>
    public enum ESecurityScan
    {
        ScanType,
        ScanJobId,
        DataTransmission,
        TroubleshootJobID,
        CheckforLatestDB,
        HashDBPath,
        FixType,
        FixParam,
        Users,
        Fix,
        CurrentTask,
        RebootRequired,
        ScanStage,
        StageStatus,
        Description,
        Path,
        FixesAvailable,
        Ignore,
        ScanName,
        ApplyRemnant
    }
}
