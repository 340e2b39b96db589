using System.Diagnostics;
using System.Threading;
using SurfaceDTX.Utility;
using Xunit;

namespace SurfaceDTX.Tests
{
    /// <summary>
    /// The start: the first copy against later ones, and the "kill:" copy's termination of the listed processes.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void LaterCopy_IsToldItIsSecond_AndSignalsTheFirst()
        {
            var launched = new ManualResetEventSlim();

            // The first call in this process returns false and keeps its callback; a later call
            // returns true and signals the first copy, which then runs that callback.
            Assert.False(SingletonArgProcessor.IsSecondProcessToStart(launched.Set));
            Assert.True(SingletonArgProcessor.IsSecondProcessToStart(() => { }));

            Assert.True(launched.Wait(5000));
        }

        [Fact]
        public void TerminateProcess_EndsTheProcessWithThatId_AndIgnoresAnIdThatRunsNothing()
        {
            Process child = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });

            ProcessInfo.TerminateProcess(child.Id);

            Assert.True(child.WaitForExit(5000));
            // An id that runs nothing must not throw.
            ProcessInfo.TerminateProcess(int.MaxValue);
        }
    }
}
