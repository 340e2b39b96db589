/*
 * Drives the UI's websocket client, message bridge and request helper against a real agent
 * websocket server whose workflow engine is AgentEngine. Each test connects as the main window
 * does: the command table is loaded, the bridge is subscribed to server messages, and the message
 * wrapper is set up on connect. The tests then check three paths: a request and its answer through
 * GetWebApiResponseByCommand, the routing of messages between page, window and agent, and the copy
 * of page messages into the shared memory map. Results that arrive on other threads are collected
 * in BlockingCollections and waited for up to Wait.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebsocketConnection;
using Torritix.SupportAssist.WebSocketClient;
using Xunit;

namespace SupportAssistUI.Tests
{
    /// <summary>
    /// The UI's websocket to the agent, joined as the main window and the pop-ups join it, against the agent's
    /// websocket server.
    /// </summary>
    [Collection("SupportAssistUI")]
    public class AgentConnectionTests
    {
        /// <summary>
        /// Limit for each wait on the agent's received messages and on bridge events; anything
        /// slower fails the test.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        [Fact]
        public void PopUpRequestsGetTheFirstResponseValueOfTheAgent_AndNothingOnceTheSocketIsGone()
        {
            // Answers by request type; the empty list is a request the agent answers with no
            // values.
            var answers = new Dictionary<string, List<Arguments>>
            {
                { "GetPassiveMaintenanceScanRemainingDeferralCount", new List<Arguments> { new Arguments { Key = "GetPassiveMaintenanceScanRemainingDeferralCount", Value = "2" } } },
                { "GetPassiveDriverScanNotificationStatus", new List<Arguments> { new Arguments { Key = "GetPassiveDriverScanNotificationStatus", Value = "RebootRequired" } } },
                { "RunPassiveMaintenanceScan", new List<Arguments>() }
            };
            // The engine answers each request at once through Reply, addressed back to the client
            // that sent it.
            using (var agent = new AgentEngine(request => Reply(request, answers)))
            {
                // The request helper below gets no client of its own; ConnectAsTheMainWindowDoes
                // stores this one on ApplicationInfo.
                WebSocketClient client = ConnectAsTheMainWindowDoes(agent.Url, new MessageCallWrapper(new ConsumerClickFeedPath()));
                var requests = new ClientRequestUtility();

                // The helper returns the Value of the first Arguments in the answer; the empty
                // list for RunPassiveMaintenanceScan gives null.
                Assert.Equal("2", requests.GetWebApiResponseByCommand("GetPassiveMaintenanceScanRemainingDeferralCount"));
                Assert.Equal("RebootRequired", requests.GetWebApiResponseByCommand("GetPassiveDriverScanNotificationStatus"));
                Assert.Null(requests.GetWebApiResponseByCommand("RunPassiveMaintenanceScan"));

                BaseModel first = agent.Received.First();
                Assert.Equal("ClientRequest", first.MessageHeader.MessageID);
                Assert.Equal("GetApiResponse", first.MessageHeader.Command);
                Assert.Equal("session-signature", first.MetaData.SessionSignature);
                Assert.Equal(ClientSource.SupportAssist, first.MetaData.Source);
                Assert.Equal(MessageType.Request, first.MetaData.MessageType);
                Assert.Equal("GetPassiveMaintenanceScanRemainingDeferralCount", JsonConvert.DeserializeObject<ClientRequest>(first.MessageHeader.Message["ClientRequest"].ToString()).RequestType);
                // The three requests carry consecutive sequence numbers: if the first is n they
                // are n, n+1 and n+2, and the expression gives 1, 2 and 3.
                Assert.Equal(new[] { 1, 2, 3 }, agent.Received.Select(r => r.MetaData.SequenceNumber - first.MetaData.SequenceNumber + 1));

                // After the socket is gone the helper returns null instead of throwing.
                client.Disconnect();
                Assert.Null(requests.GetWebApiResponseByCommand("DeferPassiveMaintenanceScan"));
            }
        }

        [Fact]
        public void TheBridgeRoutesTheAgentsMessagesToTheWindow_AndThePagesMessagesToTheAgentOrTheWindow()
        {
            var bridge = new MessageCallWrapper(new ConsumerClickFeedPath());
            var seen = new BlockingCollection<string>();
            // Each bridge event adds a labelled line, so the events and their order can be
            // compared as strings.
            bridge.OnUIRedirect += (s, e) => seen.Add("redirect " + e.Message);
            bridge.OnTerminateAck += (s, e) => seen.Add("terminate");
            bridge.OnClientMessageReceived += (s, e) => seen.Add("page " + JsonConvert.DeserializeObject<BaseModel>(e.Message).MessageHeader.Command);
            bridge.IsSREStateChanged += (s, e) => seen.Add("sre " + e.Message);
            bridge.OnMessageCallFromUI += (s, e) => seen.Add("window " + e.Command + " " + e.Message);

            // The engine answers nothing, so only the messages the test sends with SendResponse
            // reach the window.
            using (var agent = new AgentEngine(request => null))
            {
                ConnectAsTheMainWindowDoes(agent.Url, bridge);

                string pageMessage = Message("Registration", "Register", "Name", "x");
                // A JSON message is forwarded to the agent unchanged. The pipe-separated strings
                // stay in the UI: IsSRERunning raises IsSREStateChanged with its value, and
                // OpenUrlInBrowser raises OnMessageCallFromUI with the command and its argument.
                bridge.SendMessageToCore(pageMessage);
                bridge.SendMessageToCore("IsSRERunning|true");
                bridge.SendMessageToCore("OpenUrlInBrowser|http://127.0.0.1/help");
                Assert.True(agent.Received.TryTake(out BaseModel atAgent, Wait));
                // Serializing the received model gives exactly the JSON that was sent, so nothing
                // was added or changed on the way.
                Assert.Equal(pageMessage, JsonConvert.SerializeObject(atAgent));
                Assert.Equal(new[] { "sre true", "window OpenUrlInBrowser http://127.0.0.1/help" }, Take(seen, 2));
                // Only the JSON message reached the agent.
                Assert.Empty(agent.Received);

                // What 039 sends a running UI when another start asks for it (HandleUIInstance ActivateUI), through the
                // engine to the connection the UI's client last sent from.
                agent.SendResponse(Message(atAgent.MetaData.Source, "UIInstance", "Redirect", "Page", "ActivateUI"));
                // These are addressed to the source of the received message, so AgentEngine sends
                // them on the session that source last used. UIInstance Redirect raises
                // OnUIRedirect with the Page value, Terminate raises OnTerminateAck, and any other
                // id reaches the page through OnClientMessageReceived.
                agent.SendResponse(Message(atAgent.MetaData.Source, "Terminate", "Session", "Status", "Completed"));
                agent.SendResponse(Message(atAgent.MetaData.Source, "UIHomePage", "GetNotifications", "Count", "3"));
                Assert.Equal(new[] { "redirect ActivateUI", "terminate", "page GetNotifications" }, Take(seen, 3));
            }
        }

        [Fact]
        public void UserJourneyTestsSeeThePagesMessagesInTheSharedMap()
        {
            string message = Message("UIHomePage", "GetSystemImage", "Size", "large");
            // The test creates and owns the map under the name the UI opens, before user journey
            // mode is switched on.
            using (MemoryMappedFile map = MemoryMappedFile.CreateNew("UserJourneyTest_mmfc", 10000000))
            {
                // The flag and the setup call switch the copy into the map on; the finally
                // switches it off again so later tests do not write to a map that is disposed.
                ApplicationConfiguration.AppSettings.IsUserJourneyTestsInitialized = true;
                UserJourneyTest.UserJourneyConnectionSetup();
                try
                {
                    new MessageCallWrapper(new ConsumerClickFeedPath()).SendMessageToCore(message);
                }
                finally
                {
                    ApplicationConfiguration.AppSettings.IsUserJourneyTestsInitialized = false;
                    UserJourneyTest.UserJourneyConnectionSetup();
                }

                using (MemoryMappedViewAccessor view = map.CreateViewAccessor())
                {
                    // Layout: a 32-bit length at offset 0, then that many UTF-8 bytes from offset
                    // 4.
                    var data = new byte[view.ReadInt32(0)];
                    view.ReadArray(4, data, 0, data.Length);
                    Assert.Equal(message, Encoding.UTF8.GetString(data));
                }
            }
        }

        private static WebSocketClient ConnectAsTheMainWindowDoes(string url, MessageCallWrapper bridge)
        {
            CommandTable.Load();
            var client = new WebSocketClient();
            // Handlers are attached before Connect, so when the connection is made OnConnected
            // sets up the message wrapper with this client, a new dispatcher, the SupportAssist
            // source and the session signature the first test finds at the agent.
            client.OnServerMessageReceived += bridge.OnServerMessageReceived;
            client.OnConnected += (sender, state) =>
            {
                ApplicationInfo.UIClientMessageDispatcher = new UIClientMessageDispatcher();
                WebSocketClientMessageWrapper.Instance.Initialize(client, ApplicationInfo.UIClientMessageDispatcher, ClientSource.SupportAssist, "session-signature");
            };
            client.Connect(url, "Basic", null, 10);
            // Connect must have finished connecting by the time it returns; otherwise the test
            // fails here.
            Assert.Equal(Torritix.Services.SupportAssist.SupportAssistInfrastructure.WsClientConnectionState.Connected, client.ConnectionState);
            ApplicationInfo.WebSocketClient = client;
            return client;
        }

        /// <summary>
        /// The agent's answer to a client request (as 039's ClientRequestHandler builds it).
        /// </summary>
        private static BaseModel Reply(BaseModel request, Dictionary<string, List<Arguments>> answers)
        {
            // The request type inside the ClientRequest entry picks the answer; a type missing
            // from the dictionary throws KeyNotFoundException inside the engine call.
            ClientRequest clientRequest = JsonConvert.DeserializeObject<ClientRequest>(request.MessageHeader.Message["ClientRequest"].ToString());
            // Copies the request's message id, command and sequence number and targets its source,
            // so the reply goes back to the connection that asked.
            return new BaseModel
            {
                MetaData = new MetaData { MessageType = MessageType.Response, Source = ClientSource.SupportAssistClient, Target = request.MetaData.Source, SequenceNumber = request.MetaData.SequenceNumber },
                MessageHeader = new MessageHeader
                {
                    MessageID = request.MessageHeader.MessageID,
                    Command = request.MessageHeader.Command,
                    Status = true,
                    Message = new Dictionary<string, object> { { "ClientRequest", new ClientRequest { Response = answers[clientRequest.RequestType] } } }
                }
            };
        }

        private static string Message(string messageId, string command, string key, string value)
        {
            // JSON form with target Unknown, for messages that play the page's part.
            return JsonConvert.SerializeObject(Message(ClientSource.Unknown, messageId, command, key, value));
        }

        private static BaseModel Message(ClientSource target, string messageId, string command, string key, string value)
        {
            return new BaseModel
            {
                MetaData = new MetaData { MessageType = MessageType.Information, Source = ClientSource.SupportAssistClient, Target = target },
                MessageHeader = new MessageHeader { MessageID = messageId, Command = command, Message = new Dictionary<string, object> { { key, value } } }
            };
        }

        private static IEnumerable<string> Take(BlockingCollection<string> seen, int count)
        {
            var taken = new List<string>();
            for (int i = 0; i < count; i++)
            {
                // Waits up to Wait for each item; on a timeout the failure message lists what did
                // arrive.
                Assert.True(seen.TryTake(out string item, Wait), "only " + string.Join(", ", taken));
                taken.Add(item);
            }
            return taken;
        }
    }
}
