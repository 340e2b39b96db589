/*
 * Saves the user's consent answer and replies to the sender. UserConsent drops a request that
 * lacks MetaData or MessageHeader without replying. Otherwise SaveUserConsent builds the response
 * and stores the answer through DataAccess, and UserConsent sends the response. Any exception is
 * logged, and no response goes out.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class PreferencesHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PreferencesHandler));

        #region Public Properties

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        #endregion Public Properties

        #region Public Methods

        public void UserConsent(BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                    return;

                BaseModel response = SaveUserConsent(request);
                WorkflowEngineManager.SendResponse(response);
                Logger.Info($"Response sent for  MessageID-{response.MessageHeader.MessageID} and Command-{response.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing UserConsent request", ex);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The response targets the request's Source and copies its Version, MessageID and Command;
        /// it asks for no ack. The IsAccepted value is upper-cased before saving: true becomes
        /// "True" and is stored as "TRUE", and a null value is stored as an empty string. A missing
        /// key throws KeyNotFoundException, which UserConsent catches. Status carries the result of
        /// the save.
        /// </summary>
        private BaseModel SaveUserConsent(BaseModel request)
        {
            var response = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = false,
                    Source = ClientSource.CoreSupportAgent,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = MessageType.Response
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = request.MessageHeader.MessageID,
                    Command = request.MessageHeader.Command,
                }
            };

            string consentStatus = Convert.ToString(request.MessageHeader.Message[ESettings.IsAccepted.ToString()]).ToUpper();
            response.MessageHeader.Status = DataAccess.SaveAppSettingValue(EAppSetting.IsConsentFormAccepted, consentStatus);

            return response;
        }

        #endregion Private Methods
    }
}
