using System;
using System.IO;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    [Collection(AgentCollection.Name)]
    public class HardwareDiagnosticsTests
    {
        /// <summary>
        /// The UI starts a hardware test. The agent opens the PcDr engine's pipe, but the check of the
        /// pipe server's signature cannot pass here, so it leaves without asking for the data connection.
        /// From just behind that check (the engine connected to the agent's websocket) the test runs: the
        /// agent has the engine enumerate the devices and list its diagnostics, runs the script, passes
        /// the test progress on to the UI and stores the results.
        /// </summary>
        [Fact]
        public void HardwareTestRunsThroughThePcDrEngineFromBehindItsPipeCheck()
        {
            using (var agent = new Agent())
            using (var engine = new PcDrEngine.PcDrEngine(Path.Combine(agent.Tmp, "CoreFxPipe_" + PcDrEngine.PcDrEngine.PipeName)))
            {
                agent.Start();
                using (var ui = new AgentClient(agent, ClientSource.UIProcess))
                {
                    ui.Send("HardwareTest", "Start");
                    Assert.True(Agent.WaitFor(() => engine.RefusedPipeClients > 0, TimeSpan.FromSeconds(30)), agent.Tail());
                    Assert.Empty(engine.Received);

                    engine.Connect(agent.WssPort, Guid.NewGuid().ToString());
                    Assert.True(Agent.WaitFor(() => agent.Log.Contains("PcDr init message received as value:True"), TimeSpan.FromSeconds(30)), agent.Tail());
                    ui.Send("HardwareTest", "Start");

                    Assert.True(Agent.WaitFor(() => agent.Sql("SELECT ScriptResultKey FROM DiagHistories").Any(), TimeSpan.FromMinutes(1)), string.Join(",", engine.Received) + agent.Tail());
                    Assert.Equal(new[] { "HwDeviceList/GetSysInfo", "HwDiagList/GetDiagsInfo", "HardwareTest/RunDiags" }, engine.Received.Where(r => !r.StartsWith("Terminate")).ToArray());
                    Assert.Equal(new[] { "Pass:FromUI" }, agent.Sql("SELECT ScriptResultKey, LaunchContext FROM DiagHistories"));
                    Assert.Equal(new[] { "Memory:Memory pattern:Pass", "Processor:Processor checksum:Pass" }, agent.Sql("SELECT DeviceId, TestName, TestResultKey FROM DiagHistoryDetails ORDER BY DeviceId"));
                    Assert.True(Agent.WaitFor(() => ui.Receive(m => m.MessageHeader.Command == "RunDefaultStatus" && "100".Equals(m.MessageHeader.Progress?["CurrValue"]), TimeSpan.Zero) != null, TimeSpan.FromSeconds(30)), string.Join(",", ui.Received));
                    Assert.NotNull(ui.Receive(m => m.MessageHeader.Command == "RunDefaultStatus" && "50".Equals(m.MessageHeader.Progress?["CurrValue"]), TimeSpan.Zero));
                }
                agent.Stop();
            }
        }
    }
}
