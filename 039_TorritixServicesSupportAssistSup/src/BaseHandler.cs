using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Class to define base handle properties
    /// </summary>
    public class BaseHandler
    {
        /// <summary>
        /// Gets or sets <see cref="IWorkflowEngineManager"> 
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WFEManager
        {
            get;set;
        }

        /// <summary>
        /// Gets or sets <see cref="IDataAccess"> 
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess
        {
            get;set;
        }

        /// <summary>
        /// Gets or sets <see cref="ISupportAssistProcessor"> 
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor
        {
            get;set;
        }

        /// <summary>
        /// Gets or sets <see cref="IDiagnosticsManager">
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets <see cref="IApplicationErrorHandler">
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler
        {
            get; set;
        }

        /// <summary>
        ///  This method is used to terminate the session
        /// </summary>

        public void PushTerminateSessionMessage( )
        {
            // Without an injected workflow engine there is nowhere to send the request, so the
            // call silently does nothing rather than throwing.
            if(WFEManager == null)
            {
                return;
            }

            // The message is addressed from the service to itself, so the workflow engine routes
            // it to its own terminate handler; no acknowledgement is asked for because no other
            // party replies.
            BaseModel model = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.Service,
                    Target = ClientSource.Service,
                    Version = "1.0.0",
                    MessageType = MessageType.Request,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = CommandTable.TerminateHandler.MessageID,
                    Command = CommandTable.TerminateHandler.Command
                }
            };
            // Whatever happens after the terminate command is dispatched is left to the engine;
            // this method neither waits for nor inspects a result.
            WFEManager.Execute(model);
        }

    }
}
