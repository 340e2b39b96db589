// Client side of the agent service's named pipe, used by the programs beside the agent (034 AppWire,
// 036 Deployment, 040 Installer). The server side is 033's CommunicationPipeServerHelper.
//
// Wire format:
// - the pipe is named "SupportAssistAgentPipe" (PipeName) on the local machine, duplex;
// - the client writes one request: a ClientRequest serialized as JSON on a single line of UTF-8 text
//   (no byte-order mark), ended by "\n";
// - the server answers with one line of UTF-8 text ended by "\n" (a serialized ClientRequest with its
//   Response filled in, or a text starting with "error"); SendRequest returns it without the line end;
// - further requests may follow on the same connection, one reply line each; the client closes the
//   connection (ClosePipe) when done.
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    public class CommunicationPipeClientHelper
    {
        public const string PipeName = "SupportAssistAgentPipe";

        /// <summary>
        /// How long a request waits for the agent to accept the connection.
        /// </summary>
        public const int ConnectTimeoutMilliseconds = 5000;

        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        private NamedPipeClientStream _pipe;
        private StreamReader _reader;
        private StreamWriter _writer;

        /// <summary>
        /// Sends one request line and returns the agent's reply line (empty when the agent closes without
        /// one). Throws when the agent's pipe can't be reached.
        /// </summary>
        public string SendRequest(string request)
        {
            if (_pipe == null)
            {
                _pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
                _pipe.Connect(ConnectTimeoutMilliseconds);
                _reader = new StreamReader(_pipe, Utf8, false, 4096, true);
                _writer = new StreamWriter(_pipe, Utf8, 4096, true) { NewLine = "\n" };
            }
            _writer.WriteLine(request);
            _writer.Flush();
            return _reader.ReadLine() ?? string.Empty;
        }

        public void ClosePipe()
        {
            _reader?.Dispose();
            _writer?.Dispose();
            _pipe?.Dispose();
            _pipe = null;
            _reader = null;
            _writer = null;
        }
    }
}
