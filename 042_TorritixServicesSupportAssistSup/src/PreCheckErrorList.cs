/*
 * One pre-check problem. SendResponseToUI reports the ErrorType and ErrorCategory of the
 * NonProcessed entry with the lowest PriorityNo.
 */
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistUtilities
{
    public class PreCheckErrorList
    {
        public EErrorType ErrorType { get; set; }

        public ECDMErrorCategory ErrorCategory { get; set; }

        public ECDMDisplayStatus DisplayStatus { get; set; }
       
        public int PriorityNo { get; set; }

        public string FailureCode { get; set; }
    }
}
