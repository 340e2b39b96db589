using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PhoneHomeServer;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class TechDirectTests
    {
        /// <summary>
        /// The business edition's passive maintenance session, started as the UI's pop-up asks for it, and the
        /// active troubleshoot session, started over the local API, each take a command TechDirect queued; this
        /// device isn't entitled to remote commands, so each command goes back cancelled with the error, and
        /// the active session's status tells why. Just behind that check, the scan a command starts (TechDirectScan/
        /// Start, as the processor sends it) reaches its handler, which starts the TechDirect scan.
        /// </summary>
        [Fact]
        public void ThePassiveAndActiveSessionsCancelTheCommandsOfAnUnentitledDevice_TheTechDirectScanReachesItsHandler()
        {
            using (var server = new PhoneHomeServerStub())
            using (var agent = new Agent())
            {
                Servers.PointAt(agent, server);
                agent.Settings["IsCommercial"] = "true";
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                server.AddRemoteCommand("CleanFiles", DateTimeOffset.UtcNow.AddHours(1));
                agent.Start();
                using (var ui = new AgentClient(agent))
                {
                    ui.Send("ClientRequest", "GetApiResponse", new Dictionary<string, object> { { "ClientRequest", new ClientRequest { RequestType = "RunPassiveMaintenanceScan", RequestArguments = new List<Arguments>() } } });
                    Assert.True(Agent.WaitFor(() => server.CommandStatuses.Any(), TimeSpan.FromMinutes(1)), agent.Tail());
                    Dictionary<string, object> status = server.CommandStatuses.Single();
                    Assert.Equal("CleanFiles", status["commandName"]);
                    Assert.Equal("cancelled", status["status"]);
                    Assert.Equal("ClientInternalError", status["errorCode"]);
                    Assert.Contains("not enabled for the current entitlement", agent.Log);

                    server.AddRemoteCommand("TunePerformance", DateTimeOffset.UtcNow.AddHours(1));
                    string line = AgentClient.PipeRequest(agent, "ExecutePendingActiveRemoteCommands");
                    Assert.Equal("TechDirectRemoteCommandsExecutionIsDisabled", JsonConvert.DeserializeObject<ClientRequest>(line).Response.Single().Value);
                    Assert.Equal(new[] { "CleanFiles", "TunePerformance" }, server.CommandStatuses.Select(s => s["commandName"]));
                    Assert.Equal("cancelled", server.CommandStatuses.Last()["status"]);
                    line = AgentClient.PipeRequest(agent, "ActiveRemoteSessionRunStatus");
                    Assert.Contains("TechDirectRemoteCommandsExecutionIsDisabled", JsonConvert.DeserializeObject<ClientRequest>(line).Response.Single().Value);

                    ui.Send("TechDirectScan", "Start", new Dictionary<string, object> { { "EOptimizationType", "CleanFiles" }, { "RemoteCommandExecutionMode", "Passive" } });
                    Assert.NotNull(ui.Receive(m => m.MetaData.MessageType == MessageType.Ack && m.MessageHeader.MessageID == "TechDirectScan", TimeSpan.FromSeconds(30)));
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("started for Message: TechDirectScan and Command: Start"), TimeSpan.FromSeconds(30)), agent.Tail());
                }
                agent.Stop();
            }
        }

        /// <summary>
        /// A device the warranty service entitles (the stand-in, at the test's call) takes the command TechDirect
        /// queued with a deadline ahead into its active session and starts the command's clean-files scan, whose
        /// chain goes on to launch SRE (the launch's signature check can't pass under Mono, so the scan stops there).
        /// </summary>
        [Fact]
        public void AnEntitledDevicesQueuedCommandStartsItsScan()
        {
            using (var server = new PhoneHomeServerStub())
            using (var agent = new Agent())
            {
                Servers.PointAt(agent, server);
                agent.ServerSetting("PhoneHomeServerWarrantyRest", server.BaseUrl + "rest/warranty");
                server.Entitle("GBV0001234", "ProSupportPlus");
                agent.Settings["IsCommercial"] = "true";
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                server.AddRemoteCommand("CleanFiles", DateTimeOffset.UtcNow.AddMinutes(30));
                agent.Start();
                string line = AgentClient.PipeRequest(agent, "ExecutePendingActiveRemoteCommands");
                Assert.Equal("CommandFound", JsonConvert.DeserializeObject<ClientRequest>(line).Response.Single().Value);
                Assert.True(Agent.WaitFor(() => agent.Log.Contains("TechDirect Active scan CleanFiles started") && agent.Log.Contains("Running flow started for: LaunchSRE"), TimeSpan.FromSeconds(30)), agent.Tail());
                Assert.DoesNotContain("is expired", agent.Log);
                agent.Stop();
            }
        }
    }
}
