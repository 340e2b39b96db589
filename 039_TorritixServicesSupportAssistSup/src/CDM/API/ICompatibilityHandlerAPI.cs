/*
 * Declares a handler that adds one parameterless method returning a BaseModel to the inherited
 * job-id and acknowledgement members.
 */
using Torritix.Services.SupportAssist.DomainModel;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    public interface ICompatibilityHandlerApi : IBaseHandlerApi
    {
        BaseModel SendCompatibilityStatusDetailsToUI();
    }
}
