using System;
using System.Collections.Generic;
using System.Linq;
using PhoneHomeServer;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class CaseTests
    {
        private const string ServiceTag = "GBV0001234";

        /// <summary>
        /// A registered user of an entitled device (the stand-in entitles its tag) opens a case as the UI's
        /// page does: the case form says whether the diagnostics must run first, the diagnostics run
        /// (RunAllScan/UIScan for a manual case), then the case is made up with the diagnostics package and
        /// stops at the sign-in check (no account signs in here), so no case number comes back. The user then
        /// updates the contacts and de-registers, both at the phone-home server.
        /// </summary>
        [Fact]
        public void ARegisteredUsersCaseRunsTheDiagnosticsAndStopsAtTheSignIn_TheContactsAreUpdated_AndTheDeviceDeregistered()
        {
            using (var server = new PhoneHomeServerStub())
            using (var agent = new Agent())
            {
                Servers.PointAt(agent, server);
                server.Entitle(ServiceTag, "ProSupport");
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                agent.Start();
                using (var ui = new AgentClient(agent))
                {
                    var contact = new Dictionary<string, object>
                    {
                        { "PrimaryFirstName", "Ada" }, { "PrimaryLasName", "Lovelace" }, { "PrimaryEmail1", "ada@example.org" },
                        { "PrimaryPhone1", "5550100" }, { "Country", "US" }, { "PreferredMethod", "Email" }, { "PreferredTime", "Morning" }
                    };
                    ui.Send("Registration", "Register", contact);
                    Assert.NotNull(Answer(ui, "Registration", "Register"));
                    // Kept encrypted with the database's key.
                    string registrationId = new EncryptionDecryption().DecryptString(agent.AppSetting("PhoneHomeRegistrationId"), new CodeAccessProvider { Key = Convert.FromBase64String(agent.Settings["SupportAssistKey"]) });
                    Assert.Equal("ACTIVE", server.RegistrationStatus(registrationId));

                    ui.Send("ManualCase", "Send");
                    BaseModel form = ui.Receive(m => m.MessageHeader.MessageID == "ManualCase" && m.MessageHeader.Command == "Show", TimeSpan.FromMinutes(1));
                    Assert.True(form != null, string.Join(",", ui.Received) + agent.Tail());
                    Assert.True(form.MessageHeader.Message.ContainsKey("RunAllRequired"));
                    ui.Send("RunAllScan", "UIScan", new Dictionary<string, object> { { "ScanType", "manualcase" } });
                    Assert.NotNull(ui.Receive(m => m.MetaData.MessageType == MessageType.Ack && m.MessageHeader.MessageID == "RunAllScan", TimeSpan.FromSeconds(30)));
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("Run-All call finished with scan type :manualcase"), TimeSpan.FromMinutes(2)), agent.Tail());

                    ui.Send("ManualCase", "CreateCase", new Dictionary<string, object> { { "Category", "Hardware" }, { "Description", "The fan is loud" } });
                    BaseModel created = ui.Receive(m => m.MessageHeader.MessageID == "ManualCase" && m.MessageHeader.Command == "CreateCaseStatus", TimeSpan.FromMinutes(2));
                    Assert.True(created != null, string.Join(",", ui.Received) + agent.Tail());
                    // The diagnostics package is made, but no account can sign in here (the sign-in service's
                    // stand-in refuses), so the case isn't sent: no case number.
                    Assert.Contains("Sending All Alerts to PhomeServer for Case Creation", agent.Log);
                    Assert.Contains("MyAccount Tokens are Invalid, Case creation will not be processed.", agent.Log);
                    Assert.Equal(string.Empty, created.MessageHeader.Message["SRNumber"]?.ToString());
                    Assert.DoesNotContain(server.Requests, r => r.Body != null && r.Body.Contains("The fan is loud"));
                    Assert.Equal("FALSE", agent.AppSetting("MANUAL_OPENCASE"));

                    contact["PrimaryEmail1"] = "ada@analytical.example";
                    ui.Send("Settings", "UpdateContact", contact);
                    BaseModel updated = Answer(ui, "Settings", "UpdateContact");
                    Assert.True(updated?.MessageHeader.Status == true, string.Join(",", ui.Received) + agent.Tail());
                    Assert.Contains(server.Requests, r => r.Body != null && r.Body.Contains("ada@analytical.example"));

                    ui.Send("Registration", "DeRegister");
                    Assert.NotNull(Answer(ui, "Registration", "DeRegister"));
                    Assert.True(Agent.WaitFor(() => server.RegistrationStatus(registrationId) == "DEREGISTERED", TimeSpan.FromSeconds(30)), agent.Tail());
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
