/*
 * Persists and reads feature settings and diagnostic history through the UnitOfWork shared by the
 * DataAccess class. Three private save methods each replace the key/value rows stored under one
 * feature collection (DSS, DataMigration or ServerUpdateUtility) with values taken from a
 * generated XML settings object, creating the collection row when it is absent. They open no
 * transaction of their own and run inside their caller's. GetSupportAssistFeatureSettings reads
 * back the values for one collection and key name. The diagnostic methods write one history record
 * with its per-device detail rows in a single transaction, and read back the records whose
 * converted timestamp falls in a date range.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using System;
using System.Collections.Generic;
using System.Linq;
using SupportAssistFeatureSettings = Torritix.Services.SupportAssist.Persistence.IoTEntities.SupportAssistFeatureSettings;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        #region SupportAssist Notification popup settings

        /// <summary>
        /// Method to save DSS config details
        /// </summary>
        /// <param name="supportAssistFeatureSettings"></param>
        /// <param name="saveFeatureSettings"></param>
        /// <returns></returns>
        private bool SaveDSSConfigDetails(XmlSchemaDefinition.Generated.SupportAssistFeatureSettings supportAssistFeatureSettings, ref bool saveFeatureSettings)
        {
            // This method neither begins nor completes a transaction, so it runs inside the
            // caller's unit of work. The flag is set to true only when the DSS section is present
            // and no exception occurs. Without the section it keeps the value it was passed with,
            // and that value is also what is returned; an exception goes back to the caller.
            try
            {
                // An absent DSS section leaves the stored DSS rows untouched; nothing is removed
                // or added.
                if (supportAssistFeatureSettings.DSSNotification != null)
                {
                    // The collection is found by name, ignoring case on both sides. A stored "dss"
                    // or "Dss" matches EFeatureCollectionType.DSS, and the first such row wins if
                    // several exist.
                    SupportAssistFeatureCollection featureCollectionObj = UnitOfWork.SupportAssistFeatureCollection.GetAll().Where(x => x.FeatureName.ToLower() == EFeatureCollectionType.DSS.ToString().ToLower()).FirstOrDefault();
                    if (featureCollectionObj == null)
                    {
                        // The new collection is stored under the enum's exact name, so later
                        // case-insensitive lookups find it.
                        UnitOfWork.SupportAssistFeatureCollection.Add(new SupportAssistFeatureCollection() { FeatureName = EFeatureCollectionType.DSS.ToString() });
                        // The same lookup runs again to get the collection object that the
                        // settings rows below will reference. If it still finds nothing,
                        // featureCollectionObj stays null and the rows are linked to null.
                        featureCollectionObj = UnitOfWork.SupportAssistFeatureCollection.GetAll().Where(x => x.FeatureName.ToLower() == EFeatureCollectionType.DSS.ToString().ToLower()).FirstOrDefault();
                    }

                    // The query is lazy. Any() and RemoveRange each enumerate it, and the removal
                    // always runs before the new rows are added, so the section replaces the old
                    // settings rather than merging with them.
                    var list = UnitOfWork.SupportAssistFeatureSettings.GetAll().Where(x => x.FeatureCollectionId == featureCollectionObj);
                    if (list.Any())
                    {
                        UnitOfWork.SupportAssistFeatureSettings.RemoveRange(list);
                    }

                    // Regions act as the gate for all three lists. If RegionInclude is null or
                    // empty, no rows are written, yet the old rows are already removed and the
                    // flag still becomes true, which clears the stored DSS settings.
                    if (supportAssistFeatureSettings.DSSNotification.RegionInclude != null && supportAssistFeatureSettings.DSSNotification.RegionInclude.Count() > 0)
                    {
                        foreach (string region in supportAssistFeatureSettings.DSSNotification.RegionInclude)
                        {
                            // Every value becomes its own row, with the list kind in KeyName.
                            // RegionInclude ["EMEA"], LOB ["A","B"] and EntitlementInclude ["7"]
                            // give four rows: one Region, two LoB and one ServiceTypeId.
                            UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.Region.ToString(), KeyValue = region });
                        }
                        // LOB and EntitlementInclude are enumerated without a null check. A null
                        // list throws, and the caller's catch then rolls back and reports false.
                        foreach (string LoB in supportAssistFeatureSettings.DSSNotification.LOB)
                        {
                            UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.LoB.ToString(), KeyValue = LoB });
                        }
                        foreach (string serviceTypeId in supportAssistFeatureSettings.DSSNotification.EntitlementInclude)
                        {
                            UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.ServiceTypeId.ToString(), KeyValue = serviceTypeId });
                        }
                    }
                    saveFeatureSettings = true;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged before the exception is rethrown unchanged.
                Logger.Error("An exception occured while Saving Support Assit Feature Settings Details: " + ex.Message);
                // The transaction belongs to the caller, whose catch rolls it back.
                throw;
            }
            return saveFeatureSettings;
        }

        /// <summary>
        /// Method to save CDM config details
        /// </summary>
        /// <param name="saFeatureSettings"></param>
        /// <param name="saveFeatureSettings"></param>
        /// <returns></returns>
        private bool SaveCDMConfigDetails(XmlSchemaDefinition.Generated.SupportAssistFeatureSettings saFeatureSettings, ref bool saveFeatureSettings)
        {
            // This follows the DSS method step for step, but keys on the DataMigration section and
            // the DataMigration collection name. The caller owns the transaction and catches the
            // rethrown exception.
            try
            {
                // With no DataMigration section, the stored rows stay as they are and
                // saveFeatureSettings keeps its incoming value.
                if (saFeatureSettings.DataMigration != null)
                {
                    // The name is matched case-insensitively against
                    // EFeatureCollectionType.DataMigration, and the first hit is used.
                    SupportAssistFeatureCollection featureCollectionObj = UnitOfWork.SupportAssistFeatureCollection.GetAll().Where(x => x.FeatureName.ToLower() == EFeatureCollectionType.DataMigration.ToString().ToLower()).FirstOrDefault();
                    if (featureCollectionObj == null)
                    {
                        // When the collection is missing, it is added under the exact enum name
                        // and then looked up again, so the settings rows reference the object the
                        // repository returns.
                        UnitOfWork.SupportAssistFeatureCollection.Add(new SupportAssistFeatureCollection() { FeatureName = EFeatureCollectionType.DataMigration.ToString() });
                        featureCollectionObj = UnitOfWork.SupportAssistFeatureCollection.GetAll().Where(x => x.FeatureName.ToLower() == EFeatureCollectionType.DataMigration.ToString().ToLower()).FirstOrDefault();
                    }

                    // Every existing DataMigration row is removed before the new values are
                    // written, so the saved set replaces the old one.
                    var list = UnitOfWork.SupportAssistFeatureSettings.GetAll().Where(x => x.FeatureCollectionId == featureCollectionObj);
                    if (list.Any())
                    {
                        UnitOfWork.SupportAssistFeatureSettings.RemoveRange(list);
                    }

                    // A null or empty RegionInclude skips all three loops, leaving the collection
                    // with no rows at all while still reporting success.
                    if (saFeatureSettings.DataMigration.RegionInclude != null && saFeatureSettings.DataMigration.RegionInclude.Count() > 0)
                    {
                        foreach (string region in saFeatureSettings.DataMigration.RegionInclude)
                        {
                            UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.Region.ToString(), KeyValue = region });
                        }
                        // LOB and EntitlementInclude are enumerated without a null check. A null
                        // list throws into the catch below.
                        foreach (string LoB in saFeatureSettings.DataMigration.LOB)
                        {
                            UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.LoB.ToString(), KeyValue = LoB });
                        }
                        foreach (string serviceTypeId in saFeatureSettings.DataMigration.EntitlementInclude)
                        {
                            UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.ServiceTypeId.ToString(), KeyValue = serviceTypeId });
                        }
                    }
                    // The flag is set only after every add has been issued, so an exception leaves
                    // it unchanged.
                    saveFeatureSettings = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured while Saving Support Assit Feature Settings Details: " + ex.Message);
                // The exception is rethrown so the caller can roll back the shared transaction.
                throw;
            }
            return saveFeatureSettings;
        }
        /// <summary>
        /// Method to save SDU config details
        /// </summary>
        /// <param name="saFeatureSettings"></param>
        /// <param name="saveFeatureSettings"></param>
        /// <returns></returns>
        private bool SaveSDUConfigDetails(XmlSchemaDefinition.Generated.SupportAssistFeatureSettings saFeatureSettings, ref bool saveFeatureSettings)
        {
            // This is the same replace pattern again, this time for the SDU section, with rows
            // stored under the ServerUpdateUtility collection name, not "SDU".
            try
            {
                // A missing SDU section is a no-op, and the ref flag is returned as it came in.
                if (saFeatureSettings.SDU != null)
                {
                    // The lookup uses EFeatureCollectionType.ServerUpdateUtility and matches names
                    // case-insensitively.
                    SupportAssistFeatureCollection featureCollectionObj = UnitOfWork.SupportAssistFeatureCollection.GetAll().Where(x => x.FeatureName.ToLower() == EFeatureCollectionType.ServerUpdateUtility.ToString().ToLower()).FirstOrDefault();
                    if (featureCollectionObj == null)
                    {
                        UnitOfWork.SupportAssistFeatureCollection.Add(new SupportAssistFeatureCollection() { FeatureName = EFeatureCollectionType.ServerUpdateUtility.ToString() });
                        featureCollectionObj = UnitOfWork.SupportAssistFeatureCollection.GetAll().Where(x => x.FeatureName.ToLower() == EFeatureCollectionType.ServerUpdateUtility.ToString().ToLower()).FirstOrDefault();
                    }

                    // Existing ServerUpdateUtility rows are deleted first, so only the incoming
                    // values remain afterwards.
                    var list = UnitOfWork.SupportAssistFeatureSettings.GetAll().Where(x => x.FeatureCollectionId == featureCollectionObj);
                    if (list.Any())
                    {
                        UnitOfWork.SupportAssistFeatureSettings.RemoveRange(list);
                    }

                    // An empty or null RegionInclude means the collection ends up empty, because
                    // the removal above has already happened.
                    if (saFeatureSettings.SDU.RegionInclude != null && saFeatureSettings.SDU.RegionInclude.Count() > 0)
                    {
                        foreach (string region in saFeatureSettings.SDU.RegionInclude)
                        {
                            UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.Region.ToString(), KeyValue = region });
                        }
                        foreach (string LoB in saFeatureSettings.SDU.LOB)
                        {
                            UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.LoB.ToString(), KeyValue = LoB });
                        }
                        // Each entitlement value is stored as a ServiceTypeId row under the same
                        // collection.
                        foreach (string serviceTypeId in saFeatureSettings.SDU.EntitlementInclude)
                        {
                            UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.ServiceTypeId.ToString(), KeyValue = serviceTypeId });
                        }
                    }
                    saveFeatureSettings = true;
                }
            }
            catch (Exception ex)
            {
                // This log text names SDU, which tells its failures apart from the other two save
                // methods that share one message.
                Logger.Error("An exception occured while Saving Support Assit SDU Feature Settings Details: " + ex.Message);
                throw;
            }
            return saveFeatureSettings;
        }
        #endregion

        #region SupportAssist Feature Settings
        /// <summary>
        /// Method to get SupportAssist Feature Settings
        /// </summary>
        /// <param name="eFeatureCollectionType"></param>
        /// <param name="eFeatureSettingsType"></param>
        /// <returns></returns>
        public IEnumerable<string> GetSupportAssistFeatureSettings(EFeatureCollectionType eFeatureCollectionType, EFeatureSettingsType eFeatureSettingsType)
        {
            // On an exception, null is returned rather than an empty sequence, so callers must
            // check for null.
            IEnumerable<string> sasFeatureSettings = null;
            try
            {
                UnitOfWork.BeginTransaction();
                // Both sides are lowercased, so the enum value matches however the stored name is
                // cased. FirstOrDefault yields null when no collection exists.
                SupportAssistFeatureCollection featureCollection = UnitOfWork.SupportAssistFeatureCollection.GetAll().Where(x => x.FeatureName.ToLower() == eFeatureCollectionType.ToString().ToLower()).FirstOrDefault();

                // Rows are kept when they belong to the found collection and their KeyName equals
                // the requested type, ignoring case. For EFeatureSettingsType.Region, every
                // KeyValue stored under "Region" is returned.
                sasFeatureSettings = UnitOfWork.SupportAssistFeatureSettings.GetAll().Where(x => x.FeatureCollectionId == featureCollection
                                                    && x.KeyName.ToLower() == eFeatureSettingsType.ToString().ToLower()
                                                    ).Select(x => x.KeyValue).ToList();

                // ToList has already materialised the values, so the result no longer depends on
                // the unit of work once it completes.
                UnitOfWork.Complete();
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured while Getting Support Assit Feature Settings Details  : " + e.Message);
                // After the rollback, the method falls through and returns null.
                UnitOfWork.Rollback();
            }
            return sasFeatureSettings;
        }
        #endregion

        #region Diag History
        /// <summary>
        /// Method to save Diag History Details
        /// </summary>
        /// <param name="diagsHistory"></param>
        public bool SaveDiagHistoryDetails(DiagHistory diagsHistory)
        {
            // Returns true only when a non-null history was written and committed. A null argument
            // returns false with no transaction opened.
            try
            {
                if (diagsHistory != null)
                {
                    UnitOfWork.BeginTransaction();

                    // The six string fields fall back to string.Empty when null.
                    // IndividualScanType and every detail field are copied as given.
                    UnitOfWork.DiagHistories.Add(new DiagHistories()
                    {
                        ScriptDuration = diagsHistory.ScriptDuration != null ? diagsHistory.ScriptDuration : string.Empty,
                        ScriptFullResultsLocation = diagsHistory.ScriptFullResultsLocation != null ? diagsHistory.ScriptFullResultsLocation : string.Empty,
                        ScriptResult = diagsHistory.ScriptResult != null ? diagsHistory.ScriptResult : string.Empty,
                        ScriptResultKey = diagsHistory.ScriptResultKey != null ? diagsHistory.ScriptResultKey : string.Empty,
                        SourceType = diagsHistory.SourceType != null ? diagsHistory.SourceType : string.Empty,
                        LaunchContext = diagsHistory.LaunchContext != null ? diagsHistory.LaunchContext : string.Empty,
                        ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now),
                        IndividualScanType = diagsHistory.IndividualScanType
                    });

                    // Every stored history is ordered by its converted timestamp and the first one
                    // is taken. That record becomes the parent of each detail row added below.
                    var diaghistory = UnitOfWork.DiagHistories.GetAll().OrderByDescending(x => ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat)).FirstOrDefault();

                    // A null DiagDetails stores the history record with no detail rows.
                    if (diagsHistory.DiagDetails != null)
                    {
                        foreach (DiagHistoryList diagsInfo in diagsHistory.DiagDetails)
                        {
                            UnitOfWork.DiagHistoryDetails.Add(new DiagHistoryDetails()
                            {
                                diagHistory = diaghistory,
                                DeviceId = diagsInfo.DeviceId,
                                Capabilities = diagsInfo.Capabilities,
                                CatagoryId = diagsInfo.CatagoryId,
                                Category = diagsInfo.Category,
                                CustomerErrorCode = diagsInfo.CustomerErrorCode,
                                Description = diagsInfo.Description,
                                DeviceResult = diagsInfo.DeviceResult,
                                DeviceResultKey = diagsInfo.DeviceResultKey,
                                TestDuration = diagsInfo.TestDuration,
                                Manufacturer = diagsInfo.Manufacturer,
                                Model = diagsInfo.Model,
                                TestName = diagsInfo.TestName,
                                ParentDeviceId = diagsInfo.ParentDeviceId,
                                ParentPID = diagsInfo.ParentPID,
                                TestResult = diagsInfo.TestResult,
                                TestResultKey = diagsInfo.TestResultKey,
                                FullResultsLocation = diagsInfo.FullResultsLocation,
                                ScriptKey = diagsInfo.ScriptKey,
                                ScriptName = diagsInfo.ScriptName,
                                Type = diagsInfo.Type,
                                IsLogicalDevice = diagsInfo.IsLogicalDevice,
                                Duration = diagsInfo.Duration
                            });
                        }
                    }

                    // The history and all its detail rows commit together, so a failure on any add
                    // rolls back the whole record.
                    UnitOfWork.Complete();
                    return true;

                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Save diags History details : " + ex.Message);
                // On failure, the rollback is followed by a return of false.
                UnitOfWork.Rollback();
            }
            return false;
        }


        /// <summary>
        /// Method to get Diag History Details
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns></returns>
        public DiagHistory GetDiagHistoryDetails(DateTime startDate, DateTime endDate)
        {
            // The result object is created up front, so callers always get a DiagHistory, never
            // null, even when nothing matches or an exception occurs.
            DiagHistory diagHistory = new DiagHistory();
            List<DiagHistoryList> diagInfo = new List<DiagHistoryList>();
            try
            {
                UnitOfWork.BeginTransaction();

                // The window is open at the start and closed at the end. A record stamped exactly
                // at startDate is excluded, and one stamped exactly at endDate is included.
                foreach (DiagHistories history in UnitOfWork.DiagHistories.GetAll().Where(x => ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat) > startDate && ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat) <= endDate))
                {
                    // These header fields are overwritten on each matching record, so the returned
                    // object carries the values of the last record enumerated.
                    diagHistory.SourceType = history.SourceType;
                    diagHistory.LaunchContext = history.LaunchContext;
                    diagHistory.ScriptResult = history.ScriptResult;
                    diagHistory.ScriptResultKey = history.ScriptResultKey;
                    diagHistory.ScriptDuration = history.ScriptDuration;
                    diagHistory.ScriptFullResultsLocation = history.ScriptFullResultsLocation;
                    // CreatedDateTime comes from the stored modification timestamp converted back
                    // to a DateTime.
                    diagHistory.CreatedDateTime = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(history.ModifiedTimeUnixFormat);

                    // Detail rows are matched to the current history through the parent
                    // reference's ID.
                    foreach (DiagHistoryDetails diagHistoryList in UnitOfWork.DiagHistoryDetails.GetAll().Where(x => x.diagHistory.ID == history.ID))
                    {
                        // The detail list is shared across all matching histories. Two records
                        // with three and two detail rows yield one DiagHistory with five entries.
                        diagInfo.Add(new DiagHistoryList()
                        {
                            DeviceId = diagHistoryList.DeviceId,
                            Capabilities = diagHistoryList.Capabilities,
                            CatagoryId = diagHistoryList.CatagoryId,
                            Category = diagHistoryList.Category,
                            CustomerErrorCode = diagHistoryList.CustomerErrorCode,
                            Description = diagHistoryList.Description,
                            DeviceResult = diagHistoryList.DeviceResult,
                            DeviceResultKey = diagHistoryList.DeviceResultKey,
                            TestDuration = diagHistoryList.TestDuration,
                            Manufacturer = diagHistoryList.Manufacturer,
                            Model = diagHistoryList.Model,
                            TestName = diagHistoryList.TestName,
                            ParentDeviceId = diagHistoryList.ParentDeviceId,
                            ParentPID = diagHistoryList.ParentPID,
                            FullResultsLocation = diagHistoryList.FullResultsLocation,
                            TestResult = diagHistoryList.TestResult,
                            TestResultKey = diagHistoryList.TestResultKey,
                            ScriptKey = diagHistoryList.ScriptKey,
                            ScriptName = diagHistoryList.ScriptName,
                            Type = diagHistoryList.Type,
                            Duration = diagHistoryList.Duration,
                            IsLogicalDevice = diagHistoryList.IsLogicalDevice
                        });
                    }
                    // The same list instance is reassigned on every pass. If no record matches,
                    // DiagDetails is never set by this method.
                    diagHistory.DiagDetails = diagInfo;
                }
                UnitOfWork.Complete();
                // The object is returned only after the read transaction completes successfully.
                return diagHistory;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured in GetDiagHistoryDetails : " + ex.Message);
                // After a rollback, the partly filled object built so far is still returned below.
                UnitOfWork.Rollback();
            }
            return diagHistory;
        }

        #endregion
    }
}
