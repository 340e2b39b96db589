/*
 * Adds two void members to the base handler contract; only the timeout member receives the request
 * BaseModel.
 */
using Torritix.Services.SupportAssist.DomainModel;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    public interface IPairingHandlerApi : IBaseHandlerApi
    {
        void SendPairingMessage();

        void PairingTimeOutErrorMessage(BaseModel request);
    }
}
