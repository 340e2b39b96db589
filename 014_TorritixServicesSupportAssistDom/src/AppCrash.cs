namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;

    /// <summary>
    /// System events (application crashes and blue screens) reported by the diagnostics engine.
    /// </summary>
    public class AppCrash
    {
        public string DateTime { get; set; }
        public string Status { get; set; }
        public List<Event> Events { get; set; }
        public List<BSOD> BSODs { get; set; }
    }

    public class Event
    {
        public string EventTitle { get; set; }
        public string EventDetail { get; set; }
    }

    /// <summary>
    /// One blue screen, with the steps suggested to fix it.
    /// </summary>
    public class BSOD
    {
        public string Key { get; set; }
        public string Message { get; set; }
        public string Cause { get; set; }
        public string Date { get; set; }
        public string BugCheckCode { get; set; }
        public List<string> BugCheckParams { get; set; }
        public string Driver { get; set; }
        public string DriverVersion { get; set; }
        public string CurrentDriverVersion { get; set; }
        public string Device { get; set; }
        public string ReportID { get; set; }
        public List<TroubleshootingSteps> TroubleshootingSteps { get; set; }
    }

    public class TroubleshootingSteps
    {
        public string TipMessage { get; set; }
        public string TaskType { get; set; }
        public List<string> Parameters { get; set; }
    }

    /// <summary>
    /// The blue screens found by a BSOD scan job.
    /// </summary>
    public class BsodDetails
    {
        public string JobID { get; set; }
        public List<BSOD> BSODs { get; set; }
    }
}
