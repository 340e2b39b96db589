namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for the diag message
    /// </summary>
    public enum ERunDiags
    {
        /// <summary>
        /// Keys used in run diags messages.
        /// </summary>
        ParentPID,
        ParentWindowHandle,
        Script,
        DeviceID,
        Message,
        Type,
        ScanName
    }
}
