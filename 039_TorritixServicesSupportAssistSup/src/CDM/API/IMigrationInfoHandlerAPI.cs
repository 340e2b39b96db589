/*
 * Declares a handler contract that inherits the job-id and acknowledgement members and adds nine
 * BaseModel-returning builders, seven of which take an incoming BaseModel request as their input.
 */
using Torritix.Services.SupportAssist.DomainModel;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    public interface IMigrationInfoHandlerApi : IBaseHandlerApi
    {
        BaseModel GetMigrationInfoInitMessage();

        BaseModel GetMigrationInfoStatusToUIMessage(BaseModel request);

        BaseModel GetMigrationInfoDetailsToUIMessage(BaseModel request);

        BaseModel GetFolderTreeDetailsResponseToUIMessage(BaseModel request);

        BaseModel GetRecalculateSpaceInformationResponseToUi(BaseModel request);

        BaseModel SetDriveMappingMessage(BaseModel request);

        BaseModel GetRecalculateSpaceInfoMessageToCDM(BaseModel reuest);

        BaseModel GetFolderTreeDetailMessageToCDM(BaseModel request);

        /// <summary>
        /// The only builder fed by two plain strings instead of a request, so an implementer can
        /// produce an error reply without any incoming message.
        /// </summary>
        BaseModel GetFolderTreeDetailsErrorResponseToUIMessage(string errorNumber, string Description);

    }
}
