/*
 * Saves migration feedback from the UI as a JSON file. Submit checks and acknowledges the request,
 * reads the star rating, description and session ID with defaults for missing keys, and hands them
 * to WritetoJson. WritetoJson adds the device's service tag and a timestamp and writes one new
 * file per submission under the CDM log folder. Failures are only logged; nothing is reported back
 * to the UI.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    public class MigrationFeedbackHandler : IRequestHandler
    {
        #region dependency injection

        /// <summary>
        /// Dependency injection for WorkflowEngineManager.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager
        {
            get; set;
        }

        /// <summary>
        /// Dependency injection for IDataAccess.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess
        {
            get; set;
        }

        #endregion dependency injection

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationFeedbackHandler));

        /// <summary>
        /// Handles the Migration MigrationOptIn command from UI: RatingSubmit
        /// Processes Migration Feedback commands from UI and log data to Json
        /// </summary>
        /// <param name="request">The request.</param>
        public void Submit(BaseModel request)
        {
            try
            {
                // MetaData is not checked here. A null MetaData throws on the next log line, and
                // the catch below handles it.
                if (request == null || request.MessageHeader == null)
                {
                    Logger.Error("Error on request: Data Migration - Feedback");
                    return;
                }

                Logger.Info("Data Migration: Feedback Message request received from source: " + request.MetaData.Source.ToString());
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack request message send for Message:" + request.MessageHeader.MessageID + " and Command:" + request.MessageHeader.Command);
                }

                // Missing keys default to "NA" for the rating and to empty strings for the
                // description and session ID, so a message with none of these keys still produces
                // a file.
                string rating = (request.MessageHeader.Message.ContainsKey("StarRating")) ? request.MessageHeader.Message["StarRating"].ToString() : "NA";
                string feedback = (request.MessageHeader.Message.ContainsKey("Description")) ? request.MessageHeader.Message["Description"].ToString() : string.Empty;
                string sessionID = (request.MessageHeader.Message.ContainsKey("SessionID")) ? request.MessageHeader.Message["SessionID"].ToString() : string.Empty;
                
                WritetoJson(rating, feedback, sessionID);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Data Migration: Exception occurred while processing migration Feedback request: {0} ", e.Message));
            }
        }

        private void WritetoJson(string rating, string feedback, string sessionID)
        {
            // Tabs, line feeds and carriage returns are removed, not replaced, so "Good\r\njob"
            // becomes "Goodjob".
            string regexFeedback = Regex.Replace(feedback, @"\t|\n|\r", "");

            // The service tag read here feeds both the JSON content and the file name.
            DomainModel.DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();

            Dictionary<string, string> cdmMetaDatajsonData = new Dictionary<string, string>()
            {
                { CDMMetaDataJson.ServiceTag.ToString(), deviceDetails.ServiceTag },
                { CDMMetaDataJson.SessionId.ToString(), sessionID },
                { CDMMetaDataJson.FeedbackDate.ToString(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) },
                { CDMMetaDataJson.Rate.ToString(), rating.ToString() },
                { CDMMetaDataJson.FreeText.ToString(), regexFeedback.ToString() }
            };

            // The name holds the service tag and a timestamp to six fractional-second digits. This
            // keeps submissions made in the same second from easily sharing a file name.
            string jsonFileName = "Migration_" + deviceDetails.ServiceTag + "_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ffffff", CultureInfo.InvariantCulture) + ".json";

            // The folder is created on first use; CreateDirectory also creates any missing parent
            // folders.
            if (!Directory.Exists(ApplicationConstant.CDMLogFilePath))
            {
                Directory.CreateDirectory(ApplicationConstant.CDMLogFilePath);
            }

            JsonFileWriter.WriteJsonFileData(Path.Combine(ApplicationConstant.CDMLogFilePath, jsonFileName), cdmMetaDatajsonData);
        }
    }
}
