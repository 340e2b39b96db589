using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class MigrationTests
    {
        /// <summary>
        /// The UI starts a data migration while the migration tool runs (its stand-in, in the CDM folder
        /// beside the installation folder): the agent asks it for the pre-check, whose battery check fails on
        /// this discharged laptop (failure 1), and the UI is shown that error first. Once the battery
        /// charges the UI continues, the agent asks again and the pre-check passes.
        /// </summary>
        [Fact]
        public void PreCheckThroughTheMigrationToolReportsTheBatteryUntilItCharges()
        {
            using (var agent = new Agent())
            {
                string sysfs = Path.Combine(agent.Root, "sys");
                Directory.CreateDirectory(Path.Combine(sysfs, "net", "eth0"));
                File.WriteAllText(Path.Combine(sysfs, "net", "eth0", "operstate"), "up\n");
                string battery = Path.Combine(sysfs, "power_supply", "BAT0");
                Directory.CreateDirectory(battery);
                File.WriteAllText(Path.Combine(battery, "type"), "Battery\n");
                File.WriteAllText(Path.Combine(battery, "status"), "Discharging\n");
                File.WriteAllText(Path.Combine(battery, "capacity"), "12\n");
                // The first-run set-up stores the installation folder the agent finds the tool beside.
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" }, { "InstallDir", agent.App } });
                agent.Start();
                using (var cdm = new Engine(agent, Path.Combine(agent.Root, "CDM", "TorritixDataManager.exe"), "CDM.exe", new Dictionary<string, string> { { "CDM_SYSFS", sysfs } }))
                using (var ui = new AgentClient(agent, ClientSource.UIProcess))
                {
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("CDM/Init"), TimeSpan.FromSeconds(30)), cdm.Output + agent.Tail());
                    ui.Send("LaunchCDMUI", "Start", new Dictionary<string, object> { { "NewPC", false } });

                    BaseModel failed = ui.Receive(m => m.MessageHeader.Command == "PrecheckStatus", TimeSpan.FromMinutes(1));
                    Assert.True(failed != null, string.Join(",", ui.Received) + cdm.Output + agent.Tail());
                    Assert.False(failed.MessageHeader.Status);
                    Assert.Equal("Battery", failed.MessageHeader.Message["Category"]);
                    Assert.Equal("eth0", ui.Receive(m => m.MessageHeader.Command == "NetworkName", TimeSpan.FromSeconds(30)).MessageHeader.Message["NetworkName"]);
                    Assert.Equal("TRUE", agent.AppSetting("IsCDMRunning"));

                    File.WriteAllText(Path.Combine(battery, "status"), "Charging\n");
                    ui.Send("PreCheckUI", "ContinuePreCheck", new Dictionary<string, object> { { "MessageId", "Battery" } });
                    BaseModel passed = ui.Receive(m => m.MessageHeader.Command == "PrecheckStatus" && m != failed, TimeSpan.FromMinutes(1));
                    Assert.True(passed != null, string.Join(",", ui.Received) + cdm.Output + agent.Tail());
                    Assert.True(passed.MessageHeader.Status);
                    Assert.Equal(true, passed.MessageHeader.Message["PrecheckStatus"]);
                }
                agent.Stop();
            }
        }

        /// <summary>
        /// The UI's "remind me later" on the migration offer is kept with the time it was made; once that
        /// reminder's hour has passed (the test moves the click two days back), the workflow tick queues the
        /// migration reminder notification and clears the click.
        /// </summary>
        [Fact]
        public void RemindMeLaterQueuesTheMigrationReminderOnceItsTimeHasPassed()
        {
            using (var agent = new Agent())
            {
                agent.SetRegistry(@"SOFTWARE\Torritix\SupportAssistAgent", new Dictionary<string, string> { { "FirstServiceStart", "TRUE" }, { "IsUpgrade", "FALSE" } });
                agent.Settings["WorkflowJobFrequency"] = "0.05";
                agent.Start();
                using (var ui = new AgentClient(agent, ClientSource.UIProcess))
                {
                    ui.Send("MigrationEntitlementUI", "RemindMeLater");
                    Assert.True(Agent.WaitFor(() => agent.AppSetting("MigrationRemindMeLaterTime") != null, TimeSpan.FromSeconds(30)), agent.Tail());
                }
                agent.Sql("UPDATE AppSettings SET Value = @p0 WHERE Key = 'MigrationRemindMeLaterTime'", DateTimeOffset.UtcNow.AddDays(-2).ToUnixTimeSeconds().ToString());
                string query = "SELECT q.QueueId FROM NotificationQueue q JOIN Notification n ON n.Id = q.NotificationType_id WHERE n.Name = 'MIGRATIONREMINDERLATER'";
                Assert.True(Agent.WaitFor(() => agent.AppSetting("IsMigrationRemindMeLaterClicked") == "FALSE", TimeSpan.FromMinutes(2)), agent.Tail());
                Assert.Single(agent.Sql(query));
                agent.Stop();
            }
        }
    }
}
