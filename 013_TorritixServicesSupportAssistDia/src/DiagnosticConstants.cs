namespace Torritix.Services.SupportAssist.DiagnosticDataProvider
{
    /// <summary>
    /// Contains constants needed for the Diagnostic execution
    /// </summary>
    public sealed class DiagnosticConstants
    {
        /// <summary>
        /// Value to specify the file type as System Info to access the diagnostics path
        /// </summary>
        public const string SysInfoFileType = "device";

        /// <summary>
        /// Value to specify the file type as Diagnostic Info to access the diagnostics path
        /// </summary>
        public const string DiagsInfoFileType = "lastscan";

        /// <summary>
        /// Value to specify the file type as Application Crash log to access the diagnostics path
        /// </summary>
        public const string AppCrashInfoFileType = "appcrash";
    }
}
