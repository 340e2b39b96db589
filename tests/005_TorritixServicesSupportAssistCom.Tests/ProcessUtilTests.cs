/*
 * Starts a sleep child process and checks that ProcessUtil.GetParentProcess maps the child's id
 * back to the test process.
 */
using System.Diagnostics;
using Torritix.Services.SupportAssist.CommonUtilities;
using Xunit;

namespace CommonUtilities.Tests
{
    public class ProcessUtilTests
    {
        [Fact]
        public void GetParentProcess_OfStartedChild_IsThisProcess()
        {
            // UseShellExecute false starts sleep directly, so its parent is this process; the
            // sleep command must be on the path.
            using (Process child = Process.Start(new ProcessStartInfo("sleep", "10") { UseShellExecute = false }))
            {
                try
                {
                    Process parent = new ProcessUtil().GetParentProcess(child.Id);
                    Assert.Equal(Process.GetCurrentProcess().Id, parent.Id);
                }
                finally
                {
                    // Kill ends the child early so it doesn't outlive the test, even when the
                    // assertion fails.
                    child.Kill();
                }
            }
        }
    }
}
