using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    [Collection(AgentCollection.Name)]
    public class ClientApiTests : IClassFixture<AgentHost>
    {
        private readonly AgentHost agent;

        public ClientApiTests(AgentHost agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void ClientCallsAreAnsweredToTheCallerAndAnUnknownOneGetsTheErrorReply()
        {
            string[] read = agent.Run(p => p.ClientApi());

            Assert.Equal(new[]
            {
                // An action answers with an empty reply.
                "Pipe SetProxyServerPort:  ",
                // The preference is found whatever the letter case of its name.
                "Pipe GetPreferenceValue:  GetPreferenceValue=True",
                "Pipe GetPassiveMaintenanceScanRemainingDeferralCount:  GetPassiveMaintenanceScanRemainingDeferralCount=2",
                // An unknown call gets the error reply naming it, then the empty reply.
                "Pipe NoSuchApi: NoSuchApi ",
                "Pipe NoSuchApi:  ",
                "stored port=8080",
            }, read);
        }
    }
}
