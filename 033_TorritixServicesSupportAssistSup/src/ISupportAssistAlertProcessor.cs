using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Alert processing for diagnostics: DDV alert files, remediation, enqueued alert batches, case
    /// creation and PCDR scripts. CreateCase reports isDP through an out parameter. Callers that
    /// omit isOnsiteSupportChecked create cases with the onsite box treated as unchecked.
    /// </summary>
    public interface ISupportAssistAlertProcessor
    {

        /// <summary>
        /// This property and DiagnosticFlowType are settable on the processor, so a shared instance
        /// keeps whichever values were set last, whoever set them.
        /// </summary>
        string IndividualComponentType { get; set; }

        string DiagnosticFlowType { get; set; }

        /// <summary>
        /// Process the Alert file received,
        /// Build diagnostics tasks / alert events, call execute
        /// </summary>
        /// <param name="fileName"></param>
        void ProcessDDVAlertFile(string fileName);

        /// <summary>
        /// Process Remediate flow.
        /// </summary>
        /// <param name="sysFileName">input file name for GetSystemInfo.</param>
        /// <param name="diagsFileName">Input file name for Diagnostics scan response.</param>
        /// <param name="source">Internal event source.</param>
        /// <param name="isScheduleScan">true if scan runs in scheduled flow.</param>
        /// <returns></returns>
        AlertFlowStatus Remediate(string sysFileName, string diagsFileName, EAlertFlowSource source, bool isScheduleScan);

        /// <summary>
        /// Process events - Create Case, Run Diagnostics.
        /// </summary>
        /// <param name="batchId">BatchId associated with the alert events</param>
        void ProcessEnquedAlerts(string batchId);

        /// <summary>
        /// Create the cases and returns the result.
        /// </summary>
        /// <param name="isOnsiteSupportChecked">Whether Create onsite case check box is checked or not.</param>
        /// <returns></returns>
        IEnumerable<CaseDetails> CreateCase(out bool isDP, bool isOnsiteSupportChecked = false);

        /// <summary>
        /// To check manual case creation
        /// </summary>
        /// <returns></returns>
        bool CheckManualCaseCreation();

        /// <summary>
        /// To open the case
        /// </summary>
        /// <param name="value"></param>
        void OpenCase(List<string> value);

        /// <summary>
        /// To Create Manual Case Numbers
        /// </summary>
        string ManualCaseCreation(string issueType, string description);

        /// <summary>
        /// proceed ddv flow
        /// </summary>
        /// <param name="diagsFilePaths"></param>
        /// <param name="sysFilePath"></param>
        void ProceedDdvFlow(List<string> diagsFilePaths, string sysFilePath);

        /// <summary>
        /// Run Pcdr Scripts
        /// </summary>
        /// <param name="scripts"></param>
        void RunPcdrScripts(List<string> scripts);
    }
}
