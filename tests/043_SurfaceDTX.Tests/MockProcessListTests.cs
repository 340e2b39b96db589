using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SurfaceDTX.Model;
using Xunit;

namespace SurfaceDTX.Tests
{
    /// <summary>
    /// The debug mock of the process-list driver, over the WMI stand-in's repository file.
    /// </summary>
    public class MockProcessListTests
    {
        /// <summary>
        /// Builds one Win32_Process instance. cls adds the class attribute needed when the instance
        /// is nested as a TargetInstance.
        /// </summary>
        private static string Process(uint pid, string path, string cls = "") =>
            $@"<instance{cls}><property name=""ProcessId"" type=""uint32"">{pid}</property><property name=""Caption"" type=""string"">{Path.GetFileName(path)}</property><property name=""ExecutablePath"" type=""string"">{path}</property></instance>";

        /// <summary>
        /// Wraps a process as the TargetInstance of a creation or deletion event.
        /// </summary>
        private static string Event(uint pid, string path) =>
            $@"<instance><property name=""TargetInstance"" type=""object"">{Process(pid, path, @" class=""Win32_Process""")}</property></instance>";

        [Fact]
        public void Start_ReportsRunningProcessesOfInterest_ThenFollowsProcessEvents()
        {
            // A live child process, so the listed id belongs to a running process.
            Process child = System.Diagnostics.Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            // notepad2.exe is of interest ("notepad") but outside the LIKE '%notepad.exe%' query Start makes, so after the
            // first report only the event thread changes the list.
            string repository = Path.Combine(Path.GetTempPath(), "dtx-wmi-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(repository, $@"<repository><namespace name=""root\CIMV2"">
  <class name=""Win32_Process"">{Process((uint)child.Id, @"C:\Tools\notepad2.exe")}
    {Process((uint)System.Diagnostics.Process.GetCurrentProcess().Id, @"C:\Program Files\dotnet\testhost.exe")}</class>
  <class name=""__InstanceCreationEvent"">{Event(4242, @"C:\Windows\System32\mspaint.exe")}{Event(4343, @"C:\Windows\notepad.exe")}{Event(4444, @"C:\Windows\calc.exe")}</class>
  <class name=""__InstanceDeletionEvent"">{Event(4242, @"C:\Windows\System32\mspaint.exe")}</class>
</namespace></repository>");
            // The previous value is put back in finally, as other tests read the same variable.
            string previous = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", repository);
            var reports = new List<List<uint>>();
            var list = new MockProcessList();
            try
            {
                list.ListChanged += (s, e) => { lock (reports) reports.Add(e.ProcessList); };
                list.Start();

                Assert.True(list.IsDevicePresent);
                // Start makes its first report before it returns, so this reads it without
                // waiting.
                Assert.Equal(new[] { (uint)child.Id }, reports[0]);
                // In the end only the child and notepad.exe (4343) remain. calc.exe, testhost.exe
                // and mspaint.exe (created, then deleted) are absent.
                Assert.True(Device.Until(() => { lock (reports) return reports.Last().SequenceEqual(new[] { (uint)child.Id, 4343u }); }));
            }
            finally
            {
                list.Dispose();
                Environment.SetEnvironmentVariable("WMI_REPOSITORY", previous);
                File.Delete(repository);
                child.Kill();
            }
        }
    }
}
