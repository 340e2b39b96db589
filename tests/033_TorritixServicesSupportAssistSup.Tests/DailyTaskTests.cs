using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Tests
{
    /// <summary>
    /// The consumer daily task over the agent's database: the 24-hour gate and the order of its steps.
    /// </summary>
    public class DailyTaskTests : IClassFixture<AgentCore>
    {
        private readonly AgentCore agent;

        public DailyTaskTests(AgentCore agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void TheDailyStepsRunOnceADayInTheirOrder()
        {
            string[] runs = agent.Run(probe => probe.DailyTask());

            // The first call only records the time; so does a stored value that is no time.
            Assert.Equal("fresh: none; stored now=True", runs[0]);
            Assert.Equal("again: none; stored now=True", runs[1]);
            // A day after the last run every step runs, in order, up to the free-space check, which
            // reads the Windows system drive (there is none here).
            Assert.Equal("due: CheckForOpenCases,UploadLogFile,UploadFailureFiles,RetryWarrantyCall,OptimizeSystemTakeOverNotification,"
                + "RetryBradburySupport,FormExcaliburBasicRequest (ArgumentException); stored now=True", runs[2]);
            Assert.Equal("after: none; stored now=True", runs[3]);
            Assert.Equal("garbage: none; stored now=True", runs[4]);
            // The weekly steps' gate was opened by the daily run: its first call records the time.
            Assert.Equal("weekly stored=True", runs[5]);
        }
    }
}
