using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    [Collection(AgentCollection.Name)]
    public class ErrorCodeTests : IClassFixture<AgentHost>
    {
        private readonly AgentHost agent;

        public ErrorCodeTests(AgentHost agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void AMissingSreEndsTheScanWithTheErrorPageAndAStoredFailure()
        {
            string[] read = agent.Run(p => p.ErrorCodes());

            Assert.Equal(new[]
            {
                "Ack CleanFiles/Start -> SupportAssistAgent",
                // 20002 (no SRE to launch): the error page, then the step reported finished.
                "Response UIInstance/Redirect -> SUPPORTASSISTUI",
                "Response CleanFiles/FixUIStatus -> UIClient",
                // The scan is stored as needing the user, and the factory is over.
                "stored None:NeedsManualInterventions:FromUI",
                "running None",
                // A code the handler does not know only sends the error page.
                "Response UIInstance/Redirect -> SUPPORTASSISTUI",
                "running None",
            }, read);
        }
    }
}
