using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PhoneHomeServer;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class UiRequestTests
    {
        /// <summary>
        /// A starting UI asks the agent's pipe for its launch arguments (041 and 034 ask so): the answer is
        /// a client request whose one entry holds them, with the session signature the websocket's clients
        /// use and the websocket's port.
        /// </summary>
        [Fact]
        public void TheUIGetsItsLaunchArgumentsFromThePipe()
        {
            using (var agent = new Agent())
            {
                agent.Start();
                string session = JsonConvert.DeserializeObject<ClientRequest>(AgentClient.PipeRequest(agent, "GetSessionId")).Response.Single().Value;
                ClientRequest reply = JsonConvert.DeserializeObject<ClientRequest>(AgentClient.PipeRequest(agent, "GetLaunchArguments"));
                Assert.Equal("GetLaunchArguments", reply.Response.Single().Key);
                LaunchArgs launch = JsonConvert.DeserializeObject<LaunchArgs>(reply.Response.Single().Value);
                Assert.Equal(session, launch.SessionSignature);
                Assert.Equal(agent.WssPort.ToString(), launch.WSPort);
                Assert.Equal("False", launch.IsUIRunning);
                Assert.Equal("True", launch.IsConsumer);
                agent.Stop();
            }
        }

        /// <summary>
        /// The UI's page at work: the home page's start, the user's consent in the settings, a client API
        /// request over the websocket (diagnostics asked for by the technician toolkit, which launches the
        /// UI on the pre-scan page), the end of the session (the eSupport flow's UI launched again with the
        /// arguments kept), the log upload to the file-upload server, and a snapshot applied through the
        /// backup service (a websocket client of its own, played here).
        /// </summary>
        [Fact]
        public void TheUIsPageRequestsAreAnswered()
        {
            using (var server = new PhoneHomeServerStub())
            using (var agent = new Agent())
            {
                Servers.PointAt(agent, server);
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                agent.Start();
                using (var ui = new AgentClient(agent))
                using (var backup = new AgentClient(agent, ClientSource.Excalibur))
                {
                    ui.Send("UIHomePage", "InitExtension");
                    Assert.True(Answer(ui, "UIHomePage", "InitExtension") != null, string.Join(",", ui.Received) + agent.Tail());

                    ui.Send("Settings", "UserConsent", new Dictionary<string, object> { { "IsAccepted", true } });
                    Assert.True(Agent.WaitFor(() => agent.AppSetting("IsUserConsentAccepted") == "TRUE", TimeSpan.FromSeconds(30)), agent.Tail());

                    ui.Send("ClientRequest", "GetApiResponse", new Dictionary<string, object>
                    {
                        { "ClientRequest", new ClientRequest { RequestType = "RunDiags", RequestArguments = new List<Arguments> { new Arguments { Value = "silent=false" }, new Arguments { Value = "script=memory" } } } }
                    });
                    Assert.NotNull(Answer(ui, "ClientRequest", "GetApiResponse"));
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("action=LaunchPreScanUI mode=Auto"), TimeSpan.FromSeconds(30)), agent.Tail());

                    ui.Send("Terminate", "CloseUI", new Dictionary<string, object> { { "FlowType", "eSupport" } });
                    Assert.True(Agent.WaitFor(() => Regex.Matches(agent.Log, "LaunchUIProcess with arguments :  action=LaunchPreScanUI").Count == 2, TimeSpan.FromSeconds(30)), agent.Tail());
                    Assert.Contains("Launching ESupport SAC UI", agent.Log);

                    ui.Send("Upload", "UploadLogs", new Dictionary<string, object> { { "Action", "default" } });
                    BaseModel uploaded = ui.Receive(m => m.MessageHeader.MessageID == "Upload" && m.MetaData.MessageType == MessageType.Event, TimeSpan.FromMinutes(1));
                    Assert.True(uploaded != null, string.Join(",", ui.Received) + agent.Tail());
                    Assert.True(uploaded.MessageHeader.Message["UploadStatus"] is true, agent.Tail());
                    Assert.Contains(server.Uploads, u => u.Contains(" GBV0001234 "));

                    backup.Send("Excalibur", "ExcaliburHandShake", new Dictionary<string, object> { { "IsServiceExists", true } });
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("ExcaliburHandShake done"), TimeSpan.FromSeconds(30)), agent.Tail());
                    ui.Send("Excalibur", "ApplySnapShot", new Dictionary<string, object> { { "ApplyOnlyCurrentVersion", true } });
                    BaseModel asked = backup.Receive(m => m.MessageHeader.Command == "ExcaliburApplySnapshot", TimeSpan.FromSeconds(30));
                    Assert.True(asked != null, string.Join(",", backup.Received) + agent.Tail());
                    Assert.Equal("True", asked.MessageHeader.Message["ApplyOnlyCurrentVersion"].ToString());
                    backup.Send("Excalibur", "ExcaliburApplySnapshot", new Dictionary<string, object> { { "JobId", "J-7" }, { "IsRebootRequired", false } });
                    BaseModel applied = Answer(ui, "Excalibur", "ApplySnapShot");
                    Assert.True(applied != null, string.Join(",", ui.Received) + agent.Tail());
                    Assert.True(applied.MessageHeader.Status, agent.Tail());
                    Assert.Equal("J-7", applied.MessageHeader.Message["JobId"].ToString());
                }
                agent.Stop();
            }
        }

        /// <summary>
        /// The warranty page asks for the warranty list; the handler answers the UI under the name it gives it.
        /// </summary>
        [Fact]
        public void TheWarrantyPageGetsItsAnswer()
        {
            using (var agent = new Agent())
            {
                agent.Start();
                using (var ui = new AgentClient(agent))
                {
                    ui.Send("UIHomePage", "GetWarrantyInformation");
                    BaseModel answer = Answer(ui, "UIHomePage", "GetWarrantyInformation");
                    Assert.True(answer != null, string.Join(",", ui.Received) + agent.Tail());
                    Assert.True(answer.MessageHeader.Message.ContainsKey("WarrantyList"));
                }
                agent.Stop();
            }
        }

        /// <summary>
        /// The UI's Terminate/ShutDownSRE is handed on to SRE, which ends.
        /// </summary>
        [Fact]
        public void TheUIsShutDownSREEndsSRE()
        {
            using (var agent = new Agent())
            {
                agent.Start();
                using (var sre = new Engine(agent, Path.Combine(agent.Root, "SRE", "Sre"), "SRE.exe"))
                using (var ui = new AgentClient(agent))
                {
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("SRE/Init"), TimeSpan.FromSeconds(30)), sre.Output + agent.Tail());
                    ui.Send("Terminate", "ShutDownSRE");
                    Assert.True(Agent.WaitFor(() => sre.HasExited, TimeSpan.FromSeconds(30)), sre.Output + agent.Tail());
                    Assert.Contains("ShutDownSRE", sre.Output);
                }
                agent.Stop();
            }
        }

        /// <summary>
        /// The installer's two pipe requests (040's GetExistingSettingsFromDB and CheckIfSAUIIsVisible): the stored
        /// proxy and privacy setting as a client request, and whether a UI runs as the bare True/False it reads.
        /// </summary>
        [Fact]
        public void TheInstallerGetsTheSettingsAndWhetherAUIRuns()
        {
            using (var agent = new Agent())
            {
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                agent.Start();
                TestDatabase.Execute(agent.Settings["DatabasePath"], "INSERT INTO AppSettings (Key, Value, IsEncrypted) VALUES (@p0, @p1, 0)", "UserConsentForLoggingCompliance", "False");
                ClientRequest settings = JsonConvert.DeserializeObject<ClientRequest>(AgentClient.PipeRequest(agent, "GetInstallerInitialSettings"));
                Assert.Equal("ConfigIE", JObject.Parse(settings.Response.Single(a => a.Key == "UserProxy").Value)["ProxyType"].ToString());
                Assert.Equal("False", settings.Response.Single(a => a.Key == "privacySetting").Value);

                Assert.False(Convert.ToBoolean(AgentClient.PipeRequest(agent, "IsUIRunningAutoupdateCheck")));
                using (new Engine(agent, Path.Combine(agent.Root, "UI", "SupportAssistUI"), "SRE.exe"))
                {
                    Assert.True(Agent.WaitFor(() => Convert.ToBoolean(AgentClient.PipeRequest(agent, "IsUIRunningAutoupdateCheck")), TimeSpan.FromSeconds(30)));
                }
                agent.Stop();
            }
        }

        /// <summary>
        /// A click on the tray notification (041 posts RedirectNotification QueueID=id to the web API) reaches the
        /// agent's notification handler, a UI being connected: the queued notification is marked clicked and the UI
        /// launched on its page; an id with no queue row, or not a number, does nothing.
        /// </summary>
        [Fact]
        public void ANotificationClickOpensItsPage()
        {
            using (var agent = new Agent())
            {
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                agent.Start();
                agent.Sql("INSERT INTO NotificationQueue (NotificationType_id, IsClicked, Status, CreatedDate, CreatedDateUnixFormat, ModifiedTime, ModifiedTimeUnixFormat, IsShownToUser) " +
                    "SELECT Id, 0, 'Valid', @p0, 0, @p0, 0, 1 FROM Notification WHERE Name = 'Drivers'", DateTime.Now);
                string queueId = agent.Sql("SELECT QueueId FROM NotificationQueue").Single();
                using (var ui = new AgentClient(agent, ClientSource.UISA))
                {
                    ui.Send("UIHomePage", "GetWarrantyInformation");
                    Assert.NotNull(Answer(ui, "UIHomePage", "GetWarrantyInformation"));
                    var keys = new SupportAssistKeyProvider { Key = Convert.FromBase64String(agent.Settings["SupportAssistKey"]) };
                    var api = new WebApiClient(keys, "127.0.0.1", agent.KatanaPort.ToString());
                    foreach (string id in new[] { "999", "abc", queueId })
                    {
                        api.InvokeWebAPI(new SAWebApiCommand { ApiName = "RedirectNotification", ApiArg = new List<string> { "QueueID=" + id } });
                    }
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("Inside LaunchUIProcess"), TimeSpan.FromSeconds(30)), agent.Tail());
                    Assert.Equal(new[] { "Displayed:1" }, agent.Sql("SELECT Status, IsClicked FROM NotificationQueue"));
                    Assert.Single(Regex.Matches(agent.Log, "Inside LaunchUIProcess with arguments : +action=Drivers mode=Maximized"));
                    Assert.DoesNotContain(ui.Received, m => m.Contains(" Notifications/"));
                }
                agent.Stop();
            }
        }

        /// <summary>
        /// The agent's answer (not the acknowledgement) to the UI's request.
        /// </summary>
        private static BaseModel Answer(AgentClient ui, string messageId, string command)
        {
            return ui.Receive(m => m.MessageHeader.MessageID == messageId && m.MessageHeader.Command == command && m.MetaData.MessageType != MessageType.Ack, TimeSpan.FromMinutes(1));
        }
    }
}
