using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    [Collection(AgentCollection.Name)]
    public class ScanChainTests : IClassFixture<AgentHost>
    {
        private readonly AgentHost agent;

        public ScanChainTests(AgentHost agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void CleanFilesScanRunsThroughSreAndStopsAtTheUnentitledFix()
        {
            string[] read;
            using (Process sre = StartSre())
            {
                try
                {
                    read = agent.Run(p => p.CleanFilesChain());
                }
                finally
                {
                    sre.Kill();
                    sre.WaitForExit();
                    Directory.Delete(Path.GetDirectoryName(sre.StartInfo.FileName), true);
                }
            }

            Assert.Equal(new[]
            {
                // The UI's request: SRE runs, so the chain goes straight to the scan step.
                "Ack CleanFiles/Start -> SupportAssistAgent",
                "Execute CleanFiles/Scan -> SUPPORTASSIST",
                "running CleanFilesFactory",
                // The scan step goes on to SRE.
                "Response CleanFiles/Scan -> SUPPORTASSIST",
                // SRE's result reaches the UI and the chain moves on to the fix step.
                "Response CleanFiles/ScanUIStatus -> UI",
                "Execute CleanFiles/Fix -> SUPPORTASSIST",
                // The fix is not entitled: nothing goes to SRE, the UI is told the fix is over.
                "Response CleanFiles/FixUIStatus -> SUPPORTASSISTUI",
                // 7 + 3 files, 40 + 2 MB found, nothing cleaned; the factory is done.
                "stored 10:42:0",
                "running None",
            }, read);
        }

        /// <summary>
        /// A process named as the SRE engine, so the chain finds SRE running (launching it needs its
        /// signed executable).
        /// </summary>
        private static Process StartSre()
        {
            string folder = Path.Combine(Path.GetTempPath(), "039-sre-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string sre = Path.Combine(folder, "Sre");
            File.Copy("/bin/sleep", sre);
            Process.Start("chmod", "+x \"" + sre + "\"").WaitForExit();
            return Process.Start(new ProcessStartInfo(sre, "120") { UseShellExecute = false });
        }
    }
}
