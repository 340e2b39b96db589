/*
 * Static helpers that the service's message handlers share. They build and send messages to the UI
 * process, to PcDr and to E-support, and they route page redirects back into the workflow engine.
 * They also assemble the init-extension payload that sets the home screen's titles, buttons and
 * tiles, record scan errors and optimization results in the shared scanning state, and write
 * activity logs as JSON files. Collaborators are static settable properties resolved from the
 * Unity container, so a caller can swap them before use, although a few methods resolve
 * HandlerUtilityHelper again and overwrite any swap. Much of the shared state sits on
 * DiagnosticsScanManager.ScanningInfo.BaseInfo, which the serializers, the init builder and the
 * error helpers read or write.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using CommonUtilities;
    using DataAccessLayer;
    using DomainModel;
    using Logger;
    using Unity;
    using Newtonsoft.Json;
    using PcDr.Info;
    using Persistence.Helpers;
    using SecurityUtility;
    using XmlSchemaDefinition.Generated;
    using UtilityFiles;
    using Resources = SupportAssistShared.Resources;
    using ScanController;
    using SupportAssistAgentCore;
    using WorkflowEngine;
    using DiagnosticManager;
    using ErrorCodeHandler;
    using SupportAssistUtilities.Utilities;
    using SupportAssistInfrastructure;
    using Models;

    /// <summary>
    /// Handles exception.
    /// </summary>
    public class HandlerUtility
    {
        /// <summary>
        /// Serializes SetOptimizationResultStatus, so that among its callers two threads cannot
        /// both create the OptimizationResults list, or both add an entry for the same optimization
        /// type after each removed the old one.
        /// </summary>
        private static readonly object Lock = new object();

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HandlerUtility));

        /// <summary>
        /// Cached product type, in which Abeona serves as the not-yet-loaded marker. GetProjectType
        /// queries DataAccess.GetProduct only while this still holds Abeona, so a product that
        /// really is Abeona is looked up again on every call.
        /// </summary>
        private static EProjectType CurrentProjectType = EProjectType.Abeona;

        /// <summary>
        /// Gets or sets DiagnosticsScanManager
        /// </summary>
        public static IDiagnosticsManager DiagnosticsScanManager { get; set; } = UnityResolver.Container.Resolve<IDiagnosticsManager>();

        /// <summary>
        /// Gets or sets the data access.
        /// </summary>
        public static IDataAccess DataAccess { get; set; } = UnityResolver.Container.Resolve<IDataAccess>();

        /// <summary>
        /// Gets or sets the LaunchProcessArguments
        /// </summary>
        public static ILaunchProcessArguments LaunchProcessArguments { get; set; } = UnityResolver.Container.Resolve<ILaunchProcessArguments>();

        /// <summary>
        /// Gets or sets the ServiceWindowLauncher
        /// </summary>
        public static IServiceWindowLauncher ServiceWindowLauncher { get; set; } = UnityResolver.Container.Resolve<IServiceWindowLauncher>();

        /// <summary>
        /// Gets or sets the WorkflowEngineManager
        /// </summary>
        public static IWorkflowEngineManager WorkflowEngineManager { get; set; } = UnityResolver.Container.Resolve<IWorkflowEngineManager>();

        /// <summary>
        /// Gets or sets SupportAssistProcessor
        /// </summary>
        public static ISupportAssistProcessor SupportAssistProcessor { get; set; } = UnityResolver.Container.Resolve<ISupportAssistProcessor>();

        /// <summary>
        /// Gets or sets EntitlementChecker
        /// </summary>
        public static IEntitlementChecker EntitlementChecker { get; set; } = UnityResolver.Container.Resolve<IEntitlementChecker>();

        /// <summary>
        /// Gets or sets HandlerUtilityHelper
        /// </summary>
        public static IHandlerUtilityHelper HandlerUtilityHelper { get; set; } = UnityResolver.Container.Resolve<IHandlerUtilityHelper>();

        /// <summary>
        /// Gets or sets supportAssistHelper
        /// </summary>
        public static ISupportAssistHelper SupportAssistHelper { get; set; } = UnityResolver.Container.Resolve<ISupportAssistHelper>();

        /// <summary>
        /// Gets or sets MessageTracker
        /// </summary>
        public static IMessageTracker MessageTracker { get; set; } = UnityResolver.Container.Resolve<MessageTracker>();

        /// <summary>
        /// Gets or sets ApplicationErrorHandler
        /// </summary>
        public static IApplicationErrorHandler ApplicationErrorHandler { get; set; } = UnityResolver.Container.Resolve<ApplicationErrorHandler>();

        /// <summary>
        /// The API call for getting the active console session ID
        /// </summary>
        /// <returns>returns the active console session ID</returns>
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Checks whether ui is open and sends response
        /// </summary>
        /// <param name="response">BaseModel instance</param>
        public static void CheckUIOpenAndSendResponse(BaseModel response)
        {
          // Sends only when both conditions hold: the manager's launch context is one of the
          // user-visible contexts listed in IsUserInteractableLaunchContext, and a UIProcess
          // client is connected. In every other case the response is dropped without queueing or
          // logging.
          if (HandlerUtility.IsUserInteractableLaunchContext() && HandlerUtility.WorkflowEngineManager.SessionManager.IsClientConnected(ClientSource.UIProcess))
          {
            HandlerUtility.WorkflowEngineManager.SendResponse(response);
          }
        }

        /// <summary>
        /// Gets Device Details
        /// </summary>
        /// <param name="deviceId">device id</param>
        /// <param name="enumeratedDevices">enumerated device</param>
        /// <returns>returns device details</returns>
        public static Device GetDeviceDetails(string deviceId, Device enumeratedDevices)
        {
          // Depth-first, pre-order search of the device tree: a node is tested before its
          // children, and the children are tried in list order. A null node ends only that branch.
          // For a root A with children B (which has child C) and D, a search for D visits A, B, C
          // and then D, and with duplicate IDs the first one met in that order wins.
          if (enumeratedDevices == null)
          {
            return null;
          }

          // String == is an ordinal, case-sensitive comparison, so IDs that differ only in letter
          // case do not match.
          if (enumeratedDevices.DeviceID == deviceId)
          {
            return enumeratedDevices;
          }

          if (enumeratedDevices.Devices != null)
          {
            // The result of each recursive call is returned as soon as it is non-null, which stops
            // the walk at the first match without visiting the remaining siblings.
            foreach (Device device in enumeratedDevices.Devices)
            {
              Device deviceInfo = GetDeviceDetails(deviceId, device);
              if (deviceInfo != null)
              {
                return deviceInfo;
              }
            }
          }

          return null;
        }

        /// <summary>
        /// Serialize to Message Details
        /// </summary>
        /// <param name="data">model data</param>
        /// <param name="scanType">scan type</param>
        /// <param name="fileName">file name</param>
        public static void SerializeMessageDetails(BaseModel data, DiagnosticManager.ScanType scanType, string fileName)
        {
          // The outer catch swallows any failure in choosing the folder, reading the current
          // scanning ID or creating directories, and logs it. Callers therefore never see an
          // exception and get no sign that nothing was written.
          try
          {
            string folderName = string.Empty;
            string activityLogFolderPath = string.Empty;
            // Scan types without a case leave folderName empty. Path.Combine skips empty segments,
            // so their logs go straight under the software activity-log root, in a folder named
            // after the scanning ID.
            switch (scanType)
            {
              case DiagnosticManager.ScanType.CleanFiles:
                folderName = "CleanFiles";
                break;
              case DiagnosticManager.ScanType.TunePerformance:
                folderName = "Performance";
                break;
              case DiagnosticManager.ScanType.OptizeNetwork:
                folderName = "Network";
                break;
              case DiagnosticManager.ScanType.VirusScan:
                folderName = "AV";
                break;
              case DiagnosticManager.ScanType.DIY:
                folderName = "DIY";
                break;
            }

            // The layout is root, then the scan-type folder, then the current scanning ID. For
            // example, a TunePerformance scan writes into root\Performance\<ScanninID>, so every
            // message from one scan shares a folder.
            activityLogFolderPath = Path.Combine(HandlerUtilityHelper.GetSoftwareActivityLogPath(), folderName, DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID);
            if (!Directory.Exists(activityLogFolderPath))
            {
              Directory.CreateDirectory(activityLogFolderPath);
            }

            // The stamp is local time with twenty digits, from year to millionths of a second, so
            // repeated calls within one scan normally get separate files. Because of the append
            // mode below, a name that does come up twice gets an extra line in its existing file.
            string activityLogFileName = fileName + "_" + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".json";
            // Only MessageDetails is written, not the whole model, so metadata and headers never
            // reach the activity log.
            string activityLog = JsonConvert.SerializeObject(data.MessageDetails);
            try
            {
              // File.AppendText creates the file if it is missing. The inner catch logs the
              // exception together with its inner exception and keeps the failure from reaching
              // the outer handler.
              using (StreamWriter stream = File.AppendText(Path.Combine(activityLogFolderPath, activityLogFileName)))
              {
                stream.WriteLine(activityLog);
                stream.Close();
                Logger.Info(string.Format("ActivityLog file created {0}", activityLogFileName));
              }
            }
            catch (Exception ex)
            {
              Logger.Error(ex.ToString() + Environment.NewLine + ex.InnerException?.ToString());
            }
          }
          catch (Exception ex)
          {
            Logger.Error("Exception occurred in while processing SerializeMessageDetails: ", ex);
          }
        }

        /// <summary>
        /// Serialize to Hardware Message Details
        /// </summary>
        /// <param name="data">data to be serialize</param>
        public static void SerializeHarwareMessageDetails(BaseModel data)
        {
          try
          {
            // A null or empty MessageDetails returns before any folder or file is touched, so an
            // empty hardware message leaves no trace on disk.
            if (data.MessageDetails == null || data.MessageDetails.Count <= 0)
            {
              return;
            }

            // The hardware log has its own root from the helper and no scan-type or scanning-ID
            // subfolders, unlike the software log above.
            string activityLogFolderPath = HandlerUtilityHelper.GetHardwareActivityLogPath();
            if (!Directory.Exists(activityLogFolderPath))
            {
              Directory.CreateDirectory(activityLogFolderPath);
            }

            string activityLog = JsonConvert.SerializeObject(data.MessageDetails);

            // All hardware messages go to one fixed file. Each call appends one line of the form
            // "ActivityLog":<serialized MessageDetails>, so the file grows by one such line per
            // call and is never truncated here.
            using (StreamWriter stream = File.AppendText(Path.Combine(activityLogFolderPath, "HardwareScanActivity.json")))
            {
              stream.WriteLine("\"ActivityLog\":" + activityLog);
              stream.Close();
              Logger.Info(string.Format("HardwareActivityLogs file created or data appended {0}", "HardwareScanActivity.json"));
            }
          }
          catch (Exception ex)
          {
            HandlerUtility.Logger.Error("Error occured while processing SerializeHarwareMessageDetails: " + ex.Message);
          }
        }

        /// <summary>
        /// Get Launch Context From Model
        /// </summary>
        /// <param name="model">BaseModel instance</param>
        /// <returns>LaunchContext</returns>
        public static LaunchContext GetLaunchContextFromModel(BaseModel model)
        {
          // The checks run in a fixed order and the first match wins. A missing model or MetaData,
          // or Source None, gives None. A UI source is resolved here and returns at once, and a
          // SupportContentService source is tested against three message shapes. Every other
          // source, or an unmatched SupportContentService message, falls through to the
          // product-type default at the end.
          if (model?.MetaData == null || model.MetaData.Source == ClientSource.None)
          {
            return LaunchContext.None;
          }

          Logger.Info("ClientSource recieved from model as " + model.MetaData.Source.ToString());
          // Source is logged before branching, so the log shows which source produced the context
          // even when the result is a default.
          if (model.MetaData.Source == ClientSource.UIProcess)
          {
            // The command test is case-insensitive, so "FromWeb" and "fromweb" both match. It runs
            // only when MessageID is non-null, and it reads Command without a null check.
            if (model.MessageHeader != null && model.MessageHeader.MessageID != null && model.MessageHeader.Command.ToLower().Contains("fromweb"))
            {
                return LaunchContext.TechDirectCommandContext;
            }

            return LaunchContext.FromUI;
          }

          if (model.MetaData.Source == ClientSource.SupportContentService)
          {
            // The MessageID has to equal "TechDirectScan" exactly, in ordinal comparison. Only
            // when that fails is the running factory checked, so a TechDirect factory in progress
            // turns any SupportContentService message into TechDirectScan.
            if (((model.MessageHeader != null && model.MessageHeader.MessageID != null) && model.MessageHeader.MessageID.Equals("TechDirectScan")) || CheckIfCurrentRunningFactoryIsTD())
            {
              return LaunchContext.TechDirectScan;
            }

            // The key test and the value test are separate. The message needs a LaunchContext key,
            // but "DDV" may sit under any key in the dictionary for the StriderFlow context to be
            // chosen.
            if (model.MessageHeader != null && model.MessageHeader.Message != null && model.MessageHeader.Message.ContainsKey("LaunchContext") && model.MessageHeader.Message.ContainsValue("DDV"))
            {
              return LaunchContext.StriderFlow;
            }

            // ContainsValue compares with object.Equals, so it matches only a value stored as the
            // EDriverScanType enum itself. A string or number with the same name or value does not
            // compare equal.
            if (model.MessageHeader != null && model.MessageHeader.Message != null && model.MessageHeader.Message.ContainsKey("DriverScanType") && model.MessageHeader.Message.ContainsValue(EDriverScanType.DownloadAndRemediate))
            {
              return LaunchContext.DeployedSystemScan;
            }
          }

          // Reached for sources such as PcDr, or for an unmatched SupportContentService message.
          // For example, a PcDr-sourced model on a Toast product gives DeployedSystemScan, and the
          // same model on any other product gives DeployedSystemFlow.
          if (GetProjectType() == EProjectType.Toast)
          {
            return LaunchContext.DeployedSystemScan;
          }

          return LaunchContext.DeployedSystemFlow;
        }

        /// <summary>
        /// Get next flow step.
        /// </summary>
        /// <param name="root">flow runner</param>
        /// <returns>returns next flow step</returns>
        public static IFlowRunner GetNextFlowStepFromRoot(IFlowRunner root)
        {
          if (root == null)
          {
            return null;
          }

          IFlowRunner flowRunner = root;
          // The chain is walked from the root, and the first step not yet started is returned.
          // Null means every step has started.
          do
          {
            // Only the New status counts. A step that is running or has finished is passed over,
            // so the result is the first step not yet begun, which is not necessarily the step
            // currently executing.
            if (flowRunner.FlowStatus == FlowExecutionStatus.New)
            {
              return flowRunner;
            }

            flowRunner = flowRunner.Sucessor;
          }
          while (flowRunner != null);

          return null;
        }

        /// <summary>
        /// Construct FlowRunner.
        /// </summary>
        /// <param name="predecessor">previous flow runner</param>
        /// <param name="flowRunner">flow runner</param>
        /// <param name="launchContext">launch context</param>
        /// <param name="spepStringBuilder">string builder</param>
        public static void ConstructFlowRunner(IFlowRunner predecessor, IFlowRunner flowRunner, LaunchContext launchContext, StringBuilder spepStringBuilder)
        {
          // Called once per step in chain order, passing the previous runner each time. For
          // example, calls with (null, A), (A, B) and (B, C) link A, then B, then C, and leave the
          // builder holding "A->B->C". A null runner leaves both the chain and the builder
          // unchanged.
          if (flowRunner == null)
          {
            return;
          }

          // Each runner captures the TriggerScanInfo the manager holds at the moment of
          // construction, together with the launch context the caller passes.
          flowRunner.TriggerScanInfo = DiagnosticsScanManager.TriggerScanInfo;
          flowRunner.LaunchContext = launchContext;
          // Clearing Sucessor makes the new runner the tail, so a runner reused from an earlier
          // chain cannot drag its old successors along.
          flowRunner.Sucessor = null;
          if (predecessor != null)
          {
            predecessor.Sucessor = flowRunner;
          }

          // "->" is prepended only when the builder already has non-whitespace text. The first
          // step name is therefore written bare, and a builder that holds only spaces counts as
          // empty.
          spepStringBuilder.Append(spepStringBuilder.ToString().Trim().Length > 0 ? "->" + flowRunner.FlowName.ToString() : flowRunner.FlowName.ToString());
        }

        /// <summary>
        /// Construct the INITEXTENSION Message
        /// </summary>
        /// <param name="response">response instance</param>
        /// <param name="flowStatus">flow Status</param>
        /// <param name="isRunAll">is isRunAll</param>
        /// <returns>message response</returns>
        public static BaseModel ConstructInitExtensionMessage(BaseModel response, AlertFlowStatus flowStatus = null, bool isRunAll = false)
        {
            // The payload is built in stages. The method first gathers stored state, then computes
            // the title, subtitle and buttons from hardware status. For admins, antivirus and
            // driver results may override that title, and then a supplied flowStatus (the combo
            // title) may override it again. Only after that is every key added to
            // response.MessageHeader.Message with Add, so the dictionary must exist and must not
            // already hold any of these keys.
            Logger.Info("Get appsettingvalue for userconsent");
            // The helper is resolved from the container again on each call, which replaces
            // whatever HandlerUtilityHelper held before, including a swapped-in instance.
            HandlerUtilityHelper = UnityResolver.Container.Resolve<IHandlerUtilityHelper>();
            FeaturesBasedOnPrivilege features =  HandlerUtilityHelper.GetFeaturesBasedOnPrivilege();

            // An empty setting means consent was never recorded. The block below may default it,
            // and the consent key is later sent as true only for the exact text "TRUE".
            string userConsent = DataAccess.GetAppSettingValue(EAppSetting.UserConsent);

            Warranty warranty = DataAccess.GetWarranty();

            DSSSubscription subscription = HandlerUtilityHelper.GetActiveDSSSubscription();

            // Consent is defaulted only when nothing is stored and a warranty exists. It also
            // needs an Active or Expiring warranty, or a subscription whose end is not yet past
            // and whose status is "Active" in any letter case. For example, an expired warranty
            // plus a subscription ending tomorrow with status "active" stores "TRUE". A stored
            // "FALSE" is never overwritten.
            if (string.IsNullOrEmpty(userConsent) && warranty != null)
            {
                if (warranty.Status == EWarrantyStatus.Active || warranty.Status == EWarrantyStatus.Expiring || (subscription != null && subscription.EndDate >= DateTime.Now && string.Compare(subscription.Status, "Active", true) == 0))
                {
                    Logger.Info("Setting default value of UserConsent as true.");
                    userConsent = "TRUE";
                    DataAccess.SaveAppSettingValue(EAppSetting.UserConsent, "TRUE", false);
                }
            }

            string isPrivacyDownload = DataAccess.GetAppSettingValue(EAppSetting.PrivacyDownload);

            bool isBatteryAlert;
            bool isAnyBatteryAlert = false;
            // One call returns the hardware status and both battery flags. isBatteryAlert is the
            // value that is later passed as isValidAlertToProcess to GetTitle, GetSubTitle,
            // GetPrimaryButton and GetHwTileButton.
            EHardwareStatus hwStatus = DataAccess.GetHardWareStatus(out isBatteryAlert, out isAnyBatteryAlert);
            bool isShowSkip = DataAccess.IsShowSkip();
            string newTitleCode = string.Empty;
            bool isCasePresent = DataAccess.IsCaseExist();
            // The title is computed once from hardware state. The admin block and the flowStatus
            // block below then overwrite it in that order, so the later block wins when both
            // apply.
            string titleCode = GetTitle(hwStatus, isShowSkip, isBatteryAlert, isCasePresent);
            // The title status starts as the ETitleStatus member with the same name as the
            // hardware status, so the two enums have to share those names.
            ETitleStatus title = EnumUtility<ETitleStatus>.Parse(hwStatus.ToString());
            ETitleStatus newTitle = ETitleStatus.Normal;
            string newSubtitle = string.Empty;

            string subTitle = GetSubTitle(hwStatus, isShowSkip, titleCode, isBatteryAlert, isAnyBatteryAlert);
            bool isTitleBringToNormal = false;

            bool subscriptionEnabled = (warranty != null) ? warranty.SubscriptionEnabled : false;

            string scanPupFixType = DataAccess.GetAppSettingValue(EAppSetting.PupFixScanType);
            List<PrepDetails> prepDetails = DataAccess.GetPrepDetails();
            SoftwareScanLastScanTime softwareScanTimes = DataAccess.GetLastTimesOfScans();
            SoftwareScanLastScanTime softwareScanUnformattedTimes = DataAccess.GetLastUnformattedTimesOfScans();
            // Without the drivers feature the record stays null. The driver counts are then sent
            // as 0, the driver scan date is left blank, and the driver branch of the title logic
            // is skipped.
            SoftwareScanLastScanTime driverScanTime = features.GetDriversAndDownloads ? DataAccess.GetDnDLastScanRecord() : null;
            SoftwareScanLastScanTime virusScanTime = DataAccess.GetAntivirusLastScanRecord();
            EPrimaryButton primaryButton = GetPrimaryButton(isBatteryAlert, isShowSkip);
            // This counts how many separate conditions compete for the title: a battery alert or
            // skip state counts once, pending antivirus items once, and pending drivers once. The
            // last two are counted only for admins, and a total above one selects the combined
            // title.
            int titleEnabled = 0;
            if (isBatteryAlert || isShowSkip)
            {
              titleEnabled++;
            }

            if (HandlerUtilityHelper.IsCurrentUserAdmin())
            {
              // Only the softwareScanTimes record is read here. The AVFixCount reset further down
              // changes a different record, virusScanTime, so it never affects this title choice.
              if (softwareScanTimes != null && softwareScanTimes.AVFixCount > 0)
              {
                titleEnabled++;
                if (!(isBatteryAlert || isCasePresent))
                {
                  titleCode = "Title_1008";
                  subTitle = string.Empty;
                  title = ETitleStatus.Critical;
                }
              }

              // The driver block runs after the antivirus block, so when both apply it overwrites
              // Title_1008 with Title_1007. The count then reaches at least two, and the
              // combined-title rule below replaces both.
              if (driverScanTime != null)
              {
                if ((driverScanTime.DriverCritical > 0) || (driverScanTime.DriverRecommended > 0))
                {
                  titleEnabled++;
                  if (!(isBatteryAlert || isCasePresent))
                  {
                      titleCode = "Title_1007";
                      subTitle = "SubTitle_6";
                      if (driverScanTime.DriverCritical > 0)
                      {
                          title = ETitleStatus.Critical;
                      }
                      else
                      {
                          title = ETitleStatus.Recommended;
                      }
                  }
                }
              }

              // For example, AVFixCount 3 and DriverCritical 1 with no battery alert give a count
              // of 2, so the title is Title_1000 with an empty subtitle and Critical status. A
              // battery alert plus antivirus items also makes 2 and gives Title_1000, but the
              // status then stays the one taken from hardware status.
              if (titleEnabled > 1)
              {
                titleCode = "Title_1000";
                subTitle = string.Empty;
              }
            }

            // Combo Title scenario
            if (flowStatus != null)
            {
                // In the combo case a nonzero flowStatus title code pushes the computed title into
                // newTitleCode and puts "Title_" plus that code in titleCode. With code 0,
                // titleCode is kept and newTitleCode stays empty.
                isTitleBringToNormal = flowStatus.IsTitleBringsToNormal;
                if (flowStatus.TitleCode != 0)
                {
                    newTitleCode = titleCode;
                    titleCode = "Title_" + flowStatus.TitleCode;
                }
                // For example, TitleCode 12 with bring-to-normal set and a computed Critical
                // "Title_1007" yields newTitleCode "Title_1007", titleCode "Title_12", newTitle
                // Critical and title Normal.
                if (isTitleBringToNormal)
                {
                  newTitle = title;

                  // either update all 4 or show combo messages with 3 categories.
                  if (flowStatus.TitleCode < 1000)
                  {
                    title = ETitleStatus.Normal;
                  }
                }
                // Codes of 1000 and above force Critical whatever the bring-to-normal flag says.
                // Codes below 1000 leave the status alone unless bring-to-normal is set.
                if (flowStatus.TitleCode >= 1000)
                {
                  title = ETitleStatus.Critical;
                }

                // Title codes 1005 and 1006 are the only ones that replace the primary button, and
                // they set it to ContactSupport.
                if (flowStatus.TitleCode == 1005 || flowStatus.TitleCode == 1006)
                {
                    primaryButton = EPrimaryButton.ContactSupport;
                }

                // The subtitle swap happens whenever flowStatus is given, even when TitleCode is
                // 0. The computed subtitle moves to newSubtitle, and the flow's SubTitleCode
                // becomes the subtitle.
                newSubtitle = subTitle;
                subTitle = flowStatus.SubTitleCode;
            }

            // Evaluation short-circuits, so ShowManualCase queries storage only when the button is
            // FirstScan and this is a run-all call. Commercial feature sets never get RanSFLonce.
            if ((primaryButton == EPrimaryButton.FirstScan) && isRunAll && ShowManualCase() && (!features.IsCommercial))
            {
                primaryButton = EPrimaryButton.RanSFLonce;
            }

            // From here on the fixed payload keys are added. A duplicate key or a missing Message
            // dictionary aborts the build before the feature mapping update at the end.
            response.MessageHeader.Message.Add(EInitExtensionDetails.SubscriptionEnabled.ToString(), subscriptionEnabled);
            response.MessageHeader.Message.Add(EInitExtensionDetails.UserConsent.ToString(), userConsent == "TRUE");
            // An unset PrivacyDownload counts as true. Otherwise Convert.ToBoolean accepts only
            // "true" or "false" (in any case, with surrounding spaces) and throws for anything
            // else.
            response.MessageHeader.Message.Add(EInitExtensionDetails.PrivacyDownload.ToString(), (string.IsNullOrEmpty(isPrivacyDownload) || Convert.ToBoolean(isPrivacyDownload)));
            response.MessageHeader.Message.Add(EInitExtensionDetails.Title.ToString(), titleCode);
            response.MessageHeader.Message.Add(EInitExtensionDetails.NewTitle.ToString(), newTitleCode);
            response.MessageHeader.Message.Add(EInitExtensionDetails.NewSubTitle.ToString(), newSubtitle);
            response.MessageHeader.Message.Add(EInitExtensionDetails.NewTitleStatus.ToString(), newTitle);
            response.MessageHeader.Message.Add(EInitExtensionDetails.SubTitle.ToString(), subTitle);
            response.MessageHeader.Message.Add(EInitExtensionDetails.TitleStatus.ToString(), title);
            response.MessageHeader.Message.Add(EInitExtensionDetails.TitleBringToNormal.ToString(), isTitleBringToNormal);
            response.MessageHeader.Message.Add(EInitExtensionDetails.PrimaryButton.ToString(), primaryButton);
            response.MessageHeader.Message.Add(EInitExtensionDetails.SecondaryButton.ToString(), GetSecondaryButton(primaryButton, hwStatus, isShowSkip));

            string hwLastScanDate = string.Empty;
            // The PupFixScanType setting is read here as a Unix timestamp string, and
            // Convert.ToInt64 throws if it is not numeric.
            if (!string.IsNullOrEmpty(scanPupFixType))
            {
                hwLastScanDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(scanPupFixType)).ToString();
            }

            // The date makes a round trip: timestamp to DateTime, then ToString and
            // Convert.ToDateTime under the thread culture, then "MM/dd/yyyy". The slashes in that
            // format are the current culture's date separator, so the text can differ by culture.
            response.MessageHeader.Message.Add(EInitExtensionDetails.LastHwScanTime.ToString(), (string.IsNullOrEmpty(scanPupFixType)) ? string.Empty : Convert.ToDateTime(hwLastScanDate).ToString("MM/dd/yyyy"));

            string cleanFilesLastScanDate = string.Empty;
            if (softwareScanTimes != null && !string.IsNullOrEmpty(softwareScanTimes.CleanFilesLastScanTime))
            {
                cleanFilesLastScanDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(softwareScanTimes.CleanFilesLastScanTime)).ToString();
            }

            // The value comes from the formatted record, but it is sent only if the unformatted
            // record also exists. With either record missing the field is empty. The same rule
            // holds for the tune-up, network and virus dates below.
            response.MessageHeader.Message.Add(EInitExtensionDetails.LastCleanFilesTime.ToString(), (softwareScanTimes != null && softwareScanUnformattedTimes != null && !string.IsNullOrEmpty(softwareScanTimes.CleanFilesLastScanTime)) ? Convert.ToDateTime(cleanFilesLastScanDate).ToString("MM/dd/yyyy") : string.Empty);

            string performanceLastScanDate = string.Empty;
            if (softwareScanTimes != null && !string.IsNullOrEmpty(softwareScanTimes.TunePerformanceLastScanTime))
            {
                performanceLastScanDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(softwareScanTimes.TunePerformanceLastScanTime)).ToString();
            }

            response.MessageHeader.Message.Add(EInitExtensionDetails.LastPcTuneUpTime.ToString(), (softwareScanTimes != null && softwareScanUnformattedTimes != null && !string.IsNullOrEmpty(softwareScanTimes.TunePerformanceLastScanTime)) ? Convert.ToDateTime(performanceLastScanDate).ToString("MM/dd/yyyy") : string.Empty);

            string networkLastScanDate = string.Empty;
            if (softwareScanTimes != null && !string.IsNullOrEmpty(softwareScanTimes.OptimizeNetworkLastScanTime))
            {
                networkLastScanDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(softwareScanTimes.OptimizeNetworkLastScanTime)).ToString();
            }

            response.MessageHeader.Message.Add(EInitExtensionDetails.LastNetworkOptimizationTime.ToString(), (softwareScanTimes != null && softwareScanUnformattedTimes != null && !string.IsNullOrEmpty(softwareScanTimes.OptimizeNetworkLastScanTime)) ? Convert.ToDateTime(networkLastScanDate).ToString("MM/dd/yyyy") : string.Empty);

            Logger.Info("IsPupFixValid : " + DiagnosticsScanManager.ScanningInfo.BaseInfo.IsPupFixValid.ToString());

            string virusScanDate = string.Empty;
            if (softwareScanTimes != null && !string.IsNullOrEmpty(softwareScanTimes.AntiVirusLastScanTime))
            {
                virusScanDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(softwareScanTimes.AntiVirusLastScanTime)).ToString();
            }

            response.MessageHeader.Message.Add(EInitExtensionDetails.LastVirusScanTime.ToString(), (softwareScanTimes != null) && (softwareScanUnformattedTimes != null) && (!string.IsNullOrEmpty(softwareScanTimes.AntiVirusLastScanTime)) ? Convert.ToDateTime(virusScanDate).ToString("MM/dd/yyyy") : string.Empty);

            // Freshness states come from the unformatted times, with none giving Default. The
            // hardware state instead parses hwLastScanDate, the culture-formatted string built
            // above.
            response.MessageHeader.Message.Add(EInitExtensionDetails.LastCleanFilesState.ToString(), softwareScanUnformattedTimes != null ? GetLastScanState(softwareScanUnformattedTimes.CleanFilesLastScanTime) : LastScanState.Default);
            response.MessageHeader.Message.Add(EInitExtensionDetails.LastHwScanState.ToString(), string.IsNullOrEmpty(scanPupFixType) ? LastScanState.Default : GetLastScanState(hwLastScanDate));
            response.MessageHeader.Message.Add(EInitExtensionDetails.LastPcTuneUpState.ToString(), softwareScanUnformattedTimes != null ? GetLastScanState(softwareScanUnformattedTimes.TunePerformanceLastScanTime) : LastScanState.Default);
            response.MessageHeader.Message.Add(EInitExtensionDetails.LastNetworkOptimizationState.ToString(), softwareScanUnformattedTimes != null ? GetLastScanState(softwareScanUnformattedTimes.OptimizeNetworkLastScanTime) : LastScanState.Default);
            response.MessageHeader.Message.Add(EInitExtensionDetails.LastVirusScanState.ToString(), softwareScanUnformattedTimes != null ? GetLastScanState(softwareScanUnformattedTimes.AntiVirusLastScanTime) : LastScanState.Default);

            DateTime driverScanTimeInDateFormat;
            // Unlike the other dates, DriversLastScanTime is parsed directly as date text rather
            // than converted from a Unix timestamp. Text that fails to parse gives an empty field
            // instead of an exception.
            response.MessageHeader.Message.Add(EInitExtensionDetails.LastDriversScanTime.ToString(), (driverScanTime != null) && (softwareScanUnformattedTimes != null) && (!string.IsNullOrEmpty(driverScanTime.DriversLastScanTime)) && DateTime.TryParse(driverScanTime.DriversLastScanTime, out driverScanTimeInDateFormat) ? driverScanTimeInDateFormat.ToString("MM/dd/yyyy") : string.Empty);
            response.MessageHeader.Message.Add(EInitExtensionDetails.DriverRecommended.ToString(), (driverScanTime != null) ? driverScanTime.DriverRecommended : 0);
            response.MessageHeader.Message.Add(EInitExtensionDetails.DriverCritical.ToString(), (driverScanTime != null) ? driverScanTime.DriverCritical : 0);
            response.MessageHeader.Message.Add(EInitExtensionDetails.DriverOptional.ToString(), (driverScanTime != null) ? driverScanTime.DriverOptional : 0);
            response.MessageHeader.Message.Add(EInitExtensionDetails.LastDriverScanState.ToString(), softwareScanUnformattedTimes != null ? GetLastScanState(softwareScanUnformattedTimes.DriversLastScanTime) : LastScanState.Default);

            // Each approximate time is the first matching prep step's ApproxTime, or null if no
            // step matches. When prepDetails itself is null, all four keys are absent from the
            // payload instead of being set to null.
            if (prepDetails != null)
            {
              response.MessageHeader.Message.Add(EInitExtensionDetails.CleanFilesApproxTime.ToString(), prepDetails.FirstOrDefault(x => x.PrepType == EPrepStep.FileCleanup.ToString()) == null ? null : prepDetails.FirstOrDefault(x => x.PrepType == EPrepStep.FileCleanup.ToString()).ApproxTime);
              response.MessageHeader.Message.Add(EInitExtensionDetails.PcTuneUpApproxTime.ToString(), prepDetails.FirstOrDefault(x => x.PrepType == EPrepStep.PerformanceTuneup.ToString()) == null ? null : prepDetails.FirstOrDefault(x => x.PrepType == EPrepStep.PerformanceTuneup.ToString()).ApproxTime);
              response.MessageHeader.Message.Add(EInitExtensionDetails.NetworkOptimizationApproxTime.ToString(), prepDetails.FirstOrDefault(x => x.PrepType == EPrepStep.NetworkTuneup.ToString()) == null ? null : prepDetails.FirstOrDefault(x => x.PrepType == EPrepStep.NetworkTuneup.ToString()).ApproxTime);
              response.MessageHeader.Message.Add(EInitExtensionDetails.VirusScanApproxTime.ToString(), prepDetails.FirstOrDefault(x => x.PrepType == EPrepStep.VirusScan.ToString()) == null ? null : prepDetails.FirstOrDefault(x => x.PrepType == EPrepStep.VirusScan.ToString()).ApproxTime);
            }

            Logger.Info(string.Format("Pup fix valid: {0} AVFixCount: {1} AV Scan JobID: {2} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.IsPupFixValid, virusScanTime?.AVFixCount, DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.AntiVirusScanSubmission)));
            // The reset changes only the in-memory record fetched for this call and is not saved
            // here. Once applied, it sends AVFixCount 0 and keeps the fix count from pushing the
            // antivirus tile into Error.
            if (virusScanTime != null && (!DiagnosticsScanManager.ScanningInfo.BaseInfo.IsPupFixValid || GetAntiVirusAvailability() == 1))
            {
              virusScanTime.AVFixCount = 0;
            }

            // When no tile button is shown, the hardware tile reports OK whatever the real status
            // is.
            ETileButton buttonType = GetHwTileButton(isBatteryAlert, isShowSkip);
            response.MessageHeader.Message.Add(EInitExtensionDetails.HwTileStatus.ToString(), buttonType == ETileButton.None ? EHardwareStatus.OK : hwStatus);
            response.MessageHeader.Message.Add(EInitExtensionDetails.HwTileButton.ToString(), buttonType);

            response.MessageHeader.Message.Add(EInitExtensionDetails.AVFixCount.ToString(), (virusScanTime != null) ? virusScanTime.AVFixCount : 0);
            // The tile is Error when there are pending items or detected viruses and availability
            // is not 1, and Normal otherwise. With no antivirus record it is an empty string
            // rather than a status.
            response.MessageHeader.Message.Add(EInitExtensionDetails.AVTileStatus.ToString(), virusScanTime != null ? ((virusScanTime.AVFixCount != 0 || virusScanTime.VirusCount != 0) && GetAntiVirusAvailability() != 1) ? EAVTileStatus.Error.ToString() : EAVTileStatus.Normal.ToString() : string.Empty);
            // Software optimization and hardware troubleshooting share one rule. They are enabled
            // with no tile button, or on the browse-for-case button when hardware is Error and not
            // in skip state.
            response.MessageHeader.Message.Add(EInitExtensionDetails.SwOptimizationEnabled.ToString(), (buttonType == ETileButton.None) || (buttonType == ETileButton.BrowseForCase && hwStatus == EHardwareStatus.Error && !isShowSkip));
            response.MessageHeader.Message.Add(EInitExtensionDetails.AVScan.ToString(), GetAntiVirusAvailability());
            response.MessageHeader.Message.Add(EInitExtensionDetails.UserConsentAvailability.ToString(), HandlerUtilityHelper.GetUserConsentAvailability());
            response.MessageHeader.Message.Add(EInitExtensionDetails.DriverTileHoverText.ToString(), string.Empty);
            // Hover text 3 goes with the operational button, 2 with browse-for-case, and 1 with no
            // button.
            response.MessageHeader.Message.Add(EInitExtensionDetails.HwTileHoverText.ToString(), (buttonType == ETileButton.OperationalHwButton) ? "TileHoverText_3" : (buttonType == ETileButton.BrowseForCase) ? "TileHoverText_2" : "TileHoverText_1");
            response.MessageHeader.Message.Add(EInitExtensionDetails.AVTileHoverText.ToString(), string.Empty);
            response.MessageHeader.Message.Add(EInitExtensionDetails.TroubleshootingHwEnabled.ToString(), (buttonType == ETileButton.None) || (buttonType == ETileButton.BrowseForCase && hwStatus == EHardwareStatus.Error && !isShowSkip));
            response.MessageHeader.Message.Add(EInitExtensionDetails.UILaunch.ToString(), HandlerUtilityHelper.IsUILaunch());
            response.MessageHeader.Message.Add(EInitExtensionDetails.FeaturesBasedOnPrivilege.ToString(), features);
            // The history summary covers the last 90 days up to now. GetHistorySummary takes the
            // earlier date first.
            DateTime endTime = DateTime.Now.AddDays(-90);
            DateTime currentTime = DateTime.Now;
            response.MessageHeader.Message.Add(EInitMessage.HistorySummary.ToString(), GetHistorySummary(endTime,currentTime));
            // The feature mapping update runs last, after every key above is in place.
            DiagnosticsScanManager.FeatureMappingsHelper.UpdateFeatureMappingInfo(response, FeaturePage.Init);
            return response;
        }

        /// <summary>
        /// Construct the Migration Entitlement Details
        /// </summary>
        /// <returns>MigrationEntitlementDetails</returns>
        public static MigrationEntitlementDetails ConstructCDMEntitlementDetails()
        {
            // Thin wrapper, so it returns whatever the entitlement lookup gives, including null
            // when that lookup failed and logged an exception.
            return GetDataMigrationEntitlement();
        }

        /// <summary>
        /// Get Summary Description
        /// </summary>
        /// <param name="cruIsChecked">To decide whether CRU is checked or not </param>
        /// <param name="FRUMailIn">To decide whether FRU or mail in happend </param>
        /// <param name="caseID">Optional parameter,incase of takeover it  will hold the taken over case number, so that only that case's component will be considered for message creation.</param>
        /// <param name="isTakeOver">Passed as true in case of takeover.</param>
        /// <returns>Returns the summary message</returns>
        public static object GetSummaryDescription(bool cruIsChecked, out bool FRUMailIn, String caseID = "", bool isTakeOver = false)
        {
            // The result is a list of CruDetails typed as object, or null when the alert lookup
            // itself returns null. The rules below are tried in order and the first that matches
            // returns two entries, so ordering decides which message wins when several alerts
            // qualify. FRUMailIn is set to true on just one path.
            Logger.Info("GetAlertDetailsForProcess");

            FRUMailIn = false;

            List<Alert> Alertdetails = new List<Alert>();
            // The takeover source is used when a case ID is given or isTakeOver is true. Only the
            // empty-ID, non-takeover call reads ordinary processed alerts.
            if (caseID == "" && !isTakeOver)
            {
                Alertdetails = DataAccess.GetAlertDetailsForProcess(false);
            }
            else
            {
                // Alert takeover case
                Alertdetails = DataAccess.GetAlertDetailsForTakeOverNotificationProcess();
            }
            bool isCruCheckBoxChecked = cruIsChecked;

            CruDetails finalMessage = null;
            List<CruDetails> summaryDescriptionMessages = new List<CruDetails>();

            // A null alert list returns null, while an empty list goes on to the SR check and
            // returns the generic entry.
            if (Alertdetails == null)
            {
                return null;
            }

            // Checking if there are any SR alerts existing or not:
            if (Alertdetails.Where(a => !string.IsNullOrEmpty(a.CaseId) && a.CaseId.ToUpper().StartsWith("SR")).Count() == 0)
            {
                // Proceding message building for job creation as there is no case component alert
                finalMessage = new CruDetails() { Description = "SummaryDescription", Link = "", Url = "" };
                // Reached when no alert has a case ID starting with "SR" (compared upper-cased, so
                // "sr" matches too). The result is the single generic SummaryDescription entry,
                // and FRUMailIn stays false.
                summaryDescriptionMessages.Add(finalMessage);
                return summaryDescriptionMessages;
            }

            List<Alert> spAlertdetailsList = new List<Alert>();

            // spAlertdetails will have the list of SP alerts for the corresponding case.
            if (caseID == "" && !isTakeOver)
            {
                // Only alerts whose recommendation is Submitted remain. A takeover call narrows
                // further to the exact case ID given, compared with ordinal equality.
                spAlertdetailsList = Alertdetails.Where(x => x.RecommendationDetails != null && x.RecommendationDetails.Status == ERecommendationStatus.Submitted).ToList();
            }
            else
            {
                spAlertdetailsList = Alertdetails.Where(x => x.RecommendationDetails != null && x.RecommendationDetails.Status == ERecommendationStatus.Submitted && x.CaseId == caseID).ToList();
            }

            // Checking if its incident or service request.
            if (caseID.Contains("INC"))
            {
                // A case ID containing "INC" (case-sensitive) always gets descriptions 11 and 12,
                // ahead of every alert-type rule. It is reached only when some SR alert exists,
                // which the check above requires.
                finalMessage = new CruDetails() { Description = "SummaryDescription11", Link = string.Empty, Url = string.Empty };
                summaryDescriptionMessages.Add(finalMessage);
                finalMessage = new CruDetails() { Description = "SummaryDescription12", Link = string.Empty, Url = string.Empty };
                summaryDescriptionMessages.Add(finalMessage);
                return summaryDescriptionMessages;
            }

            // Alerts are split by replaceable unit, and those with any other unit are ignored.
            // Both queries are deferred, so each Any below walks the filtered list again.
            IEnumerable<Alert> microSoftAlertList = spAlertdetailsList.Where(x => x.RecommendationDetails.ReplacebleUnit == EReplacebleUnitType.Microsoft);
            IEnumerable<Alert> torritixAlertList = spAlertdetailsList.Where(x => x.RecommendationDetails.ReplacebleUnit == EReplacebleUnitType.Torritix);

            // TORRITIX Alerts
            if (torritixAlertList != null && torritixAlertList.Any())
            {
                // This rule pair sends the CRU checkbox state: a SwManual alert recommended for
                // HwFru yields descriptions 3 and 4 when checked, or 1 and 2 with link1 when not.
                if (torritixAlertList.Any(x => x.RecommendationDetails.ServiceType == EServiceType.SwManual && x.RecommendationDetails.RecommendedServiceType == EServiceType.HwFru && isCruCheckBoxChecked))
                {
                    finalMessage = new CruDetails() { Description = "SummaryDescription3", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription4", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
                else if (torritixAlertList.Any(x => x.RecommendationDetails.ServiceType == EServiceType.SwManual && x.RecommendationDetails.RecommendedServiceType == EServiceType.HwFru && !isCruCheckBoxChecked))
                {
                    finalMessage = new CruDetails() { Description = "SummaryDescription1", Link = "link1", Url = "url1" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription2", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
            }

            // This group tests its rules in order and returns on the first match. For example,
            // alerts A (SwTorritix recommended SwTorritix) and B (HwFru recommended HwFru) produce
            // descriptions 1 and 2, because the HwFru rule is tested first.
            if (torritixAlertList != null && torritixAlertList.Any())
            {
                if (torritixAlertList.Any(x => x.RecommendationDetails.ServiceType == EServiceType.HwFru && x.RecommendationDetails.RecommendedServiceType == EServiceType.HwFru))
                {
                    finalMessage = new CruDetails() { Description = "SummaryDescription1", Link = "link1", Url = "url1" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription2", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
                else if (torritixAlertList.Any(x => x.RecommendationDetails.ServiceType == EServiceType.SwTorritix && x.RecommendationDetails.RecommendedServiceType == EServiceType.HwFru))
                {
                    finalMessage = new CruDetails() { Description = "SummaryDescription1", Link = "link1", Url = "url1" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription2", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
                else if (torritixAlertList.Any(x => x.RecommendationDetails.ServiceType == EServiceType.SwTorritix && x.RecommendationDetails.RecommendedServiceType == EServiceType.SwTorritix))
                {
                    // This pairing is the only one in this group whose second entry also carries a
                    // link (link2 and url2).
                    finalMessage = new CruDetails() { Description = "SummaryDescription5", Link = "link1", Url = "url1" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription6", Link = "link2", Url = "url2" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
                else if (torritixAlertList.Any(x => (x.RecommendationDetails.ServiceType == EServiceType.HwDisk || x.RecommendationDetails.ServiceType == EServiceType.HwMemory || x.RecommendationDetails.ServiceType == EServiceType.HwBattery) && x.RecommendationDetails.RecommendedServiceType == EServiceType.HwFru))
                {
                    finalMessage = new CruDetails() { Description = "SummaryDescription1", Link = "link1", Url = "url1" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription2", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
                else if (torritixAlertList.Any(x => x.RecommendationDetails.ServiceType == EServiceType.SwSfl && x.RecommendationDetails.RecommendedServiceType == EServiceType.HwFru))
                {
                    finalMessage = new CruDetails() { Description = "SummaryDescription1", Link = "link1", Url = "url1" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription2", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
            }

            // MS Agent alerts ONLY
            if (microSoftAlertList != null && microSoftAlertList.Any())
            {
                // The second group is consulted only when no rule of the first group matched, and
                // that includes the case where its alerts exist but match none of its rules.
                if (microSoftAlertList.Any(x => x.RecommendationDetails.ServiceType == EServiceType.SwManual && x.RecommendationDetails.RecommendedServiceType == EServiceType.SwManual))
                {
                    finalMessage = new CruDetails() { Description = "SummaryDescription7", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription8", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
                else if (microSoftAlertList.Any(x => x.RecommendationDetails.ServiceType == EServiceType.HwFru && x.RecommendationDetails.RecommendedServiceType == EServiceType.SwManual))
                {
                    finalMessage = new CruDetails() { Description = "SummaryDescription1", Link = "link1", Url = "url1" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription2", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
                else if (microSoftAlertList.Any(x => x.RecommendationDetails.ServiceType == EServiceType.SwTorritix && x.RecommendationDetails.RecommendedServiceType == EServiceType.SwManual))
                {
                    finalMessage = new CruDetails() { Description = "SummaryDescription5", Link = "link1", Url = "url1" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription6", Link = "link2", Url = "url2" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
                else if (microSoftAlertList.Any(x => (x.RecommendationDetails.ServiceType == EServiceType.HwDisk && x.RecommendationDetails.RecommendedServiceType == EServiceType.HwDisk) || (x.RecommendationDetails.ServiceType == EServiceType.HwBattery && x.RecommendationDetails.RecommendedServiceType == EServiceType.HwBattery) || (x.RecommendationDetails.ServiceType == EServiceType.HwMemory && x.RecommendationDetails.RecommendedServiceType == EServiceType.HwMemory)))
                {
                    // The only branch that reports mail-in: a disk, battery or memory alert whose
                    // recommended service type equals its own service type.
                    FRUMailIn = true;
                    finalMessage = new CruDetails() { Description = "SummaryDescription9", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription10", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
                else if (microSoftAlertList.Any(x => x.RecommendationDetails.ServiceType == EServiceType.SwSfl && x.RecommendationDetails.RecommendedServiceType == EServiceType.SwManual))
                {
                    finalMessage = new CruDetails() { Description = "SummaryDescription1", Link = "link1", Url = "url1" };
                    summaryDescriptionMessages.Add(finalMessage);
                    finalMessage = new CruDetails() { Description = "SummaryDescription2", Link = "", Url = "" };
                    summaryDescriptionMessages.Add(finalMessage);
                    return summaryDescriptionMessages;
                }
            }

            // Fallback when SR alerts exist but no rule matched, giving the same single generic
            // entry as the no-SR case.
            finalMessage = new CruDetails() { Description = "SummaryDescription", Link = "", Url = "" };
            summaryDescriptionMessages.Add(finalMessage);
            return summaryDescriptionMessages;
        }

        /// <summary>
        /// Create the error response and send it to E-support
        /// </summary>
        /// <param name="path">System info resulting path.</param>
        /// <param name="errorNumber">Error code</param>
        /// <param name="description">Failure description.</param>
        public static void ConstructESupportResponse(string path, int errorNumber,string description=null)
        {
            // Outside the E-support flow the method does nothing. Inside it, the response is
            // delivered by assigning ResponseEventHandler.Response instead of sending it through
            // the workflow engine.
            if (ApplicationConstant.IsESupportFlow)
            {
                BaseModel response = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.SupportContentService,
                        Target = ClientSource.SupportContentService,
                        MessageType = MessageType.Publish,
                        Version = "1.0.0.0",
                        SequenceNumber = 0,
                        AckRequired = false
                    },
                    MessageHeader = new MessageHeader
                    {
                        MessageID = CommandTable.ESupportResponse.MessageID,
                        Command = CommandTable.ESupportResponse.Command,
                        Message = new Dictionary<string, object>(),
                        ErrorDetails = new List<object>()
                    }
                };
                // In case of path is empty, then error is sent
                if (!string.IsNullOrEmpty(path))
                {
                    // A non-empty path alone means success: Status is true and the path is sent,
                    // and the description argument is ignored.
                    response.MessageHeader.Status = true;
                    response.MessageHeader.Message.Add(ESupportDiagnostics.ResultXMLPath.ToString(), path);
                }
                else
                {
                    // A failure uses the given errorNumber and description. Without a description
                    // it sends error number 1 and generic text, while SysInfoRetCode below still
                    // carries errorNumber. For example, an empty path, errorNumber 5 and a null
                    // description give ErrorNumber "1" and SysInfoRetCode 5.
                    response.MessageHeader.Status = false;
                    if (!string.IsNullOrEmpty(description))
                    {
                        response.MessageHeader.ErrorDetails = new ErrorDetails
                        {
                            ErrorNumber = errorNumber.ToString(),
                            Description = description,
                        };
                    }
                    else
                    {
                        response.MessageHeader.ErrorDetails = new ErrorDetails
                        {
                            ErrorNumber = Convert.ToString(1),
                            Description = "Unexpecetd Error Occured",
                        };

                    }
                    Logger.Info(string.Format("Error being sent to ESupport as response with Error Code {0} and Description as {1}", errorNumber, description));
                }

                // SysInfoRetCode is added on success and failure alike.
                response.MessageHeader.Message.Add(ESupportDiagnostics.SysInfoRetCode.ToString(), errorNumber);
                Logger.Info("Response to ESupport formed");
                ResponseEventHandler.Response = response;
            }
        }

        /// <summary>
        /// Sends the message to PcDr to get the current job status.
        /// </summary>
        public static void SendJobStatusMessageForPcDr()
        {
            try
            {
                Logger.Info("Sending message to PcDr to get the current job status");
                BaseModel message = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        AckRequired = true,
                        MessageType = MessageType.Publish,
                        Target = ClientSource.PcDr,
                        Source = ClientSource.SupportContentService,
                        Version = "1.0.0"
                    },
                    MessageHeader = new MessageHeader
                    {
                        Command = CommandTable.PcDrGetJobStatus.Command,
                        MessageID = CommandTable.PcDrGetJobStatus.MessageID,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };
                // The job ID is the one the scanning state holds for PcDr, so PcDr must have a job
                // recorded before this message means anything.
                message.MessageHeader.Message.Add("JobID", DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.PcDr));
                // The timeout is registered before the send, with the value 60. If the tracker
                // fires it, TimeoutForPCDRJobStaus reports error 10007. Any exception while
                // building, registering or sending is logged by message only and then dropped.
                MessageTracker.Register(MessageTrackerTimeOutKey.JobStatusForPcDr, new Action(TimeoutForPCDRJobStaus), 60);
                WorkflowEngineManager.SendResponse(message);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred while Sending PcDr get job status message: {0} ", ex.Message));
            }
        }

        /// <summary>
        /// Handles the timeout of the PcDr job status acknowledgement.
        /// </summary>
        private static void TimeoutForPCDRJobStaus()
        {
            // Reports error code "10007" with the flag set to true through the application error
            // handler, wrapping a new exception that describes the missing acknowledgement.
            ApplicationErrorHandler.HandleError("10007", true, new Exception("PCDR ACK JobStaus message is not received"));
        }

        /// <summary>
        /// Constructs the Ui window state message.
        /// </summary>
        /// <param name="command">The command.</param>
        public static void ConstructUIWindowStateMessage(string command)
        {

            // The MessageID is always the minimize handler's, while the command carries the
            // requested window state. No Message dictionary is attached.
            BaseModel message = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.SupportContentService,
                    Target = ClientSource.UIProcess,
                    MessageType = MessageType.Publish,
                    Version = "1.0.0.0",
                    SequenceNumber = 0,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = CommandTable.WindowStateMinimizeHandler.MessageID,
                    Command = command,
                }
            };
            WorkflowEngineManager.SendResponse(message);

        }
        /// <summary>
        /// Custom Launcher for insatller
        /// </summary>
        /// <param name="launchArgument"></param>
        /// <returns></returns>
        public static bool LaunchInsatller(string launchArgument)
        {
            // The installer runs only if its certificate signature and subject pass validation.
            // Otherwise nothing starts and false is returned. The shared LaunchProcessArguments
            // instance is changed in place, so its NoWindow, ExePath and Arguments stay set after
            // the call.
            bool result = false;
            LaunchProcessArguments.NoWindow = false;
            LaunchProcessArguments.ExePath = DataAccess.GetInstallationDir() + @"//SupportAssistInstaller.exe";
            // ExePath is set before validation, so a failed check still leaves the installer path
            // in the shared arguments.
            if (CertificateUtility.ValidateCertificateSignatureAndSubject(LaunchProcessArguments.ExePath))
            {
                HandlerUtilityHelper = UnityResolver.Container.Resolve<IHandlerUtilityHelper>();
                LaunchProcessArguments.Arguments = HandlerUtilityHelper.GetLaunchProcessArgument(launchArgument);
                result = ServiceWindowLauncher.LaunchProcessAndReadStdOutputUI(LaunchProcessArguments);
            }
            return result;
        }

        /// <summary>
        /// Sets optimization Results
        /// </summary>
        /// <param name="title">the title value of optimization</param>
        /// <param name="bringToNormal">The bringToNormal value of optimization</param>
        /// <param name="eOptimizationType">the Optimization Type</param>
        public static void SetOptimizationResultStatus(int title, bool bringToNormal, EOptimizationType eOptimizationType)
        {
            // At most one result per optimization type is kept, because an existing entry is
            // removed before the new one is added. For example, Network with title 5 followed by
            // Network with title 7 leaves one Network entry with title 7. Any exception is logged
            // and swallowed.
            try
            {
                lock (Lock)
                {
                  OptimizationResults results = new OptimizationResults()
                  {
                    TitleCode = title,
                    IsTitleBringsToNormal = bringToNormal,
                    OptimizationType = eOptimizationType
                  };
                  // The first call creates the list and has nothing to replace. Later calls take
                  // the else branch.
                  if (DiagnosticsScanManager.ScanningInfo.BaseInfo.OptimizationResults == null)
                  {
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.OptimizationResults = new List<OptimizationResults>();
                  }
                  else
                  {
                    // Only the first entry of the type is removed. That is enough while this
                    // method is the only writer, since it never leaves two entries of one type.
                    OptimizationResults previousData = DiagnosticsScanManager.ScanningInfo.BaseInfo.OptimizationResults.FirstOrDefault(x => (x.OptimizationType == eOptimizationType));
                    if (previousData != null)
                    {
                      DiagnosticsScanManager.ScanningInfo.BaseInfo.OptimizationResults.Remove(previousData);
                    }
                  }
                  DiagnosticsScanManager.ScanningInfo.BaseInfo.OptimizationResults.Add(results);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing SetOptimizationResultStatus: ", ex);
            }
        }

        /// <summary>
        /// Records the drivers scan's result title (the drivers flow names no optimization type).
        /// </summary>
        public static void SetOptimizationResultStatus(int title, bool isScanFailed)
        {
            // The isScanFailed flag is stored as IsTitleBringsToNormal, and the entry is keyed to
            // the Drivers type.
            SetOptimizationResultStatus(title, isScanFailed, EOptimizationType.Drivers);
        }

        /// <summary>
        /// Records a cancelled scan's result title.
        /// </summary>
        public static void SetOptimizationResultStatus(OptimizationResult result, bool bringToNormal)
        {
            // The enum value is cast to int and stored as the title code under the Canceled type,
            // so a later cancellation replaces an earlier one.
            SetOptimizationResultStatus((int)result, bringToNormal, EOptimizationType.Canceled);
        }

        /// <summary>
        /// Send close message to UI
        /// </summary>
        /// <param name="flowType">flow type</param>
        public static void CloseUI(string flowType)
        {
          // The message carries the service's own session signature, taken at send time, and the
          // flow type is the only payload entry.
          BaseModel message = new BaseModel()
          {
            MetaData = new MetaData()
            {
              MessageType = MessageType.Publish,
              Target = ClientSource.UIProcess,
              Source = ClientSource.SupportContentService,
              Version = "1.0.0",
              AckRequired = false,
              SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.SupportContentService)
            },
            MessageHeader = new MessageHeader()
            {
              Command = CommandTable.InstanceClose.Command,
              MessageID = CommandTable.InstanceClose.MessageID,
              Message = new System.Collections.Generic.Dictionary<string, object>()
            }
          };

    // FlowType is passed through as given, with no check or mapping.
    message.MessageHeader.Message.Add("FlowType", flowType);
          WorkflowEngineManager.SendResponse(message);
        }
        /// <summary>
        /// Create the error response and send it to E-support.
        /// </summary>
        /// <param name="messageID">Message Id for the response</param>
        /// <param name="command">Message command for the response.</param>
        /// <param name="alertDetails">Alert Details.</param>
        /// <param name="errorDetails">Error details</param>
        public static void ConstructESupportGetAlertResponse(string messageID, string command, List<Alert> alertDetails, ErrorDetails errorDetails)
        {
            // Status is always true and no error details are filled in. The list, even if null or
            // empty, goes under "Alerts", and the result is delivered by assigning
            // ResponseEventHandler.Response.
            var response = new BaseModel();
            response.MetaData = new MetaData
            {
                Source = ClientSource.SupportContentService,
                Target = ClientSource.SupportContentService,
                MessageType = MessageType.Publish,
                Version = "1.0.0.0",
                AckRequired = false,
            };

            response.MessageHeader = new MessageHeader
            {
                MessageID = messageID,
                Command = command,
                Message = new Dictionary<string, object>(),
                ErrorDetails = new List<object>()
            };
            // The ErrorDetails slot holds an empty list on this path, so a receiver sees no error
            // entries.
            response.MessageHeader.Status = true;
            response.MessageHeader.Message.Add("Alerts", alertDetails);
            ResponseEventHandler.Response = response;
        }

        /// <summary>
        /// Create the response to providing pending driver information to ESupport and send it to E-support.
        /// </summary>
        /// <param name="messageID">Message Id for the response</param>
        /// <param name="command">Message command for the response.</param>
        /// <param name="driverDetails">Driver Details.</param>
        /// <param name="errorDetails">Error details</param>
        public static void ConstructESupportGetDriverResponse(string messageID, string command, List<DriverDetails> driverDetails, ErrorDetails errorDetails)
        {
            // Same shape as the alert response, except that the list goes under "Drivers".
            var response = new BaseModel();
            response.MetaData = new MetaData
            {
                Source = ClientSource.SupportContentService,
                Target = ClientSource.SupportContentService,
                MessageType = MessageType.Publish,
                Version = "1.0.0.0",
                AckRequired = false,
            };

            response.MessageHeader = new MessageHeader
            {
                MessageID = messageID,
                Command = command,
                Message = new Dictionary<string, object>(),
                ErrorDetails = new List<object>()
            };
            response.MessageHeader.Status = true;
            response.MessageHeader.Message.Add("Drivers", driverDetails);
            ResponseEventHandler.Response = response;
        }

        /// <summary>
        /// Check if the current running factory is TD
        /// </summary>
        /// <returns>returns true if it is a TD scan</returns>
        public static bool CheckIfCurrentRunningFactoryIsTD()
        {
          // With a null manager the switch value is null, which matches no case and gives false.
          // Only the seven TechDirect factory types listed count.
          switch (DiagnosticsScanManager?.CurrentFactoryType)
          {
            case ScanFactoryType.TechDirectAntiVirusScanFactory:
            case ScanFactoryType.TechDirectSpywareScanFactory:
            case ScanFactoryType.TechDirectCleanFilesFactory:
            case ScanFactoryType.TechDirectTunePerformanceFactory:
            case ScanFactoryType.TechDirectOptimizeNetworkFactory:
            case ScanFactoryType.TechDirectAntiVirusCommandScanFactory:
            case ScanFactoryType.TechDirectSpywareCommandScanFactory:
              return true;
            default:
              return false;
          }
        }
        /// <summary>
        /// Populate the scan error details in scanning info.
        /// </summary>
        /// <param name="scanError">Scan error.</param>
        /// <param name="errorReason">Error reason.</param>
        /// <param name="isTerminateScanRequired">Is terminate scan required.</param>
        /// <param name="handlerName">Exception thrown handler name</param>
        public static void PopulateScanErrorDetails(ScanErrorTypes scanError, string errorReason,
                  bool isTerminateScanRequired, Type handlerName = null)
        {
            // Without a manager, scanning info or base info the error is dropped silently, so
            // callers cannot tell whether it was recorded.
            if (DiagnosticsScanManager == null ||
                DiagnosticsScanManager.ScanningInfo == null ||
                DiagnosticsScanManager.ScanningInfo.BaseInfo == null)
            {
                return;
            }

            var error = new ScanError()
            {
                ErrorTypes = scanError,
                ErrorReason = errorReason,
                IsTerminateScanRequired = isTerminateScanRequired,
                HandlerType = handlerName
            };

            // Only the latest error is kept, because each call replaces the previous
            // ScanErrorDetails.
            DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanErrorDetails = error;
        }
        /// <summary>
        /// Populate error and trigger  the tech direct failure callback to close UI.
        /// </summary>
        /// <param name="scanError">Scan error.</param>
        /// <param name="errorReason">Error reason.</param>
        /// <returns>returns true if tech scan is in progress</returns>
        public static bool SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes scanError = ScanErrorTypes.UnExpectedException, string errorReason = "Error occurred while running TD scan")
        {
            // Comparing with true turns any null along the chain into false. When a TechDirect
            // scan is running, the error is recorded as terminating and the
            // TechDirectScanErrorOccurred flag is set. Nothing is invoked directly here, and the
            // return value tells the caller whether these two fields were set.
            if (DiagnosticsScanManager?.ScanningInfo?.BaseInfo?.IsTechDirectScanInProgress == true)
            {
                PopulateScanErrorDetails(scanError, errorReason, true);
                DiagnosticsScanManager.ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = true;
                Logger.Info("Tech Direct Scan Error");
                return true;
            }
            return false;
        }
        /// <summary>
        /// Feature validation for scan factory
        /// </summary>
        /// <param name="preference">preference selected</param>
        /// <param name="launchContext">launch context</param>
        /// <returns>returns true if preference selected</returns>
        public static bool FeatureValidationForScanFactory(EPreference preference, LaunchContext launchContext)
        {
            // Two gates apply. The preference must first be allowed in this context, and then a
            // scheduled context returns true while any other context returns the stored
            // preference. For example, FixPCAutomatically for a non-admin in FromUI gives false
            // without reading the preference, while the same request in DeployedSystemFlow gives
            // true.
            bool isAutomaticResolutionAllowed = false;
            bool featureStatus = false;
            switch (preference)
            {
                // An admin or a scheduled context allows this preference. Any other caller is
                // refused before the stored value is consulted.
                case EPreference.FixPCAutomatically:
                    if (SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser() || IsScheduleScanContext(launchContext))
                    {
                        isAutomaticResolutionAllowed = true;
                    }
                    break;
                case EPreference.AllowAntivirusAutomaticMalwareRemoval:
                    if (EntitlementChecker.IsServiceEntitled(StepType.SecurityScanFlow, launchContext))
                    {
                        isAutomaticResolutionAllowed = true;
                    }
                    break;
                default:
                    isAutomaticResolutionAllowed = true;
                    break;
            }

            // Scheduled contexts ignore the stored preference, so once allowed they always get
            // true. The antivirus removal preference in a scheduled context still depends on
            // entitlement.
            if (isAutomaticResolutionAllowed)
            {
                if (IsScheduleScanContext(launchContext))
                {
                    featureStatus = true;
                }
                else
                {
                    featureStatus = ConvertToBool(DataAccess.GetPreferenceValue(preference));
                }
            }

            return featureStatus;
        }
        /// <summary>
        /// Convert string to boolean
        /// </summary>
        /// <param name="value">string value to be converted</param>
        /// <returns>returns true or false</returns>
        public static bool ConvertToBool(string value)
        {
            // Null or empty means false. Other text follows Boolean.Parse rules, so "true" and
            // "FALSE" work but "1" or "yes" throw a FormatException to the caller.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Convert.ToBoolean accepts surrounding white space, and its letter case does not
            // matter.
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// Validation for preference selected.
        /// </summary>
        /// <param name="preference">preference.</param>
        /// <returns>return true if valid preference selected</returns>
        public static bool IsValidPreferenceValue(EPreference preference)
        {
            // Unlike FeatureValidationForScanFactory, this has no privilege, entitlement or
            // context checks, only the stored value.
            return ConvertToBool(DataAccess.GetPreferenceValue(preference));
        }

        /// <summary>
        /// Check for warranty capture and send to UI.
        /// </summary>
        /// <param name="isExistingWarranty">flag for using the stored warranty</param>
        public static void CheckForWarranty(bool isExistingWarranty = false)
        {
            // Any failure is caught and logged. When the warranty turns out null, nothing is sent
            // to the UI and no error is raised.
            try
            {
              // Check for customized SKU's like E-support, Implicit.
              bool isReadOnlyFlowEnabled = false;
              Warranty warranty;
              // The stored warranty path never sets the read-only flag, so it is sent as false.
              // Only the forced update reports it.
              if (isExistingWarranty)
              {
                warranty = DataAccess.GetWarranty();
              }
              else
              {
                warranty = SupportAssistProcessor.ForcilyUpdateWarranty(out isReadOnlyFlowEnabled);
              }

              // Releasing the threads for DownloadAndInstallEntitlementXml.
              SupportAssistProcessor.warrantyCheckEvent.Set();
              // This line runs after the warranty event is set above. That event is set only once
              // a lookup returns, so if ForcilyUpdateWarranty throws, control reaches the catch
              // without setting it.
              bool userConsent = ConvertToBool(DataAccess.GetAppSettingValue(EAppSetting.UserConsent));

              DateTime warrantyExpiryDate = SupportAssistHelper.GetLongestWarrantyExpiryDate(warranty);
              if (warranty != null)
              {
                string displayName = warranty.DisplayName;
                // The invariant culture keeps the slashes literal, so this date is always
                // month/day/year with slashes, unlike the culture-dependent dates in the init
                // payload.
                string formattedDate = warrantyExpiryDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

                DSSSubscription dssSubscription = HandlerUtilityHelper.GetActiveDSSSubscription();
                if (dssSubscription != null)
                {
                  // The subscription's display name replaces the warranty's only off Win10S, and
                  // only when the warranty is EntitledWithNoWarranty or Invalid.
                  displayName = (!DataAccess.IsWin10S && (warranty.Status == EWarrantyStatus.EntitledWithNoWarranty || warranty.Status == EWarrantyStatus.Invalid)) ? dssSubscription.DisplayName : warranty.DisplayName;
                }

                // The page string is "warranty_" followed by ten values joined by underscores in
                // fixed order, with status first, then date, antivirus availability and so on,
                // booleans printed as True or False. It reaches the UI through HandleUIInstance as
                // a Redirect executed by the workflow engine.
                HandleUIInstance(
                  string.Format("warranty_{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}_{8}_{9}",
                  HandlerUtilityHelper.GetWarrantyStatus(warranty.Status),
                  formattedDate,
                  GetAntiVirusAvailability(),
                  DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.BreadCrumbSupport),
                  displayName,
                  HandlerUtilityHelper.GetUserConsentAvailability(),
                  userConsent,
                  warranty.SubscriptionEnabled,
                  isReadOnlyFlowEnabled,
                  HandlerUtilityHelper.IsSprinklrChatBotEnabled()));

                Logger.Info("Sending Warranty and other related information to UI");
              }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while launching. Details {0} {1} ", ex);
            }
        }

        /// <summary>
        /// Check if current session is a scheduled scan session
        /// </summary>
        /// <param name="launchContext">launch context</param>
        /// <returns>return true if it is a scheduled scan</returns>
        public static bool IsScheduleScanContext(LaunchContext launchContext)
        {
            // Exactly the two deployed-system contexts count as scheduled. Note that
            // DeployedSystemFlow also counts as user-interactable in
            // IsUserInteractableLaunchContext.
            if (launchContext == LaunchContext.DeployedSystemFlow || launchContext == LaunchContext.DeployedSystemScan)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets Product Type.
        /// </summary>
        /// <returns>project type</returns>
        public static EProjectType GetProjectType()
        {
            // For example, if the first call loads Toast, every later call returns Toast from the
            // cache without touching storage.
            if (CurrentProjectType == EProjectType.Abeona)
            {
                CurrentProjectType = DataAccess.GetProduct();
            }

            return CurrentProjectType;
        }

        /// <summary>
        /// Gets client source from the launch context.
        /// </summary>
        /// <param name="launchContext">launch context.</param>
        /// <returns>returns the source.</returns>
        public static ClientSource GetClientSourceFromLaunchContext(LaunchContext launchContext)
        {
            // Like ConstructInitExtensionMessage, this resolves the helper from the container
            // again and overwrites the static property first.
            HandlerUtilityHelper = UnityResolver.Container.Resolve<IHandlerUtilityHelper>();
            return HandlerUtilityHelper.GetSourceFromLaunchContext(launchContext);
        }

        /// <summary>
        /// Check if current context is user visible launch context.
        /// </summary>
        /// <returns>returns true is current launch context is user visible.</returns>
        public static bool IsUserInteractableLaunchContext()
        {
            // FromUI, DeployedSystemFlow, TechDirectCommandContext and RunAllFlow count as
            // visible. DeployedSystemScan, TechDirectScan, StriderFlow and None do not, so
            // CheckUIOpenAndSendResponse sends nothing in those contexts.
            switch (DiagnosticsScanManager.LaunchContext)
            {
                case LaunchContext.FromUI:
                case LaunchContext.DeployedSystemFlow:
                case LaunchContext.TechDirectCommandContext:
                case LaunchContext.RunAllFlow:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets Trigger scan information.
        /// </summary>
        /// <param name="model">base model.</param>
        /// <param name="flowType">flow type.</param>
        /// <param name="scripts">scripts</param>
        /// <returns>diagnostic scan info</returns>
        public static DiagnosticScanInformation TriggerBuildScanInfo(BaseModel model, DiagnosticFlowType flowType = DiagnosticFlowType.None, List<string> scripts = null)
        {
            // No defaults are supplied here: the flow type and the scripts list go to the
            // constructor exactly as given.
            return new DiagnosticScanInformation(flowType, model, scripts);
        }

        /// <summary>
        /// Save default optimization results on scan failure
        /// </summary>
        public static void SaveDefaultOptimizationResultOnScanFailure()
        {
            // A placeholder record with zero counts and no detail rows is written for the factory
            // that was running, stamped with the current scanning ID and launch context. Factories
            // without a case below write nothing.
            switch (DiagnosticsScanManager.CurrentFactoryType)
            {
                case ScanFactoryType.CleanFilesFactory:
                case ScanFactoryType.TechDirectCleanFilesFactory:
                    CleanFile cleanFileScanResult = new CleanFile()
                    {
                        ElapsedTime = 0,
                        ScanType = UtilityFiles.ScanType.None.ToString(),
                        ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                        Status = ScanFinalResult.NeedsManualInterventions.ToString(),
                        DIY = string.Empty,
                        LaunchContext = DiagnosticsScanManager.LaunchContext.ToString()
                    };
                    DataAccess.SaveCleanFile(cleanFileScanResult, new List<CleanFileDetails>());
                    break;
                case ScanFactoryType.TunePerformanceFactory:
                case ScanFactoryType.TechDirectTunePerformanceFactory:
                    TunePerformance tunePerformanceScanResult = new TunePerformance()
                    {
                        ElapsedTime = 0,
                        ScanType = UtilityFiles.ScanType.None.ToString(),
                        ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                        Status = ScanFinalResult.NeedsManualInterventions.ToString(),
                        DIY = string.Empty,
                        LaunchContext = DiagnosticsScanManager.LaunchContext.ToString()
                    };
                    DataAccess.SaveTunePerformance(tunePerformanceScanResult, new List<TunePerformanceDetails>());
                    break;
                case ScanFactoryType.OptimizeNetworkFactory:
                case ScanFactoryType.TechDirectOptimizeNetworkFactory:
                    OptimizeNetwork optimizeNetworkScanResult = new OptimizeNetwork()
                    {
                        ElapsedTime = 0,
                        ScanType = UtilityFiles.ScanType.None.ToString(),
                        ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                        Status = ScanFinalResult.NeedsManualInterventions.ToString(),
                        DIY = string.Empty,
                        LaunchContext = DiagnosticsScanManager.LaunchContext.ToString()
                    };
                    DataAccess.SaveOptimizeNetwork(optimizeNetworkScanResult, new List<OptimizeNetworkDetails>());
                    break;
                // Security results use UnexpectedFailure, while the clean, tune and network
                // placeholders use NeedsManualInterventions. Of the TechDirect antivirus and
                // spyware factories, only the command-scan ones are listed here.
                case ScanFactoryType.SecurityFactory:
                case ScanFactoryType.TechDirectAntiVirusCommandScanFactory:
                case ScanFactoryType.TechDirectSpywareCommandScanFactory:
                    AntiVirus avScanResult = new AntiVirus()
                    {
                        FilesScanned = 0,
                        VirusDetected = 0,
                        VirusDeleted = 0,
                        ElapsedTime = 0,
                        SpywareDetected = 0,
                        SpywareDeleted = 0,
                        SpywareMarkedToDelete = 0,
                        MarkedForDeletion = 0,
                        TotalUnknowns = 0,
                        UploadedtoSGS = 0,
                        RebootRequired = false,
                        ScanType = UtilityFiles.ScanType.None.ToString(),
                        ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                        Status = ScanFinalResult.UnexpectedFailure.ToString(),
                        DIY = string.Empty,
                        LaunchContext = DiagnosticsScanManager.LaunchContext.ToString()
                    };
                    DataAccess.SaveAntiVirusScanDetails(avScanResult, new List<AntiVirusDetails>());
                    break;
            }
        }

        /// <summary>
        /// Save the HW test results on Script Execution failure.
        /// </summary>
        public static void SaveHardwareTestResultOnFailure()
        {
            // With no trigger info the source type is None. The record is timestamped now, and it
            // has no details and a zero duration.
            DiagHistory result = new DiagHistory()
            {
                DiagDetails = new List<DiagHistoryList>(),
                SourceType = DiagnosticsScanManager.TriggerScanInfo == null ? DiagnosticFlowType.None.ToString() : DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType.ToString(),
                LaunchContext = DiagnosticsScanManager.LaunchContext.ToString(),
                ScriptResult = "Error",
                ScriptResultKey = PcdrScanResults.Error.ToString(),
                ScriptFullResultsLocation = string.Empty,
                ScriptDuration = "0",
                CreatedDateTime = DateTime.Now,
                IndividualScanType = string.Empty
            };
            DataAccess.SaveDiagHistoryDetails(result);
        }

        /// <summary>
        /// Get History Summary.
        /// </summary>
        /// <param name="startDate">start date</param>
        /// <param name="endDate">end date</param>
        /// <returns>Returns history summary.</returns>
        private static HistorySummary GetHistorySummary(DateTime startDate, DateTime endDate)
        {
            // Three sources are summed over the window. Each figure stays at its default when its
            // history is empty: SpaceRecovered is then left unset rather than being "0 GB".
            var history = new HistorySummary();

            // get cleanfile history having recovered space.
            double recoveredSpace = 0 ;
            var cleanFileHistory = DataAccess.GetCleanFilesHistory(startDate, endDate).ToList();

            if (cleanFileHistory != null && cleanFileHistory.Count > 0)
            {
                foreach (var cleanFile in cleanFileHistory)
                {
                    recoveredSpace = recoveredSpace + cleanFile.RecoveredStorageInMB;
                }

                // Megabytes become gigabytes by multiplying by 0.001, so the figure is decimal,
                // not 1024-based. For example, 1200 MB plus 350 MB gives 1.55, shown as "1.55 GB"
                // under en-US number formatting.
                recoveredSpace = recoveredSpace * 0.001;
                CultureInfo culture = GetCurrentCulture();
                history.SpaceRecovered = Math.Round(recoveredSpace, 2).ToString("N", culture) + " " + Resources.SupportAssistClient.ResourceManager.GetString("GB", culture);

            }

            var virusHistory = DataAccess.GetAntiVirusScanHistory(startDate, endDate).ToList();
            if (virusHistory != null && virusHistory.Count > 0)
            {
                foreach (var virus in virusHistory)
                {
                    // Spyware deletions count together with virus deletions in one total.
                    history.VirusDeletedCount = history.VirusDeletedCount + virus.VirusDeleted + virus.SpywareDeleted;

                }
            }
            var dndUpdateHistory = DataAccess.GetDNDInstallationDetails(startDate, endDate, true);
            if (dndUpdateHistory != null && dndUpdateHistory.Count > 0)
            {
                foreach (var updates in dndUpdateHistory)
                {
                    // Each installation record adds the number of drivers it lists, so a record
                    // with three drivers adds 3.
                    history.UpdatesInstalledCount = history.UpdatesInstalledCount + updates.DriversDetails.Count();
                }
            }
            // IsOptimized is set by any one of these: space recovered above zero, any deletions,
            // or any driver installation record, even a record listing no drivers.
            if ((cleanFileHistory != null && cleanFileHistory.Count > 0 && recoveredSpace > 0) || (history.VirusDeletedCount > 0) || (dndUpdateHistory != null && dndUpdateHistory.Count > 0))
            {
                history.IsOptimized = true;
            }

            return history;
        }

        /// <summary>
        /// Get Current Culture Name.
        /// </summary>        
        /// <returns>Returns the CulturefromInfo.</returns>
        private static CultureInfo GetCurrentCulture()
        {
            // The stored preferred language wins. The thread's culture name is used only when that
            // setting is empty.
            string language = DataAccess.GetAppSettingValue(EAppSetting.PreferredLanguageList);
            if (string.IsNullOrEmpty(language))
            {
                // Use system current language culture
                language = Thread.CurrentThread.CurrentCulture.Name;
            }

            // The name is split at hyphens, and its first two parts must match an entry's Language
            // and Culture exactly, with case counting. For example, "fr-CA" needs an entry "fr"
            // with "CA"; otherwise en-US is used.
            if (!ApplicationConstant.DefaultCultureLookup.Where(x => x.Language.Equals(language.Split('-')[0]) && x.Culture.Equals(language.Split('-')[1])).Any())
            {
                // Supported culture not found. default to en-US
                language = "en-US";
            }

            return new CultureInfo(language);
        }

        /// <summary>
        /// Gets Last Scan State.
        /// </summary>
        /// <param name="date">scan date</param>
        /// <returns>returns last scan state of the scan type</returns>
        private static LastScanState GetLastScanState(string date)
        {
            // Text is parsed with the current culture. Empty or unparseable input gives Default,
            // which is also what every caller sends when no record exists.
            DateTime dateTime;
            if (!string.IsNullOrEmpty(date) && DateTime.TryParse(date, out dateTime))
            {
                DateTime currentDate = DateTime.Now;
                // Seven days or less is Success, more than 7 up to 30 is Warning, and beyond 30 is
                // Danger. For example, 10 days gives Warning. A date in the future has a negative
                // age and so also counts as Success.
                if ((currentDate - dateTime).TotalDays <= 7)
                {
                    return LastScanState.Success;
                }
                else if ((currentDate - dateTime).TotalDays > 7)
                {
                    if ((currentDate - dateTime).TotalDays <= 30)
                    {
                        return LastScanState.Warning;
                    }
                    else if ((currentDate - dateTime).TotalDays > 30)
                    {
                        return LastScanState.Danger;
                    }
                }
            }

            return LastScanState.Default;
        }

        /// <summary>
        /// Gets last scan text.
        /// </summary>
        /// <param name="date">date value</param>
        /// <param name="source">scan source</param>
        /// <returns>returns last scan text</returns>
        private static string GetLastScanText(string date,string unformattedDate, string source)
        {
            // Builds the localized "last scan" line for one tile. Each branch reads history at the
            // unformatted time, then chooses between a "nothing to do" message, a count with a
            // resource label and a relative date, or empty text.
            CultureInfo culture = GetCurrentCulture();
            DateTime unformattedDateTimeFormat;
            // Unparseable text becomes DateTime.MinValue, so the history queries below then use
            // MinValue for both bounds.
            if (!DateTime.TryParse(unformattedDate, out unformattedDateTimeFormat))
            {
                unformattedDateTimeFormat = DateTime.MinValue;
            }

            string dateString = string.Empty;
            string result;
            try
            {
                // Only the six source names below produce text, and they are matched
                // case-sensitively. Any other source gives an empty string.
                switch (source)
                {
                    case "Antivirus":
                        {
                            long virusScanResult = 0;
                            long virusMalwareCount = 0;
                            long spywareCount = 0;
                            long virusRemoveCount = 0;
                            long spywareRemoveCount = 0;
                            if (!string.IsNullOrEmpty(unformattedDate))
                            {
                                dateString = GetDateFormat(unformattedDate);
                                // The same instant is passed as start and end, so what the query
                                // returns depends on how DataAccess treats equal bounds.
                                var avHistory = DataAccess.GetAntiVirusScanHistory(unformattedDateTimeFormat, unformattedDateTimeFormat);
                                foreach (var history in avHistory)
                                {
                                    virusMalwareCount = virusMalwareCount + history.VirusDetected;
                                    spywareCount = spywareCount + history.SpywareDetected;
                                    virusRemoveCount = virusRemoveCount + history.VirusDeleted;
                                    spywareRemoveCount = spywareRemoveCount + history.SpywareDeleted;
                                }
                            }

                            virusScanResult = virusMalwareCount + spywareCount;
                            Logger.Info("virusMalwareCount: " + virusMalwareCount + " spywareCount:" + spywareCount);
                            Logger.Info("virusRemoveCount: " + virusRemoveCount + " spywareRemoveCount:" + spywareRemoveCount);
                            long virusRemoveFinalCount = virusRemoveCount + spywareRemoveCount;
                            Logger.Info("IsPupFixValid: " + DiagnosticsScanManager.ScanningInfo.BaseInfo.IsPupFixValid);

                            // Here IsPupFixValid is false and something was detected, but nothing
                            // was removed, so the text is left empty.
                            if (!DiagnosticsScanManager.ScanningInfo.BaseInfo.IsPupFixValid && virusScanResult > 0 && virusRemoveFinalCount < 1)
                            {
                                Logger.Info("Scenario 3");
                                result = string.Empty;
                            }
                            else
                            {
                                Logger.Info("Other scenario");
                                

                                if (!string.IsNullOrEmpty(dateString))
                                {
                                    // Checks run in order. A recent scan (JustNow, Today or
                                    // Yesterday) with no detections gives NoVirus. Next come
                                    // unremoved spyware, unremoved viruses, removed viruses and
                                    // removed spyware, and last the total detected. For example,
                                    // spyware 2 with none removed gives "2 <SpywareDetected> :
                                    // <date>".
                                    if ((dateString == Resources.SupportAssistClient.ResourceManager.GetString("JustNow", culture) || dateString == Resources.SupportAssistClient.ResourceManager.GetString("Yesterday", culture) || dateString == Resources.SupportAssistClient.ResourceManager.GetString("Today", culture)) && virusScanResult == 0)
                                    {
                                        result = Resources.SupportAssistClient.ResourceManager.GetString("NoVirus", culture);
                                    }
                                    else if (spywareCount > 0 && spywareRemoveCount == 0)
                                    {
                                        result = string.Format("{0} {1} : {2}", (spywareCount > 0 ? spywareCount.ToString() : Resources.SupportAssistClient.ResourceManager.GetString("No", culture)), Resources.SupportAssistClient.ResourceManager.GetString("SpywareDetected", culture), dateString);
                                    }
                                    else if (virusMalwareCount > 0 && virusRemoveCount == 0)
                                    {
                                        result = string.Format("{0} {1} : {2}", (virusMalwareCount > 0 ? virusMalwareCount.ToString() : Resources.SupportAssistClient.ResourceManager.GetString("No", culture)), Resources.SupportAssistClient.ResourceManager.GetString("VirusesDetected", culture), dateString);
                                    }
                                    else if (virusRemoveCount > 0)
                                    {
                                        result = string.Format("{0} {1} : {2}", (virusRemoveCount > 0 ? virusRemoveCount.ToString() : Resources.SupportAssistClient.ResourceManager.GetString("No", culture)), Resources.SupportAssistClient.ResourceManager.GetString("VirusesRemoved", culture), dateString);
                                    }
                                    else if (spywareRemoveCount > 0)
                                    {
                                        result = string.Format("{0} {1} : {2}", (spywareRemoveCount > 0 ? spywareRemoveCount.ToString() : Resources.SupportAssistClient.ResourceManager.GetString("No", culture)), Resources.SupportAssistClient.ResourceManager.GetString("SpywareRemoved", culture), dateString);
                                    }
                                    else
                                    {
                                        result = string.Format("{0} {1} : {2}", (virusScanResult > 0 ? virusScanResult.ToString() : Resources.SupportAssistClient.ResourceManager.GetString("No", culture)), Resources.SupportAssistClient.ResourceManager.GetString("VirusesDetected", culture), dateString);
                                    }
                                }
                                else
                                {
                                    result = string.Empty;
                                }
                            }

                            break;
                        }

                    case "PCTuneUp":
                        {
                            // Finished optimizations are counted first. Only if none are found are
                            // available ones counted, and then the tune-up is flagged as still
                            // required.
                            long tunePerformanceResult = 0;
                            bool isValidPerformanceOptimization = false;

                            if (!string.IsNullOrEmpty(unformattedDate))
                            {
                                dateString = GetDateFormat(unformattedDate);
                                var tunePerformance = DataAccess.GetTunePerformanceHistory(unformattedDateTimeFormat, unformattedDateTimeFormat);
                                foreach (var history in tunePerformance)
                                {
                                    tunePerformanceResult = tunePerformanceResult + history.OptimizationsDone;
                                }

                                // For example, 3 done gives Systemtuned, 0 done with 4 available
                                // gives SystemTuningRequired, and 0 of both gives NoTuneUp, which
                                // has no date.
                                if (tunePerformanceResult == 0)
                                {
                                    foreach (var history in tunePerformance)
                                    {
                                        tunePerformanceResult = tunePerformanceResult + history.OptimizationsAvailable;
                                    }

                                    isValidPerformanceOptimization = tunePerformanceResult > 0;
                                }
                            }

                            if (!string.IsNullOrEmpty(dateString))
                            {
                                if (tunePerformanceResult > 0 && !isValidPerformanceOptimization)
                                {
                                    result = string.Format("{0} : {1}", Resources.SupportAssistClient.ResourceManager.GetString("Systemtuned", culture), dateString);
                                }
                                else if (tunePerformanceResult > 0 && isValidPerformanceOptimization)
                                {
                                    result = string.Format("{0} : {1}", Resources.SupportAssistClient.ResourceManager.GetString("SystemTuningRequired", culture), dateString);
                                }
                                else
                                {
                                    result = Resources.SupportAssistClient.ResourceManager.GetString("NoTuneUp", culture);
                                }
                            }
                            else
                            {
                                result = string.Empty;
                            }

                            break;
                        }

                    case "NetworkOptimization":
                        {
                            // Network text follows the same done-then-available pattern as the
                            // tune-up branch, with its own resource strings.
                            long networkOptimization = 0;
                            bool isValidNetworkOptimization = false;

                            if (!string.IsNullOrEmpty(unformattedDate))
                            {
                                dateString = GetDateFormat(unformattedDate);
                                var networkHistory = DataAccess.GetOptimizeNetworkHistory(unformattedDateTimeFormat, unformattedDateTimeFormat);
                                foreach (var history in networkHistory)
                                {
                                    networkOptimization = networkOptimization + history.OptimizationsDone;
                                }

                                if (networkOptimization == 0)
                                {
                                    foreach (var history in networkHistory)
                                    {
                                        networkOptimization = networkOptimization + history.OptimizationsAvailable;
                                    }

                                    isValidNetworkOptimization = networkOptimization > 0;
                                }
                            }

                            if (!string.IsNullOrEmpty(dateString))
                            {
                                if (networkOptimization > 0 && !isValidNetworkOptimization)
                                {
                                    result = string.Format("{0} : {1}", Resources.SupportAssistClient.ResourceManager.GetString("Networkoptimized", culture), dateString);
                                }
                                else if (networkOptimization > 0 && isValidNetworkOptimization)
                                {
                                    result = string.Format("{0} : {1}", Resources.SupportAssistClient.ResourceManager.GetString("NetworkOptimizationRequired", culture), dateString);
                                }
                                else
                                {
                                    result = Resources.SupportAssistClient.ResourceManager.GetString("NoOptimization", culture);
                                }
                            }
                            else
                            {
                                result = string.Empty;
                            }

                            break;
                        }

                    case "CleanFiles":
                        {
                            long cleanFileResult = 0;
                            bool isValidCleanFileOptimization = false;
                            if (!string.IsNullOrEmpty(unformattedDate))
                            {
                                //To get the status for same day scan minutes were manipulated
                                dateString = GetDateFormat(unformattedDate);
                                // The window starts one minute before the scan time, unlike the
                                // other sources, which use identical bounds.
                                var cleanFile = DataAccess.GetCleanFilesHistory(unformattedDateTimeFormat.AddMinutes(-1), unformattedDateTimeFormat);
                                foreach (var history in cleanFile)
                                {
                                    cleanFileResult = cleanFileResult + history.RecoveredStorageInMB;
                                }

                                // Recovered megabytes come first. Only if they total zero are
                                // potential megabytes summed, and then the result is marked as
                                // still to be saved.
                                if (cleanFileResult == 0)
                                {
                                    foreach (var history in cleanFile)
                                    {
                                        cleanFileResult = cleanFileResult + history.PotentialRecoveryInMB;
                                    }

                                    isValidCleanFileOptimization = cleanFileResult > 0;
                                }
                            }

                            if (!string.IsNullOrEmpty(dateString))
                            {
                                // Zero megabytes on a recent scan gives PCClean. Zero on an older
                                // scan falls to the last branch, which prints "No <saved> :
                                // <date>".
                                if (cleanFileResult == 0 && (dateString == Resources.SupportAssistClient.ResourceManager.GetString("Today", culture) || dateString == Resources.SupportAssistClient.ResourceManager.GetString("Yesterday", culture) || dateString == Resources.SupportAssistClient.ResourceManager.GetString("JustNow", culture)))
                                {
                                    result = Resources.SupportAssistClient.ResourceManager.GetString("PCClean", culture);
                                }
                                else if (cleanFileResult > 0 && isValidCleanFileOptimization)
                                {
                                    // For a recent scan, potential space shows as "<n> <MB>
                                    // <CleanFiles_ToBeSaved>" with no date. For an older scan the
                                    // same number is shown as "<n> <MB> <saved> : <date>".
                                    result = (dateString == Resources.SupportAssistClient.ResourceManager.GetString("Today", culture) || dateString == Resources.SupportAssistClient.ResourceManager.GetString("Yesterday", culture) || dateString == Resources.SupportAssistClient.ResourceManager.GetString("JustNow", culture)) ? (cleanFileResult > 0 ? cleanFileResult.ToString() + " " + Resources.SupportAssistClient.ResourceManager.GetString("MB", culture) + " " + Resources.SupportAssistClient.ResourceManager.GetString("CleanFiles_ToBeSaved", culture) : Resources.SupportAssistClient.ResourceManager.GetString("No", culture)) : string.Format("{0} {1} : {2}", (cleanFileResult > 0 ? cleanFileResult.ToString() + " " + Resources.SupportAssistClient.ResourceManager.GetString("MB", culture) : Resources.SupportAssistClient.ResourceManager.GetString("No", culture)), Resources.SupportAssistClient.ResourceManager.GetString("saved", culture), dateString);
                                }
                                else
                                {
                                    result = string.Format("{0} {1} : {2}", (cleanFileResult > 0 ? cleanFileResult.ToString() + " " + Resources.SupportAssistClient.ResourceManager.GetString("MB", culture) : Resources.SupportAssistClient.ResourceManager.GetString("No", culture)), Resources.SupportAssistClient.ResourceManager.GetString("saved", culture), dateString);
                                }
                            }
                            else
                            {
                                result = string.Empty;
                            }

                            break;
                        }

                    case "DriverScan":
                        {
                            long driverUpdatesAvailableCount = 0;
                            if (!string.IsNullOrEmpty(unformattedDate))
                            {
                                dateString = GetDateFormat(unformattedDate);
                                // This counts installation records, not individual drivers.
                                driverUpdatesAvailableCount = DataAccess.GetDNDInstallationDetails(unformattedDateTimeFormat, unformattedDateTimeFormat, true).Count;
                            }

                            if (!string.IsNullOrEmpty(dateString))
                            {
                                if (driverUpdatesAvailableCount == 0 && (dateString == Resources.SupportAssistClient.ResourceManager.GetString("Today", culture) || dateString == Resources.SupportAssistClient.ResourceManager.GetString("Yesterday", culture) || dateString == Resources.SupportAssistClient.ResourceManager.GetString("JustNow", culture)))
                                {
                                    result = Resources.SupportAssistClient.ResourceManager.GetString("NoneAvailable", culture);
                                }
                                else
                                {
                                    // With zero records on an older scan the count is replaced by
                                    // the "Last" resource string, giving "<Last>
                                    // <updatesinstalled> : <date>".
                                    result = string.Format("{0} {1} : {2}", (driverUpdatesAvailableCount > 0 ? driverUpdatesAvailableCount.ToString() : Resources.SupportAssistClient.ResourceManager.GetString("Last", culture)), Resources.SupportAssistClient.ResourceManager.GetString("updatesinstalled", culture), dateString);
                                }
                            }
                            else
                            {
                                result = string.Empty;
                            }

                            break;
                        }

                    case "HwScan":
                        {
                            long alertCount = 0;
                            // The hardware text counts the alerts pending now rather than
                            // historical results, and a null list counts as 0. An empty date still
                            // gives an empty result, because GetDateFormat returns empty.
                            List<Alert> hwScanAlertList = DataAccess.GetAlertDetailsForProcess(false);
                            alertCount = hwScanAlertList == null ? alertCount : hwScanAlertList.Count;
                            dateString = GetDateFormat(unformattedDate);
                            if (!string.IsNullOrEmpty(dateString))
                            {
                                if (alertCount == 0 && (dateString == Resources.SupportAssistClient.ResourceManager.GetString("Today", culture) || dateString == Resources.SupportAssistClient.ResourceManager.GetString("Yesterday", culture) || dateString == Resources.SupportAssistClient.ResourceManager.GetString("JustNow", culture)))
                                {
                                    result = Resources.SupportAssistClient.ResourceManager.GetString("NoIssues", culture);
                                }
                                else
                                {
                                    result = string.Format("{0} {1} : {2}", (alertCount > 0 ? alertCount.ToString() : Resources.SupportAssistClient.ResourceManager.GetString("No", culture)), Resources.SupportAssistClient.ResourceManager.GetString("Issuesfound", culture), dateString);
                                }
                            }
                            else
                            {
                                result = string.Empty;
                            }

                            break;
                        }

                    default:
                        {
                            result = string.Empty;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Any failure in any branch, including a resource or data-access error, yields
                // empty text and a log line naming the source.
                Logger.Error(string.Format("exception occured to get the lastscantext for {0}",source), ex);
                result = string.Empty;
            }
            
            return result;
        }

        /// <summary>
        /// Gets Date Format
        /// </summary>
        /// <param name="date">datetime</param>
        /// <returns>returns formatted date</returns>
        private static string GetDateFormat(string date)
        {
            // Results are returned in this order: JustNow, then Today, then Yesterday, then an
            // absolute date. Empty or unparseable input gives an empty string.
            CultureInfo culture = GetCurrentCulture();
            DateTime dateConvertedToDateTimeFormat;
            if (!string.IsNullOrEmpty(date) && DateTime.TryParse(date, out dateConvertedToDateTimeFormat))
            {
                var currentDate = DateTime.Now;
                // Converting both dates through ToShortDateString strips the time of day, so the
                // difference counts calendar days. For example, 23:50 yesterday against 00:10
                // today gives 1.
                double compareDate = (Convert.ToDateTime(currentDate.ToShortDateString()) - Convert.ToDateTime(dateConvertedToDateTimeFormat.ToShortDateString())).TotalDays;
                // A scan in the last three hours and not in the future is JustNow even across
                // midnight. Such a scan made yesterday therefore never shows as Yesterday.
                if ((dateConvertedToDateTimeFormat <= currentDate) && (dateConvertedToDateTimeFormat > currentDate.AddHours(-3)))
                {
                    return Resources.SupportAssistClient.ResourceManager.GetString("JustNow", culture);
                }

                if (compareDate == 0)
                {
                    return Resources.SupportAssistClient.ResourceManager.GetString("Today", culture);
                }
                else if (compareDate == 1)
                {
                    return Resources.SupportAssistClient.ResourceManager.GetString("Yesterday", culture);
                }
                else
                {
                    // Older dates get the literal "<span>" plus a space, then the month
                    // abbreviation, day and year in the thread culture.
                    return string.Format("{0} {1}", "<span>", dateConvertedToDateTimeFormat.ToString("MMM dd, yyyy"));
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets primary button type.
        /// </summary>
        /// <param name="isValidAlertToProcess">flag for valid alert</param>
        /// <param name="isShowSkip">flag for skip in IL</param>
        /// <returns>returns primary button type</returns>
        private static EPrimaryButton GetPrimaryButton(bool isValidAlertToProcess, bool isShowSkip)
        {
            // With a valid alert the button is BrowseForCase. Without one, the skip state gives
            // SkipState. Otherwise Win10S gives MicrosoftButton and everything else gives
            // FirstScan.
            bool isWin10S = DataAccess.IsWin10S;
            if (!isValidAlertToProcess)
            {
                if (!isShowSkip)
                {
                    return isWin10S ? EPrimaryButton.MicrosoftButton : EPrimaryButton.FirstScan;
                }

                return EPrimaryButton.SkipState;
            }

            return EPrimaryButton.BrowseForCase;
        }

        /// <summary>
        /// Gets secondary button type.
        /// </summary>
        /// <param name="primary">primary button type</param>
        /// <param name="status">status of hardware</param>
        /// <param name="isSkip">check if in skip state</param>
        /// <returns>returns secondary button type</returns>
        private static ESecondaryButton? GetSecondaryButton(EPrimaryButton primary, EHardwareStatus status, bool isSkip)
        {
            // RanSFLonce always pairs with TroubleShootByDIY, whatever the hardware status is.
            if (primary == EPrimaryButton.RanSFLonce)
            {
              return ESecondaryButton.TroubleShootByDIY;
            }

            // Skip is offered only for BrowseForCase with hardware in Error while in skip state.
            // In every other case the result is null, never ESecondaryButton.None.
            ESecondaryButton skipHardware = primary == EPrimaryButton.BrowseForCase && status == EHardwareStatus.Error && isSkip ? ESecondaryButton.Skip : ESecondaryButton.None;

            if (skipHardware == ESecondaryButton.None)
            {
                return null;
            }

            return skipHardware;
        }

        /// <summary>
        /// Gets hardware.
        /// </summary>
        /// <param name="isValidAlertToProcess">flag to indicate non-zero valid alert present</param>
        /// <param name="isShowSkip">flag to indicate in skip state</param>
        /// <returns>returns the type of tile button to be displayed.</returns>
        private static ETileButton GetHwTileButton(bool isValidAlertToProcess, bool isShowSkip)
        {
            // This mirrors GetPrimaryButton without the Win10S case: a valid alert gives
            // BrowseForCase, skip state gives the operational button, and otherwise there is no
            // button.
            if (!isValidAlertToProcess)
            {
                if (!isShowSkip)
                {
                    return ETileButton.None;
                }

                return ETileButton.OperationalHwButton;
            }

            return ETileButton.BrowseForCase;
        }

        /// <summary>
        /// If scan button has to be displayed to user or not
        /// </summary>
        /// <returns>The 'existence' of the UI component</returns>
        private static bool ShowManualCase()
        {
            // Both conditions are needed. The second storage check runs only when the entitlement
            // includes the manual case feature.
            bool showManualCase = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ManualCase);
            if (!showManualCase)
            {
                return showManualCase;
            }

            return DataAccess.ShowManualCase();
        }

          /// <summary>
          /// Method to fetch the data migration entitlement details
          /// </summary>
          /// <returns>migration entitlement details</returns>
        private static MigrationEntitlementDetails GetDataMigrationEntitlement()
        {
                // Any exception while reading the subscription or activity is logged and turns
                // into a null result. Otherwise the details object is always returned, with the
                // feature flag set even when there is no subscription.
                Logger.Info("Get Data Migration Entitlement details");
                try
                {
                    CDMSubscription cdmSubscriptionDetails = DataAccess.GetCDMSubscriptionDetails();
                    List<DomainModel.CDM.CDMDataMigration> cdmActivityDetails = DataAccess.GetCDMActivityDetails();
                    MigrationEntitlementDetails migrationEntitlementDetails = new MigrationEntitlementDetails();
                    DateTime currentDateTime = DateTime.Now;
                    migrationEntitlementDetails.ShowDataMigrationFeature = ShowDataMigrationFeature();
                    // Only the date parts are compared, so the subscription is still valid on its
                    // end date and expires the day after. A missing subscription is treated as not
                    // expired.
                    migrationEntitlementDetails.IsExpired = (cdmSubscriptionDetails?.EndDate != null)? currentDateTime.Date > cdmSubscriptionDetails.EndDate.Date:false;
                    // Banner, completion state, enablement and expiry are filled only for a
                    // present, unexpired subscription. An expired one leaves them all at their
                    // defaults.
                    if (cdmSubscriptionDetails != null && !migrationEntitlementDetails.IsExpired)
                    {
                        migrationEntitlementDetails.ShowMigrationBanner = ShowDataMigrationBanner(cdmSubscriptionDetails);
                        SetMigrationCompletedStatus(cdmActivityDetails, ref migrationEntitlementDetails);
                        migrationEntitlementDetails.IsMigrationEnabled = true;
                        migrationEntitlementDetails.ExpiryDate = cdmSubscriptionDetails.EndDate;
                    }
                    return migrationEntitlementDetails;
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, not its stack trace.
                    Logger.Error("An exception occured during Reading CDM Subscription and activity Details : " + ex.Message);
                    return null;
                }
           
        }

        /// <summary>
        /// Method to determine whether the CDM banner needs to be shown to the user or not
        /// </summary>
        /// <param name="cdmSubscriptionDetails">Consolidated data migration subscription details</param>
        /// <returns>Boolean to denote whether the CDM banner needs to be shown to the user</returns>
        private static bool ShowDataMigrationBanner(DomainModel.CDMSubscription cdmSubscriptionDetails)
        {
            // The badge period is 28 days from StartDate. For example, a start 10 days ago shows
            // the banner and 30 days ago does not. A stored IsSubscriptionExpiredFlowTested value
            // of true hides it in any case, while an unparseable value counts as false.
            int noOfDaysForNewBadge = 28;
            bool.TryParse(DataAccess.GetAppSettingValue(EAppSetting.IsSubscriptionExpiredFlowTested), out bool isSubscriptionExpiredFlowTested);
            DateTime targetTime = cdmSubscriptionDetails.StartDate.AddDays(noOfDaysForNewBadge);
            // The comparison is strict, so at exactly 28 days after the start the banner still
            // shows.
            if (DateTime.Now > targetTime || isSubscriptionExpiredFlowTested)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method to set whether data migration completed ot not
        /// </summary>
        /// <param name="cdmActivityDetails">cdm activity detailed</param>
        /// <param name="migrationEntitlementDetails">Migration entitlement details holding the status of the recent data migration attempt</param>
        private static void SetMigrationCompletedStatus(List<DomainModel.CDM.CDMDataMigration> cdmActivityDetails, ref MigrationEntitlementDetails migrationEntitlementDetails)
        {
            // With no activity records the completion flags keep their defaults. Otherwise they
            // report whether any migration completed and whether more than one did.
            if (cdmActivityDetails != null && cdmActivityDetails.Any())
            {
                migrationEntitlementDetails.IsMigrationCompleted = cdmActivityDetails.Any(x => x.MigrationStatus == Torritix.Services.SupportAssist.UtilityFiles.ECDMMigrationStatus.MigrationComplete);
                migrationEntitlementDetails.IsMultipleMigrationCompleted = cdmActivityDetails.Where(x => x.MigrationStatus == Torritix.Services.SupportAssist.UtilityFiles.ECDMMigrationStatus.MigrationComplete).Count() > 1;
                if (migrationEntitlementDetails.IsMigrationCompleted && !migrationEntitlementDetails.IsMultipleMigrationCompleted)
                {
                    // An ID is recorded only when exactly one migration completed. For example,
                    // two completed migrations set the multiple flag and leave MigrationId unset.
                    migrationEntitlementDetails.MigrationId = cdmActivityDetails.Where(x => x.MigrationStatus == Torritix.Services.SupportAssist.UtilityFiles.ECDMMigrationStatus.MigrationComplete).FirstOrDefault().Id;
                }
            }
        }

        /// <summary>
        /// Get Anti-Virus Availabiliy.
        /// </summary>
        /// <returns>Returns the an availability.</returns>
        private static int GetAntiVirusAvailability()
        {
            // Availability comes straight from the helper. A value of 1 is what the init payload
            // treats as turning off the antivirus error tile and the AVFixCount.
            return HandlerUtilityHelper.GetAntiVirusAvailability();
        }

        /// <summary>
        /// Gets title depending upon status and CaseId is present or not.
        /// </summary>
        /// <param name="hwStatus">hardware</param>
        /// <param name="isShowSkip">skip status</param>
        /// <param name="isValidAlertToProcess">is valid alert to process</param>
        /// <param name="isCasePresent">is case present</param>
        /// <returns>returns title</returns>
        private static string GetTitle(EHardwareStatus hwStatus, bool isShowSkip, bool isValidAlertToProcess, bool isCasePresent)
        {
            // Hardware that is OK and not in skip state returns Title_0 without querying alerts.
            if (hwStatus == EHardwareStatus.OK && !isShowSkip)
            {
                return "Title_0";
            }

            // Alerts are fetched with the skip flag, so the skip state can change which alerts
            // count.
            List<Alert> alerts = DataAccess.GetAlertDetailsForProcess(isShowSkip);
            if (!isValidAlertToProcess && isCasePresent && (hwStatus == EHardwareStatus.Error || hwStatus == EHardwareStatus.Warning))
            {
                return "Title_1";
            }

            // Checks run in order: case present without a valid alert under Error or Warning gives
            // Title_1, more than one alert gives Title_1001, and exactly one alert gives a code
            // built from it.
            if (alerts != null && alerts.Count > 1)
            {
                return "Title_1001";
            }

            // One alert gives "Title_" plus its TrapId, with "_" and the EventId appended when an
            // EventId exists. For example, TrapId 42 with EventId "7" gives "Title_42_7".
            if (alerts != null && alerts.Any())
            {
                Alert firstAlert = alerts.FirstOrDefault();
                string titleCode = string.Empty;
                if (firstAlert != null && string.IsNullOrEmpty(firstAlert.EventId))
                {
                    titleCode = "Title_" + firstAlert.TrapId;
                }
                else if (firstAlert != null)
                {
                    titleCode = "Title_" + firstAlert.TrapId + "_" + firstAlert.EventId;
                }

                return titleCode;
            }

            return "Title_0";
        }

        /// <summary>
        /// Get subtitle depending on status and titlecode.
        /// </summary>
        /// <param name="hwStatus">hardware status</param>
        /// <param name="isShowSkip">isShowSkip status</param>
        /// <param name="titleCode">titlecode</param>
        /// <param name="isValidAlertToProcess">is valid alert to process</param>
        /// <param name="isAnyBatteryAlert">is any battery alert</param>
        /// <returns>returns subtitle</returns>
        private static string GetSubTitle(EHardwareStatus hwStatus, bool isShowSkip, string titleCode, bool isValidAlertToProcess, bool isAnyBatteryAlert)
        {
            // Title_0, or any code containing that text, gets the default subtitle: SubTitle_4, or
            // SubTitle_9 on Win10S.
            if (titleCode.Contains("Title_0"))
            {
                if (!DataAccess.IsWin10S)
                {
                  return "SubTitle_4";
                }

                return "SubTitle_9";
            }

            // Case presence is queried again here, not taken from the caller.
            bool isCasePresent = DataAccess.IsCaseExist();

            if (isCasePresent && hwStatus == EHardwareStatus.Error)
            {
                return "SubTitle_2";
            }

            if (isCasePresent && hwStatus == EHardwareStatus.Warning)
            {
                return "SubTitle_3";
            }

            // The warranty is read here and its Status is used below on the no-case alert path, so
            // that path expects a stored warranty.
            Warranty warranty = DataAccess.GetWarranty();

            // With no case, a Warning or Error, and a valid alert, a battery alert or a warranty
            // that is EntitledWithNoWarranty or Invalid gives an empty subtitle. Otherwise the
            // next check returns SubTitle_1.
            if (!isCasePresent && (hwStatus == EHardwareStatus.Warning || hwStatus == EHardwareStatus.Error) && isValidAlertToProcess)
            {
                if (isAnyBatteryAlert || warranty.Status == EWarrantyStatus.EntitledWithNoWarranty || warranty.Status == EWarrantyStatus.Invalid)
                {
                    return string.Empty;
                }
            }

            if (!isCasePresent && (hwStatus == EHardwareStatus.Warning || hwStatus == EHardwareStatus.Error) && isValidAlertToProcess)
            {
                return "SubTitle_1";
            }

            // The helper decides whether the hardware-status subtitle SubTitle_7 applies. If it
            // does not, the Win10S-dependent default follows.
            if (HandlerUtilityHelper.IsHardwareStatusSubtitle(hwStatus, isShowSkip, isValidAlertToProcess, isCasePresent))
            {
                return "SubTitle_7";
            }

            if (!DataAccess.IsWin10S)
            {
                return "SubTitle_4";
            }

            return "SubTitle_9";
        }

        /// <summary>
        /// Method to determine whether data migration feature needs to be shown or not
        /// </summary>
        /// <returns>Boolean to denote whether data migration feature is available</returns>
        private static bool ShowDataMigrationFeature()
        {
            // Two conditions must hold: the region and model check for data migration, and a
            // language equal to "en-us" with letter case ignored. Any other language, such as
            // "en-GB", hides the feature.
            Logger.Debug("Check If Data Migration Feature is available");
            return SupportAssistHelper.CheckRegionModelVersionDetails(EFeatureCollectionType.DataMigration) && string.Equals(SupportAssistProcessor.GetLanguage().ToLower(), "en-us");
        }

        /// <summary>
        /// Method to handle ui instance
        /// </summary>
        /// <param name="command">command</param>
        private static void HandleUIInstance(string command)
        {
          // Builds a Redirect command addressed from the service to itself, carrying the page
          // string under "Page".
          BaseModel baseModel = new BaseModel
          {
            MetaData = new MetaData
            {
              Source = ClientSource.SupportContentService,
              Target = ClientSource.SupportContentService,
              Version = "1.0.0",
              MessageType = MessageType.Publish,
              AckRequired = false
            },
            MessageHeader = new MessageHeader
            {
              MessageID = "UIInstance",
              Command = "Redirect",
              Message = new Dictionary<string, object>()
            }
          };
          baseModel.MessageHeader.Message.Add("Page", command);
          // Unlike the other builders here, the message goes to WorkflowEngineManager.Execute, not
          // SendResponse.
          WorkflowEngineManager.Execute(baseModel);
        }

    }
}
