/*
 * Handles the data-migration pre-check messages that come back from CDM. Each handler acknowledges
 * the request when its metadata asks for it, and stops early when
 * ErrorHandlerApi.ProcessErrorDetails returns false. MigrationResponse parses the pre-check result
 * into a prioritized error list, which it stores in
 * DiagnosticsScanManager.ScanningInfo.MigrationData. FirewallApplicationsResponse and
 * CloseApplicationsResponse then read that shared state to decide between two paths: sending the
 * still-unprocessed errors or the application list to the UI, or executing the pre-check continue
 * command through the workflow engine. The private helpers build the error list, the continue
 * command and the network name.
 */
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.Logger;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.UtilityFiles;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    /// <summary>
    /// Request handler whose collaborators are all set through Unity property injection. They stay
    /// null unless the instance is resolved or built up by the container.
    /// </summary>
    public class PreCheckHandler : Torritix.Services.SupportAssist.WorkflowEngine.Handler.IRequestHandler
    {
        #region Private variables
        /// <summary>
        /// A single logger shared by every instance of the handler.
        /// </summary>
        private static readonly ILogger Logger = global::Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(PreCheckHandler), "");
        #endregion

        #region Public Properties

        /// <summary>
        /// Used both to send acknowledgements and UI responses and to execute the continue command
        /// built in SendPreCheckContinueMessage.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Its ScanningInfo.MigrationData is the state shared between calls: the error list,
        /// logged-in user info, network name, warnings, component and the new-PC flag.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        [Dependency]
        public IPreCheckHandlerApi PreCheckApi { get; set; }

        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }

        /// <summary>
        /// MigrationResponse and CloseApplicationsResponse both unregister the Migration key when
        /// their reply arrives.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        #endregion

        #region UI REQUESTS HANDLERS

        /// <summary>
        /// Migration Response is received from CDM after the pre-check. Based on the 
        /// result Migration response is further processed. 
        /// </summary>
        /// <param name="request">BaseModel(Migration Response)</param>
        public void MigrationResponse(BaseModel request)
        {
            // Any exception, including a missing MessageHeader or MetaData, lands in the catch
            // below. That catch also calls HandleCDMException, whereas the other handlers here
            // only log.
            try
            {
                Logger.Info($"Precheck Migration Response: {request.MessageHeader.MessageID} {request.MessageHeader.Command}");
                // The Migration tracking key is cleared first, before the ack or any parsing, so
                // it is released even when later steps return early or throw.
                this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.Migration);
                if (request.MetaData.AckRequired)
                {
                    // Sending Acknowledgement
                    BaseModel ackMsg = PreCheckApi.GetAckMessage(Utilities.CommandTable.PreCheckMigrationResponseHandler);
                    WorkflowEngineManager.SendResponse(ackMsg);
                    Logger.Info($"Acknowledge send for Message: {request.MessageHeader.MessageID} and Command: {request.MessageHeader.Command}");
                }
                //If error details are present, stop processing. Otherwise parse the pre check details and assign them to 
                //MigrationData-PreCheckDetails-PreCheckErrorList then send the respone to UI.
                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;

                //Constructing PreCheck Error Object with Priority based on Error Category.

                if (request.MessageHeader.Message != null)
                {
                    Logger.Debug("Fetching Pre Check Error details from Precheck response and assigning the value to "
                        + " MigrationData-PreCheckDetails-PreCheckErrorList, then  send the response to UI");

                    // Replaces MigrationData.PreCheckDetails and LoggedUserInfoResults. If parsing
                    // fails, that method logs the error and the earlier values stay in place.
                    PreCheckErrorObjectConstruction(request);
                }           
                // Send the PreCheck response to UI (Error Category, Status, Priority)
                PreCheckApi.SendUnProcessedMessageToUi();

                // The name is stored on shared state by UpdateNetworkName, and only when the
                // network check passed. A value left from an earlier response therefore still
                // reaches the UI here.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.DataMigrationNetworkName != string.Empty)
                {
                    PreCheckApi.NetworkNameToUi(DiagnosticsScanManager.ScanningInfo.MigrationData.DataMigrationNetworkName);
                }  
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to process PreCheck -> Migration Response command", ex);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Processes the firewall applications response. If other errors are still unprocessed they are sent 
        /// to UI, otherwise the pre check continue message is executed.
        /// </summary>
        /// <param name="request">BaseModel(FirewallApplications)</param>
        public void FirewallApplicationsResponse(BaseModel request)
        {
            try
            {
                // The job ID is updated from the request before the acknowledgement and the error
                // check.
                PreCheckApi.UpdateJobID(request);

                if (request.MetaData.AckRequired)
                {
                    // Sending Acknowledgement
                    BaseModel ackMsg = PreCheckApi.GetAckMessage(Utilities.CommandTable.FirewallApplicationsResponse);
                    WorkflowEngineManager.SendResponse(ackMsg);
                    Logger.Info($"Acknowledge send for Message: {request.MessageHeader.MessageID} and Command: {request.MessageHeader.Command}");
                }

                // Passing true matches the other handlers. A false result ends the processing
                // without touching the error list.
                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;

                // The Firewall category is passed to UpdateProcessedMessages for the PreCheck
                // stage before the list below is scanned for entries still marked NonProcessed.
                PreCheckApi.UpdateProcessedMessages(ECDMErrorCategory.Firewall.ToString(), SupportAssistUtilities.ECDMStage.PreCheck);

                //Check if any other errors are there.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails.PreCheckErrorList.OrderBy(i => i.PriorityNo).Where(k => k.DisplayStatus == ECDMDisplayStatus.NonProcessed).Count() > 0)
                {
                    //Send the non-processed errors to UI
                    PreCheckApi.SendUnProcessedMessageToUi();
                }
                else
                {
                    // This branch runs only when no entry is left NonProcessed (the OrderBy has no
                    // effect on the count). The continue command is then run through the workflow
                    // engine instead of going to the UI.
                    WorkflowEngineManager.Execute(SendPreCheckContinueMessage());
                    Logger.Info($"Sucessfully send Pre Check Continue Message to CDM.");
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. No error flow is started and nothing is sent to the
                // UI.
                Logger.Error("Unable to process PreCheck->FirewallApplications Response command:" + ex.Message);
            }
        }

        /// <summary>
        /// Acknowledges the close applications request.
        /// </summary>
        /// <param name="request">BaseModel(Close Applications)</param>
        public void CloseApplications(BaseModel request)
        {
            try
            {
                Logger.Info($"CloseApplications: {request.MessageHeader.MessageID} {request.MessageHeader.Command}");

                if (request.MetaData.AckRequired)
                {
                    // Unlike the other handlers, the acknowledgement here is built from the
                    // request itself rather than from a command-table entry.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Acknowledge send for Message: {request.MessageHeader.MessageID} and Command: {request.MessageHeader.Command}");
                }                
                Logger.Info("Acknowledgment for Closing Applications recived.");
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to process PreCheck->CloseApplications Response command:" + ex.Message);
            }
        }

        #endregion

        #region USER AGENT RESPONSES

        /// <summary>
        /// Decides the next step after CDM reports on closing applications. IsSuccess defaults to
        /// true when the key is absent. Example: IsSuccess false with ApplicationDetails ["a","b"]
        /// sends that list to the UI; IsSuccess false with an empty array, or IsSuccess true,
        /// executes the continue command. The message must be a Dictionary&lt;string, object&gt;
        /// holding a JArray under ApplicationDetails, otherwise the cast or lookup throws and the
        /// exception is only logged.
        /// </summary>
        public void CloseApplicationsResponse(BaseModel request)
        {
            try
            {
                Logger.Info($"CloseApplicationsResponse from CDM: {request.MessageHeader.MessageID} {request.MessageHeader.Command}");
                this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.Migration);
                if (request.MetaData.AckRequired)
                {
                    //Sending Acknowledgement
                    BaseModel ackMsg = PreCheckApi.GetAckMessage(Utilities.CommandTable.PreCheckCloseApplicationResponseHandler);
                    WorkflowEngineManager.SendResponse(ackMsg);
                    Logger.Info($"Acknowledge send for Message: {request.MessageHeader.MessageID} and Command: {request.MessageHeader.Command}");
                }
                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;

                bool isSuccess = true;

                // Without this key the response counts as a success, and the application list is
                // never read.
                if (((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECDMReqMsg.IsSuccess.ToString()))
                {
                    // Convert.ToBoolean accepts a bool or the strings "True"/"False". Any other
                    // string throws into the catch below.
                    isSuccess = Convert.ToBoolean(((Dictionary<string, object>)request.MessageHeader.Message)[ECDMReqMsg.IsSuccess.ToString()]);
                }
                if (isSuccess)
                {
                    WorkflowEngineManager.Execute(SendPreCheckContinueMessage());
                    Logger.Info($"Sucessfully send Pre Check Continue Message to CDM.");
                }
                else if (((JArray)((Dictionary<string, object>)request.MessageHeader.Message)[ECDMErrorCategory.ApplicationDetails.ToString()])
                                                                .ToObject<List<string>>().Count() > 0)
                {
                    // Here isSuccess is always false, so the helper takes its sending branch.
                    SendCloseApplicationResponseToUI(request, isSuccess);
                }
                else
                {
                    WorkflowEngineManager.Execute(SendPreCheckContinueMessage());
                    Logger.Info($"Sucessfully send Pre Check Continue Message to CDM.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to process PreCheck->CloseApplicationsResponse command from CDM:" + ex.Message);
            }
        }
        /// <summary>
        /// Builds a Command from the agent to SupportAssist. It copies the request's sequence
        /// number, version and session signature so the reply stays tied to the original exchange.
        /// A message is sent only when isSuccess is false; with true the model is built and then
        /// dropped.
        /// </summary>
        private void SendCloseApplicationResponseToUI(BaseModel request, bool isSuccess)
        {
            try
            {
                BaseModel preCheckCloseAppResponse = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        SequenceNumber = request.MetaData.SequenceNumber,
                        Source = UtilityFiles.ClientSource.SupportAssistAgent,
                        Target = UtilityFiles.ClientSource.SupportAssist,
                        AckRequired = true,
                        MessageType = UtilityFiles.MessageType.Command,
                        Version = request.MetaData.Version,
                        SessionSignature = request.MetaData.SessionSignature
                    },
                    MessageHeader = new MessageHeader()
                    {
                        MessageID = Utilities.CommandTable.PreCheckUICloseApplicationsResponseHandler.MessageID,
                        Command = Utilities.CommandTable.PreCheckUICloseApplicationsResponseHandler.Command,
                        Status = isSuccess,
                        Message = new Dictionary<string, object>()
                    }
                };
                if (!isSuccess)
                    //Sends the unsupported application list to UI.
                    {
                        // The dictionary was just created empty, so Add cannot hit a duplicate key
                        // here.
                        preCheckCloseAppResponse.MessageHeader.Message.Add(UtilityFiles.EErrorDetails.Status.ToString(), ECDMErrorStatus.ApplicationDetailsInvalid.ToString());
                        // The raw ApplicationDetails value from CDM (a JArray in the caller's
                        // path) is forwarded as the message body without conversion.
                        preCheckCloseAppResponse.MessageHeader.Message[UtilityFiles.EErrorDetails.Message.ToString()] = ((Dictionary<string, object>)request.MessageHeader.Message)[ECDMErrorCategory.ApplicationDetails.ToString()];
                        WorkflowEngineManager.SendResponse(preCheckCloseAppResponse);
                    }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while sending closeapplication response to UI:" + ex.Message);
            }
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// To fetch the pre check error details from Pre check response received from CDM and form pre check json.
        /// </summary>
        /// <param name="request"> Pre Check result details sent by CDM </param>
        private void PreCheckErrorObjectConstruction(BaseModel request)
        {
            // The JSON text under the PreCheckResultCDM key is deserialized, and JobID, Component,
            // NewPC and PreCheckSuccess are read from the same dictionary. A missing key throws
            // KeyNotFoundException, which is caught below, so MigrationData is left as it was.
            Logger.Info("PreCheck response from CDM: ");
            try
            {
                if (request.MessageHeader.Message == null)
                    return;
                
                // ToString on the stored value gives the JSON text that DeserializeObject parses
                // into the result model.
                PreCheckResultCDM preCheckResult = JsonConvert.DeserializeObject<PreCheckResultCDM>(request.MessageHeader.Message[ECDMReqMsg.PreCheckResultCDM.ToString()].ToString());
                PreCheckMigrationResponseCDM preCheckMigrationResponse = new PreCheckMigrationResponseCDM()
                {
                    PreCheckResultCDM = preCheckResult,
                    JobID = request.MessageHeader.Message[ECDMRequestMessage.JobID.ToString()].ToString(),
                    Component = request.MessageHeader.Message[ECDMRequestMessage.Component.ToString()].ToString(),
                    NewPC = Convert.ToBoolean(request.MessageHeader.Message[ECDMRequestMessage.NewPC.ToString()]),
                    PreCheckSuccess = Convert.ToBoolean(request.MessageHeader.Message[ECDMReqMsg.PreCheckSuccess.ToString()])
                };
                // This object is changed in place and then stored, so the trimmed profile name and
                // the default picture are what the UI later sees. A null LoggedInUserInfo throws
                // into the catch.
                LoggedUserInfoResult loggedUserInfoResults = preCheckResult.LoggedInUserInfo;
                if (!string.IsNullOrEmpty(loggedUserInfoResults.ProfileName)
                    && loggedUserInfoResults.ProfileName.LastIndexOf("\\") > -1)
                {
                    // Only the last backslash-separated segment is kept. Example: "HOST\\jane"
                    // becomes "jane" and "a\\b\\c" becomes "c"; a trailing backslash leaves an
                    // empty string.
                    loggedUserInfoResults.ProfileName = loggedUserInfoResults.ProfileName.Split('\\').Last();
                }
                if (string.IsNullOrEmpty(loggedUserInfoResults.AccountPicture))
                {
                    // An empty picture path falls back to a bundled image under the application's
                    // startup directory.
                    loggedUserInfoResults.AccountPicture = $"{System.Windows.Forms.Application.StartupPath}" + @"\Resources\DefaultUserProfileImage.png";
                }
                // User info is stored before the error details are built. If
                // GetPreCheckErrorDetails throws, this value is already saved while
                // PreCheckDetails keeps its old value.
                DiagnosticsScanManager.ScanningInfo.MigrationData.LoggedUserInfoResults = loggedUserInfoResults;
                PreCheckDetails preCheckDetails = GetPreCheckErrorDetails(preCheckMigrationResponse);
                DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails = preCheckDetails;
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the exception message.
                Logger.Error("Failed to send Precheck Error Details from Core to UI: " + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// To fetch the pre check error details from Pre check response received from CDM.
        /// </summary>
        /// <param name="preCheckMigrationResponseCDM">  PreCheckMigrationResponseCDM object  </param>
        private PreCheckDetails GetPreCheckErrorDetails(PreCheckMigrationResponseCDM preCheckMigrationResponseCDM)
        {
            // Builds a new details object each time, with empty lists, so no entries carry over
            // from an earlier response.
            PreCheckDetails preCheckDetails = new PreCheckDetails()
            {
                IsPreCheckSuccess = preCheckMigrationResponseCDM.PreCheckSuccess,
                JobID = preCheckMigrationResponseCDM.JobID,
                Component = preCheckMigrationResponseCDM.Component,
                PreCheckErrorList = new List<PreCheckErrorList>(),
                ApplicationsList = new List<string>()
            };
            // Priorities count up from 1 over the checks that fail, in the fixed order OS, Locale,
            // Firewall, Network, Battery, Applications, then the PublicNetwork warning. Example:
            // only Locale and Battery fail, giving Locale = 1 and Battery = 2.
            int priorityNumber = 0;
            PreCheckResultCDM precheck = preCheckMigrationResponseCDM.PreCheckResultCDM;

            // Each SADataMigrationUtilities check is used so that a false result means an entry is
            // added for that category.
            if (!SADataMigrationUtilities.CheckForOSError(precheck))
            {
                Logger.Error("OS error found in data migration precheck.");
                priorityNumber++;
                preCheckDetails.PreCheckErrorList.Add(new PreCheckErrorList() { ErrorCategory = ECDMErrorCategory.OperatingSystem, DisplayStatus = ECDMDisplayStatus.NonProcessed, PriorityNo = priorityNumber, ErrorType = UtilityFiles.EErrorType.Error });
            }

            if (!SADataMigrationUtilities.CheckForLocaleError(precheck))
            {
                Logger.Error("Locale error found in data migration precheck.");
                priorityNumber++;
                preCheckDetails.PreCheckErrorList.Add(new PreCheckErrorList() { ErrorCategory = ECDMErrorCategory.Locale, DisplayStatus = ECDMDisplayStatus.NonProcessed, PriorityNo = priorityNumber, ErrorType = UtilityFiles.EErrorType.Error });
            }

            if (!SADataMigrationUtilities.CheckForFireWallOpen(precheck))
            {
                Logger.Error("Firewall is ON and Blocking executable hence migration check cant proceed.");
                priorityNumber++;
                preCheckDetails.PreCheckErrorList.Add(new PreCheckErrorList() { ErrorCategory = ECDMErrorCategory.Firewall, DisplayStatus = ECDMDisplayStatus.NonProcessed, PriorityNo = priorityNumber, ErrorType = UtilityFiles.EErrorType.Error });
            }
            if (!SADataMigrationUtilities.CheckForNetworkError(precheck))
            {
                Logger.Error("Network error found in data migration precheck.");
                priorityNumber++;
                // Unlike the earlier categories, network, battery and application entries also
                // carry the FailureCode reported by CDM.
                preCheckDetails.PreCheckErrorList.Add(new PreCheckErrorList() { ErrorCategory = ECDMErrorCategory.NetworkConnection, DisplayStatus = ECDMDisplayStatus.NonProcessed, PriorityNo = priorityNumber, ErrorType = UtilityFiles.EErrorType.Error, FailureCode = precheck.Network.FailureCode });
            }
            else
            {
                // The network name is refreshed only when the network check passes. Otherwise the
                // previously stored name stays in MigrationData.
                UpdateNetworkName(precheck);
            }

            if (!SADataMigrationUtilities.CheckForBatteryError(precheck))
            {
                Logger.Error("Battery error found in data migration precheck.");
                priorityNumber++;
                preCheckDetails.PreCheckErrorList.Add(new PreCheckErrorList() { ErrorCategory = ECDMErrorCategory.Battery, DisplayStatus = ECDMDisplayStatus.NonProcessed, PriorityNo = priorityNumber, ErrorType = UtilityFiles.EErrorType.Error, FailureCode = precheck.Battery.FailureCode });
            }

            if (!SADataMigrationUtilities.CheckForCriticalAppsOpen(precheck))
            {
                Logger.Error("Critical applications are opened. Hence migration check cant proceed.");
                priorityNumber++;
                preCheckDetails.PreCheckErrorList.Add(new PreCheckErrorList() { ErrorCategory = ECDMErrorCategory.ApplicationDetails, DisplayStatus = ECDMDisplayStatus.NonProcessed, PriorityNo = priorityNumber, ErrorType = UtilityFiles.EErrorType.Error, FailureCode = precheck.Applications.FailureCode });
                // When applications are reported, the empty default list is replaced by CDM's
                // list. Otherwise ApplicationsList stays empty.
                preCheckDetails.ApplicationsList = precheck.Applications.ApplicationsList;

            }

            // The PublicNetwork warning is added only when the network succeeded, this category is
            // not already in MigrationData.WarningList, a Wi-Fi name is present and Authenticated
            // is exactly false. A null Wifi or a null Authenticated leaves it out.
            if ((precheck.Network != null && precheck.Network.Success)
                && !(DiagnosticsScanManager.ScanningInfo.MigrationData.WarningList.Contains(ECDMErrorCategory.PublicNetwork))
                && !(string.IsNullOrEmpty(precheck.Network.Wifi?.WifiName))
                && precheck.Network.Wifi?.Authenticated == false)
            {
                priorityNumber++;
                // This is the only entry typed as a warning rather than an error. It still starts
                // as NonProcessed, so it keeps FirewallApplicationsResponse from continuing until
                // it is processed.
                preCheckDetails.PreCheckErrorList.Add(new PreCheckErrorList() { ErrorCategory = ECDMErrorCategory.PublicNetwork, DisplayStatus = ECDMDisplayStatus.NonProcessed, PriorityNo = priorityNumber, ErrorType = UtilityFiles.EErrorType.Warning, FailureCode = precheck.Network.FailureCode });
            }

            return preCheckDetails;
        }

        /// <summary>
        /// Builds the PrecheckContinueMessage used when there are no unprocessed errors or after the user
        /// confirmed the processed ones.
        /// </summary>
        private BaseModel SendPreCheckContinueMessage()
        {
            // Source and Target are both the agent, and the result is passed to
            // WorkflowEngineManager.Execute rather than sent out. The continue command therefore
            // goes to the agent's own PreCheck continue handler. The version is fixed at "1.0.0",
            // and Status carries the ApplicationDetails category name.
            BaseModel preCheckContinueCommand = new BaseModel() {
                MetaData = new MetaData() {
                    Source = UtilityFiles.ClientSource.SupportAssistAgent,
                    Target = UtilityFiles.ClientSource.SupportAssistAgent,
                    Version = "1.0.0",
                    MessageType= UtilityFiles.MessageType.Command,
                    AckRequired=true
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = Utilities.CommandTable.PreCheckUIContinuePreCheckHandler.MessageID,
                    Command = Utilities.CommandTable.PreCheckUIContinuePreCheckHandler.Command,
                    Message = new System.Collections.Generic.Dictionary<string, object>
                    {
                        { UtilityFiles.EErrorDetails.Status.ToString(), ECDMErrorCategory.ApplicationDetails.ToString() },
                    }
                }
            };
            // To use the same modelobject irrespective of component   
            preCheckContinueCommand.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
            // The flag goes in as text from bool.ToString ("True" or "False"), keyed by the
            // MigrationPcType name.
            preCheckContinueCommand.MessageHeader.Message.Add(MigrationPcType.NewPC.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration.ToString());
            return preCheckContinueCommand;
        }

        /// <summary>
        /// To get network name from pre check response received from CDM and assign to Migration data.
        /// </summary>
        /// <param name="preCheckResultCDM">Precheck response from CDM</param>
        private void UpdateNetworkName(PreCheckResultCDM preCheckResultCDM)
        {
            // Takes the Wi-Fi name first, and falls back to the LAN name only when the Wi-Fi name
            // is exactly empty; a null Wi-Fi name is stored as null. Example: Wifi "" with Lan
            // "Eth1" gives "Eth1". With no Wifi and no Lan the result is empty. A null Network
            // throws, and the catch leaves the stored name unchanged.
            try
            {
                string networkName = string.Empty;
                if (preCheckResultCDM.Network.Wifi != null)
                {
                    networkName = preCheckResultCDM.Network.Wifi.WifiName;
                    if (networkName == string.Empty && preCheckResultCDM.Network.Lan != null)
                    {
                        networkName = preCheckResultCDM.Network.Lan.LanName;
                    }
                }
                else if (preCheckResultCDM.Network.Lan != null)
                {
                    networkName = preCheckResultCDM.Network.Lan.LanName;
                }
                // Writes to shared state that MigrationResponse later reads to push the network
                // name to the UI.
                DiagnosticsScanManager.ScanningInfo.MigrationData.DataMigrationNetworkName = networkName;

                Logger.Info("Sucessfully updated the network name ");
            }
            catch (Exception ex)
            {
               Logger.Error("Error occured while updating network name :" + ex.Message);
            }
        }
        #endregion
    }
}
