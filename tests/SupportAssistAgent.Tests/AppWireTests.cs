using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SupportAssistAppWire.Tests;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class AppWireTests
    {
        /// <summary>
        /// The store UI's bridge (034's SupportAssistAppWire.exe, run by 034's harness) to the running agent: the UI
        /// gets its launch arguments from the agent's pipe, opens the agent's websocket over TLS (the agent serves wss
        /// with the certificate in its data folder, which it can't make under Mono, so the test places one), and its
        /// client request is answered by the agent's client API handler.
        /// </summary>
        [Fact]
        public void TheWireBridgesTheUIToTheRunningAgent()
        {
            using (var wire = new Wire())
            using (var agent = new Agent())
            {
                string data = Path.Combine(agent.Root, "data");
                Directory.CreateDirectory(data);
                agent.Settings["SupportAssistAppDataPath"] = data;
                // The agent's pfx is named by its shipped FriendlyName; the wire's Mono trusts the certificate.
                string pfx = Path.Combine(data, "SupportAssistAgent.pfx");
                File.WriteAllBytes(pfx, AgentCertificate.Create(Path.Combine(wire.Config, ".mono", "new-certs", "Trust"), Path.Combine(wire.Root, "agent.cer")));
                agent.Start();
                Assert.Contains($"WebSocket server listening on 127.0.0.1:{agent.WssPort} (wss)", agent.Log);

                // The wire's pipe client finds the agent's pipe in its temp folder.
                wire.Variables["TMPDIR"] = agent.Tmp;
                wire.Provide(Wire.UIPackage, "CommunicationService");
                wire.Start("-", "-", "SupportAssistUI");
                wire.WaitForConnection();
                const string launchRequest = "GetSupportAssistLaunchArguments&9001&1.2.3&false";
                wire.Send("GetLaunchArguments", launchRequest);
                LaunchArgs launch = JsonConvert.DeserializeObject<LaunchArgs>(wire.Next("GetLaunchArguments_" + launchRequest));
                Assert.True(launch != null, wire.Log + agent.Tail());
                Assert.Equal(pfx, launch.CertificatePath);
                wire.Send("SetUpWebSocket", launch.WSPort + "_restart");
                Assert.True(wire.Next("FromSocket") == "WebSocketOpened", wire.Log + agent.Tail());

                string session = JsonConvert.DeserializeObject<ClientRequest>(AgentClient.PipeRequest(agent, "GetSessionId")).Response.Single().Value;
                wire.Send("InvokeWebSocket", "GetSessionId");
                Assert.Equal(session, wire.Next("InvokeWebSocket_GetSessionInfo"));

                wire.Send("CloseUI", "now");
                Assert.True(wire.WaitForExit(out int exitCode));
                Assert.Equal(0, exitCode);
                agent.Stop();
            }
        }
    }
}
