using System.Linq;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Tests
{
    /// <summary>
    /// The anonymous registration of the machine with the phone home server (the stand-in on
    /// loopback), through the consumer communication and the SOAP and TechDirect clients.
    /// </summary>
    public class RegistrationTests : IClassFixture<AgentCore>
    {
        private readonly AgentCore agent;

        public RegistrationTests(AgentCore agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void TheMachineRegistersOnceUnlessTheUserDeregistered()
        {
            agent.Run(probe => { probe.ConnectDirectly(); return 0; });

            Assert.Equal("registered=False", agent.Run(probe => probe.AnonymousRegistration(deregistered: true))[0]);
            Assert.Empty(agent.Server.Requests);

            string[] registered = agent.Run(probe => probe.AnonymousRegistration(deregistered: false));
            Assert.Equal("registered=True", registered[0]);
            string id = registered[1].Substring("id=".Length);
            Assert.Equal("ACTIVE", agent.Server.RegistrationStatus(id));
            // The id is kept encrypted; the machine counts as registered (anonymously).
            Assert.Equal(new[] { "stored encrypted=True", "IsRegistered=True" }, registered.Skip(2));
            string request = agent.Server.Requests.Single(r => r.Path == "/soap").Body;
            Assert.Contains("REG1234", request);
            Assert.Contains("Anonymous", request);

            // Registered once: the next day's call keeps the id and sends nothing.
            Assert.Equal(registered, agent.Run(probe => probe.AnonymousRegistration(deregistered: false)));
            Assert.Single(agent.Server.Requests, r => r.Path == "/soap");
        }
    }
}
