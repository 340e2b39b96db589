using System;
using Unity;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.Persistence.Helpers;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Handles save requests for the AppSettings table and replies to the requesting client.
    /// </summary>
    public class DataAccessHandler : IRequestHandler
    {
        /// <summary>
        /// This property is used to inject WorkflowEngineManager which sends response to push client
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// This property is used to inject DataAccess which will save AppSettings to database
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DataAccessHandler), "");

        /// <summary>
        /// This method is used to save the data to appsettings table and send the response
        /// </summary>
        /// <param name="request"></param>
        public void Save(BaseModel request)
        {
            try
            {
                // A request without metadata or header gets no response at all.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                BaseModel response = SaveDetails(request);
                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent for  MessageID-{0} and Command-{1}", response.MessageHeader.MessageID, response.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing Save request", exception);
            }
        }
        /// <summary>
        /// This method is used to build headers for push data and save the value to the app settings
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private BaseModel SaveDetails(BaseModel request)
        {
            // The reply reuses the request's MessageID and Command and targets the request's
            // Source, so the sender can match it. It is unicast and needs no acknowledgement.
            BaseModel response = new BaseModel
            {
                MetaData = new MetaData
                {
                    AckRequired = false,
                    Source = ClientSource.DiagnosticClient,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = MessageType.Unicast
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = request.MessageHeader.MessageID,
                    Command = request.MessageHeader.Command
                }
            };
            // All four message keys must be present; a missing one throws, is caught in Save, and
            // no response is sent.
            string tableType = Convert.ToString(request.MessageHeader.Message[EDataAccessKey.TableName.ToString()]);
            string key = Convert.ToString(request.MessageHeader.Message[EDataAccessKey.Key.ToString()]);
            string value = Convert.ToString(request.MessageHeader.Message[EDataAccessKey.Value.ToString()]);
            bool isEncrypt = Convert.ToBoolean(request.MessageHeader.Message[EDataAccessKey.isEncrypt.ToString()]);
         

            // Only the AppSettings table is handled, matched ignoring case. Any other table name
            // is answered with no save status set.
            if (tableType.Equals("AppSettings", StringComparison.OrdinalIgnoreCase))
            {
                // The key is parsed to EAppSetting ignoring case. An unknown name throws
                // ArgumentException, which Save logs, and no response is sent.
                response.MessageHeader.Status = DataAccess.SaveAppSettingValue((EAppSetting)Enum.Parse(typeof(EAppSetting), key, true), value, isEncrypt);              
            }

            return response;
        }
    }
}
