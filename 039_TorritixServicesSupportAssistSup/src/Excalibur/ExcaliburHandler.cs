/*
 * Handles the exchange between the UI and a separate recovery service called Excalibur. UI
 * requests for troubleshooting, a space check and applying a snapshot become service requests, and
 * the service's replies come back through the callback methods further down. Each callback records
 * the reply in the responseFromExcalibur field and a handshake flag in ApplicationConstant, then
 * signals a reset event through SupportAssistProcessor; the UI-side methods read that field and
 * flag right after InitializeExcalibur returns true. The private helpers divide the reply's space
 * values by 1024 and compare them with free space on the system drive in whole GB, to decide which
 * of three space tiers (12, 15, 18) are offered. Finished UI responses go out through
 * WFEManager.SendResponse, and a snapshot that needs a reboot restarts the machine after a
 * three-second timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Timers;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DomainModel.Excalibur;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Excalibur
{
    /// <summary>
    /// One instance holds both the UI-facing request methods and the service reply callbacks. They
    /// pass data only through the two instance fields below and the static ApplicationConstant
    /// flags, so the reply for a request has to arrive on the same instance.
    /// </summary>
    public class ExcaliburHandler : BaseHandler, IRequestHandler, IExcaliburHandler
    {
        private readonly static Torritix.Services.SupportAssist.Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(ExcaliburHandler)); 
            
        /// <summary>
        /// This is the last service reply stored by SetSignalForAutoReset or
        /// ExcaliburFreeBackUpSpace. It is null after any failure path and after the handshake and
        /// HasBackupCreated callbacks, which pass null. The Get...FromExcaliburResponse helpers
        /// dereference it without a null check, so callers either test it first or run inside a
        /// try.
        /// </summary>
        private BaseModel responseFromExcalibur;
        /// <summary>
        /// ApplySnapShot creates this countdown only when a reboot is required, and OnTimedEvent
        /// sets it back to null.
        /// </summary>
        private System.Timers.Timer timer;
         
        /// <summary>
        /// A request without MetaData or MessageHeader returns inside the try, before SendResponse,
        /// so the UI gets no reply at all. Every other path, including an exception, sends
        /// baseResponse with Status showing success or failure.
        /// </summary>
        public void Troublshooting(BaseModel request)
        {
            BaseModel baseResponse = new BaseModel();
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                // The response starts with Status true, so the later steps only need to clear it
                // when something fails.
                baseResponse = FormBasicResponse(Utilities.CommandTable.ExcaliburUITroubleShoot.MessageID, Utilities.CommandTable.ExcaliburUITroubleShoot.Command);
                BaseModel troubleShoot = SupportAssistProcessor.FormExcaliburBasicRequest(Utilities.CommandTable.ExcaliburTroubleShoot.Command, Utilities.CommandTable.ExcaliburTroubleShoot.MessageID);
                // All three checks must pass: the send succeeded, the troubleshoot reply set the
                // handshake flag, and that reply was stored. A handshake callback that signals
                // true with a null reply still fails here.
                if (SupportAssistProcessor.InitializeExcalibur(troubleShoot) && ApplicationConstant.isExcaliburHandshakeDone && responseFromExcalibur != null)
                {
                    // Passing true adds the troubleshoot-only keys: backup creation,
                    // HasBackupCreated, RequiredSpace and the space shortfall flag.
                    GetBaseResponseForUI(ref baseResponse, true);
                }
                else
                {
                    baseResponse.MessageHeader.Status = false;
                }
            }
            catch(Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in initialize response to troubleshoot : {0} ", ex.Message));
                baseResponse.MessageHeader.Status = false;
            }
            WFEManager.SendResponse(baseResponse);
        }

        /// <summary>
        /// Same flow as Troublshooting, but it sends the initialization command and fills the UI
        /// reply with the full space-tier data.
        /// </summary>
        public void SpaceCheck(BaseModel request)
        {
            BaseModel baseResponse = new BaseModel();
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                baseResponse = FormBasicResponse(Utilities.CommandTable.ExcaliburUISpaceCheck.MessageID, Utilities.CommandTable.ExcaliburUISpaceCheck.Command);
                BaseModel excaliburInitialization = SupportAssistProcessor.FormExcaliburBasicRequest(Utilities.CommandTable.ExcaliburInitialization.Command, Utilities.CommandTable.ExcaliburInitialization.MessageID);
                if (SupportAssistProcessor.InitializeExcalibur(excaliburInitialization) && ApplicationConstant.isExcaliburHandshakeDone && responseFromExcalibur != null)
                {
                    // Besides filling the response, this can send a set-quota request to the
                    // service through CheckAndSetSnapShotQuota.
                    GetResponseForUI(ref baseResponse);
                }
                else
                {
                    baseResponse.MessageHeader.Status = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in space check of excalibur : {0} ", ex.Message));
                baseResponse.MessageHeader.Status = false;
            }
            WFEManager.SendResponse(baseResponse);
        }
        /// <summary>
        /// Applies a snapshot on the user's request and, when the service says a reboot is needed,
        /// closes the UI and schedules a restart. The UI response is still sent at the end in every
        /// case except the early return for a malformed request.
        /// </summary>
        public void ApplySnapShot(BaseModel request)
        {
            BaseModel baseResponse = new BaseModel();
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                baseResponse = FormBasicResponse(Utilities.CommandTable.ExcaliburUIApplySnapShot.MessageID, Utilities.CommandTable.ExcaliburUIApplySnapShot.Command);
                BaseModel excaliburApplySnapShot = SupportAssistProcessor.FormExcaliburBasicRequest(Utilities.CommandTable.ExcaliburApplySnapShot.Command, Utilities.CommandTable.ExcaliburApplySnapShot.MessageID);
                // The UI must supply ApplyOnlyCurrentVersion. Without it nothing is sent to the
                // service and the UI receives Status false. The value is forwarded as its string
                // form.
                if (request.MessageHeader.Message.ContainsKey(EExcaliburMessage.ApplyOnlyCurrentVersion.ToString()))
                {
                    excaliburApplySnapShot.MessageHeader.Message.Add(EExcaliburMessage.ApplyOnlyCurrentVersion.ToString(), request.MessageHeader.Message[EExcaliburMessage.ApplyOnlyCurrentVersion.ToString()].ToString());
                    // The reply's Message dictionary is also required here, because JobId and
                    // IsRebootRequired are then read from it by indexer with no key check.
                    if (SupportAssistProcessor.InitializeExcalibur(excaliburApplySnapShot) && ApplicationConstant.isExcaliburHandshakeDone && responseFromExcalibur != null && responseFromExcalibur.MessageHeader.Message != null)
                    {
                        baseResponse.MessageHeader.Message.Add(EExcaliburMessage.JobId.ToString(), responseFromExcalibur.MessageHeader.Message[EExcaliburMessage.JobId.ToString()]);
                        // The service's value is converted to a real bool before it goes to the
                        // UI.
                        baseResponse.MessageHeader.Message[EExcaliburMessage.IsRebootRequired.ToString()] = Convert.ToBoolean(responseFromExcalibur.MessageHeader.Message[EExcaliburMessage.IsRebootRequired.ToString()]);
                    }
                    else
                    {
                        baseResponse.MessageHeader.Status = false;
                    }
                }
                else
                {
                    baseResponse.MessageHeader.Status = false;
                }
                // The reboot path runs only when Status is still true and the stored reply has
                // IsRebootRequired set to true; a missing key counts as false.
                if (baseResponse.MessageHeader.Status && GetboolValuesFromExcaliburResponse(EExcaliburMessage.IsRebootRequired.ToString()))
                {
                    HandlerUtility.CloseUI(string.Empty);
                    // The UI is closed first, then a 3000 ms timer is armed; setting Enabled and
                    // calling Start both start it. The UI response below is sent before the timer
                    // fires, and OnTimedEvent then performs the restart.
                    timer = new System.Timers.Timer(3000);
                    timer.Enabled = true;
                    timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                    timer.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred while applying snapshot for excalibur : {0} ", ex.Message));
                baseResponse.MessageHeader.Status = false;
            }
            WFEManager.SendResponse(baseResponse);
        }

        /// <summary>
        /// Sends the user's repair option and space choice to the service and ignores the result of
        /// the send. A null argument sends nothing, and any exception, such as a non-numeric space
        /// value, is only logged.
        /// </summary>
        public void SaveExcaliburSettings(ExcaliburSaveSettings saveSettings)
        {
            try
            {
                if (saveSettings != null)
                {
                    BaseModel excaliburSaveSettings = SupportAssistProcessor.FormExcaliburBasicRequest(Utilities.CommandTable.ExcaliburSaveSettings.Command, Utilities.CommandTable.ExcaliburSaveSettings.MessageID);
                    excaliburSaveSettings.MessageHeader.Message[EExcaliburMessage.SystemRepairOption.ToString()] = saveSettings.SystemRepairOption;
                    // A choice of 0 is sent as "15" with no scaling; any other value is multiplied
                    // by 1024. For example, "20" becomes "20480", the same scale that
                    // GetStringValuesFromExcaliburResponse divides back down.
                    excaliburSaveSettings.MessageHeader.Message[EExcaliburMessage.UserOptedSpace.ToString()] = Convert.ToInt32(saveSettings.UserOptedSpace) == 0 ? "15" : (Convert.ToInt32(saveSettings.UserOptedSpace) * 1024).ToString();
                    SupportAssistProcessor.InitializeExcalibur(excaliburSaveSettings);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in initialization of excalibur : {0} ", ex.Message));
            }
        }

        /// <summary>
        /// Typed counterpart of SpaceCheck for callers that want an ExcaliburUserSelectedSettings
        /// object instead of a message. When any condition fails, or an exception is caught, it
        /// returns a default-constructed object rather than null.
        /// </summary>
        public ExcaliburUserSelectedSettings IntializationResponseToUI()
        {
            try
            {
                BaseModel excaliburInitialization = SupportAssistProcessor.FormExcaliburBasicRequest(Utilities.CommandTable.ExcaliburInitialization.Command, Utilities.CommandTable.ExcaliburInitialization.MessageID);
                if (SupportAssistProcessor.InitializeExcalibur(excaliburInitialization) && ApplicationConstant.isExcaliburHandshakeDone && responseFromExcalibur != null && responseFromExcalibur.MessageHeader.Message != null)
                {
                    Logger.Info("Initializing Response to UI.");
                    // Here HasBackupExists comes from HasBackupCreated and the repair option from
                    // TakeOver, whereas GetBaseResponseForUI fills HasBackupExists from TakeOver.
                    bool hasBackupExists = GetboolValuesFromExcaliburResponse(EExcaliburMessage.HasBackupCreated.ToString());
                    // The fallback is the same fixed job id that GetBaseResponseForUI always
                    // sends.
                    string jobID = responseFromExcalibur.MessageHeader.Message.ContainsKey(EExcaliburMessage.JobId.ToString()) ? responseFromExcalibur.MessageHeader.Message[EExcaliburMessage.JobId.ToString()].ToString() : "Excalibur_Service_1";
                    bool excaliburStatus = responseFromExcalibur.MessageHeader.Status;
                    bool systemRepairOption = GetboolValuesFromExcaliburResponse(EExcaliburMessage.TakeOver.ToString());
                    string minimumSpace = GetStringValuesFromExcaliburResponse(EExcaliburMessage.MinimumSpaceRequired.ToString(), "12");
                    string recommendedSpace = GetStringValuesFromExcaliburResponse(EExcaliburMessage.RecommendedSpaceRequired.ToString(), "15");
                    string maximumSpace = GetStringValuesFromExcaliburResponse(EExcaliburMessage.MaximumSpaceRequired.ToString(), "18");
                    bool isMinimumEnabled, isRecommendedEnabled, isMaximumEnabled;
                    // The tiers must be known before CheckAndSetSnapShotQuota runs, because that
                    // method picks the user's space from them and may push a new quota to the
                    // service.
                    GetMinimumSpaceValue(out isMinimumEnabled, out isRecommendedEnabled, out isMaximumEnabled);
                    string userOpted = CheckAndSetSnapShotQuota(isMinimumEnabled, isRecommendedEnabled, isMaximumEnabled);
                    // The drive is named by the first character of the system directory's root,
                    // for example "C"; its ToString later yields the drive name.
                    DriveInfo requiredDriveInfo = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 1));
                    bool hardDriveSpaceStatus = isMinimumEnabled || isRecommendedEnabled || isMaximumEnabled;
                    // RequiredSpaceAvailable below is true when no tier is enabled; otherwise it
                    // is true only when requiredSpace is above zero.
                    double requiredSpace = GetRequiredSpace(userOpted);
                    // This is false only when the minimum tier is on but recommended or maximum is
                    // off. For example, 13 GB total gives minimum only, so false; 20 GB gives all
                    // three, so true; 10 GB gives none, so true.
                    bool isAllOptionsEnabled = !(isMinimumEnabled && (!isRecommendedEnabled || !isMaximumEnabled));
                    return new ExcaliburUserSelectedSettings
                    {
                        JobID = jobID,
                        ExcaliburStatus = excaliburStatus,
                        HasBackupExists = hasBackupExists,
                        SystemRepairOption = systemRepairOption,
                        UserOptedSpace = userOpted,
                        HardDriveSpaceStatus = hardDriveSpaceStatus,
                        RequiredSpaceAvailable = !hardDriveSpaceStatus || requiredSpace > 0,
                        RequiredSpace = requiredSpace.ToString(),
                        MinimumSpace = minimumSpace,
                        MinimumSpaceEnabled = isMinimumEnabled,
                        RecommendedSpace = recommendedSpace,
                        RecommendedSpaceEnabled = isRecommendedEnabled,
                        MaximumSpace = maximumSpace,
                        MaximumSpaceEnabled = isMaximumEnabled,
                        RequiredDriveInfo = requiredDriveInfo.ToString(),
                        IsAllOptionsEnabled = isAllOptionsEnabled
                    };
                }
                return new ExcaliburUserSelectedSettings();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in initialization of excalibur : {0} ", ex.Message));
            }
            return new ExcaliburUserSelectedSettings();
        }

        /// <summary>
        /// Fills the UI message from the stored reply, with the troubleshoot extras when
        /// isTroubleShoot is true. It always adds JobId first, so even the failure path carries it.
        /// </summary>
        private void GetBaseResponseForUI(ref BaseModel responseToUI, bool isTroubleShoot)
        {
            responseToUI.MessageHeader.Message.Add(EExcaliburMessage.JobId.ToString(), "Excalibur_Service_1");
            if (responseFromExcalibur != null && responseFromExcalibur.MessageHeader != null && responseFromExcalibur.MessageHeader.Message != null)
            {
                // The starting value comes from the reply's TakeOver flag; the troubleshoot branch
                // may override it.
                bool hasBackupExists = GetboolValuesFromExcaliburResponse(EExcaliburMessage.TakeOver.ToString());
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.ServiceExists.ToString(), GetboolValuesFromExcaliburResponse(EExcaliburMessage.IsServiceExists.ToString()));
                if (isTroubleShoot)
                {
                    bool isCriticalAlertExists = DataAccess.IsCriticalAlertExists();
                    bool isBackupCreationRequired = false, isSpaceNotEnoughForExcalibur = false;
                    double requiredSpace = 0;
                    // An existing critical alert in the local data forces HasBackupExists to true
                    // and also skips the backup-space check below.
                    hasBackupExists = isCriticalAlertExists ? true : hasBackupExists;

                    if (GetboolValuesFromExcaliburResponse(EExcaliburMessage.TakeOver.ToString()))
                    {
                        if (!GetboolValuesFromExcaliburResponse(EExcaliburMessage.HasBackupCreated.ToString()) && !isCriticalAlertExists)
                        {
                            // This uses the fixed "12" rather than the reply's minimum. For
                            // example, 12 opted minus 2 reserved minus 7 free gives 3 GB still
                            // needed.
                            requiredSpace = GetRequiredSpace("12");
                            // Total free space in GB (reserved plus drive free) is compared with
                            // the reply's minimum after the 1024 division, which defaults to 12
                            // when the key is missing.
                            isSpaceNotEnoughForExcalibur = GetTotalFreeSpace() < Convert.ToDouble(GetStringValuesFromExcaliburResponse(EExcaliburMessage.MinimumSpaceRequired.ToString(), "12"));
                            if (!isSpaceNotEnoughForExcalibur)
                            {
                                // HasBackupCreated is already known to be false in this branch, so
                                // this comes out true whenever there is enough space.
                                isBackupCreationRequired = !GetboolValuesFromExcaliburResponse(EExcaliburMessage.HasBackupCreated.ToString());
                            }
                        }
                    }
                    // These four keys are added only for troubleshoot. RequiredSpace in particular
                    // is left to GetResponseForUI in the other case, so the same key is never
                    // added twice.
                    responseToUI.MessageHeader.Message.Add(EExcaliburMessage.IsBackupCreationRequired.ToString(), isBackupCreationRequired);
                    responseToUI.MessageHeader.Message.Add(EExcaliburMessage.HasBackupCreated.ToString(), GetboolValuesFromExcaliburResponse(EExcaliburMessage.HasBackupCreated.ToString()));
                    responseToUI.MessageHeader.Message.Add(EExcaliburMessage.RequiredSpace.ToString(), requiredSpace.ToString());
                    responseToUI.MessageHeader.Message.Add(EExcaliburMessage.IsSpaceNotEnoughForExcalibur.ToString(), isSpaceNotEnoughForExcalibur);
                }
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.HasBackupExists.ToString(), hasBackupExists);
            }
            else
            {
                // No usable reply: the message keeps only JobId, and Status is cleared.
                responseToUI.MessageHeader.Status = false;
            }
        }

        /// <summary>
        /// Builds the space-check UI message on top of GetBaseResponseForUI with tier sizes, tier
        /// flags, the chosen space, shortfall and drive name.
        /// </summary>
        private void GetResponseForUI(ref BaseModel responseToUI)
        {
            GetBaseResponseForUI(ref responseToUI, false);
            bool isMinumumEnabled, isRecommendedEnabled, isMaxEnabled;
            // This runs before the null check; with a null reply GetTotalFreeSpace returns 0,
            // which leaves every tier false.
            GetMinimumSpaceValue(out isMinumumEnabled, out isRecommendedEnabled, out isMaxEnabled);
            if (responseFromExcalibur != null && responseFromExcalibur.MessageHeader != null && responseFromExcalibur.MessageHeader.Message != null)
            {
                // UserOptedSpace is stored first because the shortfall calculation below reads it
                // back from the message.
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.UserOptedSpace.ToString(), CheckAndSetSnapShotQuota(isMinumumEnabled, isRecommendedEnabled, isMaxEnabled));
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.MinimumSpaceRequired.ToString(), GetStringValuesFromExcaliburResponse(EExcaliburMessage.MinimumSpaceRequired.ToString(), "12"));
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.IsMinimumSpaceRequiredEnabled.ToString(), isMinumumEnabled);
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.RecommendedSpaceRequired.ToString(), GetStringValuesFromExcaliburResponse(EExcaliburMessage.RecommendedSpaceRequired.ToString(), "15"));
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.IsRecommendedSpaceRequiredEnabled.ToString(), isRecommendedEnabled);
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.MaximumSpaceRequired.ToString(), GetStringValuesFromExcaliburResponse(EExcaliburMessage.MaximumSpaceRequired.ToString(), "18"));
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.IsMaximumSpaceRequiredEnabled.ToString(), isMaxEnabled);
                bool hardDriveSpaceStatus = isMinumumEnabled || isRecommendedEnabled || isMaxEnabled;
                bool isAllOptionsEnabled = !(isMinumumEnabled && (!isRecommendedEnabled || !isMaxEnabled));
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.TakeOverAllOptionsEnabled.ToString(), isAllOptionsEnabled);
                // The shortfall is computed from the user's chosen space after any quota change
                // that CheckAndSetSnapShotQuota made.
                double requiredSpace = GetRequiredSpace(responseToUI.MessageHeader.Message[EExcaliburMessage.UserOptedSpace.ToString()].ToString());
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.HardDriveSpaceStatus.ToString(), hardDriveSpaceStatus);
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.RequiredSpaceAvailable.ToString(), !hardDriveSpaceStatus || requiredSpace > 0);
                // Convert.ToString of a DriveInfo gives its name, such as "C:\".
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.ExcaliburRequiredDriveInfo.ToString(), Convert.ToString(new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 1))));
                responseToUI.MessageHeader.Message.Add(EExcaliburMessage.RequiredSpace.ToString(), requiredSpace.ToString());
            }
            else
            {
                responseToUI.MessageHeader.Status = false;
            }
        }

        /// <summary>
        /// Returns the space value to show as the user's choice, in GB. When the current choice
        /// exceeds the largest enabled tier, it lowers the choice to that tier and sends the new
        /// quota to the service. When all three tiers are enabled, the current choice is kept.
        /// </summary>
        private string CheckAndSetSnapShotQuota(bool isMinimEnabled, bool isRecommendedEnabled, bool isMaximumEnabled)
        {
            string userOpted = null;
            // The check compares raw reply values, before the 1024 division, and reads both keys
            // without a ContainsKey check. For example, with only the minimum tier, opted 15360 >
            // minimum 12288, so it returns "12" and sends 12288 as the new quota.
            if (isMinimEnabled && !isRecommendedEnabled && !isMaximumEnabled
                && Convert.ToDouble(responseFromExcalibur.MessageHeader.Message[EExcaliburMessage.UserOptedSpace.ToString()]) > Convert.ToDouble(responseFromExcalibur.MessageHeader.Message[EExcaliburMessage.MinimumSpaceRequired.ToString()]))
            {
                userOpted = GetStringValuesFromExcaliburResponse(EExcaliburMessage.MinimumSpaceRequired.ToString(), "12");
                SetSnapshotsSpaceQuotainExcalibur(responseFromExcalibur.MessageHeader.Message[EExcaliburMessage.MinimumSpaceRequired.ToString()].ToString());
            }
            else if (isMinimEnabled & isRecommendedEnabled && !isMaximumEnabled
                && Convert.ToDouble(responseFromExcalibur.MessageHeader.Message[EExcaliburMessage.UserOptedSpace.ToString()]) > Convert.ToDouble(responseFromExcalibur.MessageHeader.Message[EExcaliburMessage.RecommendedSpaceRequired.ToString()]))
            {
                userOpted = GetStringValuesFromExcaliburResponse(EExcaliburMessage.RecommendedSpaceRequired.ToString(), "15");
                SetSnapshotsSpaceQuotainExcalibur(responseFromExcalibur.MessageHeader.Message[EExcaliburMessage.RecommendedSpaceRequired.ToString()].ToString());
            }
            else
            {
                // Otherwise the current choice is kept in GB, or "15" when the reply has no
                // UserOptedSpace.
                userOpted = GetStringValuesFromExcaliburResponse(EExcaliburMessage.UserOptedSpace.ToString(), "15");
            }
            return userOpted;
        }

        /// <summary>
        /// Returns how many GB are still needed for userOpted beyond the reserved space and the
        /// drive's free space, never below zero. For example, opted 15, reserved 2048 (2 GB) and
        /// free 10 give 3. A non-numeric input or a null reply is logged and gives 0.
        /// </summary>
        private double GetRequiredSpace(string userOpted)
        {
            try
            {
                double userOptedSpace = Math.Round(Convert.ToDouble(userOpted));
                double currentReservedSpace = responseFromExcalibur.MessageHeader.Message.ContainsKey(EExcaliburMessage.SystemReservedSpace.ToString()) ? Math.Round(Convert.ToDouble(responseFromExcalibur.MessageHeader.Message[EExcaliburMessage.SystemReservedSpace.ToString()]) / 1024) : 0;
                double freeSpace = GetFreeSpaceFromDrive();
                // Math.Round without a mode rounds midpoints to even, so a result of 2.5 becomes
                // 2.
                return Math.Round(userOptedSpace - currentReservedSpace - freeSpace > 0 ? userOptedSpace - currentReservedSpace - freeSpace : 0);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in GetRequiredSpace : {0} ", ex.Message));
            }
            return 0;
        }

        /// <summary>
        /// Sets the tier flags from total free GB: 12 to under 15 enables minimum, 15 to under 18
        /// adds recommended, and 18 or more adds maximum. Below 12 all stay false. For example, 16
        /// gives minimum and recommended.
        /// </summary>
        private void GetMinimumSpaceValue(out bool isMinimEnabled, out bool isRecommendedEnabled, out bool isMaximumEnabled)
        {
            double totalFreeSpace = GetTotalFreeSpace();
            isMinimEnabled = false;
            isRecommendedEnabled = false;
            isMaximumEnabled = false;
            try
            {
                if (totalFreeSpace >= 12 && totalFreeSpace < 15)
                {
                    isMinimEnabled = true;
                    isRecommendedEnabled = false;
                    isMaximumEnabled = false;
                }
                else if (totalFreeSpace >= 15 && totalFreeSpace < 18)
                {
                    isMinimEnabled = true;
                    isRecommendedEnabled = true;
                    isMaximumEnabled = false;
                }
                else if (totalFreeSpace >= 18)
                {
                    isMinimEnabled = true;
                    isRecommendedEnabled = true;
                    isMaximumEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in GetMinimumSpaceValue : {0} ", ex.Message));
            }
        }

        /// <summary>
        /// Builds an empty UI-bound response with Status true and no acknowledgement, which callers
        /// fill and clear on failure.
        /// </summary>
        private BaseModel FormBasicResponse(string MessageId, string Command)
        {
            return new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.UI,
                    Target = ClientSource.SupportAssist,
                    AckRequired = false,
                    MessageType = MessageType.Response
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = MessageId,
                    Command = Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
        }

        /// <summary>
        /// Returns the reserved space (converted from reply units) plus the drive's free GB. For
        /// example, 2048 reserved and 10 free give 12. Any exception, including a null stored
        /// reply, is logged and gives 0.
        /// </summary>
        private double GetTotalFreeSpace()
        {
            double totalHardDriveFreeSpace = 0;
            try
            { 
                double reservedSpace = !responseFromExcalibur.MessageHeader.Message.ContainsKey(EExcaliburMessage.SystemReservedSpace.ToString()) ? 0 : Math.Round(Convert.ToDouble(responseFromExcalibur.MessageHeader.Message[EExcaliburMessage.SystemReservedSpace.ToString()]) / 1024);
                double freeSpace = GetFreeSpaceFromDrive();
                totalHardDriveFreeSpace = Math.Round(reservedSpace + freeSpace);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in GetTotalHardDriveFreeSpace of excalibur : {0} ", ex.Message));
            }
            return totalHardDriveFreeSpace;
        }

        /// <summary>
        /// DriveInfo.TotalFreeSpace is in bytes; dividing by 1024^3 and rounding gives whole GB, so
        /// 10.4 becomes 10. This method has no try of its own, so errors surface in the callers'
        /// try blocks.
        /// </summary>
        private double GetFreeSpaceFromDrive()
        {
            DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 1));
            return Math.Round(driveInfo.TotalFreeSpace / (1024d * 1024 * 1024));
        }

        /// <summary>
        /// A missing key returns defaultValue untouched, already in GB. A present value is divided
        /// by 1024 and rounded: 12288 gives "12", and 15000 (about 14.6) gives "15".
        /// </summary>
        private string GetStringValuesFromExcaliburResponse(string key, string defaultValue)
        {
            if (!responseFromExcalibur.MessageHeader.Message.ContainsKey(key))
            {
                return defaultValue;
            }
            return Math.Round(Convert.ToDouble(responseFromExcalibur.MessageHeader.Message[key]) / 1024).ToString();
        }

        /// <summary>
        /// A missing key gives false; a present value goes through Convert.ToBoolean.
        /// </summary>
        private bool GetboolValuesFromExcaliburResponse(string key)
        {
            return responseFromExcalibur.MessageHeader.Message.ContainsKey(key) && Convert.ToBoolean(responseFromExcalibur.MessageHeader.Message[key]);
        }

        /// <summary>
        /// The timer is stopped and unhooked before the restart so it cannot fire again. shutdown
        /// /r /t 0, started through the service's launcher, restarts at once.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            Logger.Info("Restarting the system on user consent");
            timer.Stop();
            timer.Elapsed -= new ElapsedEventHandler(OnTimedEvent);
            timer = null;
            HandlerUtility.ServiceWindowLauncher.StartProcess(string.Empty, "shutdown", "/r /t 0", false);
        }

        /// <summary>
        /// Handles the service's handshake reply and decides whether to re-send a waiting request
        /// or release the waiter. A malformed reply, or one saying the service does not exist,
        /// signals with the handshake flag false.
        /// </summary>
        public void ExcaliburHandShake(BaseModel excaliburResponseReceived)
        {
            try
            {
                if (excaliburResponseReceived.MetaData == null || excaliburResponseReceived.MessageHeader == null)
                {
                    SetSignalForAutoReset(false, null);
                    return;
                }
                Logger.Info("ExcaliburHandShake done");
                // The flag is cleared first, so it ends up true only when the service exists and
                // reports TakeOver.
                ApplicationConstant.isTakeOverNotificationExpected = false;
                if (excaliburResponseReceived.MessageHeader.Message.ContainsKey(EExcaliburMessage.IsServiceExists.ToString()) && Convert.ToBoolean(excaliburResponseReceived.MessageHeader.Message[EExcaliburMessage.IsServiceExists.ToString()]))
                {
                    ApplicationConstant.isTakeOverNotificationExpected = excaliburResponseReceived.MessageHeader.Message.ContainsKey(EExcaliburMessage.TakeOver.ToString()) && Convert.ToBoolean(excaliburResponseReceived.MessageHeader.Message[EExcaliburMessage.TakeOver.ToString()]);
                    // When a request is waiting in ResponseEventHandler.ExcaliburRequest, it is
                    // re-sent and no signal is raised here. Otherwise the signal carries handshake
                    // true but a null reply, which the UI methods' checks treat as failure.
                    if (ResponseEventHandler.ExcaliburRequest != null)
                    {
                        SupportAssistProcessor.InitializeExcalibur(ResponseEventHandler.ExcaliburRequest);
                    }
                    else
                    {
                        SetSignalForAutoReset(true, null);
                    }
                }
                else
                {
                    SetSignalForAutoReset(false, null);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in initialization of excalibur : {0} ", ex.Message));
            }
        }
        /// <summary>
        /// Stores the initialization reply that SpaceCheck and IntializationResponseToUI read.
        /// </summary>
        public void ExcaliburInitialization(BaseModel excaliburResponseReceived)
        {
            Logger.Info("Excalibur Initialization Response received");
            ProcessExcaliburResponse(excaliburResponseReceived);
        }
        /// <summary>
        /// Stores the troubleshoot reply that Troublshooting reads.
        /// </summary>
        public void ExcaliburTroubleShoot(BaseModel excaliburResponseReceived)
        {
            Logger.Info("Excalibur TroubleShoot Response received");
            ProcessExcaliburResponse(excaliburResponseReceived);
        }
        /// <summary>
        /// Records whether a first backup exists in
        /// ApplicationConstant.isExcaliburFirstBackupCreated, then releases the waiter without
        /// storing the reply.
        /// </summary>
        public void ExcaliburHasBackupCreated(BaseModel excaliburResponseReceived)
        {
            Logger.Info("Excalibur HasBackupCreated Response received");
            try
            {
                // The flag is reset first so that every early return and exception leaves it
                // false.
                ApplicationConstant.isExcaliburFirstBackupCreated = false;
                if (excaliburResponseReceived.MetaData == null || excaliburResponseReceived.MessageHeader == null || excaliburResponseReceived.MessageHeader.Message == null)
                {
                    SetSignalForAutoReset(false, null);
                    return;
                }
                if (!excaliburResponseReceived.MessageHeader.Status)
                {
                    SetSignalForAutoReset(false, null);
                    return;
                }
                bool hasBackupExists = excaliburResponseReceived.MessageHeader.Message.ContainsKey(EExcaliburMessage.HasBackupCreated.ToString()) ? Convert.ToBoolean(excaliburResponseReceived.MessageHeader.Message[EExcaliburMessage.HasBackupCreated.ToString()]) : false;
                bool isJobCompleted = excaliburResponseReceived.MessageHeader.Message.ContainsKey(EExcaliburMessage.TakeOver.ToString()) && Convert.ToBoolean(excaliburResponseReceived.MessageHeader.Message[EExcaliburMessage.TakeOver.ToString()]);
                // Both a created backup and TakeOver must be reported before the flag is set.
                if (hasBackupExists && isJobCompleted)
                {
                    ApplicationConstant.isExcaliburFirstBackupCreated = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred while processing HasBackupCreated of excalibur : {0} ", ex.Message));
            }
            // This signal with handshake true and a null reply runs after both success and a
            // caught exception.
            SetSignalForAutoReset(true, null);
        }
        /// <summary>
        /// Checks the result of a snapshot operation and records a newly applied snapshot id. It
        /// releases the waiter with this reply stored, even after an exception.
        /// </summary>
        public void ExcaliburGetSnapshotResult(BaseModel excaliburResponseReceived)
        {
            Logger.Info("Excalibur GetSnapshotResult Response received");
            try
            {
                // Reset first, so that only ProcessApplySnapshotResponse, through
                // UpdateLastSnapshotIdInDB, can set it back to true.
                ApplicationConstant.isExcaliburRepairSuccess = false;
                if (excaliburResponseReceived.MetaData == null || excaliburResponseReceived.MessageHeader == null || excaliburResponseReceived.MessageHeader.Message == null)
                {
                    SetSignalForAutoReset(false, null);
                    return;
                }
                if (!excaliburResponseReceived.MessageHeader.Status)
                {
                    SetSignalForAutoReset(false, null);
                    return;
                }
                string snapStatus = excaliburResponseReceived.MessageHeader.Message.ContainsKey(EExcaliburMessage.SnapshotStatus.ToString()) ? excaliburResponseReceived.MessageHeader.Message[EExcaliburMessage.SnapshotStatus.ToString()].ToString() : string.Empty;
                // The status is matched case-insensitively through ToLower; any other status, or a
                // missing one, leaves the repair flag false.
                if (!string.IsNullOrEmpty(snapStatus) && snapStatus.ToLower().Equals("success"))
                {
                    ProcessApplySnapshotResponse(excaliburResponseReceived);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in initialization of excalibur : {0} ", ex.Message));
            }
            SetSignalForAutoReset(true, excaliburResponseReceived);
        }
        /// <summary>
        /// Stores the space-quota reply like the other simple callbacks.
        /// </summary>
        public void ExcaliburGetSpaceQuota(BaseModel excaliburResponseReceived)
        {
            Logger.Info("Excalibur GetSpaceQuota Response received");
            ProcessExcaliburResponse(excaliburResponseReceived);
        }
        /// <summary>
        /// Stores the apply-snapshot reply that ApplySnapShot reads for JobId and IsRebootRequired.
        /// </summary>
        public void ExcaliburApplySnapshot(BaseModel excaliburResponseReceived)
        {
            Logger.Info("Excalibur ApplySnapshot Response received");
            ProcessExcaliburResponse(excaliburResponseReceived);
        }
        /// <summary>
        /// Reply to the quota request sent from SetSnapshotsSpaceQuotainExcalibur; it also replaces
        /// the stored reply.
        /// </summary>
        public void SetSnapshotsSpaceQuota(BaseModel excaliburResponseReceived)
        {
            Logger.Info("Excalibur SetSnapshotsSpaceQuota Response received");
            ProcessExcaliburResponse(excaliburResponseReceived);
        }
        /// <summary>
        /// Reply to the request sent by SaveExcaliburSettings, stored like the others.
        /// </summary>
        public void ExcaliburSaveSettings(BaseModel excaliburResponseReceived)
        {
            Logger.Info("Excalibur SaveSettings Response received");
            ProcessExcaliburResponse(excaliburResponseReceived);
        }
        /// <summary>
        /// Decides whether a low-space notification should be shown and stores this reply for later
        /// use.
        /// </summary>
        public void ExcaliburFreeBackUpSpace(BaseModel excaliburResponseReceived)
        {
            try
            {
                // Cleared first, so it stays false for malformed replies and when there is enough
                // space.
                ApplicationConstant.IsSpaceNotificationToBeShown = false;
                if (excaliburResponseReceived.MetaData == null || excaliburResponseReceived.MessageHeader == null)
                {
                    SetSignalForAutoReset(false, null);
                    return;
                }
                Logger.Info("Excalibur GetSnapshotsUsedSpace Response received");
                // The reply must be stored before the helper calls below, because they read the
                // field, not the parameter.
                responseFromExcalibur = excaliburResponseReceived;
                string minimumSpace = GetStringValuesFromExcaliburResponse(EExcaliburMessage.MinimumSpaceRequired.ToString(), "12");
                // For example, a minimum of 12288 becomes 12; with 0 reserved and 9 GB free, 9 <
                // 12, so the notification is turned on.
                if (GetTotalFreeSpace() < Math.Round(Convert.ToDouble(minimumSpace)))
                {
                    ApplicationConstant.IsSpaceNotificationToBeShown = true;
                }
                SetSignalForAutoReset(true, excaliburResponseReceived);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in initialization of excalibur : {0} ", ex.Message));
            }
        }

        /// <summary>
        /// Sends a new snapshot space quota. The value is in raw reply units, not GB.
        /// </summary>
        private void SetSnapshotsSpaceQuotainExcalibur(string value)
        {
            Logger.Info("Excalibur SetSnapshotsSpaceQuota called");
            BaseModel setSnapShotQuota = SupportAssistProcessor.FormExcaliburBasicRequest(Utilities.CommandTable.ExcaliburSetSnapShot.Command, Utilities.CommandTable.ExcaliburSetSnapShot.MessageID);
            setSnapShotQuota.MessageHeader.Message[EExcaliburMessage.UserOptedSpace.ToString()] = value;
            SupportAssistProcessor.InitializeExcalibur(setSnapShotQuota);
        }

        /// <summary>
        /// Writes the handshake flag and the stored reply before signalling, so whatever is
        /// released by the signal sees the new values. Passing null clears the stored reply.
        /// </summary>
        private void SetSignalForAutoReset(bool isHandshake, BaseModel excaliburResponseReceived)
        {
            ApplicationConstant.isExcaliburHandshakeDone = isHandshake;
            responseFromExcalibur = excaliburResponseReceived;
            SupportAssistProcessor.SignalExcalburResetEvent();
        }

        /// <summary>
        /// Records the applied snapshot id only when it is non-empty and differs from the saved
        /// one, or when none is saved. For example, saved "A" and reply "A" cause no update, so the
        /// repair flag stays false.
        /// </summary>
        private void ProcessApplySnapshotResponse(BaseModel excaliburResponseReceived)
        {
            string appliedSnapshotID = excaliburResponseReceived.MessageHeader.Message.ContainsKey(EExcaliburMessage.AppliedSnapshotId.ToString()) ? Convert.ToString(excaliburResponseReceived.MessageHeader.Message[EExcaliburMessage.AppliedSnapshotId.ToString()]) : string.Empty;
            if (!string.IsNullOrEmpty(appliedSnapshotID))
            {
                string lastAppliedSnapShotIdInDB = DataAccess.GetAppSettingValue(EAppSetting.LastAppliedSnapShotId);
                if (!string.IsNullOrEmpty(lastAppliedSnapShotIdInDB))
                {
                    if (lastAppliedSnapShotIdInDB.ToString() != appliedSnapshotID)
                    {
                        UpdateLastSnapshotIdInDB(appliedSnapshotID);
                    }
                }
                else
                {
                    UpdateLastSnapshotIdInDB(appliedSnapshotID);
                }
            }
        }
        /// <summary>
        /// This is the only place that sets isExcaliburRepairSuccess to true, so that flag means a
        /// new snapshot id was saved.
        /// </summary>
        private void UpdateLastSnapshotIdInDB(string appliedSnapshotID)
        {
            ApplicationConstant.isExcaliburRepairSuccess = true;
            DataAccess.SaveAppSettingValue(EAppSetting.LastAppliedSnapShotId, appliedSnapshotID, false);
        }

        /// <summary>
        /// Shared by the simple reply callbacks. A malformed reply signals with handshake false and
        /// a null stored reply; otherwise the reply replaces the single stored reply, whichever
        /// command it answers.
        /// </summary>
        private void ProcessExcaliburResponse(BaseModel excaliburResponseReceived)
        {
            try
            {
                if (excaliburResponseReceived.MetaData == null || excaliburResponseReceived.MessageHeader == null)
                {
                    SetSignalForAutoReset(false, null);
                    return;
                }
                SetSignalForAutoReset(true, excaliburResponseReceived);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred while Processing ExcaliburResponse : {0} ", ex.Message));
            }
        }
    }
}
