/*
 * Converts stored application-setting dates to Unix timestamps and serves the data-access queries
 * behind the WMI commands and a few settings, for one part of the partial DataAccess class. Every
 * database touch is bracketed by UnitOfWork.BeginTransaction and UnitOfWork.Complete. On an
 * exception the method logs the message, calls UnitOfWork.Rollback and returns a fallback instead
 * of throwing: null for queries, false for updates, or the default product. Most query results are
 * mapped from repository entities to DomainModel types, with Unix-format time columns turned back
 * into DateTime values. GetAlertDetailsforWMICase is the one method that chains into another,
 * passing a validated case id to GetAlertDetailsforWMI.
 */
namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    #region LIBRARIES
    using System;
    using Unity;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.Persistence.Helpers;
    using System.Linq;
    using RepositoryEntities = Persistence.IoTEntities;
    using Persistence = Torritix.Services.SupportAssist.Persistence;
    using DomainModel = Torritix.Services.SupportAssist.DomainModel;
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.Persistence.Repositories;
    using System.Globalization;

    #endregion

    /// <summary>
    /// This function is to have all the Data access functionality
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        #region Private members

        /// <summary>
        /// This API is to migrate existing date strings to UnixTimeStamp in DB and also set the migration is completed in database.
        /// </summary>
        private void MigrateStringDateToUnixTimeStampAppSetting()
        {
            // Each setting value is rewritten in place as a Unix timestamp string, and all four
            // passes share one transaction. Values are expected to hold date text. A value that
            // holds only digits fails both parses and gets the fallback for its list.
            try
            {
                List<string> dateTimeKeyNames = new List<string>
                {
                    EAppSetting.IoTAgentRunDate.ToString(),
                    EAppSetting.ScheduledScanPauseTime.ToString(),
                    EAppSetting.BackupAgentLastLogCleanupTime.ToString(),
                    EAppSetting.SupportAssistSchedulerStartedOn.ToString(),
                    EAppSetting.PendingTransactionRecordsCleanupDate.ToString(),
                    EAppSetting.LastSupportAssistRegistrationCheck.ToString(),
                    EAppSetting.SRStartTime.ToString(),
                    EAppSetting.SupportAssistRegistrationVerifiedStartTime.ToString()
                };

                //Some datetime values are UTC and some are local time. Store it accordingly
                List<string> localTimeKeyNames = new List<string>
                {
                    EAppSetting.LastSecureConnectGatewayPingTime.ToString(),
                    EAppSetting.LastCollectionTime.ToString(),
                    EAppSetting.LastSuccessfulTransmissionTime.ToString(),
                    EAppSetting.CurrentBackupStartTime.ToString(),
                    EAppSetting.CurrentBackupCompleteTime.ToString(),
                    EAppSetting.LatestBackupCreateTime.ToString(),
                    EAppSetting.LatestBackupUploadTime.ToString(),
                    EAppSetting.LastSystemStateCollectionTime.ToString(),
                    EAppSetting.LastAlertProcessedTime.ToString(),
                    EAppSetting.LastBackupCleanupTime.ToString(),
                    EAppSetting.LastPartsDispatchCheckTime.ToString(),
                    EAppSetting.LastRegistrationTime.ToString()
                };

                // One transaction covers every key in both lists and both tables, so a failure
                // outside the per-value catches rolls back every converted value.
                UnitOfWork.BeginTransaction();

                // First pass: the dateTimeKeyNames entries in the AppSettings table. A key with no
                // row is skipped, and an empty or null value is kept as it is.
                foreach (var dateTimeKeyName in dateTimeKeyNames)
                {
                    // No explicit update call follows the assignment. The changed Value is left
                    // for UnitOfWork.Complete at the end of the method to persist.
                    var dateTimeObj = UnitOfWork.AppSettings.GetAll().FirstOrDefault(x => x.Key == dateTimeKeyName);

                    if (null != dateTimeObj)
                    {
                        try
                        {
                            // The first attempt parses with the invariant culture, so a text date
                            // written in a fixed format converts the same on any machine.
                            dateTimeObj.Value = string.IsNullOrEmpty(dateTimeObj.Value) ?
                                                dateTimeObj.Value :
                                                DateTime.Parse(dateTimeObj.Value, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString();
                        }
                        catch (Exception) //Swallow the exception to proceed.
                        {
                            try
                            {
                                // The fallback uses Convert.ToDateTime, which parses with the
                                // current culture. This catches dates that were written in the
                                // machine's local format.
                                dateTimeObj.Value = string.IsNullOrEmpty(dateTimeObj.Value) ?
                                                    dateTimeObj.Value :
                                                    Convert.ToDateTime(dateTimeObj.Value).ToUnixTimeStamp().ToString();
                            }
                            catch (Exception) //Set the default value if the migration from string to unix timestamp failed.
                            {
                                // For this list, a value neither parser accepts is cleared, so
                                // later readers see an empty setting instead of the old unparsable
                                // text.
                                dateTimeObj.Value = string.Empty;
                            }
                        }
                    }
                }

                // Second pass: the same keys and rules as the first, applied to the
                // AppSettingsExtension table.
                foreach (var dateTimeKeyName in dateTimeKeyNames)
                {
                    var dateTimeObj = UnitOfWork.AppSettingsExtension.GetAll().FirstOrDefault(x => x.Key == dateTimeKeyName);

                    if (null != dateTimeObj)
                    {
                        try
                        {
                            dateTimeObj.Value = string.IsNullOrEmpty(dateTimeObj.Value) ?
                                                dateTimeObj.Value :
                                                DateTime.Parse(dateTimeObj.Value, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString();
                        }
                        catch (Exception) //Swallow the exception to proceed.
                        {
                            try
                            {
                                dateTimeObj.Value = string.IsNullOrEmpty(dateTimeObj.Value) ?
                                                    dateTimeObj.Value :
                                                    Convert.ToDateTime(dateTimeObj.Value).ToUnixTimeStamp().ToString();
                            }
                            catch (Exception) //Set the default value if the migration from string to unix timestamp failed.
                            {
                                dateTimeObj.Value = string.Empty;
                            }
                        }
                    }
                }

                // Third pass: the localTimeKeyNames entries in AppSettings. The parsing is the
                // same, but the final fallback differs from the first list.
                foreach (var dateTimeKeyName in localTimeKeyNames)
                {
                    var dateTimeObj = UnitOfWork.AppSettings.GetAll().FirstOrDefault(x => x.Key == dateTimeKeyName);

                    if (null != dateTimeObj)
                    {
                        try
                        {
                            dateTimeObj.Value = string.IsNullOrEmpty(dateTimeObj.Value) ?
                                                dateTimeObj.Value :
                                                DateTime.Parse(dateTimeObj.Value, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString();
                        }
                        catch (Exception) //Swallow the exception to proceed.
                        {
                            try
                            {
                                dateTimeObj.Value = string.IsNullOrEmpty(dateTimeObj.Value) ?
                                                    dateTimeObj.Value :
                                                    Convert.ToDateTime(dateTimeObj.Value).ToUnixTimeStamp().ToString();
                            }
                            catch (Exception) //Set the default value if the migration from string to unix timestamp failed.
                            {
                                // For this list, an unparsable value is replaced with the current
                                // local time rather than cleared. These settings therefore always
                                // end up holding a timestamp.
                                dateTimeObj.Value = DateTime.Now.ToUnixTimeStamp().ToString();
                            }
                        }
                    }
                }

                // Fourth pass: the localTimeKeyNames entries in AppSettingsExtension, with the
                // current-time fallback.
                foreach (var dateTimeKeyName in localTimeKeyNames)
                {
                    var dateTimeObj = UnitOfWork.AppSettingsExtension.GetAll().FirstOrDefault(x => x.Key == dateTimeKeyName);

                    if (null != dateTimeObj)
                    {
                        try
                        {
                            dateTimeObj.Value = string.IsNullOrEmpty(dateTimeObj.Value) ?
                                                dateTimeObj.Value :
                                                DateTime.Parse(dateTimeObj.Value, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString();
                        }
                        catch (Exception) //Swallow the exception to proceed.
                        {
                            try
                            {
                                dateTimeObj.Value = string.IsNullOrEmpty(dateTimeObj.Value) ?
                                                    dateTimeObj.Value :
                                                    Convert.ToDateTime(dateTimeObj.Value).ToUnixTimeStamp().ToString();
                            }
                            catch (Exception) //Set the default value if the migration from string to unix timestamp failed.
                            {
                                dateTimeObj.Value = DateTime.Now.ToUnixTimeStamp().ToString();
                            }
                        }
                    }
                }

                // Commits every value changed by the four passes together.
                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While Migrating StringDateToUnixTimeStamp in AppSetting/AppSettingExtension table: " + exception.Message);
                // Undoes the partially applied conversions, so either all converted values are
                // committed or none are.
                UnitOfWork.Rollback();
            }
        }

        #endregion Private members

        /// <summary>
        ///Read the DB to check whether supportassist needs to run for ProSupport or ProSupport Flex or ProSupport Plus 
        /// </summary>
        /// <returns>Return ProSupport if ProSupportFlex and ProSupportPlus settings are not enabled, otherwise the enabled product</returns>
        public EProjectType GetProduct()
        {
            // ProSupport is the result whenever neither flag is set and whenever reading the
            // settings throws.
            EProjectType product = EProjectType.ProSupport;

            try
            {
                bool isProSupportFlexEnabled = false;
                // Convert.ToBoolean throws on text other than true or false. The catch then runs
                // before the Plus flag is read, so the result stays ProSupport even if Plus is
                // set.
                isProSupportFlexEnabled = Convert.ToBoolean(GetAppSettingValue(EAppSetting.IsProSupportFlexEnabled));

                bool isProSupportPlus = false;
                // TryParse leaves isProSupportPlus false for text it cannot parse, so a bad Plus
                // value never raises an exception.
                bool.TryParse(GetAppSettingValue(EAppSetting.IsProSupportPlus), out isProSupportPlus);

                // Flex is checked first and wins when both flags are true.
                if (isProSupportFlexEnabled)
                {
                    product = EProjectType.ProSupportFlex;
                }

                else if (isProSupportPlus)
                {
                    product = EProjectType.ProSupportPlus;
                }

                else if(!isProSupportFlexEnabled && !isProSupportPlus)
                {
                    product = EProjectType.ProSupport;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during getting the product name: " + exception.Message);
            }

            return product;
        }

        /// <summary>
        /// This API is to get alert details for WMI command
        /// </summary>
        public List<DomainModel.Alert> GetAlertInformationforWMI()
        {
            try
            {
                // Returns the alerts whose modified time is no more than seven whole days before
                // the current local time, mapped to DomainModel.Alert.
                UnitOfWork.BeginTransaction();
                // TimeSpan.Days truncates. For example, an alert modified 7 days and 23 hours ago
                // gives Days = 7 and is included, while one modified 8 days ago is excluded.
                var alertDetails = UnitOfWork.AlertDetails.GetAll().Where(x => ((DateTime.Now - x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).Days <= 7));

                UnitOfWork.Complete();

                // The timestamp comes from the Unix-format column converted back to DateTime. The
                // result is an empty list when no alert qualifies and null only after an
                // exception.
                return alertDetails.Select(alert => new DomainModel.Alert(string.Empty)
                {
                    TrapId = alert.TrapID,
                    EventId = alert.EventID,
                    Message = alert.AlertMessage,
                    TimeStamp = alert.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()
                }).ToList();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While Reading the alert details : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// This API is to get alert details for WMI command based on the case id
        /// </summary>
        public List<DomainModel.Alert> GetAlertDetailsforWMICase(string caseID)
        {
            try
            {
                // Confirms that caseID names an open case before any alerts are read.
                UnitOfWork.BeginTransaction();

                // A case counts as open when CaseClosedDate is null or DateTime.MinValue. The
                // selected SRNo equals caseID when such a row exists, and is null otherwise.
                var caseBasedAlerts = UnitOfWork.CaseDetails.GetAll()
                    .Where(x => ((x.CaseClosedDate == null || x.CaseClosedDate == DateTime.MinValue) && x.SRNo == caseID))
                    .Select(s => s.SRNo).FirstOrDefault();

                // This transaction is completed before the call below, because
                // GetAlertDetailsforWMI begins its own.
                UnitOfWork.Complete();

                // A closed or unknown case passes null here, which makes GetAlertDetailsforWMI
                // return null without querying.
                return GetAlertDetailsforWMI(caseBasedAlerts);
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during reading the Case Details : " + exception.Message);
                UnitOfWork.Rollback();
            }

            return null;
        }
        /// <summary>
        /// This method is to get alert details based on case id
        /// </summary>
        public List<DomainModel.Alert> GetAlertDetailsforWMI(string caseId)
        {
            try
            {
                // A null caseId skips the database entirely and falls through to return null.
                if (caseId != null)
                {
                    UnitOfWork.BeginTransaction();
                    // ToList materialises the matching alerts before Complete, so the mapping
                    // below runs on data already loaded.
                    var alerts = UnitOfWork.AlertDetails.GetAll().Where(p => p.CaseId == caseId).ToList();
                    UnitOfWork.Complete();

                    // Unlike GetAlertInformationforWMI, this mapping also sets Severity by parsing
                    // the stored text with EnumUtility. It takes TimeStamp from the AlertTimeStamp
                    // column rather than the Unix-format one.
                    return alerts.Select(alert => new DomainModel.Alert(string.Empty)
                    {
                        Severity = DomainModel.EnumUtility<ESeverity>.Parse(alert.Severity),
                        Message = alert.AlertMessage,
                        TimeStamp = alert.AlertTimeStamp,
                        EventId = alert.EventID,
                        TrapId = alert.TrapID
                    }).ToList();
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While reading the Alert details : " + exception.Message);
                UnitOfWork.Rollback();
            }

            return null;
        }

        /// <summary>
        /// This API is to get case information for WMI command
        /// </summary>
        public List<DomainModel.CaseDetails> GetCaseInformationforWMI()
        {
            try
            {
                // Returns one entry per open case id, newest first.
                UnitOfWork.BeginTransaction();

                //eraseing duplicate values from DB and Getting only last value based on modified time
                var caseInformation = from row in UnitOfWork.CaseDetails.GetAll().Where(x => (x.CaseClosedDate == null || x.CaseClosedDate == DateTime.MinValue))
                                      group row by row.SRNo into s //group on the basis of case id
                                      select s.OrderByDescending(r => r.ModifiedTimeUnixFormat).First() into group1 //taking the group  and iterating
                                      orderby group1.ModifiedTime descending //order the result by descending based on modified time
                                      select group1;

                UnitOfWork.Complete();

                List<DomainModel.CaseDetails> allCaseDetails = new List<DomainModel.CaseDetails>();
                // This forces the query to run into a list if it is not one already, so the
                // grouping is evaluated once and not again for Any and Select.
                IList<RepositoryEntities.CaseDetails> groupedCasesList = caseInformation as IList<RepositoryEntities.CaseDetails> ?? caseInformation.ToList();

                if (groupedCasesList.Any())
                {
                    // Both date strings use a custom pattern with no culture given, so month names
                    // follow the current culture.
                    allCaseDetails.AddRange(groupedCasesList.Select(cas => new DomainModel.CaseDetails()
                    {
                        CaseId = cas.SRNo,
                        Title = cas.Title,
                        CreatedOn = cas.CaseCreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().ToString(("MMM dd, yyyy H:mm:ss")),
                        Status = cas.Status,
                        LastUpdated = cas.ModifiedTime.ToString(("MMM dd, yyyy H:mm:ss")),
                        ServiceRequestType = DomainModel.EnumUtility<EServiceRequestType>.Parse(cas.ServiceRequestType)
                    }));
                }

                // No open cases gives an empty list. Null is returned only after an exception.
                return allCaseDetails;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during Reading the Case Details : " + exception.Message);
                UnitOfWork.Rollback();
            }

            return null;
        }

        /// <summary>
        /// This API Updates the Device Details Mac Address
        /// </summary>
        /// <param name="macAddress"></param>
        /// <returns></returns>
        public bool UpdateDeviceDetails(string macAddress)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Only the first DeviceDetails row is updated.
                var deviceInformation = UnitOfWork.DeviceDetails.GetAll().FirstOrDefault();

                // With no row present nothing is written, yet the method still returns true.
                if (deviceInformation != null)
                {
                    deviceInformation.MACAddress = macAddress;
                }

                UnitOfWork.Complete();
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during the updating the Device details for MACAddress: " + exception.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// This Functions deletes the schedule scan details from the Database
        /// </summary>
        /// <returns></returns>
        public bool DeleteScheduleScanDetails()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Every schedule scan row is removed. The method reports true when the table was
                // already empty.
                var scanDetails = UnitOfWork.ScheduleScanDetails.GetAll();

                if (scanDetails.Count() > 0)
                {
                    UnitOfWork.ScheduleScanDetails.RemoveRange(scanDetails);
                }

                UnitOfWork.Complete();
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during the deleting the Scheduled scan details : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// This methods saves the DDV performance setting config.
        /// 1. Deletes the existing record
        /// 2. Inserts fresh config. 
        /// Note: This is as per DDV IoT design. 
        /// Optimally: DDV could always send the entire config including the unchanged values and this method could 
        /// update specific property based on the consumer.
        /// </summary>
        /// <returns> True if DDV performance setting is successfully persisted </returns>
        public bool SaveDDVPerfSettings(DomainModel.DDVPerfSettings ddvPerfSettings)
        {
            // A null argument returns false before any transaction is opened.
            if (ddvPerfSettings == null)
            {
                Logger.Info("DDV performance settings has no data to save");
                return false;
            }

            // Step1: Delete DDVPerfSettings already stored.
            try
            {
                // Step 1 runs and commits in its own transaction, separate from the insert. If
                // step 2 then fails, the earlier record is already gone and the table holds no
                // settings.
                UnitOfWork.BeginTransaction();

                // Only the first row is removed.
                var ddvPerfSettingsFromDb = UnitOfWork.DDVPerfSettings.GetAll().FirstOrDefault();
                if (ddvPerfSettingsFromDb != null)
                {
                    UnitOfWork.DDVPerfSettings.Remove(ddvPerfSettingsFromDb);
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception occurred while deleting DDVPerfSettings in database : {0}", exception.Message));
                UnitOfWork.Rollback();
                return false;
            }

            // Step 2: Save latest DDVPerfSettings.
            bool result = true;
            try
            {
                UnitOfWork.BeginTransaction();
                // The insert happens only when the table is empty after step 1. If any row
                // remains, nothing is added and the method still returns true.
                var isDDVPerfSettingsRecordExists = UnitOfWork.DDVPerfSettings.GetAll();

                // Insert a new settings.
                if (isDDVPerfSettingsRecordExists == null || isDDVPerfSettingsRecordExists.Count() <= 0)
                {
                    // The two DateTime properties are stored as Unix timestamps.
                    // GetDDVPerfSettings converts them back when reading.
                    UnitOfWork.DDVPerfSettings.Add(new RepositoryEntities.DDVPerfSettings()
                    {
                        PerformanceModeEnabled = ddvPerfSettings.PerformanceModeEnabled,
                        PeriodInWeek = ddvPerfSettings.PeriodInWeek,
                        SettingUpdatedOn = ddvPerfSettings.SettingUpdatedOn.ToUnixTimeStamp(),
                        LastSummaryFileUploaded = ddvPerfSettings.LastSummaryFileUploaded.ToUnixTimeStamp(),
                        ApplyTime = ddvPerfSettings.ApplyTime,
                    });
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While saving SaveCleanFile details : " + exception.Message);
                UnitOfWork.Rollback();
                result = false;
            }

            // True means step 2 did not throw, either after inserting or after finding an existing
            // row.
            return result;
        }

        /// <summary>
        /// This method returns DDV performance settings if available. 
        /// </summary>
        /// <returns> Domain instance of DDV performance settings if exists, null otherwise. </returns>
        public DomainModel.DDVPerfSettings GetDDVPerfSettings()
        {
            DomainModel.DDVPerfSettings result = null;

            try
            {
                UnitOfWork.BeginTransaction();

                // Only the first row is read, matching the single row SaveDDVPerfSettings keeps.
                var ddvPerfSettingsFromDb = UnitOfWork.DDVPerfSettings.GetAll().FirstOrDefault();
                UnitOfWork.Complete();

                // With no stored row the method returns null, the same value it returns after an
                // exception.
                if (ddvPerfSettingsFromDb != null)
                {
                    result = new DomainModel.DDVPerfSettings
                    {
                        PerformanceModeEnabled = ddvPerfSettingsFromDb.PerformanceModeEnabled,
                        PeriodInWeek = ddvPerfSettingsFromDb.PeriodInWeek,
                        SettingUpdatedOn = ddvPerfSettingsFromDb.SettingUpdatedOn.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        LastSummaryFileUploaded = ddvPerfSettingsFromDb.LastSummaryFileUploaded.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        ApplyTime = ddvPerfSettingsFromDb.ApplyTime
                    };
                }
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception occurred while deleting DDVPerfSettings in database : {0}", exception.Message));
                UnitOfWork.Rollback();
                result = null;
            }

            return result;
        }
    }
}
