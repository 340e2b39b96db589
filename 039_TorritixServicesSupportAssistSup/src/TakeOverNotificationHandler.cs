/*
 * Handles take-over notification messages between the UI and the workflow engine. Perform either
 * records the user's action on a notification and shows the next one, or, for a Redirect action,
 * dispatches by notification id to a solutions-page redirect, an optimization run, registration,
 * or warranty handling. SendShowToUI asks the data layer for the next notification for the current
 * user's admin level and adds fields for its category, such as case status, hardware issue, days
 * since the last run or warranty countdown. It sends that notification to the UI, or sends a stop
 * message when none is left. The injected SupportAssistProcessor holds the shared state: a
 * one-shot toaster queue id, the warranty-check wait handle, and UI flags including
 * isLastNotificationPcdr, which a later stop message reports as its status. Unity sets the
 * dependencies as properties, so a handler built outside the container has them all null.
 */
#region References

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using UWPUtilityFiles = Torritix.Services.SupportAssist.UtilityFiles;
using Newtonsoft.Json;
using System.Web.UI;
using Torritix.Services.SupportAssist.Persistence.Helpers;

#endregion

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Serves the workflow engine both as a request handler (Show, Stop, Perform) and as an
    /// acknowledgement handler (Ack).
    /// </summary>
    public class TakeOverNotificationHandler : IRequestHandler, IAckHandler
    {
        #region PrivateMembers

        /// <summary>
        /// The logger is static, so every instance of this handler writes through the same logger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(TakeOverNotificationHandler), "");

        #endregion

        #region DependencyProperyInjection

        /// <summary>
        /// Unity fills properties marked with Dependency when it resolves this handler; none of the
        /// methods check these for null.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { set; get; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IPrivacySettingsCheck PrivacySettingsCheck { get; set; }

        [Dependency]
        public ICommunication Communication { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        #endregion

        #region PublicMethods

        /// <summary>
        /// Receives acknowledgements for messages this handler sent and takes no further action on
        /// them.
        /// </summary>
        public void Ack(BaseModel data)
        {
            try
            {
                // Guards against partial models so that reading the message type cannot throw; an
                // exception from anything else is logged and swallowed.
                if (data == null || data.MetaData == null || data.MessageHeader == null)
                    return;

                var messageType = data.MetaData.MessageType;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing Ack request: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the next pending take-over notification, or sends stop when there is none;
        /// failures are logged, not thrown.
        /// </summary>
        public void Show(BaseModel request)
        {
            try
            {
                SendShowToUI();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing Show request for TakeoverNotificationHandler Handler : " + ex.Message);
            }
        }

        /// <summary>
        /// A stop request needs no work here; stopping the UI is driven by SendStopToUI from the
        /// other paths.
        /// </summary>
        public void Stop(BaseModel request)
        {
        }

        public void Perform(BaseModel request)
        {
            // Unlike Ack, Perform reads MetaData and MessageHeader without null checks, so the
            // caller must supply both.
            Logger.Info("Request received from cient:" + request.MetaData.Source + " with MessageID: " +
                       request.MessageHeader.MessageID + " and Command:" + request.MessageHeader.Command );

            if (request.MetaData.AckRequired)
            {
                // The acknowledgement goes out before the payload is validated, so a request with
                // an empty message is still acknowledged.
                WorkflowEngineManager.SendAcknowledgementAsync(request);
                Logger.Info("Ack message send with MessageID - " + request.MessageHeader.MessageID + " and Command - " +
                           request.MessageHeader.Command);
            }

            // A null or empty message dictionary ends processing after the log entry, with no show
            // or stop sent to the UI.
            if ((request.MessageHeader.Message == null) || (request.MessageHeader.Message.Count <= 0))
            {
                Logger.Info("Can not process Message: " + request.MessageHeader.MessageID + " and Command: " + request.MessageHeader.Command + ", as threr is no message process");
                return;
            }

            // A missing Action, NotificationId or Category key yields an empty string rather than
            // null, so the string comparisons below cannot throw on a missing key.
            var action = request.MessageHeader.Message.ContainsKey("Action")
                            ? Convert.ToString(request.MessageHeader.Message["Action"])
                            : String.Empty;

            var notificationId = request.MessageHeader.Message.ContainsKey("NotificationId")
                            ? Convert.ToString(request.MessageHeader.Message["NotificationId"])
                            : String.Empty;

            var notificationCategory = request.MessageHeader.Message.ContainsKey("Category")
                            ? Convert.ToString(request.MessageHeader.Message["Category"])
                            : String.Empty;

            // The comparison is exact and case-sensitive against the enum member name, so any
            // other spelling falls through to the record-action branch.
            if (action.Equals(UtilityFiles.EActionTaken.Redirect.ToString()))
            {
                #region Redirection

                // Enum.IsDefined with a string matches member names exactly; an id that is not a
                // member name is ignored without a log entry or a UI message.
                if (Enum.IsDefined(typeof(UtilityFiles.ENotificationName), notificationId))
                {
                    switch ((UtilityFiles.ENotificationName)Enum.Parse(typeof(UtilityFiles.ENotificationName), notificationId))
                    {

                        case UtilityFiles.ENotificationName.UPGRADE_EVENT:
                            // Only a redirect to the solutions page is sent; no show or stop
                            // message follows on this path.
                            RedirectToSolutionPage();
                            break;

                        case UtilityFiles.ENotificationName.SOLUTION_CARD_REFRESH:
                            // Starts a run-all through the UI and then closes the take-over view.
                            ProceedForOptimization();
                            break;

                        case UtilityFiles.ENotificationName.REGISTRATION_EVENT:
                            // Registration first closes the take-over view and then sends the UI
                            // either an error page or the account login.
                            PerformRegistration();
                            break;

                        case UtilityFiles.ENotificationName.WARRANTYSTATUS_EVENT:
                        case UtilityFiles.ENotificationName.WARRANTYEXPIRED_EVENT:
                            // Both warranty events mark the stored entry as Redirected so that it
                            // is not offered again, and then the next pending notification is
                            // shown.
                            PerformWarrantyTakeOverNotification(notificationId);
                            SendShowToUI();
                            break;

                        default:
                            Logger.Info(string.Format("Unidentified notification id : {0}", notificationId));
                            break;
                    }
                }

                #endregion Redirection
            }
            else
            {
                // Every action other than Redirect is stored against the notification so that the
                // data layer can stop offering it.
                Logger.Info(string.Format("{0}_{1} TakeOverNotification , Action = {2}", notificationId, notificationCategory, action));

                // Enum.Parse throws when the action or category is not a member name, for example
                // an empty string from a missing key. Perform has no catch, so that exception
                // leaves this method.
                TakeOverNotification takeOverNoificationEntry = new TakeOverNotification();
                takeOverNoificationEntry.ActionTaken = (UtilityFiles.EActionTaken)Enum.Parse(typeof(UtilityFiles.EActionTaken), action);
                takeOverNoificationEntry.Category = (UtilityFiles.ETakeOverNotification)Enum.Parse(typeof(UtilityFiles.ETakeOverNotification), notificationCategory);
                takeOverNoificationEntry.NotificationID = notificationId;
                // The update is keyed by NotificationID and category, and carries only the action
                // taken. SendShowToUI then selects the next notification, which may be a different
                // one.
                DataAccess.UpdateTakeOverNotification(takeOverNoificationEntry);
                SendShowToUI();
            }
        }


        /// <summary>
        /// Builds the resource key for the hardware-issue description from the alerts still to be
        /// processed. Two or more alerts give the generic "Title_1001". A single alert with TrapId
        /// 12 gives "Title_12" when it has no EventId, or "Title_12_7" with EventId 7. A null or
        /// empty list gives "Title_0".
        /// </summary>
        public string GetIssueDescription()
        {
            List<Alert> alerts = DataAccess.GetAlertDetailsForProcess(false);
            if (alerts != null && alerts.Count > 1)
            {
                return "Title_1001";
            }
            else if (alerts != null && alerts.Any())
            {
                // Only one alert exists in this branch, so FirstOrDefault returns that alert. If
                // it is null, the method returns an empty string rather than "Title_0".
                Alert alert = alerts.FirstOrDefault();
                string returnString = string.Empty;
                if (alert != null && string.IsNullOrEmpty(alert.EventId))
                {
                    returnString = "Title_" + alert.TrapId;
                }
                else if (alert != null)
                {
                    returnString = "Title_" + alert.TrapId + "_" + alert.EventId;
                }
                return returnString;
            }
            return "Title_0";
        }


        #endregion PublicMethods


        #region PrivateMethods

        /// <summary>
        /// Tells the UI to open the solutions page through the hardware redirection command. No
        /// acknowledgement is requested, and the session signature is taken from the session
        /// manager for this handler's source.
        /// </summary>
        private void RedirectToSolutionPage()
        {
            //Send Redirection response message
            BaseModel baseModel = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    MessageType = UtilityFiles.MessageType.RESPONSE,
                    Target = UtilityFiles.ClientSource.UI,
                    Source = UtilityFiles.ClientSource.TakeOverNotificationHandler,
                    Version = "1.0.0",
                    AckRequired = false,
                    SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(UtilityFiles.ClientSource.TakeOverNotificationHandler)
                },
                MessageHeader = new MessageHeader()
                {
                    Command = SupportAssistUtilities.Utilities.CommandTable.HardwareRedirectionHandler.Command,
                    MessageID = SupportAssistUtilities.Utilities.CommandTable.HardwareRedirectionHandler.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
            Logger.Info("Redirecting to " + UtilityFiles.EPage.YourSolutionsPage);              
            // The page name travels as the string form of the enum value under the Page key.
            baseModel.MessageHeader.Message.Add(ERedirectToPage.Page.ToString(), UtilityFiles.EPage.YourSolutionsPage.ToString());
            
            WorkflowEngineManager.SendResponse(baseModel);
        }

        #region SendShowToUI

        private string ReplaceProxyPort(string url)
        {
            try
            {
                if (ApplicationConfiguration.AppSettings.IsUWPSupportedOS && !UWPUtilityFiles.ApplicationConstant.IsWPFUI)
                {
                    // A URL without an explicit port gets the scheme default from Uri.Port, such
                    // as 80 for http; the replacement below then looks for those digits.
                    Uri sourceUrl = new Uri(url);
                    int sourceProxPort = sourceUrl.Port;
                    // The original port is saved as an app setting before the proxy port is read,
                    // so the source port can be looked up later.
                    DataAccess.SaveAppSettingValue(EAppSetting.SASoftwareChannelProxy, Convert.ToString(sourceProxPort), false);
                    string proxyPort = DataAccess.GetAppSettingValue(EAppSetting.SASoftwareChannelProxyPort);
                    // String.Replace swaps every occurrence of the port digits in the URL, not
                    // only the port segment.
                    url = url.Replace(sourceProxPort.ToString(), proxyPort);
                    url = url.Replace("127.0.0.1", "localhost");
                    Logger.Debug("Returning proxy url as " + url);
                    return url;
                }
                else
                {
                    Logger.Debug("Non uwp supported OS");
                    return url;
                }
            }
            catch (Exception)
            {
                // On a parse or settings failure the exception is logged without details, and the
                // URL is returned in whatever state it reached.
                Logger.Error("Error occurred while replace proxy server port.");
            }
            return url;
        }

        /// <summary>
        /// Builds and sends the show message for the next notification. The base fields are always
        /// added, and the extra fields depend on the category. When the data layer returns nothing,
        /// a stop is sent instead. Any exception is logged, and then nothing is sent.
        /// </summary>
        private void SendShowToUI()
        {
            try
            {
                var responseModel = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        MessageType = UtilityFiles.MessageType.RESPONSE,
                        Source = UtilityFiles.ClientSource.TakeOverNotificationHandler,
                        Target = UtilityFiles.ClientSource.UI,
                        Version = "1.0.0.0",
                        AckRequired = true
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = SupportAssistUtilities.Utilities.CommandTable.TakeOverNotificationHandlerShow.Command,
                        MessageID = SupportAssistUtilities.Utilities.CommandTable.TakeOverNotificationHandlerShow.MessageID,
                        Message = new Dictionary<string, dynamic>()
                    }
                };

                Logger.Info("Checking if User is admin before showing take over notifications");

                // The admin check is passed to the data layer so that the chosen notification fits
                // the current user's privileges.
                bool isUserAdmin = SupportAssistUtilities.Utilities.SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser();

                TakeOverNotification entryObject = null;
                // A positive toaster queue id selects that specific queued notification once; it
                // is reset to 0 straight after, so later calls fall back to the default lookup
                // with 0.
                long toasterQueueId = SupportAssistProcessor.ToasterQueueId;

                if (toasterQueueId > 0)
                {
                    entryObject = DataAccess.GetTakeoverNotifiactionTobeShown(isUserAdmin, toasterQueueId);
                    SupportAssistProcessor.ToasterQueueId = 0;
                }
                else
                {
                    entryObject = DataAccess.GetTakeoverNotifiactionTobeShown(isUserAdmin, 0);
                }

                
                if (entryObject != null)
                {
                    Logger.Info(string.Format("TakeOverNotification to be shown : {0}_{1}", entryObject.NotificationID, entryObject.Category));
                    responseModel.MessageHeader.Message.Add("NotificationId", entryObject.NotificationID);
                    // Only Pcdr notifications have their file URL rewritten through the proxy
                    // port; the other categories send the stored file value unchanged.
                    responseModel.MessageHeader.Message.Add(nameof(TakeOverNotification.File),
                        entryObject.Category == UtilityFiles.ETakeOverNotification.Pcdr ? this.ReplaceProxyPort(entryObject.File) : entryObject.File);
                    responseModel.MessageHeader.Message.Add(nameof(TakeOverNotification.Category), entryObject.Category);

                    if (entryObject.Category.Equals(UtilityFiles.ETakeOverNotification.Case))
                    {
                        // For case notifications the shown id is replaced by the first case's
                        // CaseId, and the case status is mapped to a notification status key. If
                        // no case details are found, the original notification id stays and no
                        // CaseStatus is added.
                        List<DomainModel.CaseDetails> openCaseDetails = GetOpenCaseDetails(entryObject.NotificationID);                        
                        if (openCaseDetails != null && openCaseDetails.Count > 0)
                        {
                            responseModel.MessageHeader.Message["NotificationId"] = Convert.ToString(openCaseDetails[0].CaseId);
                            responseModel.MessageHeader.Message.Add("CaseStatus", GetCaseStatus(openCaseDetails[0].Status.ToString()));
                        }
                    }

                    if (entryObject.Category.Equals(UtilityFiles.ETakeOverNotification.Hardware))
                    {
                        bool isMore;
                        bool description;
                        // The hardware category sends the issue-description key and the overall
                        // hardware state; the two out values from GetHardWareStatus are not used
                        // here.
                        responseModel.MessageHeader.Message.Add(EHardwareIssue.FailedComponentDescriptionKey.ToString(), GetIssueDescription());
                        var state = DataAccess.GetHardWareStatus(out isMore, out description);
                        responseModel.MessageHeader.Message.Add(EHardwareIssue.FailureState.ToString(), state.ToString());
                    }

                    if (entryObject.Category.Equals(UtilityFiles.ETakeOverNotification.SolutionUpdate))
                    {
                        // NoOfDays tells the UI how long ago the last full run took place, or how
                        // long ago the installation was if none is recorded.
                        responseModel.MessageHeader.Message.Add("NoOfDays", GetNoOfDaysLastRunAll());
                    }

                    if (entryObject.Category.Equals(UtilityFiles.ETakeOverNotification.WarrantyStatus) || entryObject.Category.Equals(UtilityFiles.ETakeOverNotification.WarrantyExpired))
                    {
                        // The five warranty keys are always present in the returned dictionary
                        // unless an exception occurred before they were added. In that case these
                        // lookups throw, and the outer catch drops the whole show message.
                        Dictionary<string, string> warrantyValidityFields = this.GetWarrantyValidityFields(entryObject);
                        responseModel.MessageHeader.Message.Add("NoOfDaysToBeExpire", warrantyValidityFields["NoOfDaysToBeExpire"]);
                        responseModel.MessageHeader.Message.Add("WarrantyValidityTitleKey", warrantyValidityFields["WarrantyValidityTitleKey"]);
                        responseModel.MessageHeader.Message.Add("WarrantyValidityDescKey", warrantyValidityFields["WarrantyValidityDescKey"]);
                        responseModel.MessageHeader.Message.Add("WarrantyValidityTakeOverReqdKey", warrantyValidityFields["WarrantyValidityTakeOverReqdKey"]);
                        responseModel.MessageHeader.Message.Add("WarrantyValidityExpiryDateKey", warrantyValidityFields["WarrantyValidityExpiryDateKey"]);
                    }

                    if (entryObject.Category.Equals(UtilityFiles.ETakeOverNotification.CaseCreated) ||
                        entryObject.Category.Equals(UtilityFiles.ETakeOverNotification.CaseUpdated) ||
                        entryObject.Category.Equals(UtilityFiles.ETakeOverNotification.CaseAssigned))
                    {
                        responseModel.MessageHeader.Message.Add("DssNotificationCategory", entryObject.Category.ToString());
                    }

                    // The whole response is serialized to JSON only so that it can be logged at
                    // debug level before sending.
                    string jsonString = new JavaScriptSerializer().Serialize(responseModel);
                    Logger.Debug(" TakeoverNotification: " + jsonString);

                    WorkflowEngineManager.SendResponse(responseModel);

                    if (entryObject.Category.Equals(UtilityFiles.ETakeOverNotification.CaseClosed))
                    {
                        // This is to masquerade closed case notification to show only once in takeover notification.
                        // As a closep case notification shouldn't appear anymore further we make action as Redirect
                        entryObject.ActionTaken = UtilityFiles.EActionTaken.Redirected;
                        // The update happens after the response is sent, so the closed-case notice
                        // still reaches the UI this time.
                        DataAccess.UpdateTakeOverNotification(entryObject);
                    }
                    // Remembered on the shared processor so that the next stop message can report
                    // whether the last notification shown was a Pcdr one.
                    SupportAssistProcessor.isLastNotificationPcdr = entryObject.Category == UtilityFiles.ETakeOverNotification.Pcdr ? true : false;
                    Logger.Info("isLastNotificationPcdr : " + SupportAssistProcessor.isLastNotificationPcdr.ToString());
                }
                else
                {
                    Logger.Info(string.Format("No takeover notification to be shown"));
                    // With nothing left to show, the UI is told to close the take-over view.
                    SendStopToUI();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while SendShowToUI : " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the processor's UI-launch, notification-present and UI-wait flags, then sends the
        /// stop command. Its Status carries isLastNotificationPcdr from the last show. The flags
        /// are reset before sending, so they are cleared even if SendResponse throws.
        /// </summary>
        private void SendStopToUI()
        {
            SupportAssistProcessor.isUILaunch = false;
            SupportAssistProcessor.isNotificationPresent = false;
            SupportAssistProcessor.isUIWait = false;
            BaseModel response = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    MessageType = UtilityFiles.MessageType.RESPONSE,
                    Source = UtilityFiles.ClientSource.TakeOverNotificationHandler,
                    Target = UtilityFiles.ClientSource.UI,
                    Version = "1.0.0.0",
                    AckRequired = true
                },
                MessageHeader = new MessageHeader()
                {
                    Command = SupportAssistUtilities.Utilities.CommandTable.TakeOverNotificationHandlerStop.Command,
                    MessageID = SupportAssistUtilities.Utilities.CommandTable.TakeOverNotificationHandlerStop.MessageID,
                    Status = SupportAssistProcessor.isLastNotificationPcdr
                }
            };

            WorkflowEngineManager.SendResponse(response);
        }

        /// <summary>
        /// Sends the run-all command to the UI without a message body and without requesting an
        /// acknowledgement, then closes the take-over view through SendStopToUI.
        /// </summary>
        private void ProceedForOptimization()
        {
            Logger.Info(string.Format("OptimizeSystem TakeOverNotification : Trigger RunAll"));

            BaseModel baseModel = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    MessageType = UtilityFiles.MessageType.RESPONSE,
                    Source = UtilityFiles.ClientSource.TakeOverNotificationHandler,
                    Target = UtilityFiles.ClientSource.UI,
                    Version = "1.0.0.0"
                },
                MessageHeader = new MessageHeader()
                {
                    Command = SupportAssistUtilities.Utilities.CommandTable.TakeOverNotificationHandlerRunAll.Command,
                    MessageID = SupportAssistUtilities.Utilities.CommandTable.TakeOverNotificationHandlerRunAll.MessageID
                }
            };

            WorkflowEngineManager.SendResponse(baseModel);
            SendStopToUI();
        }

        #endregion SendShowToUI

        #region  Registration

        /// <summary>
        /// Closes the take-over view first and then checks the preconditions in order. Upload
        /// privacy consent is checked before network availability, so a user with neither sees only
        /// the privacy error page.
        /// </summary>
        private void PerformRegistration()
        {
            Logger.Info(string.Format("Registration TakeOverNotification : Begin registration for  Action = CompleteProfile"));
            try
            {
                SendStopToUI();

                if (!PrivacySettingsCheck.GetUploadSettings())
                {
                    Logger.Warn("Privacy settings not checked");
                    SendErrorMessageToUI("PrivacyErrorPage");
                }
                else if (!Communication.IsNetworkConnectionAvailable())
                {
                    Logger.Warn("Internet not available");
                    SendErrorMessageToUI("InternetErrorPage");
                }
                else
                {
                    OpenMyAccountLogin();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while PerformRegistration : " + ex.Message);
            }
        }

        /// <summary>
        /// Send Error message response to UI
        /// </summary>
        /// <param name="pageName"></param>
        private void SendErrorMessageToUI(string pageName)
        {
            // Any exception while building or sending the redirect is logged, so
            // PerformRegistration continues without an error.
            try
            {
                var baseModel = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = UtilityFiles.ClientSource.TakeOverNotificationHandler,
                        Target = UtilityFiles.ClientSource.UI,
                        Version = "1.0.0",
                        MessageType = UtilityFiles.MessageType.RESPONSE,
                        AckRequired = true
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = SupportAssistUtilities.Utilities.CommandTable.InstanceRedirect.Command,
                        MessageID = SupportAssistUtilities.Utilities.CommandTable.InstanceRedirect.MessageID,                        
                        Message = new Dictionary<string, dynamic>()                        
                    }
                };

                // The page name is passed through unchanged under the Page key of the instance
                // redirect command.
                baseModel.MessageHeader.Message.Add(EUIInstance.Page.ToString(), pageName);
                WorkflowEngineManager.SendResponse(baseModel);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while SendErrorMessageToUI : " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the account login page in the UI through the MyAccount command. The message has no
        /// body and requests an acknowledgement.
        /// </summary>
        private void OpenMyAccountLogin()
        {
            Logger.Info(string.Format("Registration TakeOverNotification : Open my account login page"));
            BaseModel baseModel = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    MessageType = UtilityFiles.MessageType.RESPONSE,
                    Source = UtilityFiles.ClientSource.TakeOverNotificationHandler,
                    Target = UtilityFiles.ClientSource.UI,
                    Version = "1.0.0.0",
                    AckRequired = true
                },
                MessageHeader = new MessageHeader()
                {
                    Command = SupportAssistUtilities.Utilities.CommandTable.TakeOverNotificationHandlerMyAccount.Command,
                    MessageID = SupportAssistUtilities.Utilities.CommandTable.TakeOverNotificationHandlerMyAccount.MessageID
                }
            };

            WorkflowEngineManager.SendResponse(baseModel);
        }

        #endregion Registration

        #region Model framework

        /// <summary>
        /// Returns the case details for a notification id, or null when the lookup throws; an
        /// exception is logged rather than propagated.
        /// </summary>
        private List<DomainModel.CaseDetails> GetOpenCaseDetails(string caseId)
        {
            try
            {
                // Ids of warranty-expiring notifications carry a prefix joined by an underscore.
                // The part after the prefix and its underscore is used as the case id. An id with
                // no underscore after the prefix throws and yields null.
                if(caseId.Contains(UtilityFiles.ENotificationName.WARRANTYEXPIRING_EVENT.ToString()))
                {
                    caseId = caseId.Split(new[] { UtilityFiles.ENotificationName.WARRANTYEXPIRING_EVENT.ToString() + "_" }, StringSplitOptions.None)[1];
                }
                return DataAccess.GetCaseDetailsForCaseId(caseId);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while GetOpenCaseDetails : " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// True when any alert from GetAlertDetails has the given case id and a RequestTechnician
        /// value that converts to true; otherwise false.
        /// </summary>
        private bool GetCru(string caseID)
        {
            if (DataAccess.GetAlertDetails().Where(x => x.CaseId == caseID && Convert.ToBoolean(x.RequestTechnician)).FirstOrDefault() != null)
            {
                return true;
            }
            return false;
        }        

        /// <summary>
        /// Wraps one open case into a single-element list. The summary text and the FRU mail flag
        /// both come from HandlerUtility.GetSummaryDescription, which also receives the cru flag.
        /// </summary>
        private object GetCaseCreatedDetails(bool cruIsChecked, string caseID)
        {
            List<IssueCaseDetails> listOfCaseDetails = new List<IssueCaseDetails>();
            IssueCaseDetails objSRDetails = null;
            bool isFRUMail;
            objSRDetails = new IssueCaseDetails()
            {
                SRNumber = caseID,
                SummaryDescription = HandlerUtility.GetSummaryDescription(cruIsChecked, out isFRUMail, caseID, false),
                IsThisClosed = false,
                FRUMail = isFRUMail
            };
            listOfCaseDetails.Add(objSRDetails);
            return listOfCaseDetails;
        }        

        /// <summary>
        /// Returns whole days as a string; TimeSpan.Days truncates, so 2 days and 23 hours gives
        /// "2".
        /// </summary>
        private string GetNoOfDaysLastRunAll()
        {
            try
            {
                DateTime installationDate = DataAccess.GetInstallationDate();
                // LastRunAllTime is stored as a Unix timestamp string; when it is empty, the count
                // falls back to days since installation.
                string lastRunAllTime = DataAccess.GetAppSettingValue(EAppSetting.LastRunAllTime);
                if (!string.IsNullOrEmpty(lastRunAllTime))
                {
                    var days = DateTime.Now.Subtract(UtilityFiles.ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(lastRunAllTime))).Days;
                    return Convert.ToString(days);
                }
                var installationDays = DateTime.Now.Subtract(installationDate).Days;
                return Convert.ToString(installationDays);
            }
            catch(Exception ex)
            {
                Logger.Error("Exception occured while GetNoOfDaysLastRunAll : " + ex.Message);
                // Any failure, such as a non-numeric timestamp, yields "0".
                return "0";
            }
        }

        /// <summary>
        /// Works out the warranty countdown and picks the title and description keys by range. For
        /// example, 10 days left gives the all-days title, 3 days the five-days title, and -3 the
        /// expired title with the expired description. More than 45 days marks the stored entry
        /// Redirected and sets takeover-required to false. On an exception, a partly filled or
        /// empty dictionary is returned.
        /// </summary>
        private Dictionary<string, string> GetWarrantyValidityFields(TakeOverNotification takeOverNotificationEntry)
        {            
            Dictionary<string, string> warrantyNotificationFieldDictionary = new Dictionary<string, string>();
            try
            {
                string title = UtilityFiles.ENotificationWarrantyStatus.WARRANTY_STATUS_TITLE.ToString();
                string description = UtilityFiles.ENotificationWarrantyStatus.WARRANTYSTATUS_DESC.ToString();

                //wait for warranty check thread to complete
                SupportAssistProcessor.warrantyCheckEvent.WaitOne(30000);

                DomainModel.Warranty warrantyDetails = DataAccess.GetWarranty();
                // Both sides are reduced to their date parts, so the value counts calendar days.
                // An expiry date of today gives 0, and yesterday gives -1.
                int noOfDaysToBeExpire = Convert.ToInt32((warrantyDetails.ExpiryDate.Date - DateTime.Now.Date).TotalDays);
                // The date text uses the current culture's month name with the "MMMM dd, yyyy"
                // pattern.
                string warrantyExpiryDate = warrantyDetails.ExpiryDate.Date.ToString("MMMM dd, yyyy");
                Logger.Info(string.Format("No of Days Warranty to get Expire: {0}", noOfDaysToBeExpire));

                // Takeover stays required for every range except more than 45 days, the only
                // branch that sets it to false.
                bool takeOverRequired = true;

                if (noOfDaysToBeExpire <= 45 && noOfDaysToBeExpire > 5)
                {
                    title = UtilityFiles.ENotificationWarrantyStatus.WARRANTY_STATUSALLDAYS_TITLE.ToString();
                    description = UtilityFiles.ENotificationWarrantyStatus.WARRANTYSTATUS_DESC.ToString();
                }
                else if (noOfDaysToBeExpire <= 5 && noOfDaysToBeExpire > 1)
                {
                    title = UtilityFiles.ENotificationWarrantyStatus.WARRANTY_STATUS5DAYS_TITLE.ToString();
                    description = UtilityFiles.ENotificationWarrantyStatus.WARRANTYSTATUS_DESC.ToString();
                }
                else if (noOfDaysToBeExpire == 1)
                {
                    title = UtilityFiles.ENotificationWarrantyStatus.WARRANTY_STATUS1DAY_TITLE.ToString();
                    description = UtilityFiles.ENotificationWarrantyStatus.WARRANTYSTATUS1_DESC.ToString();
                }
                else if (noOfDaysToBeExpire == 0)
                {
                    title = UtilityFiles.ENotificationWarrantyStatus.WARRANTY_STATUS0DAY_TITLE.ToString();
                    description = UtilityFiles.ENotificationWarrantyStatus.WARRANTYSTATUS0_DESC.ToString();
                }
                else if (noOfDaysToBeExpire <= -1 && noOfDaysToBeExpire > -5)
                {
                    title = UtilityFiles.ENotificationWarrantyStatus.WARRANTY_EXPIRED_TITLE.ToString();
                    description = UtilityFiles.ENotificationWarrantyStatus.WARRANTYEXPIRED_DESC.ToString();
                }
                else if (noOfDaysToBeExpire <= -5)
                {
                    title = UtilityFiles.ENotificationWarrantyStatus.WARRANTY_EXPIRED_TITLE.ToString();
                    description = UtilityFiles.ENotificationWarrantyStatus.WARRANTYEXPIREDMINUSDAYS_DESC.ToString();
                }
                else if (noOfDaysToBeExpire > 45)
                {
                    takeOverRequired = false;
                    if (takeOverNotificationEntry != null)
                    {
                        Logger.Info(string.Format("Warranty Expiry Date is more than 45 days and notification is exist in DB, so we are making the Notification Action as {0}", UtilityFiles.EActionTaken.Redirected));
                        takeOverNotificationEntry.ActionTaken = UtilityFiles.EActionTaken.Redirected;
                        UtilityFiles.ExtensionUtility.ToUtcDateTimeString(takeOverNotificationEntry.ModifiedTime);
                        DataAccess.UpdateTakeOverNotification(takeOverNotificationEntry);
                    }
                    //default values
                    title = UtilityFiles.ENotificationWarrantyStatus.WARRANTY_STATUS_TITLE.ToString();
                    description = UtilityFiles.ENotificationWarrantyStatus.WARRANTYSUCCESS_DESC.ToString();
                }
                warrantyNotificationFieldDictionary.Add("NoOfDaysToBeExpire", Convert.ToString(noOfDaysToBeExpire));
                warrantyNotificationFieldDictionary.Add("WarrantyValidityTitleKey", title);
                warrantyNotificationFieldDictionary.Add("WarrantyValidityDescKey", description);
                warrantyNotificationFieldDictionary.Add("WarrantyValidityTakeOverReqdKey", takeOverRequired.ToString());
                warrantyNotificationFieldDictionary.Add("WarrantyValidityExpiryDateKey", warrantyExpiryDate);

                Logger.Info(string.Format("Warranty Fields Title Key: {0}  Value: {1}", "WarrantyValidityTitleKey", title));
                Logger.Info(string.Format("Warranty Fields Desc Key: {0}  Value: {1}", "WarrantyValidityDescKey", description));

                return warrantyNotificationFieldDictionary;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while Getting the No Of Days to be Expire in Warranty  : " + ex.Message);                
                return warrantyNotificationFieldDictionary;
            }
        }

        /// <summary>
        /// Make the action of the take over notification as redirected.
        /// This is applicable for warrany expiry/extended TOs
        /// </summary>
        private void PerformWarrantyTakeOverNotification(string notificationId)        {            
            // Looks up the stored entry for the given id and marks it Redirected, so that the
            // warranty notification is no longer offered. A missing entry is skipped, and
            // exceptions are logged.
            Logger.Info("Perform Warranty Take Over Notification: ");
            try
            {
                TakeOverNotification takeOverNotificationEntry = DataAccess.CheckTakeOverNotificationEntry(notificationId);
                if (takeOverNotificationEntry != null)
                {
                    Logger.Info(string.Format("Once Renew button is clicked, making Warranty TakeOver Notification as {0}", UtilityFiles.EActionTaken.Redirected));
                    takeOverNotificationEntry.ActionTaken = UtilityFiles.EActionTaken.Redirected;
                    UtilityFiles.ExtensionUtility.ToUtcDateTimeString(takeOverNotificationEntry.ModifiedTime);
                    DataAccess.UpdateTakeOverNotification(takeOverNotificationEntry);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while Performing warranty status/expired takeover notification : " + ex.Message);
            }
        }

       
        /// <summary>
        /// Maps a case status text to a notification status key. Spaces are removed first, so
        /// "Awaiting Dispatch Pending" matches AwaitingDispatchPending. Statuses without a listed
        /// case, and any parse exception, map to STATUS7.
        /// </summary>
        private string GetCaseStatus(string caseStatusInput)
        {
            try
            {
                caseStatusInput = caseStatusInput.Replace(" ", "");
                switch (DomainModel.EnumUtility<UtilityFiles.ECaseStatus>.Parse(caseStatusInput))
                {
                    case UtilityFiles.ECaseStatus.Created:
                        return UtilityFiles.ENotificationSRStatus.STATUS1.ToString();
                    case UtilityFiles.ECaseStatus.Closed:
                        return UtilityFiles.ENotificationSRStatus.STATUS2.ToString();
                    case UtilityFiles.ECaseStatus.AwaitingDispatchPending:
                        return UtilityFiles.ENotificationSRStatus.STATUS3.ToString();
                    case UtilityFiles.ECaseStatus.Started:
                        return UtilityFiles.ENotificationSRStatus.STATUS4.ToString();
                    case UtilityFiles.ECaseStatus.Monitoring:
                        return UtilityFiles.ENotificationSRStatus.STATUS5.ToString();
                    case UtilityFiles.ECaseStatus.Unknown:
                        return UtilityFiles.ENotificationSRStatus.STATUS6.ToString();
                    default:
                        return UtilityFiles.ENotificationSRStatus.STATUS7.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while fetching Case status for takeover notification : " + ex.Message);
                return UtilityFiles.ENotificationSRStatus.STATUS7.ToString();
            }
        }
        #endregion Model type framework

        #endregion PrivateMethods


    }
}
