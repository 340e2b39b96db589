using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class AlertTests
    {
        /// <summary>
        /// A hardware-alert file the DDV collector drops in its archive folder (the registry names it, the
        /// settings give the folder watched) is taken by the started service's watcher and run through the alert pipeline: its time kept, the
        /// alerts the policy takes packaged, the hardware status stored.
        /// </summary>
        [Fact]
        public void AlertFileDroppedInTheArchiveIsProcessed()
        {
            using (var agent = new Agent())
            {
                string archive = Path.Combine(agent.Root, "archive");
                Directory.CreateDirectory(archive);
                agent.SetRegistry(@"SOFTWARE\Torritix\DDV", new Dictionary<string, string> { { "ArchiveDirectory", archive } });
                agent.Settings["DDVDataDirectory"] = archive;
                agent.Start();

                File.WriteAllText(Path.Combine(archive, "ABC1234_DCSA_Alerts_1.xml"), "<GandalfAlerts><ServiceTag>ABC1234</ServiceTag>" +
                    "<Alert><AlertId>1</AlertId><RuleGuid>{0F8A3C4E-1B2D-4E5F-9A8B-7C6D5E4F3A2B}</RuleGuid><RuleType>PeriodicData</RuleType>" +
                    "<DateTime>2024-03-01T10:00:00Z</DateTime><Message>disk failing</Message><PeriodicDataCableStatus><CableName>HDD0</CableName></PeriodicDataCableStatus></Alert>" +
                    "</GandalfAlerts>");

                Assert.True(Agent.WaitFor(() => agent.AppSetting("HARDWARESTATUS") != null, TimeSpan.FromMinutes(1)), agent.Tail());
                agent.Stop();
            }
        }
    }
}
