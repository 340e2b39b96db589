/*
 * Keeps the latest scan job id for each client source in a private list that one lock guards.
 * UpdateCurrentJobId reads the id from a response's message and replaces that source's entry.
 * GetJobID returns the stored id, or an empty string when there is none. RemoveJobID drops one
 * source's entry, and Clear drops them all. Because an update removes before it adds, and both
 * steps run under the same lock, the list holds at most one entry per source.
 */
using Torritix.Services.SupportAssist.UtilityFiles;
using System.Collections.Generic;
using Logger = Torritix.Services.SupportAssist.Logger;
using System.ComponentModel;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// One list entry, pairing a client source with the job id stored for it; the DefaultValue
    /// attribute is metadata only and does not assign Source.
    /// </summary>
    public class JobIdInformation
    {
        /// <summary>
        /// Source of the client request
        /// </summary>
        [DefaultValue(ClientSource.UI)]
        public ClientSource Source { get; set; }

        /// <summary>
        /// Current JobId
        /// </summary>
        public string CurrentJobID { get; set; }

    }

    /// <summary>
    /// Holds JobId informations
    /// </summary>
    public class ScanningJobIdInformation
    {
        #region "Variables"

        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(ScanningJobIdInformation), "");

        /// <summary>
        /// Every method takes this lock before it reads or changes the list.
        /// </summary>
        private readonly object _syncObject = new object();
        private List<JobIdInformation> _jobIdInfoList = new List<JobIdInformation>();
        #endregion

        /// <summary>
        /// Update current scan job id for the source of the response
        /// Also add current jobid to the allocated jobid collection
        /// </summary>
        /// <param name="clientResponse">scan response</param>
        public void UpdateCurrentJobId(BaseModel clientResponse)
        {

            // A response that lacks any of these parts is ignored, so the stored id for its source
            // stays as it was.
            if (clientResponse == null || clientResponse.MetaData == null || clientResponse.MessageHeader == null || clientResponse.MessageHeader.Message == null)
                return;

            lock (_syncObject)
            {
                // The old entry goes even when the message has no job id key, so the source then
                // holds an empty id.
                _jobIdInfoList.RemoveAll(x => x.Source == clientResponse.MetaData.Source);
                string jobId = string.Empty;
                switch (clientResponse.MetaData.Source)
                {
                    case ClientSource.ConnectedDevice:
                        if (clientResponse.MessageHeader.Message.ContainsKey("JobID"))
                            jobId = clientResponse.MessageHeader.Message["JobID"].ToString();
                        break;
                    case ClientSource.Pipe:
                        if (clientResponse.MessageHeader.Message.ContainsKey("JobID"))
                            jobId = clientResponse.MessageHeader.Message["JobID"].ToString();
                        break;
                    // UI and any source not listed above look up the key by the name of
                    // EDIYMessage.JobId rather than the literal "JobID".
                    case ClientSource.UI:
                    default:
                        if (clientResponse.MessageHeader.Message.ContainsKey(EDIYMessage.JobId.ToString()))
                            jobId = clientResponse.MessageHeader.Message[EDIYMessage.JobId.ToString()].ToString();
                        break;
                }

                _jobIdInfoList.Add(new JobIdInformation { Source = clientResponse.MetaData.Source, CurrentJobID = jobId });

                Logger.Info("Current scanning job id updated to: " + jobId + " for source: " + clientResponse.MetaData.Source + ", with :" + clientResponse.MessageHeader.MessageID + "-" + clientResponse.MessageHeader.Command);
            }
        }

        /// <summary>
        /// Remove the allocated JobId
        /// </summary>
        /// <param name="source">Source of the client request</param>
        public void RemoveJobID(ClientSource source)
        {
            lock (_syncObject)
            {
                // The entry is found first so its id can be logged; with no entry, the method
                // neither removes nor logs anything.
                JobIdInformation jobIdInfo = _jobIdInfoList.Find(x => x.Source == source);
                if (jobIdInfo == null)
                    return;

                _jobIdInfoList.RemoveAll(x=>x.Source == source);

                Logger.Info("JobID removal status:Success for source: " + source.ToString() + " with JobId: " + jobIdInfo.CurrentJobID);

                jobIdInfo = null;
            }
        }

        /// <summary>
        /// Gets the job id of the given source
        /// </summary>
        public string GetJobID(ClientSource source)
        {
            lock (_syncObject)
            {
                JobIdInformation jobIdInfo = _jobIdInfoList.Find(x => x.Source == source);
                if (jobIdInfo != null)
                    return jobIdInfo.CurrentJobID;

                // Callers get the same empty string when the source has no entry and when the
                // stored id is empty.
                return string.Empty;
            }
        }

        /// <summary>
        /// Removes all the job ids
        /// </summary>
        public void Clear()
        {
            lock (_syncObject)
            {
                _jobIdInfoList.Clear();
                Logger.Info("JobID clears sucessfully");
            }
        }
    }
}
