using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class ScheduledScanTests
    {
        /// <summary>
        /// The feature-mapping rule set shipped beside the agent makes the DCM feature available at
        /// the start, and the UI's settings enable the schedule; with the schedules the first start saved due weekly (installed 360
        /// weeks ago, so that a deferral's extra days keep them due), the workflow tick defers them while a
        /// UI runs (deferrals counted, no run kept), then runs them silently (the run time kept, the
        /// deferrals reset, the run-all scan started). The user's answer to the confirmation runs them now:
        /// the UI launched on the analysis page.
        /// </summary>
        [Fact]
        public void TheTickDefersTheDueScheduledScanWhileTheUIRuns_ThenRunsItSilently_TheConfirmationLaunchesTheUI()
        {
            using (var agent = new Agent())
            {
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                agent.Start();
                using (var ui = new AgentClient(agent))
                {
                    ui.Send("DataAccess", "Save", new Dictionary<string, object> { { "TableName", "AppSettings" }, { "Key", "IsScheduledScanEnabled" }, { "Value", "True" }, { "isEncrypt", false } });
                    Assert.NotNull(ui.Receive(m => m.MessageHeader.MessageID == "DataAccess" && m.MetaData.MessageType != MessageType.Ack, TimeSpan.FromSeconds(30)));
                }
                agent.Stop();
                Assert.False(File.Exists(Path.Combine(agent.App, "FeatureMapping.xml")));
                // Due every 7 days, and every 8, 9 and 10 after one to three deferrals.
                long installed = DateTimeOffset.UtcNow.AddDays(-2520).ToUnixTimeSeconds();
                agent.Sql("UPDATE InstallDetails SET Value = @p0 WHERE Key = 'InstallDate'", installed.ToString());
                // The first start's schedules, weekly from midnight.
                Assert.Equal(3, agent.Sql("SELECT ScanName FROM ScheduleScanDetails").Length);
                agent.Sql("UPDATE ScheduleScanDetails SET FrequencyType = 'Weekly', FrequencyPeriod = 7, FrequencyTime = 0");

                // A UI of the agent runs (a process of that name).
                string fakeUI = Path.Combine(agent.Root, "SupportAssistUI");
                File.Copy("/bin/sleep", fakeUI);
                using (Process running = Process.Start(fakeUI, "600"))
                {
                    agent.Settings["WorkflowJobFrequency"] = "0.05";
                    agent.Start();
                    Assert.True(Agent.WaitFor(() => agent.AppSetting("DriverDnDDeferCount") != null && agent.AppSetting("SoftwareOptDeferCount") != null, TimeSpan.FromMinutes(2)), agent.Tail());
                    Assert.Contains("as UI is running", agent.Log);
                    Assert.Empty(agent.Sql("SELECT ScanName FROM ScheduleScanDetails WHERE LastScanRunTimeUnixFormat > 0"));
                    running.Kill();
                }

                long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
                Assert.True(Agent.WaitFor(() => agent.Sql("SELECT ScanName FROM ScheduleScanDetails WHERE LastScanRunTimeUnixFormat > @p0", before).Length == 3, TimeSpan.FromMinutes(1)), agent.Tail());
                Assert.Equal("0", agent.AppSetting("DriverDnDDeferCount"));
                Assert.True(Agent.WaitFor(() => agent.Log.Contains("ExecuteSREFlow for :ScheduleScanRunAll"), TimeSpan.FromSeconds(30)), agent.Tail());

                using (var ui = new AgentClient(agent))
                {
                    ui.Send("ClientRequest", "GetApiResponse", Request("ScheduledScanReadyStatus", "1", "RUNNOW"));
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("action=ANALYZE mode=RECOMMENDATION"), TimeSpan.FromSeconds(30)), agent.Tail());
                }
                agent.Stop();
            }
        }

        private static Dictionary<string, object> Request(string requestType, params string[] arguments)
        {
            return new Dictionary<string, object>
            {
                { "ClientRequest", new ClientRequest { RequestType = requestType, RequestArguments = arguments.Select(a => new Arguments { Value = a }).ToList() } }
            };
        }
    }
}
