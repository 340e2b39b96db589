/*
 * Answers a UI redirect request by sending the UI service a new message from the SRE service. The
 * reply keeps the request's MessageID and Command and carries only the Page value from the
 * request, as a string.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    using System;
    using System.Collections.Generic;
    using DomainModel;
    using Logger;
    using Unity;
    using SupportAssistUtilities.Utilities;
    using UtilityFiles;
    using WorkflowEngine;
    using WorkflowEngine.Handler;

    public class UIInstanceHandler : IRequestHandler
    {
        #region Private Variables and Properties
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UIInstanceHandler));
        #endregion Private Variables and Properties

        #region Public Properties
        /// <summary>
        /// Gets or sets WorkflowEngineManager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }
        #endregion 
        #region Public Methods
        /// <summary>
        /// Redirect Response
        /// </summary>
        /// <param name="request">baseModel</param>
        public void Redirect(BaseModel request)
        {
            try
            {
                // A request without metadata or a header gets no reply.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                Logger.Info(String.Format("Forming message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                //Response to the client
                BaseModel responseMessage = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.LocalSupportAssistSREService,
                        Target = ClientSource.LocalSupportAssistUIService,
                        Version = "1.0.0",
                        MessageType = MessageType.Request,
                        AckRequired = true
                    },
                    MessageHeader = new MessageHeader
                    {
                        Command = request.MessageHeader.Command,
                        MessageID = request.MessageHeader.MessageID,
                        Message = new Dictionary<string, object>(),
                        Status = true
                    }
                };
                // The message must be a Dictionary<string, object> with a non-null Page entry;
                // otherwise the cast, the lookup or ToString throws, the catch logs the error, and
                // no reply is sent.
                responseMessage.MessageHeader.Message.Add(EUIInstance.Page.ToString(), ((Dictionary<string, object>)request.MessageHeader.Message)[EUIInstance.Page.ToString()].ToString());
                // The reply uses fixed metadata, version "1.0.0" with AckRequired true, instead of
                // copying the request's metadata.
                WorkflowEngineManager.SendResponse(responseMessage);
                Logger.Info(String.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller never hears about a failed
                // redirect.
                Logger.Error("Exception occurred in while processing Redirect request", ex);
            }
        }
        #endregion Public Methods
    }
}
