using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class ServiceTests
    {
        private const string AgentKey = @"SOFTWARE\Torritix\SupportAssistAgent";

        /// <summary>
        /// The service starts its servers, the workflow engine answers a client request from the pipe and
        /// the same from the websocket (the handler's reply routed back to each sender), and the stop
        /// closes them.
        /// </summary>
        [Fact]
        public void StartsAnswersOnPipeAndWebsocketAndStops()
        {
            using (var agent = new Agent())
            {
                agent.Start();
                string line = AgentClient.PipeRequest(agent, "GetSessionId");
                string session = JsonConvert.DeserializeObject<ClientRequest>(line).Response.FirstOrDefault(a => a.Key == "GetSessionInfo")?.Value;
                Assert.True(Guid.TryParse(session, out _), line + agent.Tail());

                using (var ui = new AgentClient(agent))
                {
                    ui.Send("ClientRequest", "GetApiResponse", new Dictionary<string, object> { { "ClientRequest", new ClientRequest { RequestType = "GetSessionId" } } });
                    BaseModel reply = ui.Receive(m => m.MessageHeader.MessageID == "ClientRequest", TimeSpan.FromSeconds(30));
                    Assert.NotNull(reply);
                    Assert.Equal(ClientSource.SupportAssist, reply.MetaData.Target);
                    var answer = ((JObject)reply.MessageHeader.Message["ClientRequest"]).ToObject<ClientRequest>();
                    Assert.Equal(session, answer.Response.Single(a => a.Key == "GetSessionInfo").Value);
                }

                Assert.Equal(0, agent.Stop());
                Assert.Contains("Thread Shut Down Completed", agent.Log);
                Assert.False(Agent.Accepts(agent.WssPort));
            }
        }

        /// <summary>
        /// The service's stop tells SRE to shut down, and SRE ends.
        /// </summary>
        [Fact]
        public void TheStopEndsSRE()
        {
            using (var agent = new Agent())
            {
                agent.Start();
                using (var sre = new Engine(agent, Path.Combine(agent.Root, "SRE", "Sre"), "SRE.exe"))
                {
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("SRE/Init"), TimeSpan.FromSeconds(30)), sre.Output + agent.Tail());
                    agent.Stop();
                    Assert.True(Agent.WaitFor(() => sre.HasExited, TimeSpan.FromSeconds(30)), sre.Output + agent.Tail());
                    Assert.Contains("ShutDownSRE", sre.Output);
                }
            }
        }

        /// <summary>
        /// On the first start after the installation (the installer's registry mark) the set-up runs
        /// before the service: it clears the mark and seeds the settings and installation details.
        /// </summary>
        [Fact]
        public void FirstStartRunsTheSetUp()
        {
            using (var agent = new Agent())
            {
                agent.SetRegistry(AgentKey, new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" }, { "FullPackageInstalled", "FALSE" } });
                agent.Start();
                Assert.Equal("FALSE", agent.ReadRegistry(AgentKey)["FirstServiceStart"]);
                Assert.Equal("TRUE", agent.AppSetting("IsFirstUserInstallDialog"));
                Assert.Equal("False", agent.AppSetting("IsCommercial"));
                Assert.NotEmpty(agent.Sql("SELECT Value FROM InstallDetails WHERE Key = 'InstallDate'"));
                agent.Stop();
            }
        }

        /// <summary>
        /// Without the mark no set-up runs.
        /// </summary>
        [Fact]
        public void LaterStartSkipsTheSetUp()
        {
            using (var agent = new Agent())
            {
                agent.Start();
                Assert.Null(agent.AppSetting("IsFirstUserInstallDialog"));
                agent.Stop();
            }
        }

        /// <summary>
        /// The workflow timer of the start runs the workflow and the daily task, which stores its run time.
        /// </summary>
        [Fact]
        public void WorkflowTickRunsTheDailyTask()
        {
            using (var agent = new Agent())
            {
                agent.Settings["WorkflowJobFrequency"] = "0.05";
                agent.Start();
                Assert.True(Agent.WaitFor(() => !string.IsNullOrEmpty(agent.AppSetting("DailyHBServiceTrigger")), TimeSpan.FromMinutes(2)), agent.Tail());
                long stamp = long.Parse(agent.AppSetting("DailyHBServiceTrigger"));
                Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - stamp, -300, 300);
                agent.Stop();
            }
        }
    }
}
