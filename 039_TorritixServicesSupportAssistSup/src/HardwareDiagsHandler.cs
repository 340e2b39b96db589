using System;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// The support dashboard's requests of the detect service (HardwareDiags/GetDriverInfo and
    /// HardwareDiags/GetAlertInfo): the pending drivers and the hardware alerts in the agent's database,
    /// answered to the detect service through HandlerUtility's eSupport replies.
    /// </summary>
    public class HardwareDiagsHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagsHandler), "");

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        public void GetDriverInfo(BaseModel request)
        {
            try
            {
                HandlerUtility.ConstructESupportGetDriverResponse(request.MessageHeader.MessageID, request.MessageHeader.Command, DataAccess.GetDriverDetailsInfoList(), null);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while sending the driver details to eSupport", ex);
            }
        }

        public void GetAlertInfo(BaseModel request)
        {
            try
            {
                HandlerUtility.ConstructESupportGetAlertResponse(request.MessageHeader.MessageID, request.MessageHeader.Command, DataAccess.GetAlertsForSupportDashboard(), null);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while sending the alert details to eSupport", ex);
            }
        }
    }
}
