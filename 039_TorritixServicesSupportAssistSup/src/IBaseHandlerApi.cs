using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Interface is for returning job id and ack message
    /// </summary>
    public interface IBaseHandlerApi
    {


        /// <summary>
        /// Reads the job ID carried by the request.
        /// </summary>
        string GetJobID(BaseModel request);

        /// <summary>
        /// Updates the job ID held for the request.
        /// </summary>
        void UpdateJobID(BaseModel request);

        /// <summary>
        /// Builds the acknowledgement message for the given command mapping.
        /// </summary>
        BaseModel GetAckMessage(CommandMapping cmdMapping);
    }

}
