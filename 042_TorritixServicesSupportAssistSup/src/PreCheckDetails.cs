/*
 * Groups a job's pre-check outcome. SendResponseToUI picks from PreCheckErrorList, falls back to
 * IsPreCheckSuccess (which starts as true) and sends ApplicationsList as details.
 */
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistUtilities
{
    public class PreCheckDetails
    {
        public bool IsPreCheckSuccess { get; set; } = true;

        public string JobID { get; set; }

        public string Component { get; set; }

        public List<PreCheckErrorList> PreCheckErrorList { get; set; }

        public List<string> ApplicationsList { get;  set; }
    }
}
