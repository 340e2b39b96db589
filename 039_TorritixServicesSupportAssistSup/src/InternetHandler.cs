/*
 * Answers a UI request to test internet connectivity. After checking the request, it may start an
 * acknowledgement, then sends a response whose Status holds the result of
 * Communication.IsNetworkConnectionAvailable. The Unity container must set both injected
 * properties before TestInternet runs, because it calls through each of them.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Represents handler for Internet connectivity request
    /// </summary>
    public class InternetHandler : IRequestHandler
    {
        #region Property
        /// <summary>
        /// Gets / sets Logger object
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(InternetHandler), "");

        /// <summary>
        /// Gets / sets WorkflowEngine
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager
        {
            get; set;
        }

        /// <summary>
        /// Gets / sets Communication
        /// </summary>
        [Dependency]
        public ICommunication Communication
        {
            get; set;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Test for the Internet connectivity
        /// </summary>
        /// <param name="request">Request from the UI which requires Test</param>
        public void TestInternet(BaseModel request)
        {
            try
            {
                // Without MetaData or MessageHeader the request is dropped, with no
                // acknowledgement, no response and no log entry.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                Logger.Info(string.Format("Sending Ack for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

                // acknowledgement
                if (request.MetaData.AckRequired)
                {
                    // The acknowledgement call is not awaited, so the response is built and sent
                    // right after it starts.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }

                // response
                BaseModel baseModel = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        AckRequired = true,
                        MessageType = MessageType.Response,
                        Target = request.MetaData.Source,
                        Source = ClientSource.SupportAssistAgent,
                        Version = request.MetaData.Version,
                        SequenceNumber = request.MetaData.SequenceNumber
                    },
                    MessageHeader = new MessageHeader
                    {
                        Command = Utilities.CommandTable.InternetHandler.Command,
                        MessageID = Utilities.CommandTable.InternetHandler.MessageID,
                        Status = Communication.IsNetworkConnectionAvailable()
                    }
                };

                // The response goes back to the request's Source and repeats its Version and
                // SequenceNumber. It carries the InternetHandler entries from the command table,
                // not the request's own MessageID and Command.
                WorkflowEngineManager.SendResponse(baseModel);
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }

            catch (System.Exception ex)
            {
                // Any exception, including one from the connectivity check or from sending, is
                // logged and swallowed, and in that case no response is sent.
                Logger.Error("Exception occurred in while processing TestInternet request", ex);
            }
        }
        #endregion
    }
}
