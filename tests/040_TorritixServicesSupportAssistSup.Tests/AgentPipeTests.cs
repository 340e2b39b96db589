/*
 * Each test starts an agent on the machine fixture with a fixed reply, runs a child command
 * (settings or invoke), and checks both the lines it prints and the request text the agent
 * received. The reply decides the outcome: a settings reply with a proxy entry, an error text, an
 * empty object, a plain string, or no agent at all.
 */
using System.Web.Script.Serialization;
using Xunit;

namespace SupportAssistInstaller.Tests
{
    /// <summary>
    /// The installer's calls to the agent over its named pipe (a server run here that speaks 014's wire
    /// format), made in a child run so that the pipe lies in the test's own folder.
    /// </summary>
    public class AgentPipeTests : System.IDisposable
    {
        private readonly Machine m = new Machine();

        public void Dispose() => m.Dispose();

        [Fact]
        public void SettingsAreReadFromTheAgent()
        {
            // The proxy is serialized on its own and placed as a string value inside the reply, so
            // the reply carries JSON within JSON.
            string proxy = new JavaScriptSerializer().Serialize(new { ProxyType = "Manual", ProxyAddress = "10.0.0.5", ProxyPort = 8080, ProxyDomain = "CORP", ProxyUserName = "jane", ProxySecretCode = "pw" });
            string reply = new JavaScriptSerializer().Serialize(new
            {
                RequestType = "GetInstallerInitialSettings",
                Response = new[] { new { Key = "UserProxy", Value = proxy }, new { Key = "privacySetting", Value = "True" } }
            });

            using (Machine.Agent agent = m.StartAgent(reply))
            {
                Assert.Equal(new[] { "True", "Manual", @"10.0.0.5:8080 CORP\jane" }, m.RunChild("settings"));
                // A settings request carries an empty argument list and a null Response.
                Assert.Equal("{\"RequestType\":\"GetInstallerInitialSettings\",\"RequestArguments\":[],\"Response\":null}", agent.Request);
            }
        }

        [Theory]
        [InlineData("Error: settings unavailable", true)]
        [InlineData("{}", false)]
        public void SettingsStayWhenTheAgentFailsOrOnlyTheBasePackageIsInstalled(string reply, bool fullPackage)
        {
            // Only the "{}" row marks the install as base-package only; the error row keeps the
            // full package.
            if (!fullPackage)
            {
                m.SetRegistry(Machine.AgentKey, "FullPackageInstalled", "FALSE");
            }

            using (Machine.Agent agent = m.StartAgent(reply))
            {
                Assert.Equal(new[] { "False", "none", "no proxy" }, m.RunChild("settings"));
                // The agent is asked in the full-package case and never in the base-package case,
                // yet both print the defaults.
                Assert.Equal(fullPackage, agent.Request != null);
            }
        }

        [Fact]
        public void ACallSendsItsArgumentAndReturnsTheReply()
        {
            using (Machine.Agent agent = m.StartAgent("saved"))
            {
                Assert.Equal(new[] { "saved" }, m.RunChild("invoke", "SaveProxy", "{\"ProxyAddress\":\"10.0.0.5\"}"));
                // The argument is sent as a single entry with a null Key and the escaped argument
                // text as its Value.
                Assert.Equal("{\"RequestType\":\"SaveProxy\",\"RequestArguments\":[{\"Key\":null,\"Value\":\"{\\\"ProxyAddress\\\":\\\"10.0.0.5\\\"}\"}],\"Response\":null}", agent.Request);
            }
        }

        [Fact]
        public void ACallWithoutTheAgentReturnsNothing()
        {
            // With no agent started, the call prints nothing.
            Assert.Empty(m.RunChild("invoke", "IsUIRunningAutoupdateCheck"));
        }
    }
}
