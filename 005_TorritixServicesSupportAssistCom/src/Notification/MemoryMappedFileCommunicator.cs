namespace Torritix.Services.SupportAssist.CommonUtilities.Notification
{
    using System.IO.MemoryMappedFiles;
    using System.Text;

    /// <summary>
    /// Writes messages into a memory-mapped file shared with another process (the user-journey test
    /// harness): each message as its UTF-8 byte count (Int32) followed by the bytes, at WritePosition, which
    /// then moves past it. ReadPosition marks where the other side's messages start.
    /// </summary>
    public class MemoryMappedFileCommunicator
    {
        private readonly MemoryMappedViewAccessor _view;

        public MemoryMappedFileCommunicator(MemoryMappedFile file)
        {
            this._view = file.CreateViewAccessor();
        }

        public long ReadPosition { get; set; }

        public long WritePosition { get; set; }

        public void Write(string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message ?? string.Empty);
            this._view.Write(this.WritePosition, data.Length);
            this._view.WriteArray(this.WritePosition + sizeof(int), data, 0, data.Length);
            this.WritePosition += sizeof(int) + data.Length;
        }
    }
}
