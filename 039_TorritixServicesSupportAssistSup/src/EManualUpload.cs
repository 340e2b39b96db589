namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// For Mannual Upload
    /// </summary>
    public enum EManualUpload
    {
        /// <summary>
        /// Key for the manual upload status.
        /// </summary>
        UploadStatus
    }
}
