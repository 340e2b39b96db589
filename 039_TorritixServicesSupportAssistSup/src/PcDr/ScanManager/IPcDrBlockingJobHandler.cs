namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager
{
    /// <summary>
    /// This interface defines the contract for PCDR blocking job handler
    /// </summary>
    public interface IPcDrBlockingJobHandler
    {
        /// <summary>
        /// Starts the waiting blocking call.
        /// </summary>
        void StartWaitingBlockingCall();

        /// <summary>
        /// Stops the waiting blocking call.
        /// </summary>
        void StopWaitingBlockingCall();

        /// <summary>
        /// Calls the enumeration.
        /// </summary>
        void SendEnumerationCall();
    }
}
