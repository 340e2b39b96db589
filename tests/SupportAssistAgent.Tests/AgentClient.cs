/*
 * Keeps a websocket session with the agent and a log of everything it sends back. The constructor
 * connects, then starts a background loop that rebuilds whole messages from the socket and appends
 * each, as a BaseModel, to a list guarded by its own lock. Send wraps a command in a request
 * envelope, Receive polls that list through Agent.WaitFor, and Received lists it for failure
 * messages. PipeRequest is separate: it sends one JSON line over the agent's named pipe and
 * returns one reply line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    /// <summary>
    /// A client of the agent as the UI is: a websocket connection that sends BaseModel messages and keeps
    /// every message the agent sends back; and the named pipe's one-line client requests.
    /// </summary>
    public sealed class AgentClient : IDisposable
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly List<BaseModel> received = new List<BaseModel>();
        private int sequenceNumber;

        public AgentClient(Agent agent, ClientSource source = ClientSource.SupportAssist)
        {
            Source = source;
            // The wait's result isn't checked, so a slow connect doesn't throw here; if the socket
            // isn't yet Open when ReceiveLoop starts, the loop ends at once and nothing is
            // recorded.
            socket.ConnectAsync(new Uri("ws://127.0.0.1:" + agent.WssPort + "/"), CancellationToken.None).Wait(TimeSpan.FromSeconds(30));
            Task.Run(ReceiveLoop);
        }

        public ClientSource Source { get; }

        /// <summary>
        /// A request as the UI sends it (acknowledgement asked for).
        /// </summary>
        public void Send(string messageId, string command, Dictionary<string, object> message = null)
        {
            // Interlocked gives each request its own number, starting at 1, even when requests are
            // sent from several threads.
            Send(new BaseModel
            {
                MetaData = new MetaData { SequenceNumber = Interlocked.Increment(ref sequenceNumber), Source = Source, Target = ClientSource.SupportAssistAgent, Version = "1.0.0", MessageType = MessageType.Request, AckRequired = true },
                MessageHeader = new MessageHeader { MessageID = messageId, Command = command, Status = true, Message = message ?? new Dictionary<string, object>() }
            });
        }

        public void Send(BaseModel message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait(TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// The first message the agent sent (or sends within the time) that matches.
        /// </summary>
        public BaseModel Receive(Func<BaseModel, bool> match, TimeSpan timeout)
        {
            BaseModel found = null;
            Agent.WaitFor(() =>
            {
                lock (received)
                {
                    // Messages are never removed, so the earliest match wins, including one that
                    // arrived before this call or that an earlier Receive already returned.
                    found = received.FirstOrDefault(match);
                }
                return found != null;
            }, timeout);
            // Null when nothing matched before the timeout.
            return found;
        }

        /// <summary>
        /// The messages the agent sent so far, as "type MessageID/Command".
        /// </summary>
        public string[] Received
        {
            get
            {
                lock (received)
                {
                    // The null-conditionals print blanks for a message with no metadata or header
                    // instead of throwing.
                    return received.Select(m => $"{m.MetaData?.MessageType} {m.MessageHeader?.MessageID}/{m.MessageHeader?.Command}").ToArray();
                }
            }
        }

        /// <summary>
        /// A client request over the agent's named pipe, as the tray and installer send it; the reply line.
        /// </summary>
        public static string PipeRequest(Agent agent, string requestType, params Arguments[] arguments)
        {
            using (var pipe = new NamedPipeClientStream(".", agent.PipePath, PipeDirection.InOut))
            {
                pipe.Connect(30000);
                // No byte-order mark and a bare "\n" ending, so the agent reads exactly one JSON
                // line.
                var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { NewLine = "\n" };
                var reader = new StreamReader(pipe, Encoding.UTF8);
                writer.WriteLine(JsonConvert.SerializeObject(new ClientRequest { RequestType = requestType, RequestArguments = arguments.ToList() }));
                writer.Flush();
                Task<string> reply = reader.ReadLineAsync();
                // Null when no reply line arrives within 60 seconds.
                return reply.Wait(TimeSpan.FromSeconds(60)) ? reply.Result : null;
            }
        }

        public void Dispose()
        {
            socket.Abort();
            socket.Dispose();
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[65536];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // A close frame ends the loop; nothing sent after it is recorded.
                        return;
                    }
                    // A message larger than the buffer arrives over several reads; for example,
                    // 100,000 bytes come as 65,536 and then 34,464, and they are joined here.
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        BaseModel model = JsonConvert.DeserializeObject<BaseModel>(Encoding.UTF8.GetString(message.ToArray()));
                        // Resetting the length reuses the stream for the next message, so each one
                        // starts empty.
                        message.SetLength(0);
                        lock (received)
                        {
                            received.Add(model);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Closed.
            }
        }
    }
}
