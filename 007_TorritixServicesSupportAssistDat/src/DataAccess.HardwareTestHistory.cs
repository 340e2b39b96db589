using Torritix.Services.SupportAssist.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// Class contains DB operations required for Hardware Diagnostics
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Function to fetch diagnostics Device test status list
        /// </summary>
        /// <param name="startDate">server start date</param>
        /// <param name="endDate">end date</param>
        /// <returns>Hardware Test Status List</returns>
        public List<HardwareTestHistory> GetHardwareTestHistoryDetails(DateTime startDate, DateTime endDate)
        {
            List<HardwareTestHistory> testHistoryLst = new List<HardwareTestHistory>();
            try
            {
                UnitOfWork.BeginTransaction();
                // Rows are filtered in memory after converting each Unix timestamp, with startDate
                // inclusive and endDate exclusive, so back-to-back ranges share no row.
                List<Persistence.IoTEntities.DiagHistories> testStatusHistoryItsm =
                       UnitOfWork.DiagHistories.GetAll().Where(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() < endDate).ToList();
                if (testStatusHistoryItsm != null && testStatusHistoryItsm.Count > 0)
                {
                    // testHistoryLst is only replaced once the whole projection succeeds, so an
                    // exception in any row leaves the empty list to be returned.
                    testHistoryLst = testStatusHistoryItsm.Select(hist =>
                    {
                        var hisObj = new HardwareTestHistory()
                        {
                            Time = hist.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            FinalResult = hist.ScriptResult,
                            FinalResultKey = hist.ScriptResultKey.ToUpper(),
                            Type = hist.SourceType.ToUpper().EqualsAny(DiagnosticFlowType.All.ToString().ToUpper(), DiagnosticFlowType.SimpleCancel.ToString().ToUpper()) ?
                                        GetDeviceDescription(hist) : hist.SourceType.ToUpper().Equals(DiagnosticFlowType.Individual.ToString().ToUpper()) ?
                                        HardwareHistoryScanType.NONMULTIDEVICE.ToString() : hist.SourceType.ToUpper().Equals(DiagnosticFlowType.PreBoot.ToString().ToUpper()) ?
                                        HardwareHistoryScanType.MULTIDEVICE.ToString() : (hist.SourceType.ToUpper().Equals(DiagnosticFlowType.SimpleValidation.ToString().ToUpper()) ?
                                        HardwareHistoryScanType.ONDEMAND.ToString() : hist.SourceType.ToUpper()),
                            Triggered = GetLaunchContext(hist.LaunchContext),
                            DeviceTestStatus = GetDeviceTestStatusDetails(hist),
                            ScanName = "HARDWARETEST"
                        };
                        return hisObj;
                    }).ToList();
                }
                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured in GetHardwareTestHistoryDetails : " + exception.Message);
                // On any failure the transaction is rolled back and the caller gets an empty list
                // rather than an exception.
                UnitOfWork.Rollback();
            }
            return testHistoryLst;
        }

        /// <summary>
        /// Void indicating whether the Diagnostic Device Test Details can be fetched or not
        /// </summary> 
        /// <param name="diagHistoryItem">  object of class DiagHistory </param>
        /// <returns>fetch status</returns>
        private bool IsDeviceTestStatusDetailsFetchAllowed(Persistence.IoTEntities.DiagHistories diagHistoryItem)
        {
            if (diagHistoryItem == null)
            {
                return false;
            }
            // The comparison lower-cases ScriptResult against the passed field. A passed run of
            // one of the IsIndividualScanType source types is not fetched, while every other
            // passed or non-passed run is.
            if (diagHistoryItem.ScriptResult.ToLower().Equals(passed))
            {
                if (!IsIndividualScanType(diagHistoryItem))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Void indicating whether the test is individual test or not
        /// </summary> 
        /// <param name="diagHistoryItem">  object of class DiagHistory </param>
        /// <returns>fetch status</returns>
        private bool IsIndividualScanType(Persistence.IoTEntities.DiagHistories diagHistoryItem)
        {
            if (diagHistoryItem != null)
            {
                // Only All, SimpleCancel, Custom and Express count here, compared
                // case-insensitively; a null item or any other source type gives false.
                if (diagHistoryItem.SourceType.ToUpper().EqualsAny(DiagnosticFlowType.All.ToString().ToUpper(), DiagnosticFlowType.SimpleCancel.ToString().ToUpper(), DiagnosticFlowType.Custom.ToString().ToUpper(), DiagnosticFlowType.Express.ToString().ToUpper()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Function to fetch Device Test Status Details
        /// </summary>
        /// <param name="diagHistoryItem">db-object for each diag history entry</param>
        /// <returns>Device Test Status Details</returns>
        public List<DeviceTestDetails> GetDeviceTestStatusDetails(Persistence.IoTEntities.DiagHistories diagHistoryItem)
        {
            List<DeviceTestDetails> deviceTestStatusDetailsList = new List<DeviceTestDetails>();
            bool IsFetchDeviceStatusDtlsAllowed = IsDeviceTestStatusDetailsFetchAllowed(diagHistoryItem);
            try
            {
                if (IsFetchDeviceStatusDtlsAllowed)
                {
                    // selecting all non passed results.
                    var diagHistoryDetailsNonPassed = UnitOfWork.DiagHistoryDetails.GetAll()
                        .Where(x => x.diagHistory.Equals(diagHistoryItem) && x.DeviceResultKey.ToLower() != passed)
                        .GroupBy(x => x.DeviceId, (key, g) => g.FirstOrDefault())
                        .GroupBy(x => x.Description, (key, g) => g.FirstOrDefault());
                    // selecting pass results only for the description that are not present in the above collection
                    // -> means if more than one device tested and one of them failed
                    var diagHistoryDetails = (diagHistoryDetailsNonPassed.Any() ? UnitOfWork.DiagHistoryDetails.GetAll()
                                        .Where(x => x.diagHistory.Equals(diagHistoryItem) && x.DeviceResultKey.ToLower() == passed
                                                && !diagHistoryDetailsNonPassed.Any(y => y.Description == x.Description)) :

                                        UnitOfWork.DiagHistoryDetails.GetAll().Where(x => x.diagHistory.Equals(diagHistoryItem) && x.DeviceResultKey.ToLower() == passed))
                                        .GroupBy(x => x.DeviceId, (key, g) => g.FirstOrDefault())
                                        .GroupBy(x => x.Description, (key, g) => g.FirstOrDefault());
                    // The non-passed entries come first in the combined list, followed by the
                    // passed ones.
                    var diagHistoryDetailsLst = diagHistoryDetailsNonPassed.ToList();
                    diagHistoryDetailsLst.AddRange(diagHistoryDetails);
                    if (diagHistoryDetailsLst != null && diagHistoryDetailsLst.Count() > 0)
                    {
                        deviceTestStatusDetailsList = diagHistoryDetailsLst.Select(status => new DeviceTestDetails()
                        {
                            Component = status.Description,
                            Result = status.DeviceResult,
                            ResultKey = status.DeviceResultKey,
                            SummarizedTestErrorDetails = (!status.DeviceResult.ToLower().Equals(passed) ?
                                GetSummarizedTestErrorDetails(status.Description, diagHistoryDetailsNonPassed.ToList(), diagHistoryItem) : null)
                        }).ToList();
                    }
                }
                // remove device status details in case of individual test scanType history
                if (IsIndividualScanType(diagHistoryItem))
                {
                    // For the IsIndividualScanType source types the list is emptied unless at
                    // least one entry has error codes. Together with the fetch rule, a passed run
                    // of these types always yields an empty list.
                    if (!deviceTestStatusDetailsList.Any(x => (x.SummarizedTestErrorDetails != null && x.SummarizedTestErrorDetails.Any())))
                    {
                        deviceTestStatusDetailsList.RemoveRange(0, deviceTestStatusDetailsList.Count());
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured in GetDeviceTestDetails : " + exception.Message);
                // Because the result list is only assigned after the projection completes, a
                // failure returns either the empty list or the list already built.
                UnitOfWork.Rollback();
            }
            return deviceTestStatusDetailsList;
        }

        /// <summary>
        /// Function to summarize device test status details
        /// where failure occurred.
        /// </summary>
        /// <param name="description">device name or description</param>
        /// <param name="failedDeviceList">list of all failed devices</param>
        /// <param name="diagHistoryItem">diag history db-object for each row</param>
        /// <returns>summarized list of failed devices</returns>
        private List<TestErrorDetails> GetSummarizedTestErrorDetails(string description,
            List<Persistence.IoTEntities.DiagHistoryDetails> failedDeviceList, Persistence.IoTEntities.DiagHistories diagHistoryItem)
        {
            List<TestErrorDetails> summarizedTestErrorDetails = new List<TestErrorDetails>();
            try
            {
                if (failedDeviceList != null && failedDeviceList.Count > 0)
                {
                    // Rows are matched by Description only. Each match adds that description's
                    // error codes again, so the result grows with the number of matches.
                    var testDeviceSums =
                        (from x in failedDeviceList where x.Description.Equals(description) select x);
                    if (testDeviceSums != null && testDeviceSums.Count() > 0)
                    {
                        testDeviceSums.Select(x => x.Description).ToList().ForEach(device =>
                        {
                            summarizedTestErrorDetails.AddRange(GetSummarizedDetails(device,
                                   diagHistoryItem));
                        });
                    }
                    else{
                        // This returns null when no failed row shares the description, but an
                        // empty list when failedDeviceList is null or empty. Callers can therefore
                        // see either.
                        return null;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception at GetSummarizedTestErrorDetails {0}", exception.Message));
            }
            return summarizedTestErrorDetails;
        }

        /// <summary>
        /// Function to fetch summarized details of failed devices
        /// </summary>
        /// <param name="device">failed device name</param>
        /// <param name="diagHistoryItem">diag history db-object for each row</param>
        /// <returns>summarized details of failed devices</returns>
        private IEnumerable<TestErrorDetails> GetSummarizedDetails(string device,  Persistence.IoTEntities.DiagHistories diagHistoryItem)
        {
            List<TestErrorDetails> summarizedDetails = new List<TestErrorDetails>();
            try
            {
                if (device != null)
                {
                    // All rows for the description are read from the store rather than from the
                    // deduplicated list, so every failed test of every device with that
                    // description is included. The literal strings "passed" and "cancelled"
                    // exclude both of those outcomes.
                    var testDetailParents =
                                        (from x in UnitOfWork.DiagHistoryDetails.GetAll().Where(x => x.diagHistory.Equals(diagHistoryItem) &&
                                            x.Description.Equals(device) && x.DeviceResultKey.ToLower() != "passed"
                                            && x.DeviceResultKey.ToLower() != "cancelled") select x);
                    if (testDetailParents != null && testDetailParents.Count() > 0)
                    {
                        testDetailParents.ToList().ForEach(dHist =>
                        {
                            // Failed tests without a customer error code are left out of the
                            // summary.
                            if (dHist.CustomerErrorCode != null && !string.IsNullOrEmpty(dHist.CustomerErrorCode))
                            {
                                summarizedDetails.Add(new TestErrorDetails()
                                {
                                    Test = dHist.TestName,
                                    ErrorCode = dHist.CustomerErrorCode
                                });
                            }
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception at GetSummarizedDetails {0}", exception.Message));
                UnitOfWork.Rollback();
            }
            return summarizedDetails;
        }
        /// <summary>
        ///  Get device description
        /// </summary>
        /// <param name="diagHistory">diag history db-object</param>
        /// <returns>description of the first tested device, or the individual scan type</returns>
        private string GetDeviceDescription(Persistence.IoTEntities.DiagHistories diagHistory)
        {
            if (diagHistory != null)
            {
                // The description of the first detail row is used. When there are no rows,
                // IndividualScanType is used instead, and an empty string is returned when that is
                // missing too.
                var diagHistoryDetail = UnitOfWork.DiagHistoryDetails.GetAll().Where(x => x.diagHistory.Equals(diagHistory));
                if (diagHistoryDetail != null && diagHistoryDetail.Count() > 0)
                {
                    return diagHistoryDetail.FirstOrDefault().Description;
                }
                else
                {
                    if (string.IsNullOrEmpty(diagHistory.IndividualScanType))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return diagHistory.IndividualScanType;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Mark the status of other pc Dr notification to the mentioned flag
        /// </summary>
        /// <param name="newStatus">new status</param>
        /// <param name="isClicked">True if notification was clicked if not false</param>
        /// <param name="isShowToUser">Set whether to show the notification to user or not</param>
        private void MarkOtherPCDrNotificationStatus(ENotificationStatus newStatus, bool isClicked, bool isShowToUser)
        {
            // Every notification whose type is from PC-Dr is updated whatever its current status.
            // No transaction is opened here, so the caller owns BeginTransaction and Complete.
            var notifications = UnitOfWork.NotificationQueue.GetAll().Where(x => x.NotificationType != null && x.NotificationType.IsFromPcDr);

            if (notifications != null)
            {
                foreach (var queue in notifications)
                {
                    queue.Status = newStatus;
                    queue.IsClicked = isClicked;
                    // The timestamp is taken from local time through DateTime.Now.
                    queue.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                    queue.IsShownToUser = isShowToUser;
                }
            }
        }

        /// <summary>
        /// Check whether open pcdr take over notification exists or not
        /// </summary>
        /// <returns> True if open pcdr takeover notification exists and action taken is none if not false</returns>
        public bool CheckOpenPcDrTakeOverNotification()
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // Where is deferred, so this filter runs when Any is called, which is after
                // Complete. Only OpenPCDr prompts with no action taken count as open.
                var takeOverNotification = UnitOfWork.TakeOverNotification.GetAll()
                    .Where(x => x.Category == ETakeOverNotification.OpenPCDr && x.ActionTaken == EActionTaken.None);

                UnitOfWork.Complete();

                if (takeOverNotification != null && takeOverNotification.Any())
                {
                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during CheckOpenPcDrTakeOverNotification : " + exception.Message);
                UnitOfWork.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Check Check whether open pcdr take over notification exists and 
        /// remove it if exists
        /// </summary>
        /// <returns> True if open pcdr takeover notification exists and if not false</returns>
        public bool CheckAndRemovePcDrTakeOverNotification()
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // Unlike the check above, this matches OpenPCDr prompts whatever action was taken
                // on them.
                var takeOverNotification = UnitOfWork.TakeOverNotification.GetAll()
                    .Where(x => x.Category == ETakeOverNotification.OpenPCDr);

                if (takeOverNotification != null && takeOverNotification.Any())
                {
                    UnitOfWork.TakeOverNotification.RemoveRange(takeOverNotification);
                }

                UnitOfWork.Complete();

                // The result is true whether or not anything was removed; false means only that an
                // exception occurred and the transaction was rolled back.
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during the CheckAndRemovePcDrTakeOverNotification : " + exception.Message);
                UnitOfWork.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Function to check whether a notification can be shown to user based on the configuration received from connect service
        /// </summary>
        /// <param name="notificationType">Take over notification type</param>
        /// <param name="isAdminUser">Indicates whether the current user is admin or normal user</param>
        /// <returns>True if notification can be shown if not false</returns>
        private bool CheckIfNotificationCanbeShownToCurrentUser(ETakeOverNotification notificationType, bool isAdminUser)
        {
            try
            {
                ESupportAssistFeatures parsedFeature;

                // The feature name is built from the enum name plus a suffix, so PCDr becomes
                // "PCDrTakeOverNotification", matched ignoring case.
                bool isParsed = Enum.TryParse(notificationType + "TakeOverNotification", true, out parsedFeature);

                if (isParsed)
                {
                    if (!IsSAFeatureAvailable(parsedFeature))
                        return false;

                    var isBehaviourAvailable = IsBehaviourAvailable(parsedFeature, isAdminUser);

                    // For pcdr take over notification, if it is normal user, do the additional check
                    // whether he is normal user registered existing to software user or only normal user
                    // if he is an existing software user, he'll be allowed to see the notification
                    // provided admin approved pcdr for normal user
                    if (isBehaviourAvailable && notificationType == ETakeOverNotification.PCDr && !isAdminUser)
                        return IsUserRegistered();

                    return isBehaviourAvailable;
                }
                else
                {
                    // A notification type with no matching feature is allowed to show.
                    Logger.Info("not able to type cast feature " + notificationType + " so returning true.");
                    return true;
                }

            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred while checking if Takeovernotification can be shown to user or not." + exception.Message);
            }

            // This is reached only after an exception, and it also allows the notification to
            // show.
            return true;
        }

        /// <summary>
        /// Method to check whether the user is registered or not
        /// </summary>
        /// <returns>True if registered if not false</returns>
        public bool IsUserRegistered()
        {
            var token = GetTokens();

            var refreshToken = token != null ? token.RefereshToken : string.Empty;
            var anonymousModeTime = GetAppSettingValue(EAppSetting.AnonymousModeStartDate);
            var isAnonymousMode = GetAppSettingValue(EAppSetting.IsAnonymousRegistration);

            // If the anonymous mode time is specified and it is anonymous mode (either yes / no) and the refresh token is specified
            // then consider user as registered
            return (!string.IsNullOrEmpty(anonymousModeTime)
                && (string.IsNullOrEmpty(isAnonymousMode) || (!string.IsNullOrEmpty(isAnonymousMode) && !Convert.ToBoolean(isAnonymousMode) && !string.IsNullOrEmpty(refreshToken))));
        }
    }
}
