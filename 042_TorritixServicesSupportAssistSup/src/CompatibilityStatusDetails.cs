/*
 * Collects one job's compatibility results: the finding list that SendCompatibilityResponseToUI
 * selects from, the stage status and the response model. IsCompatibilityStatusSuccess starts as
 * true until something sets it.
 */
namespace Torritix.Services.SupportAssist.SupportAssistUtilities
{
    using Torritix.Services.SupportAssist.DomainModel;
    using System.Collections.Generic;

    public  class CompatibilityStatusDetails
    {
        public string JobID { get; set; }

        public string Component { get; set; }

        public bool IsCompatibilityStatusSuccess { get; set; } = true;

        public List<CompatibilityErrorList> CompatibilityErrorList { get; set; }

        public ECDMCompatibilityStatus IsCompatabiltyStageCompleted { get; set; }

        public BaseModel CompatibilityStatusResponse {  get;  set; }
    }
}
