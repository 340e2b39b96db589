using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class DataFileTests
    {
        /// <summary>
        /// The notification definitions shipped beside the agent are imported at its start; the daily task of an
        /// agent installed 60 days ago that never ran its optimizations queues the "optimize your PC" notification
        /// with their text, and the UI's notification command gets it (marking it shown).
        /// </summary>
        [Fact]
        public void TheDailyTaskQueuesAShippedNotification_AndTheUIGetsIt()
        {
            using (var agent = new Agent())
            {
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                agent.Settings["WorkflowJobFrequency"] = "0.05";
                agent.Start();
                Assert.False(File.Exists(Path.Combine(agent.App, "NotificationDefination.xml")));
                // The first tick starts the daily count; the test moves it two days back.
                Assert.True(Agent.WaitFor(() => agent.AppSetting("DailyHBServiceTrigger") != null, TimeSpan.FromMinutes(2)), agent.Tail());
                agent.Sql("UPDATE InstallDetails SET Value = @p0 WHERE Key = 'InstallDate'", DateTimeOffset.UtcNow.AddDays(-60).ToUnixTimeSeconds().ToString());
                agent.Sql("UPDATE AppSettings SET Value = @p0 WHERE Key = 'DailyHBServiceTrigger'", DateTimeOffset.UtcNow.AddDays(-2).ToUnixTimeSeconds().ToString());

                string query = "SELECT q.QueueId FROM NotificationQueue q JOIN Notification n ON n.Id = q.NotificationType_id WHERE n.Name = 'OptimizeSystemNotification'";
                Assert.True(Agent.WaitFor(() => agent.Sql(query).Any(), TimeSpan.FromMinutes(2)), agent.Tail());
                string queueId = agent.Sql(query).First();
                string line = AgentClient.PipeRequest(agent, "CheckForAnyNotification", new Arguments { Value = "getXml:" + queueId });
                var notification = JsonConvert.DeserializeObject<NotificationModel>(JsonConvert.DeserializeObject<ClientRequest>(line).Response.Single().Value);
                Assert.Equal("Optimize your PC", notification.TitleId);
                Assert.Equal(new[] { "Displayed:0:1" }, agent.Sql("SELECT Status, IsClicked, IsShownToUser FROM NotificationQueue WHERE QueueId = @p0", queueId));
                agent.Stop();
            }
        }

        /// <summary>
        /// The business edition's workflow tick takes the periodic configuration the update server's package left in
        /// the download folder (the temp folder): its settings are stored, and the tick goes on to its daily step
        /// and, the DCM feature of the shipped feature mapping being present, its scheduled step.
        /// </summary>
        [Fact]
        public void TheCommercialTickTakesTheDeliveredConfiguration_AndReachesItsDailyAndScheduledSteps()
        {
            using (var agent = new Agent())
            {
                agent.Settings["IsCommercial"] = "true";
                agent.Settings["WorkflowJobFrequency"] = "0.05";
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                string periodic = "<IsConfigurationEnabled>true</IsConfigurationEnabled><DDVArchiveDataNumberOfDays>30</DDVArchiveDataNumberOfDays>" +
                    "<RangeMinimumValue>2</RangeMinimumValue><RangeMaximumValue>5</RangeMaximumValue><ServiceTagRegularExpression>^[A-Z0-9]{7,10}$</ServiceTagRegularExpression>";
                File.WriteAllText(Path.Combine(agent.Tmp, "SupportAssistAgentConfiguration.xml"), "<SupportAssistAgentConfiguration Version=\"1\"><PeriodicConfiguration>" + periodic +
                    "</PeriodicConfiguration><CommercialPeriodicConfiguration>" + periodic + "</CommercialPeriodicConfiguration></SupportAssistAgentConfiguration>");
                agent.Start();
                // The configuration folder the installer lays in the agent's data folder.
                Directory.CreateDirectory(agent.AppSetting("AppConfigurationPath"));
                Assert.True(Agent.WaitFor(() => agent.AppSetting("PassiveMaintenanceScanRangeMaximumValue") == "5", TimeSpan.FromMinutes(2)), agent.Tail());
                Assert.True(Agent.WaitFor(() => agent.AppSetting("DailyHBServiceTrigger") != null && agent.Log.Contains("BEGIN - Schedule Scan Workflow Task"), TimeSpan.FromMinutes(1)), agent.Tail());
                Assert.Equal("30", agent.AppSetting("DDVArchiveDataNumberOfDays"));
                agent.Stop();
            }
        }
    }
}
