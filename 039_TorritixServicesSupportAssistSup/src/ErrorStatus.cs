namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum that holds all different Error type that will be handled from services layer
    /// </summary>
    public enum ErrorStatus
    {
        /// <summary>
        /// Numbering starts at 1001, so InvalidFileFormat is 1002 and UploadFailed is 1003; adding
        /// a member in between shifts every later code.
        /// </summary>
        FileSizeExceeded = 1001,
        InvalidFileFormat,
        UploadFailed,

        /// <summary>
        /// Error numbers of the PcDr engine's enumeration answer (the engine's InvalidState,
        /// UnexpectedSequenceNumber and NotReady).
        /// </summary>
        EnumerationLockTimeout = 20007,
        EnumerationSequenceNumberMismatch = 20010,
        EnumerationCurrentlyBusy = 20011
    }
}
