using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    /// <summary>
    /// interface to define the error handler method
    /// </summary>
    public interface IErrorHandlerApi
    {
        /// <summary>
        /// Forwards the given failure code details to the UI.
        /// </summary>
        void SendErrorDetailsToUI(FailureCodeDetails FailureCodeDetails);
        /// <summary>
        /// process error failure details
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        bool ProcessErrorDetails(BaseModel request, bool checkForFailureCode = true);
        /// <summary>
        /// To handle expected and unexpected exception in CDMController
        /// </summary>
        void HandleCDMException();
        /// <summary>
        /// Tells the UI that an expected reply did not arrive in time.
        /// </summary>
        void SendTimeoutMessageToUI();
        /// <summary>
        /// Sends the job status message for CDM.
        /// </summary>
        void SendJobStatusMessageForCDM();
    }
}
