using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// this interface is for handling scan errors based on errorType
    /// </summary>
    public interface IScanErrorHandler
    {
        /// <summary>
        /// this function is for handle scan errors
        /// </summary>
        /// <param name="scanError"></param>
        void HandleError(ScanError scanError);
    }
}
