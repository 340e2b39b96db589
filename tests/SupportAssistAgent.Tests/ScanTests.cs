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
    public class ScanTests
    {
        /// <summary>
        /// The UI starts a clean-files scan while the SRE engine runs (the stand-in, as the agent finds it by
        /// name): the scan chain hands its scan step to SRE, SRE's progress reaches the UI, its findings are
        /// stored with the scan, and the chain goes on to the fix step, which this unentitled machine skips
        /// (nothing is sent to SRE to delete) and tells the UI the fix is over.
        /// </summary>
        [Fact]
        public void CleanFilesScanRunsTheChainThroughSreAndStoresWhatItFound()
        {
            using (var agent = new Agent())
            {
                string clean = Path.Combine(agent.Root, "clean");
                Directory.CreateDirectory(clean);
                File.WriteAllBytes(Path.Combine(clean, "a.tmp"), new byte[1024 * 1024]);
                File.WriteAllBytes(Path.Combine(clean, "b.tmp"), new byte[2 * 1024 * 1024]);
                agent.Start();
                using (var sre = new Engine(agent, Path.Combine(agent.Root, "SRE", "Sre"), "SRE.exe", new Dictionary<string, string> { { "SRE_CLEAN_FOLDER", clean } }))
                using (var ui = new AgentClient(agent, ClientSource.UIProcess))
                {
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("SRE/Init"), TimeSpan.FromSeconds(30)), sre.Output + agent.Tail());
                    ui.Send("CleanFiles", "Start");

                    BaseModel fixOver = ui.Receive(m => m.MessageHeader.MessageID == "CleanFiles" && m.MessageHeader.Command == "FixUIStatus", TimeSpan.FromMinutes(1));
                    Assert.True(fixOver != null, string.Join(",", ui.Received) + sre.Output + agent.Tail());
                    BaseModel progress = ui.Receive(m => m.MessageHeader.Command == "ScanUIStatus" && m.MessageHeader.Progress != null && m.MessageHeader.Progress.ContainsKey("CurrValue"), TimeSpan.Zero);
                    Assert.Equal("CleanFiles", progress.MessageHeader.Message["ScanName"]);
                    Assert.Equal(new[] { "Scan:NonCompliant:FromUI" }, agent.Sql("SELECT ScanType, Status, LaunchContext FROM CleanFile"));
                    Assert.Equal(new[] { "TemporaryFiles:3:2" }, agent.Sql("SELECT ID, Size, Count FROM CleanFileDetails"));
                    Assert.Contains("\"Command\":\"Scan\"", sre.Output);
                    Assert.DoesNotContain("\"Command\":\"Fix\"", sre.Output);
                    Assert.Equal(2, Directory.GetFiles(clean).Length);
                }
                agent.Stop();
            }
        }
    }
}
