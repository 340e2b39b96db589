/*
 * Answers feature-page requests. Get checks the incoming message and builds a response that echoes
 * the request's message ID, command, version and sequence number. It turns the comma-separated
 * "Page" entry into FeaturePage values, lets the diagnostics manager's feature-mapping helper fill
 * the response, and sends it through the workflow engine. A request that fails a check, does not
 * ask for an acknowledgement, or has no Page entry gets no response. Both injected properties must
 * be set before Get runs.
 */
using System;
using Unity;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using System.Linq;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.FeatureMappings
{
    /// <summary>
    /// Handles requests based on the Feature Page (inputs from NGUI)
    /// </summary>
    public class FeaturePageHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(FeaturePageHandler), "");

        /// <summary>
        /// For placing response in the queue for response
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { set; get; }

        /// <summary>
        /// Diagnostics scan manager instance
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { set; get; }

        /// <summary>
        /// Acknowledge back
        /// </summary>
        public void Ack(BaseModel data)
        {
            // do nothing
        }

        /// <summary>
        /// Get the information from featureMappingsHelper
        /// </summary>
        public void Get(BaseModel request)
        {
            try
            {   
                // A missing header part ends processing with only a log entry, and no response is
                // sent.
                if (request == null || request.MetaData == null || request.MessageHeader == null || request.MessageHeader.MessageID == null || request.MessageHeader.Command == null)
                {
                    Logger.Info("invalid data can not process the request");
                    return;
                }

                // An empty message dictionary is treated the same as a missing one.
                if (request.MessageHeader.Message == null || request.MessageHeader.Message.Count <= 0)
                {
                    Logger.Info(String.Format("can not process Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                    return;
                }

                // Only requests that ask for an acknowledgement get a response; all others return
                // here without a log entry.
                if (!request.MetaData.AckRequired)
                {
                    return;
                }

                if (!request.MessageHeader.Message.ContainsKey("Page"))
                {
                    Logger.Info(String.Format("Requested message does not contins the Page to process"));
                    return;
                }

                // The response goes back to the request's source with the request's version and
                // sequence number. AckRequired is false, so the receiver is not asked to
                // acknowledge it.
                BaseModel responseModel = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        MessageType = MessageType.Response,
                        Target = request.MetaData.Source,
                        Source = ClientSource.SupportAssistLite,
                        Version = request.MetaData.Version,
                        AckRequired = false,
                        SequenceNumber = request.MetaData.SequenceNumber
                    }
                };

                responseModel.MessageHeader = new MessageHeader();
                responseModel.MessageHeader.MessageID = request.MessageHeader.MessageID;
                responseModel.MessageHeader.Command = request.MessageHeader.Command;
                // The message dictionary starts empty and reaches UpdateFeatureMappingInfo inside
                // responseModel, together with the parsed pages.
                responseModel.MessageHeader.Message = new Dictionary<String, object>();

                // ToString is applied to the raw Page value, so a non-string value is parsed
                // through its string form.
                List<FeaturePage> featurePage = GetFeaturePageListFromSting(request.MessageHeader.Message["Page"].ToString());

                DiagnosticsScanManager.FeatureMappingsHelper.UpdateFeatureMappingInfo(responseModel, featurePage);

                WorkflowEngineManager.SendResponse(responseModel);
            }
            catch (Exception ex)
            {
                // Failures from parsing, from the helper or from sending are logged and swallowed,
                // and the caller gets no response.
                Logger.Error(String.Format("Error occured while running Message: {0} and Command: {1}. Details: {2}", request.MessageHeader.MessageID, request.MessageHeader.Command, ex.Message));
            }
        }

        /// <summary>
        /// Parses each comma-separated token with Enum.TryParse, keeping the tokens that succeed in
        /// input order. For example, "A,,B" gives three tokens, and the empty middle token fails
        /// and is only logged. Enum.TryParse also accepts numeric text, so a token such as "3"
        /// becomes the FeaturePage with that underlying value.
        /// </summary>
        private List<FeaturePage> GetFeaturePageListFromSting(String commaSeparatedString)
        {
            List<FeaturePage> featurePageList = new List<FeaturePage>();
            // Null or empty input yields an empty list rather than null, so the helper always
            // receives a list.
            if (String.IsNullOrEmpty(commaSeparatedString))
            {
                return featurePageList;
            }

            String[] commaSeparatedStringArray = commaSeparatedString.Split(new char[] { ',' });
            if (commaSeparatedStringArray.Count() <= 0)
            {
                return featurePageList;
            }

            foreach (String featurePageString in commaSeparatedStringArray)
            {
                
                FeaturePage featurePage = FeaturePage.None;

                if (Enum.TryParse<FeaturePage>(featurePageString, out featurePage))
                {
                    featurePageList.Add(featurePage);
                    continue;
                }
                
                // Unrecognised tokens are skipped, so the result can be shorter than the input or
                // empty.
                Logger.Warn(String.Format("Unable to convert the string - {0} to Page", featurePageString));
            }

            return featurePageList;
        }
    }
}
