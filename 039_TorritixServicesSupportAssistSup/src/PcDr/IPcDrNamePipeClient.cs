namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr
{
    /// <summary>
    /// The interface for client
    /// </summary>
    public interface IPcDrNamePipeClient
    {
        /// <summary>
        /// Connects this instance.
        /// </summary>
        void Connect();

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        bool IsConnected { get; }

        /// <summary>
        /// Disposes the pipe stream.
        /// </summary>
        void DisposePipeStream();
    }
}
