/*
 * Handles request messages from the workflow engine and tracks outstanding messages for timeouts.
 * ManualCaseHandler and ManualUpgradeHandler take a BaseModel request, return early if its
 * MetaData or MessageHeader is missing, build a reply whose source is the agent, send it through
 * IWorkflowEngineManager.SendResponse and log any exception instead of rethrowing. Their
 * collaborators are [Dependency] properties, so Unity must build them up before any handler method
 * runs. MessageTracker keeps keyed entries with a start time and a limit in seconds, and a
 * thread-pool wait checks them every 10 seconds and runs the callback of each expired entry.
 * ProManageHandlerHelper answers IHandlerHelper mostly with fixed values, and
 * HandlerUtilityWrapper forwards instance calls to the static HandlerUtility.
 */
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Exposes static HandlerUtility operations as IHandlerUtilityWrapper instance methods; apart
    /// from GetLaunchContextFromModel, each method passes its arguments through unchanged.
    /// </summary>
    public class HandlerUtilityWrapper : IHandlerUtilityWrapper
    {
        /// <summary>
        /// Return Launch context
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public LaunchContext GetLaunchContextFromModel(BaseModel model)
        {
            // A null model, null MetaData or a source of ClientSource.Unknown yields
            // DiagnosticAndAdvancedDDUIScan without calling HandlerUtility; only a model with a
            // known source is passed on to it.
            return (null == model || null == model.MetaData || model.MetaData.Source == ClientSource.Unknown)? LaunchContext.DiagnosticAndAdvancedDDUIScan : HandlerUtility.GetLaunchContextFromModel(model);
        }
        /// <summary>
        /// Validate TD flag.
        /// </summary>
        /// <returns></returns>
        public bool CheckIfCurrentRunningFactoryIsTD()
        {
            return HandlerUtility.CheckIfCurrentRunningFactoryIsTD();
        }
        /// <summary>
        /// Populate scan error details
        /// </summary>
        /// <param name="scanErrorTypes"></param>
        /// <param name="errorReason"></param>
        /// <param name="isTerminateScanRequired"></param>
        /// <param name="handlerName"></param>
        public void PopulateScanErrorDetails(ScanErrorTypes scanErrorTypes, string errorReason,
            bool isTerminateScanRequired, Type handlerName = null)
        {
            HandlerUtility.PopulateScanErrorDetails(scanErrorTypes, errorReason, isTerminateScanRequired, handlerName);
        }
        /// <summary>
        /// Serialize Harware Message Details
        /// </summary>
        /// <param name="data"></param>
        public void SerializeHarwareMessageDetails(BaseModel data)
        {
            HandlerUtility.SerializeHarwareMessageDetails(data);
        }
        /// <summary>
        /// Construct FlowRunners
        /// </summary>
        /// <param name="predecessor"></param>
        /// <param name="flowRunner"></param>
        /// <param name="launchContext"></param>
        /// <param name="spepStringBuilder"></param>
        public void ConstructFlowRunner(IFlowRunner predecessor, IFlowRunner flowRunner, LaunchContext launchContext, System.Text.StringBuilder spepStringBuilder)
        {
            HandlerUtility.ConstructFlowRunner(predecessor, flowRunner, launchContext, spepStringBuilder);
        }
    }
    /// <summary>
    /// Answers the manual-case show and create-case commands, sending an acknowledgement first when
    /// the request asks for one.
    /// </summary>
    public class ManualCaseHandler : IRequestHandler
    {
        // LogManager is used to get an instance of the wrapper object that intialized with the Type received as param.
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ManualCaseHandler));
        /// <summary>
        /// Gets or sets the IWorkflowEngineManager value.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets the ISupportAssistAlertProcessor value.
        /// </summary>
        [Dependency]
        public ISupportAssistAlertProcessor SupportAssistAlertProcessor { get; set; }

        /// <summary>
        /// Supplies the entitlement check and the ShowManualCase flag that GetShowMessage reports
        /// back.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// A null request throws inside the try and is only logged, because request.MetaData is
        /// read before any other check.
        /// </summary>
        public void Send(BaseModel request)
        {
            try
            {
                // Validate request model.
                if (null == request.MetaData || null == request.MessageHeader)
                {
                    return;
                }
                // The acknowledgement is sent before the response is built, so the client receives
                // it even if building the response throws.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }
                // The reply is a new Request-type message with its own MessageID and Command from
                // the command table, not an echo of the incoming ids.
                BaseModel response = GetShowMessage(request);
                WorkflowEngineManager.SendResponse(response);
                Logger.Info(String.Format("Response sent for MessageID-{0} and Command-{1}",
                request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing Send request", ex);
            }
        }
        /// <summary>
        /// Follows the same validate, acknowledge, build and send sequence as Send, but the reply
        /// carries the result of creating a case.
        /// </summary>
        public void CreateCase(BaseModel request)
        {
            try
            {
                // Validate request model.
                if (null == request.MetaData || null == request.MessageHeader)
                {
                    return;
                }
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }
                // Case creation happens while the response is being built, so an exception from
                // the alert processor stops the response from being sent and is only logged.
                BaseModel response = GetCreateCaseStatusMessage(request);
                WorkflowEngineManager.SendResponse(response);
                Logger.Info(String.Format("Response sent for MessageID-{0} and Command-{1}",
                request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing CreateCase request", ex);
            }
        }

        /// <summary>
        /// Builds a request addressed back to the sender, with AckRequired set to true, so the
        /// receiver is expected to acknowledge this status message.
        /// </summary>
        private BaseModel GetCreateCaseStatusMessage(BaseModel request)
        {
            Logger.Info(String.Format("Forming message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            // Prepare response message.
            BaseModel response = new BaseModel
            {
                // Prepare meta.
                MetaData = new MetaData
                {
                    Target = request.MetaData.Source,
                    Source = ClientSource.Agent,
                    Version = request.MetaData.Version,
                    MessageType = MessageType.Request,
                    AckRequired = true
                },
                // Prepare header.
                MessageHeader = new MessageHeader
                {
                    MessageID = Utilities.CommandTable.ManualCaseCreateCaseStatusHandler.MessageID,
                    Command = Utilities.CommandTable.ManualCaseCreateCaseStatusHandler.Command,
                    Message = new Dictionary<string, object>()
                }
            };

            // A missing Category key leaves strCategory null rather than throwing; a value that is
            // present but null would throw on ToString.
            string strCategory = request.MessageHeader.Message.ContainsKey(EManualCase.Category.ToString()) ? request.MessageHeader.Message[EManualCase.Category.ToString()].ToString() : null;
         
            // Description is read the same way, and null is passed on to ManualCaseCreation when
            // the key is absent.
            string strDescription = request.MessageHeader.Message.ContainsKey(EManualCase.Description.ToString()) ? request.MessageHeader.Message[EManualCase.Description.ToString()].ToString() : null;

            // The value stored under SRNumber is whatever ManualCaseCreation returns for the
            // category and description.
            response.MessageHeader.Message.Add(EHardwareIssue.SRNumber.ToString(), SupportAssistAlertProcessor.ManualCaseCreation(strCategory, strDescription)) ;
            // With a category of "Hardware" the Issue is "Title_Hardware"; with a null category
            // string concatenation gives just "Title_".
            response.MessageHeader.Message.Add(EManualCase.Issue.ToString(), "Title_" + strCategory);
            // The Description entry is the fixed text "SummaryDescription", not the description
            // the caller sent.
            response.MessageHeader.Message.Add(EManualCase.Description.ToString(), "SummaryDescription");

            return response;
        }
       
        /// <summary>
        /// Reports whether the manual-case feature is entitled and whether a run-all is needed;
        /// unlike the create-case reply, AckRequired is left at its default.
        /// </summary>
        private BaseModel GetShowMessage(BaseModel request)
        {
            Logger.Info(String.Format("Forming message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            BaseModel response = new BaseModel();
            // Prepare meta.
            response.MetaData = new MetaData
            {
                Target = request.MetaData.Source,
                Source = ClientSource.Agent,
                Version = request.MetaData.Version,
                MessageType = MessageType.Request
            };

            response.MessageHeader = new MessageHeader
            {
                MessageID = Utilities.CommandTable.ManualCaseShowHandler.MessageID,
                Command = Utilities.CommandTable.ManualCaseShowHandler.Command,
                Message = new Dictionary<string, object>()
            };

            // Status carries the entitlement result for the ManualCase feature.
            response.MessageHeader.Message.Add("Status", DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ManualCase));

            // RunAllRequired is true only when ShowManualCase returns true and
            // CheckManualCaseCreation also returns true; if the first is false the second is never
            // called.
            bool isRunAllRequired = DataAccess.ShowManualCase();
            if (isRunAllRequired)
            {
                isRunAllRequired = SupportAssistAlertProcessor.CheckManualCaseCreation();
            }

            response.MessageHeader.Message.Add("RunAllRequired", isRunAllRequired);

            // Return response
            return response;
        }
    }
}
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// This class implements IMessageTracker and has functionality for adding message to dictionary for tracking and methods related to tracking.
    /// </summary>
    public class MessageTracker : IMessageTracker
    {
        /// <summary>
        /// The lock object is static, so every MessageTracker instance in the process is serialized
        /// on the same lock, although each instance has its own dictionary and wait handle.
        /// </summary>
        private static object _syncObject = new object();
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MessageTracker));
        /// <summary>
        /// This event is never set in this class, so each run of FindTimeoutMessage is triggered by
        /// the 10000 ms wait timing out.
        /// </summary>
        private readonly AutoResetEvent ev = new AutoResetEvent(false);
        /// <summary>
        /// Maps each tracked key to its start time, limit and callback; every read and write
        /// happens under _syncObject.
        /// </summary>
        private volatile Dictionary<MessageTrackerTimeOutKey, MessageTrackerModel> MessageTrackerDictionary
            = new Dictionary<MessageTrackerTimeOutKey, MessageTrackerModel>();
        /// <summary>
        /// Holds the thread-pool registration that drives FindTimeoutMessage; it is created in
        /// Register when the dictionary goes from empty to non-empty.
        /// </summary>
        private RegisteredWaitHandle handle;
       
        /// <summary>
        /// This method is used to regsiter any message which needs to be tracked for timeout.
        /// </summary>
        /// <param name="messageTrackerKey"> A unique key to track a message </param>
        /// <param name="timeOutCallBack">A call back to be triggered if the messages times out</param>
        /// <param name="trackingTimeInsecond">Expected response time for the message in seconds</param>
        public void Register(MessageTrackerTimeOutKey messageTrackerKey, Action timeOutCallBack, int trackingTimeInsecond)
        {
            // A duplicate key is logged and ignored, so the existing entry keeps its original
            // start time and callback.
            lock(_syncObject)
            {
                try
                {
                    if (!MessageTrackerDictionary.ContainsKey(messageTrackerKey))
                    {
                        MessageTrackerModel messageTrackerModel = new MessageTrackerModel()
                        {
                            Key = messageTrackerKey,
                            TrackingTimeInSecond = trackingTimeInsecond,
                            TrackingStartTime = DateTime.Now,
                            TimeOutEventHandler = new TimeOutHandler(timeOutCallBack)
                        };


                        Logger.Debug(("Registering the current message to the Dictionary :" + messageTrackerModel.Key.ToString()));

                        // The periodic check is registered only when this entry is the first one,
                        // so while entries remain, later registrations reuse the running wait.
                        if (MessageTrackerDictionary.Count == 0)
                        {
                            // With executeOnlyOnce set to false and an event that is never
                            // signalled, FindTimeoutMessage runs roughly every 10 seconds until
                            // the handle is unregistered.
                            handle = ThreadPool.RegisterWaitForSingleObject(ev, FindTimeoutMessage, this, 10000, false); //Async checks for timeout message
                        }

                        // The entry is added after the wait is registered; this is still safe
                        // because FindTimeoutMessage must take the same lock before it can read
                        // the dictionary.
                        MessageTrackerDictionary.Add(messageTrackerModel.Key, messageTrackerModel);
                        Logger.Info(("Registered the current message to the Dictionary :" + messageTrackerModel.Key.ToString()));
                    }
                    else
                    {
                        Logger.Error(("Key is already present in the dictionary:" + messageTrackerKey.ToString()));
                    }
                }
                catch (Exception ex)
                {
            
                    // Any exception is logged with its message only, and the caller is not told
                    // that registration failed.
                    Logger.Error("Error occur while registering message for tracking:" + ex.Message);
                }
            }
        }


        /// <summary>
        /// This method is used to un regsiter messages from the dictionary.
        /// </summary>
        /// <param name="messageTrackerKey">A unique key to track a message</param>
        public void UnRegister(MessageTrackerTimeOutKey messageTrackerKey)
        {
            // Removing a key that is unknown or already expired only logs at Info level.
            lock (_syncObject)
            {

                try
                {
                    Logger.Debug(("Unregistering the current message after getting response: " + messageTrackerKey.ToString()));
                    
                    if (MessageTrackerDictionary.ContainsKey(messageTrackerKey))
                    {
                        MessageTrackerDictionary.Remove(messageTrackerKey);
                    }
                    else
                    {
                        Logger.Info(messageTrackerKey.ToString() + " key is not present to the dictionary for unregister");
                    }
                    //If count is less than 1, unregister the method from threadpool
                    if (MessageTrackerDictionary.Count < 1 && handle !=null)
                    {
                        handle.Unregister(null);
                        Logger.Debug("Unregistered the method handle since count is less than 1");
                    }
                    Logger.Info(("Unregistered the current message after getting response:" + messageTrackerKey.ToString()));
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occur while unregistering key for tracking :" + ex.Message);
                }
            }
          
        }

        /// <summary>
        /// This method is used to unregister all the messages from dictionary.
        /// </summary>
        public void UnregisterAll()
        {
            // Clears every entry at once without running any timeout callbacks.
            lock (_syncObject)
            {
                try
                {
                    Logger.Debug("Removing the all  message from the dictionary");
                    // The wait handle is unregistered only when there was at least one entry to
                    // clear.
                    if (MessageTrackerDictionary.Count >= 1)
                    {
                        MessageTrackerDictionary.Clear();
                        handle.Unregister(null);
                    }
                    Logger.Info("Removed the all message from the dictionary");


                }
                catch (Exception ex)
                {
                    Logger.Error("Error occur while Unregistering all messages from the dictionary :" + ex.Message);
                }
            }
        }

        /// <summary>
        /// This method is used to reset tracking time.
        /// </summary>
        /// <param name="messageTrackerKey"> A unique key to track a message </param>
        public void ResetProgress(MessageTrackerTimeOutKey messageTrackerKey)
        {
            // Restarts the countdown from now; for example, an entry with a 60-second limit reset
            // after 50 seconds gets another full 60 seconds, and the limit itself is unchanged.
            lock (_syncObject)
            {
                if (MessageTrackerDictionary.ContainsKey(messageTrackerKey))
                {
                    try
                    {
                        MessageTrackerDictionary[messageTrackerKey].TrackingStartTime = DateTime.Now;
                        Logger.Debug("Reset time for the current message :" + messageTrackerKey.ToString());

                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error occur while updating progress message for tracking :" + ex.Message);
                    }
                }
                else
                {
                    // Resetting a key that is not tracked only logs, so it is not registered as a
                    // side effect.
                    Logger.Info(messageTrackerKey.ToString() + " Key is not present in the dictionary.");
                }
            }
        }


        /// <summary>
        /// This method is used to track messages after registering every 10 seconds in threadpool after registering where it used to validate against every message and invoke their call back methods.
        /// </summary>
        /// <param name="state">  </param>
        /// <param name="timedOut"> </param>
        private void FindTimeoutMessage(object state, bool timedOut)
        {
            Logger.Debug("Calling ThreadPool to Check all TimeOut message for every 10s.");
            // Timeout callbacks run while the lock is held, so a callback runs before any other
            // call to this tracker can proceed, including Register, UnRegister and ResetProgress.
            lock (_syncObject)
            {
                try
                {
                    // The loop walks the dictionary by index with ElementAt, so that entries can
                    // be removed in the same pass without changing a collection that is being
                    // enumerated.
                    for (int count = 0; count < MessageTrackerDictionary.Count; count++)
                    {
                        var messageTrackerModel = MessageTrackerDictionary.ElementAt(count);
                        // An entry expires only once the current time is strictly past start plus
                        // the limit; a 30-second entry is therefore reported at the first check
                        // after 30 seconds, which can be up to about 10 seconds later.
                        if (DateTime.Now > messageTrackerModel.Value.TrackingStartTime.AddSeconds(messageTrackerModel.Value.TrackingTimeInSecond))
                        {

                            // The callback runs before the entry is removed; if it throws, the
                            // exception is caught below, the entry stays in place and the
                            // remaining entries are not checked until the next run.
                            messageTrackerModel.Value.TimeOutEventHandler();
                            MessageTrackerDictionary.Remove(messageTrackerModel.Key);
                            // Decrementing the index makes the next pass read the same position
                            // again after the removal, instead of stepping past an entry.
                            count--;

                        }
                    }

                    //If count is less than 1, unregister the method from threadpool
                    if (MessageTrackerDictionary.Count < 1 && handle !=null)
                    {
                        // Stops the periodic check when nothing is left to track, in the same way
                        // as UnRegister.
                        handle.Unregister(null);
                        Logger.Debug("Unregistered the timeout handle since count is less than 1");
                    }
                }
                catch (ArgumentNullException exArg)
                {
                    Logger.Info("Argument passed to message tracker is null : " + exArg.Message);
                }
                catch (ArgumentOutOfRangeException exArgOut)
                {
                    Logger.Info("Item not found in message tracker : "+exArgOut.Message);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occur while finding timeout message for message tracking :" + ex.Message); 
                }
            }
        }
    }
}
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// This class implements model object to hold the message model which is being tracked
    /// </summary>
    public class MessageTrackerModel
    {
        /// <summary>
        /// Gets or Sets the Model Key which is used to uniquely track a message.
        /// </summary>
        public MessageTrackerTimeOutKey Key { get; set; }
        /// <summary>
        /// Gets or Sets the StartTime based on which the tracking time will be calculated.
        /// </summary>
        public DateTime TrackingStartTime { get; set; }
        /// <summary>
        /// Gets or Sets the expected repsonse time of the message in seconds.
        /// </summary>
        public int TrackingTimeInSecond { get; set; }
        /// <summary>
        /// Gets or Sets the method callback which need to be triggered when timeout happens.
        /// </summary>
        public TimeOutHandler TimeOutEventHandler { get; set; }
    }
}
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Answers manual update commands: CheckForUpdate reports connectivity and whether an update
    /// exists, and Update closes the UI and starts the installer.
    /// </summary>
    public class ManualUpgradeHandler : IRequestHandler
    {
        // LogManager is used to get an instance of the wrapper object that intialized with the Type received as param.
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ManualUpgradeHandler));
        /// <summary>
        /// Argument passed to HandlerUtility.LaunchInsatller when an update is started.
        /// </summary>
        private const string LaunchArgument = "showui";
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }
        [Dependency]
        public IAutoUpdate AutoUpdate { get; set; }
        [Dependency]
        public IDataAccess DataAccess { get; set; }
        [Dependency]
        public ICommunication Communication { get; set; }
        [Dependency]
        public IHandlerHelper HandlerHelper { get; set; }

        /// <summary>
        /// The reply reuses the request's Command and MessageID, so the UI can match it to the call
        /// it made.
        /// </summary>
        public void CheckForUpdate(BaseModel request)
        {

            try
            {
                // Validate request model.
                if (null == request.MetaData || null == request.MessageHeader)
                {
                    return;
                }

                Logger.Info(String.Format("Sending Ack for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID,
                request.MessageHeader.Command));
                string Version = string.Empty;

                //New Framework Installer Changes
                // The installed version is passed to the update check as stored.
                Version = DataAccess.GetInstalledVersion();

                BaseModel response = new BaseModel
                {
                    // Prepare meta.
                    MetaData = new MetaData
                    {
                        Source = ClientSource.Agent,
                        Target = ClientSource.UI,
                        Version = "1.0.0",
                        MessageType = MessageType.Response,
                        AckRequired = true
                    },
                    // Prepare Message Header.
                    MessageHeader = new MessageHeader
                    {
                        Command = request.MessageHeader.Command,
                        MessageID = request.MessageHeader.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };

                // Without a network connection both flags are false and the update check is
                // skipped, so IsUpdateAvailable is never true while offline.
                if (Communication.IsNetworkConnectionAvailable())
                {
                    response.MessageHeader.Message.Add(EManualUpdate.IsInternetavailable.ToString(), true);
                    response.MessageHeader.Message.Add(EManualUpdate.IsUpdateAvailable.ToString(), HandlerHelper.IsSAUpdateAvailable(Version));
                }
                else
                {
                    response.MessageHeader.Message.Add(EManualUpdate.IsInternetavailable.ToString(), false);
                    response.MessageHeader.Message.Add(EManualUpdate.IsUpdateAvailable.ToString(), false);
                }

                WorkflowEngineManager.SendResponse(response);

                Logger.Info(String.Format("Response sent for MessageID-{0} and Command-{1}",
                request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                // Any failure, including one in the network or update check, is only logged, and
                // no response is sent to the UI.
                Logger.Error("Exception occurred in while processing GetPcDrSettings request", ex);
            }

        }

        /// <summary>
        /// The UI is closed before the installer is launched, and the response is sent only after
        /// LaunchInsatller returns.
        /// </summary>
        public void Update(BaseModel request)
        {
            try
            {
                // Validate request model.
                if (null == request.MetaData || null == request.MessageHeader)
                {
                    return;
                }

                HandlerUtility.CloseUI(String.Empty);
                // The launch result becomes MessageHeader.Status; no Message dictionary is set on
                // this reply.
                bool status = HandlerUtility.LaunchInsatller(LaunchArgument);
                // Prepare response message.
                BaseModel response = new BaseModel
                {
                    // Prepare meta.
                    MetaData = new MetaData
                    {
                        Source = ClientSource.Agent,
                        Target = ClientSource.UI,
                        Version = "1.0.0",
                        MessageType = MessageType.Response,
                        AckRequired = true
                    },
                    // Prepare Message Header.
                    MessageHeader = new MessageHeader
                    {
                        Command = request.MessageHeader.Command,
                        MessageID = request.MessageHeader.MessageID,
                        Status = status
                    }
                };

                WorkflowEngineManager.SendResponse(response);

                Logger.Info(String.Format("Response sent for MessageID-{0} and Command-{1}",
                request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing Update request", ex);
            }
        }
    }
}
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Implements IHandlerHelper with fixed answers for most members; the real work is limited to
    /// the schedule-scan request, the phone-home server calls and the diagnostics lookup.
    /// </summary>
    public class ProManageHandlerHelper : IHandlerHelper
    {
        // LogManager is used to get an instance of the wrapper object that intialized with the Type received as param.
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ProManageHandlerHelper));

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }
        [Dependency]
        public IDataAccess DataAccess { get; set; }
        [Dependency]
        public ICommunication Communication { get; set; }
        /// <summary>
        /// This property has no [Dependency] attribute; IsDiagnosticScanInformationNull fills it
        /// from the Unity container each time it is called.
        /// </summary>
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        public string GetRootDirectoryPath()
        {
            // Resolves to the reports folder below the Agent folder that GetTTKAgentPath returns,
            // both under the machine-wide application data folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist ProManage", "Client", "Agent", "reports");
        }
        public string GetTTKAgentPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist ProManage", "Client", "Agent");
        }

        /// <summary>
        /// Returns an empty tile name whatever the entitlement is.
        /// </summary>
        public string GetEndTileNameBasedOnEntitlement()
        {

            return String.Empty;
        }

        /// <summary>
        /// Reports no update for any version, which makes ManualUpgradeHandler.CheckForUpdate
        /// answer false whenever this helper is injected.
        /// </summary>
        public bool IsSAUpdateAvailable(string Version)
        {
            return false;
        }

        public bool UpdatePrivacySettings(BaseModel Request)
        {
            return false;
        }
        /// <summary>
        /// NonWindowsDiagnosticUIInfoCommand and ResolveRuntimeErrorCodeFactory are always allowed,
        /// RunAdvancedDriverDetectionUIInfoCommand is never allowed, and every other preference is
        /// decided by HandlerUtility.FeatureValidationForScanFactory for the given launch context.
        /// </summary>
        public bool CanAddFactory(EPreference Preference, LaunchContext LaunchContext)
        {
            switch (Preference)
            {
                case EPreference.NonWindowsDiagnosticUIInfoCommand:
                    break;
                case EPreference.RunAdvancedDriverDetectionUIInfoCommand:
                    return false;
                default:
                    // ResolveRuntimeErrorCodeFactory skips the feature check here and falls
                    // through to return true.
                    if (Preference != EPreference.ResolveRuntimeErrorCodeFactory)
                        return HandlerUtility.FeatureValidationForScanFactory(Preference, LaunchContext);

                    break;
            }
            return true;
        }


        /// <summary>
        /// Launch UI and SA/DD for Schedule Scan
        /// </summary>
        /// <returns></returns>
        public bool LaunchAndRunScheduleScan()
        {
            Logger.Debug(">> LaunchAndRunScheduleScan");
            // Builds an agent-to-agent RunAllScan request with the ScheduleScan command and no
            // acknowledgement, and hands it to the workflow engine.
            BaseModel taskMessageModel = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.Agent,
                    Target = ClientSource.Agent,
                    Version = "1.0.0",
                    MessageType = MessageType.Request,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = "RunAllScan",
                    Command = "ScheduleScan",
                    Message = new Dictionary<string, object>()
                }
            };
            // Process the request in async mode so that response to current request is not blocked.
            WorkflowEngineManager.Execute(taskMessageModel);

            // Stores the request time as a Unix timestamp string under
            // ScheduleDiagnosticScanRequested; the method then returns true whatever Execute did.
            DataAccess.SaveAppSettingValue(Torritix.Services.SupportAssist.Persistence.Helpers.EAppSetting.ScheduleDiagnosticScanRequested, Convert.ToString(Torritix.Services.SupportAssist.UtilityFiles.ExtensionUtility.ToUnixTimeStamp(DateTime.Now)), false);
            return true;
        }

        /// <summary>
        /// The members below are no-ops or return fixed values in this helper.
        /// </summary>
        public void SaveUIBusyAppSettingValue() { }

        public bool CheckPcDrforUpgrade() { return false; }

        public void AddMessageToResponce(ref BaseModel Request) { }

        public bool IsCRUOnsiteChecked(BaseModel Request) { return false; }

        public void AddPurchaseUrlMessageToResponce(ref BaseModel Response, List<HwIssue> HardwareIssues) { }

        /// <summary>
        /// RegId is set to the incoming RegistrationId before the server call, so it holds that
        /// value whether or not the update succeeds.
        /// </summary>
        public bool IsPhoneHomeServerUpdateContacts(CustomerContact PrimaryContact, CustomerContact SecondaryContact, string PrevCompany,
            string AccessToken, DeviceDetails DeviceDetails, string RegistrationId, string ProfileID, out string RegId)
        {
            RegId = RegistrationId;
            // Sends a fixed placeholder email and phone number in place of real contact details,
            // and tags the call with the ProManageExeUI provider type.
            return Communication.PhoneHomeServerRest.UpdateContacts(PrimaryContact, SecondaryContact, PrevCompany, "anonymous@anonymous.com", "9999999999",
                AccessToken, DeviceDetails, RegistrationId, ProfileID, EProviderType.ProManageExeUI.ToString());
        }
        public bool DeRegister(string MyAccountProfileId, string PhoneHomeServerRegistrationId, DeviceDetails DeviceDetails)
        {
            // Passes the result of the phone-home server's DeRegister straight back to the caller.
            return Communication.PhoneHomeServerRest.DeRegister(MyAccountProfileId, PhoneHomeServerRegistrationId, DeviceDetails);
        }
        public bool IsDiagnosticScanInformationNull()
        {
            // Resolving from the container on every call replaces whatever DiagnosticsScanManager
            // held before.
            DiagnosticsScanManager = UnityResolver.Container.Resolve<IDiagnosticsManager>();
            // Returns true only when a manager resolves and its TriggerScanInfo is null; a null
            // manager gives false.
            return DiagnosticsScanManager != null ? DiagnosticsScanManager.TriggerScanInfo == null : false;
        }

        /// <summary>
        /// Treats every proxy address, including null or empty, as not null.
        /// </summary>
        public bool IsProxyAddressNull(string ProxyAddress)
        {
            return false;
        }

        public void SetRepositoryValue() { }

        public bool CheckIsHardwareStatusFailed() { return false; }

        public bool IsCaseExist() { return false; }

        public void CheckWarrantyOnUILaunch() { }

        public void CheckForUpdateOnUILaunch(BaseModel request) { }

        /// <summary>
        /// Always returns false, so any caller gated on this check does not proceed with this
        /// helper.
        /// </summary>
        public bool IsValidToExecute() { return false; }
    }
}
