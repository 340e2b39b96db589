using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Tests
{
    /// <summary>
    /// A TechDirect remote command on the commercial agent, from just behind the sessions' entitlement
    /// check: whether the system may run it now, then the scan it asks the handlers for.
    /// </summary>
    public class RemoteCommandTests : IClassFixture<CommercialAgent>
    {
        private readonly CommercialAgent agent;

        public RemoteCommandTests(CommercialAgent agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void ACommandRunsItsScanOnceTheSystemIsFree()
        {
            Assert.Equal("True/NONE", agent.Run(probe => probe.Readiness()));

            // A scheduled scan keeps the system busy; a critical alert is named as such (the session
            // then opens a case for it), once nothing else keeps the system busy.
            agent.Run(probe => { probe.StoreHardDriveAlert(); probe.SetScheduleScanInProgress(true); return 0; });
            Assert.Equal("False/Scheduled scan in progress", agent.Run(probe => probe.Readiness()));
            agent.Run(probe => { probe.SetScheduleScanInProgress(false); return 0; });
            Assert.Equal("False/Critical alerts present on the box", agent.Run(probe => probe.Readiness()));

            // The command's scan goes to the handlers' TechDirect scan under the handlers' name for it,
            // with the drivers or spyware groups the command names.
            Assert.Equal(new[] { "TechDirectScan/Start", "source=SupportContentService", "EOptimizationType=DriversAndDownloadFix", "RemoteCommandExecutionMode=Active", "DriverIds=D-1,D-2" },
                agent.Run(probe => probe.RunCommandScan("DriverFix", new[] { "D-1", "D-2" }, null)));
            Assert.Equal(new[] { "TechDirectScan/Start", "source=SupportContentService", "EOptimizationType=Antimalware", "RemoteCommandExecutionMode=Active", "FixParam=Adware" },
                agent.Run(probe => probe.RunCommandScan("SpywareScan", null, new[] { "Adware" })));
            Assert.Equal("EOptimizationType=HardwareTest", agent.Run(probe => probe.RunCommandScan("HardwareScan", null, null))[2]);
        }
    }
}
