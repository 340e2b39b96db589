/*
 * Runs the deferred eSupport cancel in the agent's own domain and checks both readings: Complete
 * sends nothing and keeps the model, then the resume sends one response and clears it.
 */
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    [Collection(AgentCollection.Name)]
    public class CancelTests : IClassFixture<AgentHost>
    {
        private readonly AgentHost agent;

        public CancelTests(AgentHost agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void DeferredESupportCancelIsAcknowledgedWhenResumed()
        {
            string[] read = agent.Run(p => p.DeferredESupportCancel());

            Assert.Equal(new[] { "complete  kept True", "resume Response SoftwareScan/CancelScan -> SUPPORTASSISTUI kept False" }, read);
        }
    }
}
