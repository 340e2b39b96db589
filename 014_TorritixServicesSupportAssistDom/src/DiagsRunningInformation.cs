namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Progress of a diagnostics run as the engine reports it: tests done, running and queued.
    /// </summary>
    public class DiagsRunningInformation
    {
        public string JobID { get; set; }
        public List<TestsCompleted> TestsCompleted { get; set; }
        public List<TestsRunning> TestsRunning { get; set; }
        public List<TestsQueued> TestsQueued { get; set; }
        public string Duration { get; set; }
        public string ParentPID { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public DiagResultScript Scripts { get; set; }
        public string FullResultsLocation { get; set; }
    }

    public class TestsCompleted
    {
        public string DeviceID { get; set; }
        public string Result { get; set; }
        public string ResultKey { get; set; }
        public List<Test> Tests { get; set; }
    }

    public class TestsRunning
    {
        public string DeviceID { get; set; }
        public List<Test> Tests { get; set; }
    }

    public class TestsQueued
    {
        public string DeviceID { get; set; }
        public List<Test> Tests { get; set; }
    }

    /// <summary>
    /// One device test and how far it got (Progress.Current from 0 to 100).
    /// </summary>
    public class Test
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Duration { get; set; }
        public string Result { get; set; }
        public string ResultKey { get; set; }
        public string CustomerErrorCode { get; set; }
        public TestProgress Progress { get; set; }
    }

    public class TestProgress
    {
        public int Current { get; set; }
    }

    /// <summary>
    /// The test shown as running, with the description of its device.
    /// </summary>
    public class TestRunning
    {
        public Test Test { get; set; }
        public string DeviceDescription { get; set; }
    }
}
