using System;
using System.Collections.Generic;
using System.Linq;
using PhoneHomeServer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    /// <summary>
    /// In xUnit, test classes of one collection never run in parallel, so this test does not
    /// overlap the other agent tests.
    /// </summary>
    [Collection(AgentCollection.Name)]
    public class RegistrationTests
    {
        /// <summary>
        /// The UI's registration form goes over the websocket to the registration handler, which registers
        /// the device with the phone home server (the stand-in the settings point at): the UI gets the
        /// acknowledgement and the answer, and the registration id is stored.
        /// </summary>
        [Fact]
        public void UiRegistrationReachesThePhoneHomeServer()
        {
            using (var server = new PhoneHomeServerStub())
            using (var agent = new Agent())
            {
                agent.ServerSetting("PhoneHomeServer", server.BaseUrl + "soap");
                agent.ServerSetting("PhoneHomeServerClientServicesRest", server.BaseUrl + "rest/client");
                agent.ServerSetting("PhoneHomeServerCreateCaseRest", server.BaseUrl + "rest/case");
                agent.ServerSetting("PhoneHomeServerRecommendationServicesRest", server.BaseUrl + "rest/recommendation");
                agent.ServerSetting("PhoneHomeServerAssetRest", server.BaseUrl + "rest/asset");
                // Marks the start as a first, non-upgrade service start, as the other first-run
                // tests do.
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                agent.Start();
                using (var ui = new AgentClient(agent))
                {
                    ui.Send("Registration", "Register", new Dictionary<string, object>
                    {
                        { "PrimaryFirstName", "Ada" }, { "PrimaryLasName", "Lovelace" }, { "PrimaryEmail1", "ada@example.org" },
                        { "PrimaryPhone1", "5550100" }, { "Country", "US" }, { "PreferredMethod", "Email" }, { "PreferredTime", "Morning" }
                    });
                    // Waits for a response-type message for Registration; the plain
                    // acknowledgement is a separate received entry, checked below.
                    BaseModel answer = ui.Receive(m => m.MessageHeader.MessageID == "Registration" && m.MetaData.MessageType == MessageType.Response, TimeSpan.FromMinutes(1));
                    Assert.True(answer != null, string.Join(",", ui.Received) + agent.Tail());
                    Assert.Contains("Ack Registration/Register", ui.Received);
                }
                Assert.NotEmpty(server.Requests);
                // On failure, the agent's log tail is the assertion message.
                Assert.False(string.IsNullOrEmpty(agent.AppSetting("PhoneHomeRegistrationId")), agent.Tail());
                agent.Stop();
            }
        }
    }
}
