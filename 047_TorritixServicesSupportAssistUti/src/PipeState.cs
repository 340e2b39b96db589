using System.IO.Pipes;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Class for Maintaining the Pipe(StandardOuput of Process) async operation state
    /// </summary>
    internal class PipeState
    {
        /// <summary>
        /// Bytes read from the async Reading
        /// </summary>
        public int bytesRead;

        /// <summary>
        /// Pipe this state reads from; it is set once in the constructor and the other fields hold
        /// one read in progress against it.
        /// </summary>
        public AnonymousPipeServerStream pipeObj;

        /// <summary>
        /// Buffer for the async operation
        /// </summary>
        public byte[] Buffer = new byte[4096];

        /// <summary>
        /// Output string of the PipeReading
        /// </summary>
        public string OutputString;

        /// <summary>
        /// BeginRead Async Operation InterFace
        /// </summary>
        public System.IAsyncResult asyncObj;

        /// <summary>
        /// The 4096-byte buffer is allocated here per instance, so each pipe being read needs its
        /// own state object.
        /// </summary>
        public PipeState(AnonymousPipeServerStream pipe)
        {this.pipeObj = pipe;}

    }
}
