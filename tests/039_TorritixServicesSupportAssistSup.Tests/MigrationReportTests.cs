/*
 * Runs the migration report probe and checks that the live reply and the dashboard show the same
 * elapsed time and source machine.
 */
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    [Collection(AgentCollection.Name)]
    public class MigrationReportTests : IClassFixture<AgentHost>
    {
        private readonly AgentHost agent;

        public MigrationReportTests(AgentHost agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void TheReportedMigrationTimeIsShownInSecondsNowAndInTheHistory()
        {
            // 3723 s is 3600 + 120 + 3, that is 1 h 2 min 3 s, which both lines show as 01:02:03.
            string[] read = agent.Run(p => p.MigrationReport());

            // 3723 seconds, as the tool sends them and as the history stored them.
            Assert.Equal(new[]
            {
                "Response Migration/ReportResponse -> Core 01:02:03 from OLDPC",
                "Response MigrationUI/ViewDashboard -> Core 01:02:03 from OLDPC",
            }, read);
        }
    }
}
