/*
 * Builds the BaseModel envelopes that diagnostic handlers exchange with the UI, the main service,
 * other handlers and the backup-and-recovery service. Each envelope has fixed MetaData (source,
 * target, version, type, ack flag) and a MessageHeader carrying a command, a message ID and a
 * key/value Message dictionary. The static constructor resolves the shared services from the Unity
 * container once, and the builders read them afterwards, most often DiagnosticsScanManager for the
 * current request, scan job IDs and launch context. Several builders append user lists gathered
 * through WMI. The security-scan builders first check hash database freshness through DataAccess
 * and may trigger a download before filling in scan parameters, and DIY troubleshooting replies
 * map an Info code to a UI command and an analysis status.
 */
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This class will enable all the SRE components with their initial data file or message filed to invoke the SRE
    /// </summary>
    public class SREMessageProducer
    {

        #region Variable Declaration

        /// <summary>
        /// Represent the SRE manager
        /// </summary>
        public static IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Holds the registered data access layer instance
        /// </summary>
        public static IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Holds the registered communication instance
        /// </summary>
        public static ICommunication Communication { get; set; }

        /// <summary>
        /// Holds the registered support assist processor instance
        /// </summary>
        public static ISupportAssistProcessor SupportAssistProcessor { get; set; }

        /// <summary>
        /// Holds the registered handler helper instance
        /// </summary>
        public static IHandlerHelper HandlerHelper { get; set; }

        /// <summary>
        /// Method to get the current scan factory type
        /// </summary>
        public static ScanFactoryType GetCurrentFactoryType()
        {
            // Reads straight through to the static manager, so the result reflects whatever
            // factory type the manager holds at call time; touching this member runs the static
            // constructor first if it has not run yet.
            return DiagnosticsScanManager.CurrentFactoryType;
        }
        /// <summary>
        /// Shared by every builder; as a static field initializer it runs before the static
        /// constructor body.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SREMessageProducer));

        /// <summary>
        /// Constant for complete
        /// </summary>
        private const string FailureComplete = "CompleteWithFailure";

        /// <summary>
        /// Constant for complete
        /// </summary>
        private const string SuccessComplete = "CompleteWithSuccess";

        /// <summary>
        /// Constant for InComplete
        /// </summary>
        private const string InComplete = "NotComplete";

        /// <summary>
        /// Resolves the registered instances
        /// </summary>
        static SREMessageProducer()
        {
            // Resolution happens once, on first use of the type. If an interface is not
            // registered, the container throws, the type initializer fails, and every later use of
            // this class throws TypeInitializationException. The public setters let callers swap
            // these instances after this point.
            DiagnosticsScanManager = UnityResolver.Container.Resolve<IDiagnosticsManager>();
            DataAccess = UnityResolver.Container.Resolve<IDataAccess>();
            Communication = UnityResolver.Container.Resolve<ICommunication>();
            SupportAssistProcessor = UnityResolver.Container.Resolve<ISupportAssistProcessor>();
            HandlerHelper = UnityResolver.Container.Resolve<IHandlerHelper>();
        }

        #endregion

        #region Model Creation

        /// <summary>
        /// Method to get  the cancel scan acknowledgement message.
        /// </summary>
        /// <param name="messageID">messageID for the handler</param>
        /// <param name="command">command for the handler</param>
        /// <returns>returns the constructed acknowledgement model for cancel scan</returns>
        public static BaseModel GetCancelScanAckMessage(String messageID, String command)
        {
            // Acknowledgement-type reply to the UI that asks for no ack back and carries an empty
            // Message; Status is not set here, so it keeps MessageHeader's default.
            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.SUPPORTASSISTUI,
                    Version = "1.0.0",
                    MessageType = MessageType.Acknowledgement,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageID,
                    Message = new Dictionary<String, Object>()
                }
            };
            return _messageModel;

        }

        /// <summary>
        /// Method to get the error acknowledgement message.
        /// </summary>
        /// <param name="messageID">messageID for the handler</param>
        /// <param name="command">command for the handler</param>
        /// <returns>returns the constructed acknowledgement model with status = false</returns>
        public static BaseModel GetSRECancelScanOnErrorMessage(String messageID, String command)
        {
            // Produces the same handler-to-handler session shape as GetDefaultModel, with Status
            // true and an empty Message, so the receiving handler gets a normal session message
            // carrying the given command.
            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.HANDLERS,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageID,               
                    Status = true,
                    Message = new Dictionary<String, Object>()

                }
            };
            return _messageModel;

        }

        /// <summary>
        /// Method to get the default model for handler.
        /// </summary>
        /// <param name="messageID">messageID to the handler</param>
        /// <param name="command">command to the handler</param>
        /// <returns>returns the default model</returns>
        public static BaseModel GetDefaultModel(String messageID, String command)
        {
            // Handler-to-handler session model with Status true; callers add their own keys to the
            // empty Message dictionary.
            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.HANDLERS,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageID,
                    Status = true,
                    Message = new Dictionary<String, Object>()

                }
            };
            return _messageModel;

        }

        /// <summary>
        /// Method to get the prep step message based on code compiled against.
        /// </summary>
        /// <returns>returns the prep step message</returns>
        public static BaseModel GetPrepStepMessage()
        {
            // The prep step request goes to the main service with an acknowledgement required; its
            // command and ID come from the PrepStepHandler entry rather than from parameters.
            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.SUPPORTASSIST,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.PrepStepHandler.Command,
                    MessageID = CommandTable.PrepStepHandler.MessageID,                    
                    Status = true,
                    Message = new Dictionary<String, Object>()

                }
            };

            // Adds the user list under the ETerminate.Users key plus an IsUserAdmin entry, so
            // neither key may already be in Message or Dictionary.Add throws.
            AddAppropriateUsersToMessageBasedOnUserRights(_messageModel, ETerminate.Users.ToString());
            // CurrentUser is the Domain/user form from GetCurrentUser, or an empty string when the
            // WMI lookup failed.
            _messageModel.MessageHeader.Message.Add("CurrentUser", GetCurrentUser());

            return _messageModel;
        }

        /// <summary>
        /// Method to get the scan step message based on code compiled against.
        /// </summary>
        /// <param name="messageID">messageID to the handler</param>
        /// <param name="command">command to the handler</param>
        /// <returns>returns the scan step message</returns>
        public static BaseModel GetScanStepModel(String messageID, String command)
        {
            // Same envelope as the prep step, but the command and ID are supplied by the caller.
            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.SUPPORTASSIST,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageID,
                    Status = true,
                    Message = new Dictionary<String, Object>()

                }
            };

            // The scan step and GetFixStepModel both store users under the ECleanFiles.Users key,
            // unlike the prep step's ETerminate.Users.
            AddAppropriateUsersToMessageBasedOnUserRights(_messageModel, ECleanFiles.Users.ToString());
            _messageModel.MessageHeader.Message.Add("CurrentUser", GetCurrentUser());

            return _messageModel;
        }

        /// <summary>
        /// Method to get the fix step message based on code compiled against.
        /// </summary>
        /// <param name="messageID">messageID to the handler</param>
        /// <param name="command">command to the handler</param>
        /// <returns>returns the fix step message</returns>
        public static BaseModel GetFixStepModel(String messageID, String command)
        {
            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.SUPPORTASSIST,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageID,
                    Status = true,
                    Message = new Dictionary<String, Object>()

                }
            };
            AddAppropriateUsersToMessageBasedOnUserRights(_messageModel, ECleanFiles.Users.ToString());
            // The job ID is the one recorded for the main service target in the current scanning
            // info. ScanningInfo, BaseInfo and ScanningJobIdInformation must all be populated
            // before this builder runs, because the chain is dereferenced without null checks.
            _messageModel.MessageHeader.Message.Add(EFix.ScanJobId.ToString(), DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.SUPPORTASSIST));
            _messageModel.MessageHeader.Message.Add("CurrentUser", GetCurrentUser());

            return _messageModel;
        }

        /// <summary>
        /// Method to get the sre terminate message based on code compiled against.
        /// </summary>
        /// <returns>returns the sre terminate message</returns>
        public static BaseModel GetSreTerminateModel()
        {
            // Terminate request built from the SRETerminateHandler entry; no Message dictionary is
            // assigned here, so the payload is header-only.
            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.SUPPORTASSIST,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.SRETerminateHandler.Command,
                    MessageID = CommandTable.SRETerminateHandler.MessageID,
                    Status = true
                }
            };
            return _messageModel;
        }

        /// <summary>
        /// Method to get the scan complete message based on code complied against.
        /// </summary>
        /// <param name="messageID">messageID to the handler</param>
        /// <param name="command">command to the handler</param>
        /// <returns>returns the scan complete model constructed</returns>
        public static BaseModel GetScanCompleteMessage(String messageID, String command)
        {
            // Built in steps rather than with one initializer; Progress is created next to Message
            // so the two progress entries below can be added.
            BaseModel _messageModel = new BaseModel();
            _messageModel.MetaData = new MetaData
            {
                Source = ClientSource.HANDLERS,
                Target = ClientSource.SUPPORTASSISTUI,
                Version = "1.0.0",
                MessageType = MessageType.Session,
                AckRequired = false
            };
            _messageModel.MessageHeader = new MessageHeader
            {
                Command = command,
                MessageID = messageID,
                Status = true,
                Message = new Dictionary<String, Object>(),
                Progress = new Dictionary<String, Object>()
            };
            // Maximum and current progress are both the string "10", so the receiver sees a full
            // bar (10 of 10).
            _messageModel.MessageHeader.Progress.Add(ECleanFiles.MaxValue.ToString(), "10");
            _messageModel.MessageHeader.Progress.Add(ECleanFiles.CurrValue.ToString(), "10");
            return _messageModel;
        }

        /// <summary>
        /// Method to Send DIY troubleshoot message
        /// </summary>
        /// <param name="messageID">messageID to the handler</param>
        /// <param name="command">command to the handler</param>
        /// <returns>returns the troubleshoot message model constructed</returns>
        public static BaseModel GetDIYTroubleShootMessage(String messageID, String command)
        {
            // ConstructModel supplies the main-service target, ack required and an empty Message.
            BaseModel _messageModel = ConstructModel(messageID, command);
            // The troubleshoot job ID is attached only when the message ID matches the DIY1
            // troubleshoot entry but the command differs from it. For example, the DIY1 ID with
            // its own command gets no job ID, while the same ID with any other command does.
            if (messageID == CommandTable.DIY1SRETroubleShootHandler.MessageID && command != CommandTable.DIY1SRETroubleShootHandler.Command)
            _messageModel.MessageHeader.Message.Add(EDIYMessage.TroubleshootJobID.ToString(), DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.SUPPORTASSIST));
            // Users go under EDIYMessage.Users together with IsUserAdmin; CurrentUser is then
            // added as a separate key.
            AddAppropriateUsersToMessageBasedOnUserRights(_messageModel, EDIYMessage.Users.ToString());
            _messageModel.MessageHeader.Message.Add("CurrentUser", GetCurrentUser());

            return _messageModel;
        }

        /// <summary>
        /// Method to construct security scan model
        /// </summary>
        /// <param name="messageID">messageID to the handler</param>
        /// <param name="command">command to the handler</param>
        /// <param name="WorkflowEngineManager">workflow instance</param>
        /// <returns>returns the security scan message model constructed</returns>
        public static BaseModel GetSecurityScanMessage(String messageID, String command, IWorkflowEngineManager WorkflowEngineManager = null)
        {
            // The request the handler last received picks the path. A SecurityPupMessage request
            // turns this into a SecurityFixHandler message; anything else, including a null
            // request, becomes a quick scan request with hash database settings.
            BaseModel _model = DiagnosticsScanManager.RequestedModelFromHandler;
            BaseModel _messageModel = ConstructModel(messageID, command);
            List<string> fixTypeList = new List<string>();
            // Both MessageID and Command must match. When _model is non-null, its MessageHeader is
            // dereferenced directly, so it must be present.
            if (_model != null && _model.MessageHeader.MessageID == CommandTable.SecurityPupMessage.MessageID && _model.MessageHeader.Command == CommandTable.SecurityPupMessage.Command)
            {
                fixTypeList = new List<string> { EFixType.Pup.ToString() };
                _messageModel.MessageHeader.Message.Add(ESecurityScan.ScanJobId.ToString(), DiagnosticsScanManager.ScanningInfo.BaseInfo.SreScanInfo.SecurityScanID);
                // The request's Fix value is copied under FixParam, or an empty string when the
                // request has no Fix key; the value passes through unchanged, whatever its type.
                _messageModel.MessageHeader.Message.Add(ESecurityScan.FixParam.ToString(), _model.MessageHeader.Message.ContainsKey(ESecurityScan.Fix.ToString()) ? _model.MessageHeader.Message[ESecurityScan.Fix.ToString()] : string.Empty);
                Logger.Info(string.Format("PUP Fix MessageID {0} and Command {1} updated ", CommandTable.SecurityFixHandler.MessageID, CommandTable.SecurityFixHandler.Command));
                // The ID and command given to ConstructModel are overwritten here, so for a PUP
                // request the caller's arguments do not reach the result. This branch adds no user
                // list, CurrentUser or hash database keys.
                _messageModel.MessageHeader.MessageID = CommandTable.SecurityFixHandler.MessageID;
                _messageModel.MessageHeader.Command = CommandTable.SecurityFixHandler.Command;
            }
            else
            {
            string hashDbPath = string.Empty;
            // Both the base and the update hash database records come from DataAccess. A download
            // is triggered when either record is missing, has an empty path, or was last updated
            // more than 14 days ago. For example, a base record updated 20 days ago fails basedate
            // < Now-14 even if the update record is 3 days old, so the UI is notified and a
            // download starts.
            AntiVirusHashDb _baseHashDbInfo = DataAccess.GetBaseHashDbDetails();
            AntiVirusHashDb _upgraderHashDbInfo = DataAccess.GetUpdateHashDbDetails();
            if (_baseHashDbInfo != null && _upgraderHashDbInfo != null)
            {
                var basedbPath = _baseHashDbInfo.Path;
                var basedate = _baseHashDbInfo.LastUpdatedDate;
                var isSharedbase = _baseHashDbInfo.IsSREShared;

                var upgdbPath = _upgraderHashDbInfo.Path;
                var upgdate = _upgraderHashDbInfo.LastUpdatedDate;
                var isShared = _upgraderHashDbInfo.IsSREShared;

                Logger.Info("basedb path" + basedbPath);
                Logger.Info("upgrade db path" + upgdbPath);

                if (string.IsNullOrEmpty(basedbPath) ||
                    basedate < DateTime.Now.AddDays(-14) ||
                    string.IsNullOrEmpty(upgdbPath) ||
                    upgdate < DateTime.Now.AddDays(-14))
                {
                    // The UI notice goes out only when a workflow engine was passed in; the
                    // download trigger on the next line always runs in this branch.
                    PushHashDBDownloadMessageToUI(WorkflowEngineManager);
                    Communication.TriggerAutoUpdateForHashDB();
                    Logger.Info("upgrade triggered");
                }
            }
            else
            {
                PushHashDBDownloadMessageToUI(WorkflowEngineManager);
                Communication.TriggerAutoUpdateForHashDB();
                Logger.Info("db details not available");
            }
            // The latest record is read after any download trigger, so its path may differ from
            // the two records read above; a null record leaves hashDbPath null.
            var upgdateHashDbInfo = DataAccess.GetLatestHashDbDetails();
            hashDbPath = upgdateHashDbInfo?.Path;
            // A path is handed to the scan only when it is non-empty and at least one existing
            // record is not yet marked SRE-shared, after which DataAccess is asked to set the
            // shared flag. When both records already carry the flag, or neither exists, the path
            // is cleared and CheckforLatestDB goes out as false.
            if (!string.IsNullOrEmpty(hashDbPath) &&
                ((_baseHashDbInfo != null && !_baseHashDbInfo.IsSREShared) ||
                 (_upgraderHashDbInfo != null && !_upgraderHashDbInfo.IsSREShared)))
            {
                Logger.Info("upgrade sre called");
                DataAccess.UpdateIsSRESharedHashDbDetails(true);
            }
            else
            {
                Logger.Info("upgrade sre not called");
                hashDbPath = string.Empty;
            }
            // Entitlement decides the FixType list below. In the ConsumerCockpit launch context
            // only ConsumerPremium counts. Elsewhere ConsumerAdvanced is needed and the IsPremium
            // setting must parse as true; a null or empty setting counts as not premium, and
            // Convert.ToBoolean ignores case.
            bool _isFeatureAvailableForEntitlement = true;
            string isPremium = DataAccess.GetAppSettingValue(EAppSetting.IsPremium);
            if (DiagnosticsScanManager.LaunchContext == LaunchContext.ConsumerCockpit)
                _isFeatureAvailableForEntitlement = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ConsumerPremium);
            else
                _isFeatureAvailableForEntitlement = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ConsumerAdvanced) && (!string.IsNullOrEmpty(isPremium) && Convert.ToBoolean(isPremium));
            // Data transmission is on only when the SendTelemetery setting, upper-cased, equals
            // ApplicationConstant.TRUE and the SATelemetry entitlement is present; unlike
            // IsDataTransmissionAllowed, no elevated-account alternative is checked.
            bool isDataTransmissionFlagEnabled = DataAccess.GetAppSettingValue(EAppSetting.SendTelemetery).ToUpper().Equals(ApplicationConstant.TRUE) && DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SATelemetry);
            // The scan type is always Quick on this path.
            _messageModel.MessageHeader.Message.Add(ESecurityScan.ScanType.ToString(), ESecurityScanType.Quick);
            _messageModel.MessageHeader.Message.Add(ESecurityScan.DataTransmission.ToString(), isDataTransmissionFlagEnabled);
            // CheckforLatestDB simply mirrors whether a path survived the shared-flag check above.
            _messageModel.MessageHeader.Message.Add(ESecurityScan.CheckforLatestDB.ToString(), string.IsNullOrEmpty(hashDbPath) ? false : true);
            _messageModel.MessageHeader.Message.Add(ESecurityScan.HashDBPath.ToString(), hashDbPath);
            // Users and IsUserAdmin are added after the scan keys; each key must be new to the
            // dictionary.
            AddAppropriateUsersToMessageBasedOnUserRights(_messageModel, ESecurityScan.Users.ToString());
            _messageModel.MessageHeader.Message.Add("CurrentUser", GetCurrentUser());
            // ApplyRemnant is always true on the scan path.
            _messageModel.MessageHeader.Message.Add(ESecurityScan.ApplyRemnant.ToString(), true);

            // An entitled user gets an empty FixType list and a non-entitled one gets a list
            // holding None; the PUP branch already set a list holding Pup.
            if (!_isFeatureAvailableForEntitlement)
            {
                fixTypeList = new List<string> { EFixType.None.ToString() };
            }
            }
            // FixType is added after both branches, so every result carries it.
            _messageModel.MessageHeader.Message.Add(ESecurityScan.FixType.ToString(), fixTypeList);

            return _messageModel;
        }

        /// <summary>
        /// Method to get the set suspend on error message
        /// </summary>
        /// <param name="messageID">messageID to the handler</param>
        /// <param name="command">command to the handler</param>
        /// <returns>returns the set suspend model message constructed</returns>
        public static BaseModel GetMasterSwitchSuspendMessage(String messageID, String command)
        {
            // UI session message with ack required; Status is not set.
            BaseModel _messageModel = new BaseModel();
            _messageModel.MetaData = new MetaData
            {
                Source = ClientSource.HANDLERS,
                Target = ClientSource.SUPPORTASSISTUI,
                Version = "1.0.0",
                MessageType = MessageType.Session,
                AckRequired = true
            };
            _messageModel.MessageHeader = new MessageHeader
            {
                Command = command,
                MessageID = messageID,
                Message = new Dictionary<String, Object>()
            };
            // Page tells the UI which page to show, here fixed to MasterSwitchSuspend.
            _messageModel.MessageHeader.Message.Add(EUIInstance.Page.ToString(), "MasterSwitchSuspend");
            return _messageModel;

        }

        /// <summary>
        /// This method returns message model for run all resume
        /// </summary>
        /// <param name="messageID"> identifies the service id</param>
        /// <param name="command"> command name</param>
        /// <returns></returns>
        public static BaseModel GetRunAllRusumeMessage(string messageID, string command)
        {
            // Handler-to-handler session message with no ack, no Status and an empty Message.
            var model = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.HANDLERS,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageID,
                    Message = new Dictionary<string, object>()
                }
            };

            return model;
        }

        /// <summary>
        /// this method will construct the message header for scan error along with message command and page to be taken
        /// </summary>
        /// <param name="messageID">message ID which needs to be constructed</param>
        /// <param name="command">command which needs to be constructed</param>
        /// <param name="page">The page which needs to be taken.</param>
        public static BaseModel GetUnexpectedScanErrorMessage(string messageID, string command, string page = "")
        {
            // If scan error is thrown when schedule scan is triggered then close the UI of SA.
            if (ApplicationConstant.IsScheduleScanTriggered)
            {
                // This runs before the model is built. When the error came from a scheduled scan,
                // the UI opened for that flow is closed and the global flag is cleared, so a
                // second error in the same run does not close the UI again.
                HandlerUtility.CloseUI(Convert.ToString(DiagnosticFlowType.Scheduled));
                ApplicationConstant.IsScheduleScanTriggered = false;
            }
            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.SUPPORTASSISTUI,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageID,
                    Message = new Dictionary<String, Object>()
                }
            };
            // A null or empty page falls back to "scanerroroccured"; for example, page "" gives
            // Page = "scanerroroccured", while page "summary" gives "summary".
            _messageModel.MessageHeader.Message.Add(EUIInstance.Page.ToString(), string.IsNullOrEmpty(page) ? "scanerroroccured" : page);
            return _messageModel;
        }

        /// <summary>
        /// Method to send stop sre message as response.
        /// </summary>
        /// <param name="messageID">messageID to the handler</param>
        /// <param name="command">command to the handler</param>
        /// <returns></returns>
        public static BaseModel GetStopSREMessage(String messageID, String command)
        {
            // Stop request to the main service with ack required and Status left at its default.
            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.SUPPORTASSIST,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageID,
                    Message = new Dictionary<String, Object>()

                }
            };
            return _messageModel;

        }

        /// <summary>
        /// Gets the command message id based on info received.
        /// </summary>
        /// <param name="request">request model message.</param>
        /// <returns>returns the command messgeid</returns>
        public static string GetCommandMessageID(BaseModel request)
        {
            // Info is normalized by GetInfoReceived first, so an empty Info, a DIY001 under any
            // message ID other than DIY1, and DIY1.7 all arrive here as DIY002 and fall to the
            // error handler command.
            string info = GetInfoReceived(request);
            string commandMessageId = string.Empty;
            // Matching is exact and case-sensitive, so only the listed spellings select a specific
            // DIY1 UI command. For example, "DIY1.3" selects the wireless-networks-available
            // command, while "diy1.3" falls through to DIY1UIErrorHandler.
            switch (info)
            {
                case "DIY1.1":
                    {
                        commandMessageId = CommandTable.DIY1UIAskOptionHandler.Command;
                        break;
                    }
                case "DIY1.2":
                    {
                        commandMessageId = CommandTable.DIY1UICableUnPluggedHandler.Command;
                        break;
                    }
                case "DIY1.3":
                    {
                        commandMessageId = CommandTable.DIY1UIWirelessNetworksAvilableHandler.Command;
                        break;
                    }
                case "DIY1.4":
                    {
                        commandMessageId = CommandTable.DIY1UITurnOnWirelessHandler.Command;
                        break;
                    }
                case "DIY1.5":
                    {
                        commandMessageId = CommandTable.DIY1UIPowerCycleHandler.Command;
                        break;
                    }
                case "DIY1.6":
                    {
                        commandMessageId = CommandTable.DIY1UISystemOnlineHandler.Command;
                        break;
                    }
                case "DIY1.7":
                    {
                        commandMessageId = CommandTable.DIY1UIFaultyAdapterHandler.Command;
                        break;
                    }
                // DIY000 maps to the success handler command.
                case "DIY000":
                    {
                        commandMessageId = CommandTable.DIY1SuccessHandler.Command;
                        break;
                    }
                // Every other value, including DIY001, DIY002 and unknown codes, maps to the error
                // handler command.
                default:
                    {
                        commandMessageId = CommandTable.DIY1UIErrorHandler.Command;
                        break;
                    }
            }
            return commandMessageId;
        }

        /// <summary>
        /// Gets the analysis status from the received info.
        /// </summary>
        /// <param name="request">request model message.</param>
        /// <returns>returns the analysis status from the received info.</returns>
        public static string GetAnalysisStatus(BaseModel request)
        {
            // Uses the same normalized Info as GetCommandMessageID, so both decisions agree for
            // one request.
            string info = GetInfoReceived(request);
            string AnalysisResult = string.Empty;
            switch (info)
            {
                // DIY1.6 and DIY000 both end as CompleteWithSuccess.
                case "DIY1.6":
                    {
                        AnalysisResult = SuccessComplete;
                        break;
                    }
                case "DIY000":
                    {
                        AnalysisResult = SuccessComplete;
                        break;
                    }
                
                // DIY001 survives normalization only when the MessageID is DIY1, and an empty Info
                // arrives as DIY002, so both end here as CompleteWithFailure. For example,
                // MessageID "DIY1" with Info "DIY001" gives failure, and MessageID "DIY2" with the
                // same Info becomes DIY002, which also gives failure.
                case "DIY001":
                case "DIY002":
                case "DIY1.7":
                    {
                        AnalysisResult = FailureComplete;
                        break;
                    }
                // Codes not listed end as NotComplete; for example, "diy001" under MessageID DIY1
                // keeps its lower case and lands here.
                default:
                    {
                        AnalysisResult = InComplete;
                        break;
                    }
            }
            return AnalysisResult;
        }

        /// <summary>
        /// Method to get the info received
        /// </summary>
        /// <param name="request">request model message.</param>
        /// <returns>returns the info received for the model.</returns>
        public static String GetInfoReceived(BaseModel request)
        {
            // A missing Info key becomes an empty string, and a null value under the key also
            // becomes empty through Convert.ToString. The request, its MessageHeader, Message and
            // MessageID must all be non-null.
            String valueReceived = Convert.ToString(request.MessageHeader.Message.ContainsKey(EDIYMessage.Info.ToString()) ? request.MessageHeader.Message[EDIYMessage.Info.ToString()] : string.Empty);
            // Only trailing whitespace is removed, so "DIY1.3 " matches the switch cases but "
            // DIY1.3" does not.
            valueReceived = valueReceived.TrimEnd();
            // The comparisons are upper-cased, but a kept value is returned in its original case;
            // for example, "diy1.3" comes back as "diy1.3". Empty input, DIY001 under any message
            // ID other than DIY1, and DIY1.7 are all rewritten to DIY002.
            if (string.IsNullOrEmpty(valueReceived) || (valueReceived.ToUpper() == "DIY001" && request.MessageHeader.MessageID.ToUpper() != "DIY1") || valueReceived.ToUpper() == "DIY1.7")
            {
                valueReceived = "DIY002";
            }
            return valueReceived;
        }

        /// <summary>
        /// Method to get the acknowlegement message which need to be sent from Runall.
        /// </summary>
        /// <param name="messageID">messageID to the handler</param>
        /// <param name="command">command to the handler</param>
        /// <returns>returns the acknowledgement model constructed.</returns>
        public static BaseModel GetRunAllAckMessageForUI(String messageID, String command, int messageSequenceNo)
        {
            // SequenceNumber carries the caller's counter in MetaData; the UI is asked for no ack,
            // and Status is true.
            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.SUPPORTASSISTUI,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = false,
                    SequenceNumber = messageSequenceNo
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageID,
                    Status = true,
                    Message = new Dictionary<String, Object>()

                }
            };
            return _messageModel;
        }

        /// <summary>
        /// Sends the DIY error status to ui.
        /// </summary>
        /// <param name="command">command which needs to be built</param>
        /// <param name="messageID">message id which needs to be built</param>
        /// <param name="info">info which needs to be built</param>
        /// <returns>returns the constructed model for DIY error message to UI.</returns>
        public static BaseModel SendDIYErrorStatusToUi(string command, string messageID, string info)
        {
            // Error reply for a DIY step: Status false, ack required, a fixed error code and
            // description, and the caller's info echoed back.
            BaseModel _model = new BaseModel();
            _model.MetaData = new MetaData()
            {
                Source = ClientSource.HANDLERS,
                Target = ClientSource.SUPPORTASSISTUI,
                AckRequired = true,
                MessageType = MessageType.Session,
                Version = "1.0.0"
            };
            _model.MessageHeader = new MessageHeader()
            {
                Command = command,
                MessageID = messageID,
                Status = false
            };
            _model.MessageHeader.ErrorDetails = new List<Object>();
            // ErrorDetails carries code 1000 and a generic description; callers cannot choose
            // either.
            _model.MessageHeader.ErrorDetails = new ErrorDetails() { Code = 1000, Description = "Unexpected Error occured" };
            _model.MessageHeader.Message = new Dictionary<string, Object>();
            // Message is created here because the header initializer above does not set it, and
            // Info holds the caller's text unchanged.
            _model.MessageHeader.Message.Add(EDIYMessage.Info.ToString(), info);
            return _model;
        }

        /// <summary>
        /// Sends scan error status to ui.
        /// </summary>
        /// <param name="messageID">message id which needs to be constructed</param>
        /// <param name="command">command which needs to be constructed.</param>
        /// <returns>returns the constructed message model for scan error message to UI.</returns>
        public static BaseModel SendScanErrorStatusToUi(string messageID, string command)
        {
            // Scan error reply to the UI with Status false and ack required.
            BaseModel _model = new BaseModel();
            _model.MetaData = new MetaData()
            {
                Source = ClientSource.HANDLERS,
                Target = ClientSource.SUPPORTASSISTUI,
                AckRequired = true,
                MessageType = MessageType.Session,
                Version = "1.0.0"
            };
            _model.MessageHeader = new MessageHeader()
            {
                Command = command,
                MessageID = messageID,
                Status = false,
            };

            _model.MessageHeader.ErrorDetails = new ErrorDetails() { Code = 1000, Description = "Unexpected Error occured" };
            // CurrentTask is set to SCANERROR; no Message dictionary is assigned in this method,
            // so this relies on MessageHeader providing one.
            _model.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(), "SCANERROR");
            return _model;
        }

        /// <summary>
        /// Send Enable Tile Message To UI
        /// </summary>
        /// <param name="wfe">Workflow instance</param>
        /// <param name="tileName">tileName which needs to be built</param>
        /// <param name="totalTileCount">totalTileCount which needs to be built</param>
        /// <param name="currentTile">currentTile which needs to be built</param>
        public static void SendEnableTileMessageToUI(IWorkflowEngineManager wfe, EUITileName tileName, int totalTileCount, int currentTile)
        {
            // With no workflow engine the tile message is neither built nor sent; when one is
            // given, the send goes through HandlerUtility.
            if (wfe == null)
            {
                return;
            }

            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.SUPPORTASSISTUI,
                    Version = "1.0.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = "InitTile",
                    Command = "EnableUI",
                    Status = true,
                    Message = new Dictionary<String, Object>()
                }
            };
            // All counts go out as strings; for example, tile 2 of 5 sends TotalTileCount "5" and
            // CurrentTile "2".
            _messageModel.MessageHeader.Message.Add("TileName", tileName.ToString());
            _messageModel.MessageHeader.Message.Add("TotalTileCount", totalTileCount.ToString());
            _messageModel.MessageHeader.Message.Add("CurrentTile", currentTile.ToString());
            // EndTile comes from HandlerHelper, which picks it based on entitlement.
            _messageModel.MessageHeader.Message.Add("EndTile", HandlerHelper.GetEndTileNameBasedOnEntitlement());
            Logger.Info(_messageModel.ToString());
            // Delivery is left to HandlerUtility.CheckUIOpenAndSendResponse, and nothing is
            // returned to the caller.
            HandlerUtility.CheckUIOpenAndSendResponse(_messageModel);
        }

        /// <summary>
        /// Method to get the current logged in user
        /// </summary>
        /// <returns>returns the current user</returns>
        public static string GetCurrentUser()
        {
            StringBuilder stringBuilder = new StringBuilder();
            try
            {
            // Connects to the local machine's root\CIMV2 namespace with default credentials,
            // because null ConnectionOptions are passed.
            ManagementScope managementScope = new ManagementScope(@"\\.\root\CIMV2", null);
            managementScope.Connect();
            string currentUser = string.Empty;
            ObjectQuery query = new ObjectQuery("SELECT username FROM Win32_ComputerSystem");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, query);
            ManagementObjectCollection managementObjectCollection = searcher.Get();
            // If several objects come back, the last one wins; with none, currentUser stays empty,
            // Split yields one element, and user[1] throws into the catch.
            foreach (ManagementObject managementObj in managementObjectCollection)
            {
                currentUser = (string)managementObj["UserName"];
            }
            var user = currentUser.Split('\\');
                if (user != null)
                {                   
                    stringBuilder = new StringBuilder();
                    // Only the first two parts are used, joined with a forward slash so the result
                    // matches the format of GetAllLocalUsers.
                    stringBuilder.Append(user[0] + @"/" + user[1]);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error occured during GetCurrentUser : " + e.Message);
            }
            // The StringBuilder stays empty on failure, so callers get an empty string rather than
            // null.
            return stringBuilder.ToString();
        }


        /// <summary>
        /// Method to get the All local user 
        /// </summary>
        /// <returns>returns the all local user</returns>
        public static List<string> GetAllLocalUsers()
        {
            // Unlike GetCurrentUser there is no try/catch, so WMI connection or query failures
            // propagate to the caller, and through AddAppropriateUsersToMessageBasedOnUserRights
            // to any builder run by an admin.
            ManagementScope managementScope = new ManagementScope(@"\\.\root\CIMV2", null);
            managementScope.Connect();
            // Only local accounts are queried, so domain accounts never appear.
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_UserAccount WHERE LocalAccount=True");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, query);
            ManagementObjectCollection managementObjectCollection = searcher.Get();
            List<string> localUsers = new List<string>();
            foreach (ManagementObject managementObj in managementObjectCollection)
            {
                // Only accounts whose Description is empty are kept; an account with any
                // description text is left out.
                if (string.IsNullOrEmpty(managementObj["Description"].ToString()))
                {
                    // Uses the same "Domain/Name" shape as GetCurrentUser, so the two can be
                    // compared in GetAllLocalUsersAlongWithCurrentUserInfo.
                    localUsers.Add(managementObj["Domain"].ToString() + @"/" + managementObj["Name"].ToString());                    
                }
            }
            return localUsers;
        }

        /// <summary>
        /// Method to get the all local users along with current user is added as well.
        /// </summary>
        /// <returns>returns the all local users along with the current user information.</returns>
        public static List<string> GetAllLocalUsersAlongWithCurrentUserInfo()
        {
            List<String> _localUsers = GetAllLocalUsers();
            var currentUser = GetCurrentUser();

            // The comparison is exact and case-sensitive; for example, "PC/user" in the list and
            // "pc/user" from the current user end up as two entries. When GetCurrentUser fails, an
            // empty string is appended.
            if (!_localUsers.Exists(x => x == currentUser))
            {
                _localUsers.Add(currentUser);
            }

            Logger.Debug("GetAllLocalUsersAlongWithCurrentUserInfo() output: " + string.Join(",", _localUsers));
            return _localUsers;
        }

        /// <summary>
        /// Method to construct pcr check model
        /// </summary>
        /// <returns>model constructed.</returns>
        public static BaseModel GetPcDrCheckModel()
        {
            BaseModel _model = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.BACKUPANDRECOVERYSERVICE,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = CommandTable.PcDrScheduledScanCheckHandler.MessageID,
                    Command = CommandTable.PcDrScheduledScanCheckHandler.Command,
                    Message = new Dictionary<string, object>()
                }
            };
            return _model;
        }

        /// <summary>
        /// Method to construct antivirus scan ppconditionsmet response
        /// </summary>
        /// <returns>model constructed.</returns>
        public static BaseModel GetTechDirectScanAntiVirusPreConditionsMet()
        {
            BaseModel _model = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.HANDLERS,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = CommandTable.TechDirectScanAntiVirusPreConditionsMet.MessageID,
                    Command = CommandTable.TechDirectScanAntiVirusPreConditionsMet.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
            return _model;
        }

        /// <summary>
        /// Method to construct antivirus scan Success response
        /// </summary>
        /// <returns>model constructed.</returns>
        public static BaseModel GetTechDirectScanSendSuccessResponse()
        {
            BaseModel _model = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.HANDLERS,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = CommandTable.TechDirectScanSendSuccessResponse.MessageID,
                    Command = CommandTable.TechDirectScanSendSuccessResponse.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
            return _model;
        }

        /// <summary>
        /// Method to construct antivirus scan error response
        /// </summary>
        /// <returns>model constructed.</returns>
        public static BaseModel GetTechDirectScanSendErrorResponse()
        {
            BaseModel _model = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.HANDLERS,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = CommandTable.TechDirectScanSendErrorResponse.MessageID,
                    Command = CommandTable.TechDirectScanSendErrorResponse.Command,
                    Status = false,
                    Message = new Dictionary<string, object>()
                }
            };
            return _model;
        }

        /// <summary>
        /// Acknowledgement to the backup-and-recovery service with Status true and no ack requested
        /// back.
        /// </summary>
        public static BaseModel GetPCDRAckModel(string messageID, string command)
        {
            BaseModel _messageModel = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.BACKUPANDRECOVERYSERVICE,
                    Version = "1.0.0",
                    MessageType = MessageType.Acknowledgement,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = messageID,
                    Command = command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
            return _messageModel;
        }

        /// <summary>
        /// Instance method that works on static state. It runs the hash database check first, which
        /// may trigger a download, then builds a SecurityScanHandler request with quick-scan
        /// fields, users and an empty FixType list. Unlike GetSecurityScanMessage, it sends no UI
        /// download notice and does no entitlement check.
        /// </summary>
        public BaseModel GetTechDirectAntiVirusCommandScanMessage()
        {
            var hashDbPath = UpdateHashDbPathBeforeSecurityScan();
            BaseModel _messageModel = ConstructModel(CommandTable.SecurityScanHandler.MessageID, CommandTable.SecurityScanHandler.Command);
            ConstructMessageForAntivirusAndGetFixTypes(_messageModel, hashDbPath);
            // FixType is always an empty list on this path.
            AddMessageHeader(_messageModel, ESecurityScan.FixType.ToString(), new List<String>());
            return _messageModel;
        }
        /// <summary>
        /// Builds a SecurityFixHandler request from the handler's last received request. pupGroups
        /// returns that request's FixParam when the value is a List&lt;String&gt;, an empty list
        /// when the key is missing, and null when the value has another type, because "as" is used.
        /// </summary>
        public BaseModel GetTechDirectSpywareCommandScanMessage(out IList<String> pupGroups)
        {
            // RequestedModelFromHandler must be non-null and have a MessageHeader, because it is
            // dereferenced directly below.
            BaseModel _model = DiagnosticsScanManager.RequestedModelFromHandler;
            BaseModel _messageModel = ConstructModel(CommandTable.SecurityFixHandler.MessageID, CommandTable.SecurityFixHandler.Command);            
            ConstructMessageForSpywareAndGetFixTypes(_messageModel, _model);            
            // Both the model built above and pupGroups read the same FixParam entry of the
            // incoming request.
            pupGroups = new List<string>();
            if (_model.MessageHeader.Message != null)
            {
                if (_model.MessageHeader.Message.ContainsKey(ESecurityScan.FixParam.ToString()))
                {
                    pupGroups = _model.MessageHeader.Message[ESecurityScan.FixParam.ToString()] as List<String>;
                }
            }
            return _messageModel;
        }
        /// <summary>
        /// Applies the same freshness check and shared-flag rule as the non-PUP branch of
        /// GetSecurityScanMessage, without the UI notice. It returns the latest database path, or
        /// an empty string when there is no latest path or no existing record lacks the SRE-shared
        /// flag. For example, a 20-day-old base record triggers a download; if the latest record
        /// then has a path and the base record is not yet shared, that path is returned and the
        /// flag is set.
        /// </summary>
        public string UpdateHashDbPathBeforeSecurityScan()
        {
            string hashDbPath = string.Empty;
            AntiVirusHashDb _baseHashDbInfo = DataAccess.GetBaseHashDbDetails();
            AntiVirusHashDb _upgraderHashDbInfo = DataAccess.GetUpdateHashDbDetails();
            if (_baseHashDbInfo != null && _upgraderHashDbInfo != null)
            {
                var basedbPath = _baseHashDbInfo.Path;
                var basedate = _baseHashDbInfo.LastUpdatedDate;
                var upgdbPath = _upgraderHashDbInfo.Path;
                var upgdate = _upgraderHashDbInfo.LastUpdatedDate;
                Logger.Info("base db path " + basedbPath + ", upgrade db path " + upgdbPath);
                // 14 days is the staleness limit, measured against the local clock.
                if (string.IsNullOrEmpty(basedbPath) ||
                basedate < System.DateTime.Now.AddDays(-14) ||
                string.IsNullOrEmpty(upgdbPath) ||
                upgdate < System.DateTime.Now.AddDays(-14))
                {
                    Communication.TriggerAutoUpdateForHashDB();
                    Logger.Info("upgrade triggered");
                }
            }
            else
            {
                Communication.TriggerAutoUpdateForHashDB();
                Logger.Info("db details not available");
            }
            // Read after any trigger; a null record gives a null path, which the check below turns
            // into an empty string.
            var upgdateHashDbInfo = DataAccess.GetLatestHashDbDetails();
            hashDbPath = upgdateHashDbInfo?.Path;
            if (!string.IsNullOrEmpty(hashDbPath) &&
                ((_baseHashDbInfo != null && !_baseHashDbInfo.IsSREShared) ||
                 (_upgraderHashDbInfo != null && !_upgraderHashDbInfo.IsSREShared)))
            {
                Logger.Info("upgrade sre called");
                DataAccess.UpdateIsSRESharedHashDbDetails(true);
            }
            else
            {
                Logger.Info("upgrade sre not called");
                hashDbPath = string.Empty;
            }
            return hashDbPath;
        }
        /// <summary>
        /// Fills a PUP request: the job ID if one is recorded, FixParam copied from the incoming
        /// request (an empty list when absent), a FixType list holding Pup, then users, IsUserAdmin
        /// and CurrentUser.
        /// </summary>
        public void ConstructMessageForSpywareAndGetFixTypes(BaseModel model, BaseModel baseModel)
        {
            string _jobID = DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.SUPPORTASSIST);
            // A null or empty job ID is left out rather than sent empty.
            if (!string.IsNullOrEmpty(_jobID))
            {
                model.MessageHeader.Message.Add(ESecurityScan.ScanJobId.ToString(), _jobID);
            }
            // When the incoming request, its header or its Message is null, FixParam is omitted
            // entirely.
            if (baseModel?.MessageHeader?.Message != null)
            {
                AddMessageHeader(model, ESecurityScan.FixParam.ToString(), baseModel.MessageHeader.Message.ContainsKey(ESecurityScan.FixParam.ToString()) ? baseModel.MessageHeader.Message[ESecurityScan.FixParam.ToString()] : new List<string>());
            }
            // Added with Dictionary.Add directly, so a model that already has FixType makes this
            // throw.
            var fixTypeList = new List<string> { EFixType.Pup.ToString() };
            model.MessageHeader.Message.Add(ESecurityScan.FixType.ToString(), fixTypeList);
            
            AddAppropriateUsersToMessageBasedOnUserRights(model, ESecurityScan.Users.ToString());
            AddMessageHeader(model, "CurrentUser", GetCurrentUser());            
        }
        /// <summary>
        /// Adds under key either every local account plus the current user (admin) or just the
        /// current user (non-admin), then IsUserAdmin as "True" or "False". Both keys go in through
        /// Dictionary.Add, so calling this twice on one model throws ArgumentException.
        /// </summary>
        private static void AddAppropriateUsersToMessageBasedOnUserRights(BaseModel model, string key)
        {
            bool isCurrentUserAdmin = SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser();
            Logger.Debug("is user admin : " + isCurrentUserAdmin);
            if (isCurrentUserAdmin)
            {
                // The admin path goes through the WMI account query, which can throw; the
                // non-admin path only needs GetCurrentUser, which catches its own errors.
                var loggedOnUsers = GetAllLocalUsersAlongWithCurrentUserInfo();
                model.MessageHeader.Message.Add(key, loggedOnUsers);
                Logger.Debug("LoggedOn user list : " + string.Join(",", loggedOnUsers));
            }
            else
            {
                var loggedOnUser = new List<string> { GetCurrentUser() };
                model.MessageHeader.Message.Add(key, loggedOnUser);
                Logger.Debug("Current user list : " + string.Join(",", loggedOnUser));
            }
            model.MessageHeader.Message.Add("IsUserAdmin", isCurrentUserAdmin.ToString());
        }
        /// <summary>
        /// Common envelope for main-service requests: session type, ack required, empty Message,
        /// and Status left at its default.
        /// </summary>
        private static BaseModel ConstructModel(string messageID, string command)
        {
            BaseModel _model = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.HANDLERS,
                    Target = ClientSource.SUPPORTASSIST,
                    Version = "1.0.0",
                    MessageType = MessageType.Session,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageID,
                    Message = new Dictionary<String, Object>(),
                }
            };
            return _model;
        }
        /// <summary>
        /// Returns without sending when no workflow engine is given; otherwise tells the UI that a
        /// hash database download has started, with progress at 0 of 100.
        /// </summary>
        private static void PushHashDBDownloadMessageToUI(IWorkflowEngineManager WorkflowEngineManager)
        {
            if (WorkflowEngineManager == null)
            {
                return;
            }
            Logger.Info("intermediate virus scan progres message send to UI.");
            BaseModel _model = ConstructModel("Security", "ScanUIStatus");
            // Overrides the main-service defaults from ConstructModel: the target becomes the UI
            // and no ack is requested.
            _model.MetaData.Target = ClientSource.SUPPORTASSISTUI;
            _model.MetaData.AckRequired = false;
            _model.MessageHeader.Status = true;
            _model.MessageHeader.Message = new Dictionary<string, object>();
            // CurrentTask "DBD" is sent with empty ScanStage and StageStatus and HashDBDownload
            // true.
            _model.MessageHeader.Message.Add("CurrentTask", "DBD");
            _model.MessageHeader.Message.Add("ScanStage", "");
            _model.MessageHeader.Message.Add("StageStatus", "");
            _model.MessageHeader.Message.Add("HashDBDownload", true);
            _model.MessageHeader.Progress = new Dictionary<string, object>();
            // Progress values are ints here, unlike the string values in GetScanCompleteMessage.
            _model.MessageHeader.Progress.Add("MaxValue", 100);
            _model.MessageHeader.Progress.Add("CurrValue", 0);
            // Sent through the engine passed in, not through HandlerUtility.
            WorkflowEngineManager.SendResponse(_model);
        }
        /// <summary>
        /// Adds the quick-scan fields through AddMessageHeader. CheckforLatestDB is true exactly
        /// when hashDbPath is non-empty; for example, "" gives false and a real path gives true.
        /// </summary>
        private void ConstructMessageForAntivirusAndGetFixTypes(BaseModel model, string hashDbPath)
        {
            var isDataTransmissionFlagEnabled = IsDataTransmissionAllowed();
            AddMessageHeader(model,ESecurityScan.ScanType.ToString(),ESecurityScanType.Quick);
            AddMessageHeader(model, ESecurityScan.DataTransmission.ToString(), isDataTransmissionFlagEnabled);
            AddMessageHeader(model, ESecurityScan.CheckforLatestDB.ToString(), !string.IsNullOrEmpty(hashDbPath));
            AddMessageHeader(model, ESecurityScan.HashDBPath.ToString(), hashDbPath);
            AddAppropriateUsersToMessageBasedOnUserRights(model, ESecurityScan.Users.ToString());
            AddMessageHeader(model, "CurrentUser", GetCurrentUser());
        }
        /// <summary>
        /// True only when the SendTelemetery setting, upper-cased, equals ApplicationConstant.TRUE
        /// and either the SATelemetry entitlement exists or the processor reports an elevated
        /// account with a valid warranty.
        /// </summary>
        private bool IsDataTransmissionAllowed()
        {
            return DataAccess.GetAppSettingValue(EAppSetting.SendTelemetery).ToUpper().Equals(ApplicationConstant.TRUE) &&
                   (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SATelemetry) || SupportAssistProcessor.IsElevatedAccountWithValidWarranty());
        }
        /// <summary>
        /// Null-safe add: nothing happens when the model, its header or its Message is null, but a
        /// key that is already present still makes Dictionary.Add throw.
        /// </summary>
        private void AddMessageHeader(BaseModel model, string headerName, object headerValue)
        {
            model?.MessageHeader?.Message?.Add(headerName, headerValue);
        }
        #endregion
    }
}
