// Server side of the agent's named pipe (the wire format is described in 014's
// CommunicationPipeClientHelper): each request line, a ClientRequest in JSON, is run through the
// workflow engine by the API message communicator, and its reply (a ClientRequest in JSON, the bare value
// for IsUIRunningAutoupdateCheck, or a text starting with "error") is written back as one line.
namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.WebServiceInfrastructure;

    public sealed class CommunicationPipeServerHelper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommunicationPipeServerHelper), string.Empty);

        /// <summary>
        /// No byte-order mark, so the first reply line the client reads starts with the reply
        /// itself and not with marker bytes.
        /// </summary>
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        private readonly object _lock = new object();

        private CancellationTokenSource _stop;

        private IApiMessageCommunicator _communicator;

        private CommunicationPipeServerHelper()
        {
        }

        public static CommunicationPipeServerHelper Instance { get; } = new CommunicationPipeServerHelper();

        /// <summary>
        /// The pipe's name (the clients' one unless a test sets another).
        /// </summary>
        public string PipeName { get; set; } = CommunicationPipeClientHelper.PipeName;

        /// <summary>
        /// Starts accepting clients once; a second call while the server runs is ignored and keeps
        /// the first communicator.
        /// </summary>
        public void InitializePipeServer(IApiMessageCommunicator apiMessageCommunicator)
        {
            lock (_lock)
            {
                if (_stop != null)
                {
                    return;
                }
                _communicator = apiMessageCommunicator;
                _stop = new CancellationTokenSource();
                // The loop gets its own copy of the token, so StopPipeService clearing _stop does
                // not stop the loop from seeing the cancellation.
                CancellationToken token = _stop.Token;
                Task.Run(() => AcceptLoop(token));
                Logger.Info("Pipe server started on " + PipeName);
            }
        }

        public void StopPipeService()
        {
            lock (_lock)
            {
                _stop?.Cancel();
                // Clearing _stop lets a later InitializePipeServer start a new accept loop.
                _stop = null;
            }
        }

        private async Task AcceptLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // A fresh server instance per client, with the instance limit at its maximum, so a
                // new client can connect while earlier ones are still being served.
                var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    // Cancelling the token ends the wait with an exception, which ends the loop in
                    // the catch below.
                    await pipe.WaitForConnectionAsync(token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    pipe.Dispose();
                    // A stop is expected and not logged; any other failure ends accepting for
                    // good.
                    if (!token.IsCancellationRequested)
                    {
                        Logger.Error("Pipe server stopped accepting: " + ex.Message);
                    }
                    return;
                }
                // The connection is served on its own task so the loop can go straight back to
                // waiting for the next client.
                Task serve = Task.Run(() => Serve(pipe, token));
            }
        }

        private void Serve(NamedPipeServerStream pipe, CancellationToken token)
        {
            using (pipe)
            using (var reader = new StreamReader(pipe, Utf8, false, 4096, true))
            using (var writer = new StreamWriter(pipe, Utf8, 4096, true) { NewLine = "\n" })
            {
                try
                {
                    string line;
                    // Ends when the client closes its end (ReadLine returns null). The token is
                    // checked only between lines, so a stop does not interrupt a ReadLine that is
                    // waiting.
                    while (!token.IsCancellationRequested && (line = reader.ReadLine()) != null)
                    {
                        writer.WriteLine(Answer(line));
                        // Flushed after each reply so the waiting client gets it at once and not
                        // when the buffer fills.
                        writer.Flush();
                    }
                }
                catch (IOException ex)
                {
                    // A client that disconnects while a line is read or written only ends this
                    // connection.
                    Logger.Debug("Pipe client gone: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Never throws: every failure comes back as a text starting with "error", so one bad
        /// request does not close the connection.
        /// </summary>
        private string Answer(string line)
        {
            try
            {
                ClientRequest request = JsonConvert.DeserializeObject<ClientRequest>(line);
                // A JSON "null" or a blank line deserializes to null.
                if (request == null || string.IsNullOrEmpty(request.RequestType))
                {
                    return "error: no request type";
                }
                ClientRequest reply = _communicator.SendRequest(request, ClientSource.Pipe);
                // The request type is compared with the enum member's name, so the match is exact
                // and case-sensitive.
                if (reply != null && request.RequestType == ClientApi.IsUIRunningAutoupdateCheck.ToString())
                {
                    // The installer (040's CheckIfSAUIIsVisible) reads this reply as a bare True/False.
                    return reply.Response?.FirstOrDefault()?.Value ?? "error: no value";
                }
                return reply == null ? "error: no reply to " + request.RequestType : JsonConvert.SerializeObject(reply);
            }
            catch (Exception ex)
            {
                Logger.Error("Pipe request failed", ex);
                return "error: " + ex.Message;
            }
        }
    }
}
