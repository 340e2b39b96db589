using System;
using System.IO;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class OptimisationTests
    {
        /// <summary>
        /// A tune-performance scan through the SRE stand-in, which has no performance checks and finds
        /// nothing: the result is stored as a success with no findings and the chain skips its fix step, so
        /// SRE is never asked to fix and the UI is told the fix is over.
        /// </summary>
        [Fact]
        public void TunePerformanceScanThatFindsNothingStoresItAndSkipsTheFix()
        {
            using (var agent = new Agent())
            {
                agent.Start();
                using (var sre = new Engine(agent, Path.Combine(agent.Root, "SRE", "Sre"), "SRE.exe"))
                using (var ui = new AgentClient(agent, ClientSource.UIProcess))
                {
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("SRE/Init"), TimeSpan.FromSeconds(30)), sre.Output + agent.Tail());
                    ui.Send("TunePerformance", "Start");

                    BaseModel fixOver = ui.Receive(m => m.MessageHeader.MessageID == "TunePerformance" && m.MessageHeader.Command == "FixUIStatus", TimeSpan.FromMinutes(1));
                    Assert.True(fixOver != null, string.Join(",", ui.Received) + sre.Output + agent.Tail());
                    Assert.NotNull(ui.Receive(m => m.MessageHeader.MessageID == "TunePerformance" && m.MessageHeader.Command == "ScanUIStatus", TimeSpan.Zero));
                    Assert.Equal(new[] { "TunePerformanceScan:Success:FromUI" }, agent.Sql("SELECT ScanType, Status, LaunchContext FROM TunePerformance"));
                    Assert.Empty(agent.Sql("SELECT * FROM TunePerformanceDetails"));
                    Assert.Contains("\"MessageID\":\"TunePerformance\",\"Status\":true,\"Command\":\"Scan\"", sre.Output);
                    Assert.DoesNotContain("\"Command\":\"Fix\"", sre.Output);
                }
                agent.Stop();
            }
        }
    }
}
