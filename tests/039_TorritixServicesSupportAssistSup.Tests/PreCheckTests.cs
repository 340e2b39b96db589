/*
 * Checks that the agent's pre-check errors reach the UI one per status request, the network error
 * before the battery one. A request made after both have been shown gets a false status with no
 * error named ("-").
 */
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    [Collection(AgentCollection.Name)]
    public class PreCheckTests : IClassFixture<AgentHost>
    {
        private readonly AgentHost agent;

        public PreCheckTests(AgentHost agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void PreCheckErrorsReachTheUiOneAtATimeInPriorityOrder()
        {
            string[] read = agent.Run(p => p.PreCheckErrors());

            // Each error sent is marked shown, so the next request brings the next one.
            Assert.Equal(new[]
            {
                "Response PreCheckUI/PrecheckStatus -> UI False NetworkConnection",
                "Response PreCheckUI/PrecheckStatus -> UI False Battery",
                "Response PreCheckUI/PrecheckStatus -> UI False -",
            }, read);
        }
    }
}
