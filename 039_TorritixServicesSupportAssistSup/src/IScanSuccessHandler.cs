using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// this interface is for handling successful executions
    /// </summary>
    public interface IScanSuccessHandler
    {
        /// <summary>
        /// this function is for handling successful execution
        /// </summary>
        /// <param name="scanSuccessResponse"></param>
        void HandleSuccessfulExecution(ScanSuccessResponse scanSuccessResponse);
    }
}
