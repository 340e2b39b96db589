using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Tests
{
    /// <summary>
    /// The consumer scheduled scans: weekly schedules counted from the installation day, the skip when
    /// the UI is open and the defer counts that push the next run back.
    /// </summary>
    public class ScheduledScanTests : IClassFixture<AgentCore>
    {
        private readonly AgentCore agent;

        public ScheduledScanTests(AgentCore agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void AWeeklyScanIsDueOnItsDayAndIsPushedBackWhenSkipped()
        {
            agent.Run(probe => { probe.SaveWeeklySchedules(7); probe.SetInstalledDaysAgo(7); return 0; });

            // Due on the seventh day, but the UI is open: each scan is deferred by one day.
            Assert.Equal("executed=; flags=; defers=1,1,1; ranToday=0", agent.Run(probe => probe.ScheduledTask(uiRunning: true)));
            // With a day's defer the scans are due on the eighth day, not today.
            Assert.Equal("executed=; flags=; defers=1,1,1; ranToday=0", agent.Run(probe => probe.ScheduledTask(uiRunning: false)));

            agent.Run(probe => { probe.SetInstalledDaysAgo(8); return 0; });
            // The three scans run silently through the workflow engine; the defers start again.
            Assert.Equal("executed=RunAllScan/ScheduleScan; flags=DSH; defers=0,0,0; ranToday=3", agent.Run(probe => probe.ScheduledTask(uiRunning: false)));

            agent.Run(probe => { probe.EndScans(); return 0; });
            // A scan that ran today doesn't run again the same day.
            Assert.Equal("executed=; flags=; defers=0,0,0; ranToday=3", agent.Run(probe => probe.ScheduledTask(uiRunning: false)));
        }

        [Fact]
        public void TheManualCasesRunAllScanWaitEndsWhenTheRunReportsItsEnd()
        {
            // Not after its hour: the run's end is heard (Run fails a job that takes over two minutes).
            Assert.Equal("RunAllScan/ScheduleScan IsManualCase=True", agent.Run(probe => probe.RunAllScanForManualCase()));
        }
    }
}
