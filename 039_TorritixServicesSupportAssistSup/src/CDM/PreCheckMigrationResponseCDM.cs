using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    /// <summary>
    /// The migration tool's pre-check answer as PreCheckHandler gathers it from one message: the
    /// per-check results with the job, the component and whether this is the new PC.
    /// </summary>
    public class PreCheckMigrationResponseCDM
    {
        public PreCheckResultCDM PreCheckResultCDM { get; set; }

        public string JobID { get; set; }

        public string Component { get; set; }

        public bool NewPC { get; set; }

        public bool PreCheckSuccess { get; set; }
    }
}
