using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// This interface is used by ValidationProcess.
    /// </summary>
    public interface IValidationProcess
    {
        /// <summary>
        /// This method is used to validate the refresh token and save it.
        /// </summary>
        bool ValidateAndSaveRefreshToken(DeviceDetails deviceDetails);
    }
}
