/*
 * Declares a migration handler contract on top of the job-id and acknowledgement members; eleven
 * of its twelve builders turn an incoming BaseModel into another BaseModel.
 */
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// to handle migration
    /// </summary>
    public interface IMigrationHandlerApi : IBaseHandlerApi
    {
        BaseModel GetMigrationStartMessage(BaseModel request);

        BaseModel GenerateStatusResponseToUI(BaseModel request);

        BaseModel GenerateReportResponseToUI(BaseModel request);

        BaseModel GetRequestMessageForSummary(BaseModel request);

        BaseModel GenerateDetailedReportResponseToUI(BaseModel request);

        BaseModel GenerateDetailedReportToCDM(BaseModel request);

        BaseModel GetMigrationCompleteOnTarget(BaseModel request);

        /// <summary>
        /// Takes the acknowledgement received rather than a request, and builds the start
        /// acknowledgement for the UI from it.
        /// </summary>
        BaseModel GenerateMessageForStartAckToUi(BaseModel ackReceived);

        BaseModel GenerateEstimatedTimeResponseToUI(BaseModel request);

        BaseModel ExpandDetailReportTreeToCDM(BaseModel request);

        /// <summary>
        /// The only member with no input, so the stop message it returns cannot depend on a
        /// request.
        /// </summary>
        BaseModel GenerateStopResponeToCDM();
        BaseModel GenerateHistoryDashboard(BaseModel request);
    }
}
