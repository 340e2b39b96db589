namespace Torritix.Services.SupportAssist.CommonUtilities.Notification
{
    using System;

    /// <summary>
    /// EventArgs for memory mapped data received
    /// </summary>
    public class MemoryMappedDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the Data
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Initializes a new instance of the MemoryMappedDataReceivedEventArgs class
        /// </summary>
        /// <param name="data">data read from memory mapped file</param>
        /// <param name="length">Length of the data read</param>
        public MemoryMappedDataReceivedEventArgs(byte[] data, long length)
        {
            if (data != null)
            {
                // Copies only the first length bytes, so later writes to the source buffer don't
                // change Data. length must not exceed data.Length, or Array.Copy throws. Null data
                // leaves Data null.
                this.Data = new byte[length];
                Array.Copy(data, this.Data, length);
            }
        }
    }
}
