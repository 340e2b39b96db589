/*
 * Reads the job identifier from an incoming request's message dictionary and builds
 * acknowledgement messages that the service sends to the plugin client. GetJobID returns the
 * identifier, while UpdateJobID stores it in DiagnosticsScanManager.ScanningInfo.MigrationData.
 * GetAckMessage reads the component back from that same migration data, so the two methods share
 * state through the diagnostics manager. Both injected properties are used without null checks.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Class to define base handle API properties
    /// </summary>
    public class BaseHandlerApi : IBaseHandlerApi
    {
        /// <summary>
        /// Gets or sets <see cref="IDiagnosticsManager">
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets <see cref="IWorkflowEngineManager"> 
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager
        {
            get; set;
        }

        /// <summary>
        /// Gets job id.
        /// </summary>
        /// <param name="request">the base model request.</param>
        public string GetJobID(BaseModel request)
        {
            // Only a header whose status is true is read, so a false status yields an empty string
            // even when a job ID is present.
            if ( request.MessageHeader.Status)
            {
                if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.JobID.ToString()))
                {
                    // The stored object is converted with ToString, so a numeric job ID such as 42
                    // comes back as "42".
                    return request.MessageHeader.Message[ECDMRequestMessage.JobID.ToString()].ToString();
                }
            }
            return string.Empty;
        }
        
        /// <summary>
        /// To update the job id with scanning info.
        /// </summary>
        public void UpdateJobID(BaseModel request)
        {
            if (request.MessageHeader.Status)
            {
                if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.JobID.ToString()))
                {
                    // This overwrites the shared job ID; on a false status or a missing key, the
                    // earlier value stays unchanged.
                    DiagnosticsScanManager.ScanningInfo.MigrationData.JobID = request.MessageHeader.Message[ECDMRequestMessage.JobID.ToString()].ToString();
                }
            }
        }

        /// <summary>
        /// Function to get acknowledgement message
        /// </summary>
        /// <param name="cmdMapping"></param>
        /// <returns></returns>
        public BaseModel GetAckMessage(CommandMapping cmdMapping)
        {
            BaseModel model = new BaseModel();
            // The session manager supplies the sequence number and the session signature for the
            // plugin client, so the acknowledgement matches that session.
            model.MetaData = new MetaData
            {
                Source = ClientSource.Service,
                Target = ClientSource.EcdmPlugin,
                AckRequired = false,
                MessageType = MessageType.Ack,
                SequenceNumber = WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.EcdmPlugin),
                SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.EcdmPlugin)
            };

            // The message dictionary is created here so that the component entry below can be
            // added to it.
            model.MessageHeader = new MessageHeader()
            {
                Status = true,
                Command = cmdMapping.Command,
                MessageID = cmdMapping.MessageID,
                Message = new Dictionary<string, object>()
            };
            // The component echoed back is whatever the migration data holds at the time of the
            // call.
            model.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
            return model;
        }
    }
}
