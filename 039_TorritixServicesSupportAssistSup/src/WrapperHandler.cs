/*
 * Answers a notification-queue lookup. The QueueID in the request's message is converted to a
 * long, and IDataAccess returns the matching NotificationModel. That model is serialized to JSON
 * with JavaScriptSerializer and sent back to the original source under the NotificationQueue key.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    using System;
    using System.Web.Script.Serialization;
    using DataAccessLayer;
    using DomainModel;
    using Logger;
    using Unity;
    using UtilityFiles;
    using WorkflowEngine;
    using WorkflowEngine.Handler;

    public class WrapperHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WrapperHandler));

        #region Public Properties
        /// <summary>
        /// Gets or sets WorkflowEngineManager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// To update data access handler
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }
        #endregion Public Properties

        /// <summary>
        /// To get notification queue by id
        /// </summary>
        /// <param name="request"></param>
        public void GetNotificationQueueById(BaseModel request)
        {
            try
            {
                // A request without metadata or a header gets no reply.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
               
                //Response to the requester
                BaseModel responseMessage = this.GetNotificationQueueByIdResponse(request);
                // The reply is sent only after the lookup and serialization succeed; any exception
                // before this point means nothing is sent.
                WorkflowEngineManager.SendResponse(responseMessage);
                Logger.Info($"Response sent for  MessageID-{responseMessage.MessageHeader.MessageID} and Command-{responseMessage.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the requester gets no error response.
                Logger.Error("Exception occurred in while processing GetNotificationQueueById request", ex);
            }
        }

        /// <summary>
        /// Builds a Response addressed back to the request's source, reusing its version, MessageID
        /// and Command, with no ack requested.
        /// </summary>
        private BaseModel GetNotificationQueueByIdResponse(BaseModel request)
        {
            BaseModel responseMessage = new BaseModel
            {
                MetaData = new MetaData
                {
                    AckRequired = false,
                    Source = ClientSource.LocalSupportAssistSREService,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = MessageType.Response
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = request.MessageHeader.MessageID,
                    Command = request.MessageHeader.Command,
                    Message = new System.Collections.Generic.Dictionary<string, object>()
                }
            };
            NotificationModel notificationModel = new NotificationModel();
            // The message must be a Dictionary<string, object> with a QueueID that Convert.ToInt64
            // accepts, such as 42 or "42". A missing key or text that is not a number throws and
            // is logged by the caller.
            notificationModel = this.DataAccess.GetNotificationQueueById(Convert.ToInt64(((System.Collections.Generic.Dictionary<string, object>)request.MessageHeader.Message)[EWrapper.QueueID.ToString()]));

            ((System.Collections.Generic.Dictionary<string, object>)responseMessage.MessageHeader.Message).Add(EWrapper.NotificationQueue.ToString(), new JavaScriptSerializer().Serialize(notificationModel));
            // The only entry in the returned message is the serialized notification.
            return responseMessage;
        }
    }
}
