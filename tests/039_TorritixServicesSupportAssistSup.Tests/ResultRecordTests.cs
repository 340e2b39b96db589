/*
 * Runs each result-record probe inside the shared agent host and compares the strings it returns.
 * The checks cover the compatibility errors stored for a migration answer without a profile, the
 * rows kept for a successful security fix, and schedules read back with defaults for what was
 * never stored.
 */
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    [Collection(AgentCollection.Name)]
    public class ResultRecordTests : IClassFixture<AgentHost>
    {
        private readonly AgentHost agent;

        public ResultRecordTests(AgentHost agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void ACompatibilityAnswerWithoutAProfileStillStoresTheLocaleAndProfileErrors()
        {
            string[] read = agent.Run(p => p.CompatibilityWithoutProfile());

            // A missing profile counts as incompatible, after the locale mismatch.
            Assert.Equal(new[] { "job job-2", "LocaleMismatch 1 201", "UserProfileMismatch 2 -" }, read);
        }

        [Fact]
        public void ASuccessfulSecurityFixIsStoredAsSuccess()
        {
            string[] read = agent.Run(p => p.SecurityDiyFixStored());

            // Each entry is "ScanType:Status" from the probe's query; ADVISORY comes first because
            // of that query's ordering.
            Assert.Equal(new[] { "ADVISORY:Completed", "FIX:Success" }, read);
        }

        [Fact]
        public void SchedulesMissingAScanOrTheSettingsEntryAreReadWithDefaults()
        {
            string[] read = agent.Run(p => p.PartialSchedules());

            Assert.Equal(new[]
            {
                "driver Monthly 2 at 3, hardware 0",
                "consumer 0",
                "commercial False Monthly",
            }, read);
        }
    }
}
