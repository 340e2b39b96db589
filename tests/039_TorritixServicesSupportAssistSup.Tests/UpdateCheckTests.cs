/*
 * Checks that the manual update check asks about the installed version unchanged, and that it
 * tells the UI both that the network is up and that an update exists.
 */
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    [Collection(AgentCollection.Name)]
    public class UpdateCheckTests : IClassFixture<AgentHost>
    {
        private readonly AgentHost agent;

        public UpdateCheckTests(AgentHost agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void TheNextBuildIsOfferedAsAnUpdate()
        {
            string[] read = agent.Run(p => p.UpdateCheck());

            // The installed version is asked about as it is: build 8 is newer than build 7.
            Assert.Equal(new[]
            {
                "asked 4.1.0.7",
                "Response ManualUpgrade/CheckForUpdate -> UI IsInternetavailable=True,IsUpdateAvailable=True",
            }, read);
        }
    }
}
