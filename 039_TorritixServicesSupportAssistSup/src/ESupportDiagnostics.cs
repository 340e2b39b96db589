namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for Support Diagnostic Results
    /// </summary>
    public enum ESupportDiagnostics
    {
        /// <summary>
        /// Keys used in support diagnostic results.
        /// </summary>
        ResultXMLPath,
        HardwareCategory,
        SoftwareCategory,
        Language,
        Page,
        SysInfoRetCode,
        FixBSODIssues
    }
}
