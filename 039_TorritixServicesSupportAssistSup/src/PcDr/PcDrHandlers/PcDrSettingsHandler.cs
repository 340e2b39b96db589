/*
 * Moves settings between SupportAssist and PcDr in both directions. Get starts the PcDr connection
 * and enumeration at service start and hands over a "PcDrSettings"/"Get" request. PcDr's
 * acknowledgement reaches Ack, which stores each recognised setting through SavePcDrSettings and
 * then executes a Session/Terminate message. Set goes the other way. UpdateSettings maps a
 * SupportAssist settings request onto PcDr's field names (locale, proxy, privacy, notifications,
 * schedule), and the result is sent to PcDr. Ack and Set catch and log their exceptions.
 * SavePcDrSettings and UpdateSettings also keep whatever they completed before a failure.
 */
using System;
using System.Collections.Generic;
using Unity;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistUtilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers
{
    /// <summary>
    /// Request and acknowledgement handler for the PcDr settings exchange. It depends on injected
    /// data access, processor, scan manager and schedule handler properties.
    /// </summary>
    public class PcDrSettingsHandler : IRequestHandler, IAckHandler
    {
        /// <summary>
        /// Represents Logger 
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PcDrSettingsHandler));

        /// <summary>
        /// Represents Workflow
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Used only for its PcDr connection manager, which Get calls to start the connection and
        /// enumeration.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager PcDrScanManager { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        /// <summary>
        /// Used both to store a schedule received from PcDr and to build the schedule section sent
        /// to PcDr.
        /// </summary>
        [Dependency]
        public IScheduleScanHandler ScheduleScanHandler { get; set; }

        /// <summary>
        /// Handles Ack requesy form PCDr Settings
        /// </summary>
        /// <param name="data">Represtens Message Model</param>
        public void Ack(BaseModel data)
        {
            try
            {
                // A null MetaData or MessageHeader throws here. The catch below logs it and
                // nothing is saved.
                Logger.Info(string.Format("Ack message receive from clinet:{0}, MessageID: {1} and Command: {2}", data.MetaData.Source, data.MessageHeader.MessageID, data.MessageHeader.Command));
                // Without a payload, nothing is stored and no terminate message is executed, so
                // the session is not closed from here.
                if (data.MessageHeader.Message == null)
                {
                    return;
                }

                // SavePcDrSettings handles its own exceptions, so the terminate step runs even
                // when saving stopped part-way.
                SavePcDrSettings(data);
                // Closing the session follows the save, because the settings reply is all this
                // exchange needs from PcDr.
                WorkflowEngineManager.Execute(GetTerminateMessage());
            }
            catch (Exception ex)
            {
                Logger.Info("Exception occured in ACK message" + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Handles get request form PCDr Settings
        /// </summary>
        /// <param name="request">represents request message</param>
        public void Get(BaseModel request)
        {
            Logger.Info("Handshaking message send to PcDr.");
            // The settings request is not sent directly. It is handed to the connection and
            // enumeration setup, with the service-start requesting point and a default enumeration
            // type.
            PcDrScanManager.PcDrConnManager.InitializePcDrConnectionAndEnumeration(EnumerationRequestingPoint.OnServiceStart, GetSettingMessageToPcDr(), true, default(EnumerationType));
        }

        /// <summary>
        /// Handles Set request form PCDr Settings
        /// </summary>
        /// <param name="request">Represetns Message Model</param>
        public void Set(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Updating PcDr Settings for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                var response = UpdateSettings(request);
                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing UpdatePcDrSettings request", ex);
            }
        }

        /// <summary>
        /// To Construct PCDr Settings Message
        /// </summary>
        /// <returns></returns>
        private BaseModel GetSettingMessageToPcDr()
        {
            // No Message dictionary is attached, since the request asks for values. AckRequired
            // makes PcDr answer, and that answer is what Ack stores.
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.SupportAssist,
                    Target = ClientSource.PcDr,
                    MessageType = MessageType.Request,
                    Version = "1.0.0.0",
                    AckRequired = true,
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = "PcDrSettings",
                    Command = "Get"
                }

            };
        }

        /// <summary>
        /// To Construct to save PCDr Settings
        /// </summary>
        /// <returns></returns>
        private void SavePcDrSettings(BaseModel request)
        {
            try
            {
                Logger.Info("Saving PCDr settings information");

                // Each setting is written only when its key is present, so a key PcDr omits leaves
                // the stored value unchanged.
                if (request.MessageHeader.Message.ContainsKey(EInitMessage.Locale.ToString()))
                {
                    // Convert.ToString returns an empty string for a null value, so a null locale
                    // is saved as empty text.
                    SupportAssistProcessor.SaveLanguage(Convert.ToString(request.MessageHeader.Message[EInitMessage.Locale.ToString()]).ToString());
                }
                if (request.MessageHeader.Message.ContainsKey(EInitMessage.ProxyType.ToString()))
                {
                    // The proxy record is written only when ProxyType is present. Absent address,
                    // user and password fields become empty strings and an absent port becomes 0.
                    // The domain is always empty and the time is local.
                    Proxy proxy = new Proxy()
                    {
                        ProxyType = request.MessageHeader.Message.ContainsKey(EInitMessage.ProxyType.ToString()) ? Convert.ToString(request.MessageHeader.Message[EInitMessage.ProxyType.ToString()]) : EProxyOption.SystemDefault.ToString(),
                        ProxyAddress = request.MessageHeader.Message.ContainsKey(EInitMessage.ProxyURL.ToString()) ? Convert.ToString(request.MessageHeader.Message[EInitMessage.ProxyURL.ToString()]) : String.Empty,
                        ProxyPort = request.MessageHeader.Message.ContainsKey(EInitMessage.ProxyPort.ToString()) ? Convert.ToInt32(request.MessageHeader.Message[EInitMessage.ProxyPort.ToString()]) : 0,
                        ProxyUserName = request.MessageHeader.Message.ContainsKey(EInitMessage.ProxyUser.ToString()) ? Convert.ToString(request.MessageHeader.Message[EInitMessage.ProxyUser.ToString()]) : String.Empty,
                        ProxySecretCode = request.MessageHeader.Message.ContainsKey(EInitMessage.ProxyPassword.ToString()) ? Convert.ToString(request.MessageHeader.Message[EInitMessage.ProxyPassword.ToString()]) : String.Empty,
                        ProxyDomain = String.Empty,
                        ModifiedTime = DateTime.Now
                    };
                    DataAccess.SaveProxyDetails(proxy, false);
                }
                if (request.MessageHeader.Message.ContainsKey(EInitMessage.NotificationHigh.ToString()))
                {
                    // The value is normalised through a boolean, so "true" and true are both
                    // stored as "True". Text that is not a boolean throws and stops the later
                    // saves.
                    DataAccess.SaveAppSettingValue(EAppSetting.IsHighPriorityNotificationsUponHardwareEventsEnabled, Convert.ToBoolean(request.MessageHeader.Message[EInitMessage.NotificationHigh.ToString()]).ToString());
                }
                if (request.MessageHeader.Message.ContainsKey(EInitMessage.Upload.ToString()))
                {
                    DataAccess.SaveAppSettingValue(EAppSetting.IsUploadAuthorized, Convert.ToBoolean(request.MessageHeader.Message[EInitMessage.Upload.ToString()]).ToString());
                }
                if (request.MessageHeader.Message.ContainsKey(EInitMessage.Download.ToString()))
                {
                    DataAccess.SaveAppSettingValue(EAppSetting.IsDownloadAuthorized, Convert.ToBoolean(request.MessageHeader.Message[EInitMessage.Download.ToString()]).ToString());
                }

                // The presence of ScheduleEnabled signals schedule data. The whole request is
                // passed on so the schedule handler can read its own keys.
                if (request.MessageHeader.Message.ContainsKey(EInitMessage.ScheduleEnabled.ToString()))
                {
                    ScheduleScanHandler.SavePcDrSettingScheduleScan(request);
                }

                Logger.Info("Settings information saved sucessfully.");
            }
            catch (Exception ex)
            {
                // Settings saved before the failing one stay stored; the rest are skipped.
                Logger.Error("Exception occurred in while processing SavePcDrSettings request", ex);
                Logger.Error("StackTrace" + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// The message is created before the try block. On any exception, the caller still gets the
        /// message as built up to the failing step and sends it.
        /// </summary>
        private BaseModel UpdateSettings(BaseModel request)
        {
            BaseModel message = new BaseModel();
            try
            {
                Proxy proxy = new Proxy();
                // The locale comes from the stored app setting rather than from the request; an
                // empty or missing value is sent as "en".
                var locale = DataAccess.GetAppSettingValue(EAppSetting.Locale);
                message.MetaData = new MetaData();
                message.MessageHeader = new MessageHeader();
                message.MessageHeader.Message = new Dictionary<string, object>();
                message.MetaData.Source = ClientSource.SupportAssist;
                message.MetaData.Target = ClientSource.PcDr;
                message.MetaData.MessageType = MessageType.Request;
                // Version, session signature, message ID and command are copied from the incoming
                // request rather than fixed values.
                message.MetaData.Version = request.MetaData.Version;
                message.MetaData.AckRequired = true;
                message.MetaData.SessionSignature = request.MetaData.SessionSignature;
                message.MessageHeader.MessageID = request.MessageHeader.MessageID;
                message.MessageHeader.Command = request.MessageHeader.Command;

                message.MessageHeader.Message.Add(EInitMessage.Locale.ToString(), !string.IsNullOrEmpty(locale) ? locale : "en");

                if (request.MessageHeader.Message.ContainsKey(ESASettings.ProxyConnectionSettings.ToString()))
                {
                    // The untyped dictionary value is round-tripped through JSON to get a typed
                    // Proxy object. Empty text fields are then sent as empty strings.
                    proxy = JsonConvert.DeserializeObject<Proxy>(JsonConvert.SerializeObject(request.MessageHeader.Message[ESASettings.ProxyConnectionSettings.ToString()]));
                    message.MessageHeader.Message.Add(EInitMessage.ProxyType.ToString(), !string.IsNullOrEmpty(proxy.ProxyType) ? Convert.ToString(proxy.ProxyType) : string.Empty);
                    message.MessageHeader.Message.Add(EInitMessage.ProxyURL.ToString(), !string.IsNullOrEmpty(proxy.ProxyAddress) ? Convert.ToString(proxy.ProxyAddress) : string.Empty);
                    message.MessageHeader.Message.Add(EInitMessage.ProxyPort.ToString(), proxy.ProxyPort != 0 ? Convert.ToInt32(proxy.ProxyPort) : 0);
                    message.MessageHeader.Message.Add(EInitMessage.ProxyUser.ToString(), !string.IsNullOrEmpty(proxy.ProxyUserName) ? Convert.ToString(proxy.ProxyUserName) : string.Empty);
                    message.MessageHeader.Message.Add(EInitMessage.ProxyPassword.ToString(), !string.IsNullOrEmpty(proxy.ProxySecretCode) ? Convert.ToString(proxy.ProxySecretCode) : string.Empty);
                }

                Dictionary<string, string> notification, privacy;
                // Both keys are read without a presence check. If either is missing, the indexer
                // throws and the catch returns the message without privacy, notification or
                // schedule entries.
                notification = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(request.MessageHeader.Message[ESASettings.NotificationSettings.ToString()]));
                privacy = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(request.MessageHeader.Message[ESASettings.PrivacySettings.ToString()]));

                if (privacy.Count > 0)
                {
                    // Only the upload and download keys are mapped, and other privacy keys are
                    // ignored. An empty value is sent as false; other text goes through
                    // Convert.ToBoolean.
                    foreach (KeyValuePair<string, string> keyValue in privacy)
                    {
                        if (keyValue.Key == EAppSetting.IsUploadAuthorized.ToString())
                        {
                            message.MessageHeader.Message.Add(EInitMessage.Upload.ToString(), !string.IsNullOrEmpty(keyValue.Value) ? Convert.ToBoolean(keyValue.Value) : false);
                        }
                        else if (keyValue.Key == EAppSetting.IsDownloadAuthorized.ToString())
                        {
                            message.MessageHeader.Message.Add(EInitMessage.Download.ToString(), !string.IsNullOrEmpty(keyValue.Value) ? Convert.ToBoolean(keyValue.Value) : false);
                        }
                    }
                }

                if (notification.Count > 0)
                {
                    foreach (KeyValuePair<string, string> keyValue in notification)
                    {
                        // only High priority is set, medium and low are dependent
                        if (keyValue.Key == EAppSetting.IsHighPriorityNotificationsUponHardwareEventsEnabled.ToString())
                        {
                            // A value of "true" sets NotificationHigh, NotificationMedium and
                            // NotificationLow all to true. An empty value sets all three to false.
                            message.MessageHeader.Message.Add(EInitMessage.NotificationHigh.ToString(), !string.IsNullOrEmpty(keyValue.Value) ? Convert.ToBoolean(keyValue.Value) : false);
                            message.MessageHeader.Message.Add(EInitMessage.NotificationMedium.ToString(), !string.IsNullOrEmpty(keyValue.Value) ? Convert.ToBoolean(keyValue.Value) : false);
                            message.MessageHeader.Message.Add(EInitMessage.NotificationLow.ToString(), !string.IsNullOrEmpty(keyValue.Value) ? Convert.ToBoolean(keyValue.Value) : false);
                        }
                    }
                }

                if (request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()))
                {
                    // The schedule section is produced by the schedule handler from the whole
                    // request, not from the ScheduledScanSettings value alone.
                    message.MessageHeader.Message.Add(EInitMessage.Schedule.ToString(), ScheduleScanHandler.GetScheduleScanDetails(request));
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Info level, and the partly built message is still
                // returned below.
                Logger.Info("Error occured in ConstructPcDrSettingsMessage : " + ex.Message);
            }
            return message;
        }

        /// <summary>
        /// To Terminate request to PCDr.
        /// </summary>
        /// <returns></returns>
        private BaseModel GetTerminateMessage()
        {
            // AckRequired is false, so PcDr is not expected to reply. The reason text is fixed and
            // is sent even though saving may have stopped early.
            var baseModel = new BaseModel();
            baseModel.MetaData = new MetaData()
            {
                Source = ClientSource.SupportAssist,
                Target = ClientSource.PcDr,
                MessageType = MessageType.Request,
                Version = "1.0.0.0",
                AckRequired = false
            };
            baseModel.MessageHeader = new MessageHeader()
            {
                MessageID = "Terminate",
                Command = "Session",
                Message = new Dictionary<string, object>()
            };
            baseModel.MessageHeader.Message.Add("Reason", "Setting information fetched from PcDr Sucessfully");
            return baseModel;
        }
    }
}
