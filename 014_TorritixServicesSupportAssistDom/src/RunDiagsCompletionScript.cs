namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// The script part of a run-diags completion message; its fields match DiagResultScript.
    /// </summary>
    public class RunDiagsCompletionScript
    {
        public string Start { get; set; }
        public string Duration { get; set; }
        public string Result { get; set; }
        public string ResultKey { get; set; }
        public string FullResultsLocation { get; set; }
    }
}
