/*
 * Handles a click on a queued notification. It validates the queue id, loads the queued
 * notification, marks it Displayed and maps its name to a page name and a silent launch action. It
 * then passes these to ProcessNotification. That step may first send a stop command for the
 * take-over notification handler through the workflow engine. It then either pushes a take-over
 * notification or asks the support-assist processor to open a UI instance, depending on the stored
 * UI-busy setting and the caller's flags. A click-feed record is written on a background task, and
 * the page name is returned; it is null for early exits and for cases that set no page.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DriverManager;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Class for Processing the Notifications when Toaseter Pops up
    /// </summary>
    public class NotificationProcessor : INotificationProcessor
    {
        /// <summary>
        /// Gets or sets IDataAccess
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }
        /// <summary>
        /// Gets or sets IWorkflowEngineManager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }
        /// <summary>
        /// Gets or sets ISupportAssistProcessor
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }
        /// <summary>
        /// Gets or sets IDriverManager
        /// </summary>
        [Dependency]
        public IDriverManager DriverManager { get; set; }

        /// <summary>
        /// Logger Object
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(NotificationProcessor));
        /// <summary>
        /// Process Notification And Get PageName of the specifice Notification
        /// </summary>
        /// <param name="queueID">Queue Id</param>
        /// <param name="isPupFixValid">Represent valid BiOS update avaible or not</param>
        /// <param name="isHandleUI">Check Component is waiting for Ui Action or not</param>
        /// <returns>PageName</returns>
        public string ProcessNotificationAndGetPageName(string queueID, bool isPupFixValid, bool isHandleUI)
        {
            // Stays null for every early exit and for notification names whose case sets no page.
            string pageName = null;
            if(string.IsNullOrWhiteSpace(queueID))
            {
                return pageName;
            }
            Logger.Info("QueueID Value: " + queueID);
            long queueId;
            // TryParse leaves queueId at 0 when the text is not a number, so the check below
            // rejects non-numeric text as well as zero and negative ids; "abc" gives 0 and returns
            // null.
            long.TryParse(queueID, out queueId);
            if(queueId <= 0)
            {
                return pageName;
            }
            // The promo received counter is reset before the lookup, so it is reset even when no
            // notification exists for this id.
            DataAccess.SaveAppSettingValue(EAppSetting.TorritixPromoReceivedCount, "0");
            NotificationModel notificationModel = DataAccess.GetNotificationQueueById(queueId);
            if(notificationModel == null)
            {
                return pageName;
            }
            // Every found notification is marked Displayed here, including ones whose name fails
            // to parse below and returns early.
            DataAccess.UpdateNotificatinQueueStatus(notificationModel.QueueId, ENotificationStatus.Displayed, true);
            bool isFromPcDr = notificationModel.IsFromPcDr;
            // Defaults are silent mode and the TakeOverNotification action; only the cases that
            // assign Action change it, so CriticalHardware, CriticalDisk, CriticalBattery and
            // ConnectionError keep TakeOverNotification.
            CommandLineArgs cmdLineArgs = new CommandLineArgs();
            cmdLineArgs.Mode = ApplicationConstant.LaunchMode.silent.ToString();
            cmdLineArgs.Action = ApplicationConstant.LaunchAction.TakeOverNotification.ToString();
            cmdLineArgs.SessionId = notificationModel.SessionId;
            bool isStopTakeOverNotificationResponseRequired = false;
            if(!isFromPcDr)
            {
                // Any name that contains the Toast name is collapsed to exactly Toast so the enum
                // parse matches; this rewrites the model's Name, which the click-feed record later
                // uses.
                notificationModel.Name = notificationModel.Name.Contains(ENotificationName.Toast.ToString()) ? ENotificationName.Toast.ToString() : notificationModel.Name;
                ENotificationName notificationName;
                // Case-insensitive parse; an unknown name returns null without running
                // ProcessNotification or writing click feed, although the status is already
                // Displayed.
                if(!ENotificationName.TryParse(notificationModel.Name, true, out notificationName))
                {
                    return pageName;
                }
                switch(notificationName)
                {
                    case ENotificationName.Drivers:
                        pageName = ApplicationConstant.LaunchAction.Drivers.ToString();
                        isStopTakeOverNotificationResponseRequired = true;
                        cmdLineArgs.Action = ApplicationConstant.LaunchAction.Drivers.ToString();
                        break;
                    case ENotificationName.Warranty:
                        pageName = ApplicationConstant.LaunchAction.Warranty.ToString();
                        isStopTakeOverNotificationResponseRequired = true;
                        cmdLineArgs.Action = ApplicationConstant.LaunchAction.Warranty.ToString();
                        break;
                    case ENotificationName.BIOSUpdate:
                        pageName = ApplicationConstant.LaunchAction.BIOSUpdateAgent.ToString();
                        isStopTakeOverNotificationResponseRequired = true;
                        // With a valid fix the action stays TakeOverNotification while the page is
                        // still BIOSUpdateAgent.
                        if(!isPupFixValid)
                        {
                            cmdLineArgs.Action = ApplicationConstant.LaunchAction.BIOSUpdateAgent.ToString();
                        }
                        break;
                    case ENotificationName.Hardware:
                        pageName = ApplicationConstant.LaunchAction.Hardware.ToString();
                        isStopTakeOverNotificationResponseRequired = true;
                        cmdLineArgs.Action = ApplicationConstant.LaunchAction.Hardware.ToString();
                        break;
                    case ENotificationName.Security:
                        // Security shares the BIOSUpdateAgent page and action with BIOSUpdate but
                        // does not consult isPupFixValid.
                        pageName = ApplicationConstant.LaunchAction.BIOSUpdateAgent.ToString();
                        isStopTakeOverNotificationResponseRequired = true;
                        cmdLineArgs.Action = ApplicationConstant.LaunchAction.BIOSUpdateAgent.ToString();
                        break;
                    case ENotificationName.CriticalHardware:
                        isStopTakeOverNotificationResponseRequired = true;
                        break;
                    case ENotificationName.CriticalBattery:
                        isStopTakeOverNotificationResponseRequired = true;
                        // The restart is requested here, before the stop response and UI handling
                        // in ProcessNotification run; no page name is set.
                        DriverManager.RestartSystem(true);
                        break;
                    case ENotificationName.CriticalDisk:
                        isStopTakeOverNotificationResponseRequired = true;
                        break;
                    case ENotificationName.ConnectionError:
                        // Only the queue id is stored on the shared processor; no page is set and
                        // no stop response is sent.
                        SupportAssistProcessor.ToasterQueueId = queueId;
                        break;
                    case ENotificationName.NoConnectionReminder:
                        SupportAssistProcessor.ToasterQueueId = queueId;
                        break;
                    case ENotificationName.PromoNotification:
                        pageName = ApplicationConstant.LaunchAction.promo.ToString();
                        isStopTakeOverNotificationResponseRequired = true;
                        SupportAssistProcessor.ToasterQueueId = queueId;
                        cmdLineArgs.Action = ApplicationConstant.LaunchAction.promo.ToString();
                        break;
                    case ENotificationName.DeviceInfoUpload:
                    // Both names fall through to the same about/privacy page and action.
                    case ENotificationName.AutoTorritixPromo:
                        pageName = ApplicationConstant.LaunchAction.AboutOrPrivacyStatement.ToString();
                        cmdLineArgs.Action = ApplicationConstant.LaunchAction.AboutOrPrivacyStatement.ToString();
                        break;
                    case ENotificationName.Toast:
                        // The queue id is stored and the action becomes TorritixPromo, but
                        // pageName stays null.
                        SupportAssistProcessor.ToasterQueueId = queueId;
                        cmdLineArgs.Action = ApplicationConstant.LaunchAction.TorritixPromo.ToString();
                        break;
                    case ENotificationName.UIActionPending:
                        pageName = ApplicationConstant.LaunchAction.MySettings.ToString();
                        cmdLineArgs.Action = ApplicationConstant.LaunchAction.MySettings.ToString();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // PC-DR notifications skip the name switch entirely: the processor flag and queue
                // id are set, the action is TorritixPromo, no page is returned and no stop
                // response is sent.
                SupportAssistProcessor.isToasterClickForPcDr = true;
                SupportAssistProcessor.ToasterQueueId = queueId;
                cmdLineArgs.Action = ApplicationConstant.LaunchAction.TorritixPromo.ToString();
            }
            // Called after the switch so cmdLineArgs.Action carries the chosen case's action.
            ProcessNotification(isStopTakeOverNotificationResponseRequired,cmdLineArgs, isHandleUI, notificationModel.IsShowTakeOverNotification);
            // Fire-and-forget: an exception in the click-feed write is not observed here, and the
            // name passed may already be rewritten to Toast.
            Task.Run(() => { WriteClickfeedData(notificationModel.Name, notificationModel.SessionId); });
            Logger.Info("pageName from ProcessNotificationAndGetPageName method: " + pageName);
            return pageName;
        }

        /// <summary>
        /// process Notification method
        /// </summary>
        /// <param name="isStopTakeOverNotificationResponseRequired">Represent is TakeOverNotification Response required or not</param>
        /// <param name="cmdLineArgs">CommandLineArgs</param>
        /// <param name="isHandleUI">Check Component is waiting for Ui Action or not</param>
        /// <param name="isShowTakeOverNotification">Check TakeOver Notification should be shown or not</param>
        private void ProcessNotification(bool isStopTakeOverNotificationResponseRequired, CommandLineArgs cmdLineArgs, bool isHandleUI, bool isShowTakeOverNotification)
        {
            try
            {
                // This runs inside the try, so a failure sending the stop command is logged and
                // the UI steps below are skipped.
                if(isStopTakeOverNotificationResponseRequired)
                {
                    StopTakeOverNotificationResponse();
                }
                Logger.Info("Checking UI is busy or not");
                string uIBusyStatus = DataAccess.GetAppSettingValue(EAppSetting.IsUIBusy);
                // A missing or empty setting counts as not busy; Convert.ToBoolean accepts
                // "true"/"false" in any case, and any other text throws FormatException, which the
                // catch logs, so no UI action happens.
                if(!(string.IsNullOrEmpty(uIBusyStatus)? false :Convert.ToBoolean(uIBusyStatus)))
                {
                    // When the UI is not busy and isHandleUI is false, nothing further is done.
                    if (isHandleUI)
                    {
                        if(isShowTakeOverNotification)
                        {
                            // The take-over flag takes precedence, so the computed
                            // cmdLineArgs.Action is not used on this path.
                            SupportAssistProcessor.PushTakeOverNotification(true);
                        }
                        else
                        {
                            SupportAssistProcessor.HandleUIInstance(cmdLineArgs.Action);
                        }
                    }
                }
                else
                {
                    // While the UI is busy, the scheduled-job show-toast action is sent regardless
                    // of isHandleUI and of the computed action.
                    SupportAssistProcessor.HandleUIInstance(ScheduledScanEnum.ScheduledJobShowToast.ToString());
                }
            }
            catch(Exception ex)
            {
                // Only the message is logged and nothing is rethrown, so the caller still writes
                // click feed and returns its page name.
                Logger.Error("Error : Failed to redirect UI, " + ex.Message);
            }
        }

        /// <summary>
        /// Write Click feed Data
        /// </summary>
        /// <param name="pageName">PageName to write in Feed file</param>
        /// <param name="sessionID">session Id</param>
        private void WriteClickfeedData(string pageName, string sessionID)
        {
            // Holds a single entry whose page section receives the notification name, not the page
            // name computed by the caller.
            List<ClickFeedLogs> clickfeed = new List<ClickFeedLogs>
                                        {
                                          new ClickFeedLogs{ page = "ToastNotification", pageSection = pageName, details1 = "CLICKED", details2 = "NOTIFICATION",sessionid= sessionID }
                                        };
            // Device details and warranty are read at write time, on the background task that
            // calls this method.
            NotificationUtility.GenerateClickFeedFileFromCore(clickfeed,DataAccess.GetDeviceDetails(), DataAccess.GetWarranty());
        }
        /// <summary>
        /// stop TakeOverNotification and send Response
        /// </summary>
        private void StopTakeOverNotificationResponse()
        {
            // Built as a command from the UI to the native workflow provider with acknowledgment
            // required; the command and message id come from the TakeOverNotificationHandlerStop
            // table entry.
            BaseModel stopTakeOverModel = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    MessageType = MessageType.Command,
                    Source = ClientSource.UI,
                    Target = ClientSource.NativeWorkflowProvider,
                    AckRequired = true,
                },
                MessageHeader = new MessageHeader()
                {
                    Command = CommandTable.TakeOverNotificationHandlerStop.Command,
                    MessageID = CommandTable.TakeOverNotificationHandlerStop.MessageID,
                    Status = true
                }
            };
            // The send result is not checked, and any exception propagates to
            // ProcessNotification's catch.
            WorkflowEngineManager.SendResponse(stopTakeOverModel);
        }
    }
}
