/*
 * Saves and reads several kinds of stored data through the shared UnitOfWork: feature-availability
 * mappings, warranty-to-feature mappings, error-code descriptions, a single connect-session
 * record, preparation-step timings, and the latest software-scan times. Methods that touch the
 * database open a transaction with BeginTransaction, do their repository reads or writes, and
 * finish with Complete. On any exception they log, call Rollback and return a failure value
 * (false, null or a default object) instead of rethrowing. The mapping and error-code saves
 * replace a whole table: they remove every stored row and add the incoming ones in the same
 * transaction. Timestamps are stored in Unix form and converted back to DateTime when read.
 */
namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    using Torritix.Services.SupportAssist.CommonUtilities;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.DomainModel.ErrorCode;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.Persistence.Helpers;
    using Torritix.Services.SupportAssist.Persistence.IoTEntities;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DriverScanDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.DriverScanDetails;

    /// <summary>
    /// Performs data operations.
    /// </summary>
    /// <seealso cref="IDataAccess" />
    public partial class DataAccess : IDataAccess
    {
        #region "FeatureMapping"

        /// <summary>
        /// Saves the feature availability mapping.
        /// </summary>
        /// <param name="featureMapping">The feature mapping.</param>
        /// <returns>return true if all the mapping has been saved in DB successfully else false</returns>
        public bool SaveFeatureAvailbilityMapping(FeatureMapping featureMapping)
        {
            // The whole save is inside the try, so any exception, including a null featureMapping
            // or a null Mappings collection, ends in Rollback and a false result.
            try
            {
                Logger.Info("Saving feature mapping details into DB");
                UnitOfWork.BeginTransaction();
                // GetAll reads every stored mapping; the null check lets a repository that returns
                // null skip the delete step instead of throwing.
                IEnumerable<FeatureMappingEntity> listFeatureMapping = UnitOfWork.FeatureMappingEntity.GetAll();
                if (listFeatureMapping != null)
                {
                    Logger.Debug("Deleting existing feature mapping details");
                    // Every stored row is removed, so after Complete the table holds exactly the
                    // incoming mappings; this is a full replace, not a merge.
                    foreach (var feature in listFeatureMapping)
                    {
                        UnitOfWork.FeatureMappingEntity.Remove(feature);
                    }
                }
                // An empty Mappings collection still clears the table and returns true.
                foreach (var mapping in featureMapping.Mappings)
                {
                    // Each incoming mapping becomes one row with its fields copied one to one, and
                    // IsEncrypted is always set to false here.
                    UnitOfWork.FeatureMappingEntity.Add(new FeatureMappingEntity()
                    {
                        Feature = mapping.Feature,
                        WarrantyType = mapping.WarrantyType,
                        Architecture = mapping.Architecture,
                        ExcludeCountry = mapping.ExcludeCountry,
                        ExcludeLanguage = mapping.ExcludeLanguage,
                        ExcludeOS = mapping.ExcludeOS,
                        ProjectType = mapping.ProjectType,
                        Platform = mapping.Platform,
                        IsEncrypted = false
                    });
                }
                // The removals and additions are committed together by this single Complete; true
                // is returned only after it finishes without throwing.
                UnitOfWork.Complete();
                Logger.Debug("Feature mapping details saved Successfully.");
                return true;
            }
            catch (Exception exception)
            {
                // Rollback is called for failures at any step, including ones thrown before
                // BeginTransaction had a chance to complete.
                UnitOfWork.Rollback();
                Logger.Error("Error occurred while saving feature mappings details" + exception.Message);
            }
            return false;
        }

        #endregion "FeatureMapping"

        #region "SecureStoreData"

        /// <summary>
        /// Attempts to Encrypt the provided String.
        /// </summary>
        /// <param name="stringToEncrypt">The String to Encrypt.</param>
        /// <param name="encryptedString">The Encrypted String.</param>
        /// <returns>True if the String could be Encrypted, else False.</returns>
        public bool TryEncrypt(string stringToEncrypt, out string encryptedString)
        {
            // The output is preset to the input, so when encryption throws, the caller gets the
            // original text back along with a false result.
            encryptedString = stringToEncrypt;
            try
            {
                // Encryption uses the _supportAssistKeyProvider field as its key source; the two
                // trailing arguments are passed as null.
                encryptedString = EncryptionDecryption.EncryptString(stringToEncrypt, _supportAssistKeyProvider,null,null);
                return true;
            }
            catch (Exception)
            {
                // Only a fixed message is logged; the exception itself is not included.
                Logger.Error("Error occurred while trying to decryt");
            }
            return false;
        }

        #endregion "SecureStoreData"

        #region "WarrentyFeature Mapping"

        /// <summary>
        /// Saves the feature availblity based on warrenty.
        /// </summary>
        /// <param name="warrantyFeatureMapping">The warranty feature mapping.</param>
        /// <returns>returns true if all the mapping has been saved in DB successfully else false</returns>
        public bool SaveFeatureAvailablityBasedOnWarrenty(WarrantyFeatureMappings warrantyFeatureMapping)
        {
            // result starts true and is switched to false when an encrypted feature type comes
            // back empty or when an exception is caught.
            var result = true;

            try
            {
                Logger.Info("Saving warranty feature mapping from db.");

                UnitOfWork.BeginTransaction();

                //Check if previous records exist

                IEnumerable<WarrantyFeatureMappingEntity> warrantyMappings = UnitOfWork.WarrantyFeatureMappingEntity.GetAll();

                if (warrantyMappings != null)
                {
                    // Clear all previous values
                    foreach (WarrantyFeatureMappingEntity warrantyMapping in warrantyMappings)
                    {
                        UnitOfWork.WarrantyFeatureMappingEntity.Remove(warrantyMapping);
                    }
                }

                // A null Mappings collection or a null WarrantyType throws inside the try and
                // leads to Rollback and false.
                foreach (WarrantyFeatureMappingsMappings mapping in warrantyFeatureMapping.Mappings)
                {
                    // WarrantyType holds a comma-separated list, and each entry becomes its own
                    // row. For example, WarrantyType "Basic, Premium" with FeatureType "Chat"
                    // splits into "Basic" and " Premium", and after trimming this yields two rows
                    // that share the same encrypted "Chat" value.
                    string[] splitArray = mapping.WarrantyType.Split(',');
                    foreach (var splitedFeatures in splitArray)
                    {
                        // The feature type is trimmed and passed through EncryptSaString once per
                        // warranty entry; a null or empty result is treated as failure.
                        var FeatureType = EncryptSaString(mapping.FeatureType.Trim());
                        if (string.IsNullOrEmpty(FeatureType))
                        {
                            result = false;
                            // break only leaves the inner loop for this mapping. The outer loop
                            // goes on with the next mapping, and Complete still runs, so the rows
                            // added so far are committed even though the method returns false.
                            break;
                        }
                        // Only the feature type's encrypted result is checked; the warranty
                        // entry's result is stored as returned.
                        UnitOfWork.WarrantyFeatureMappingEntity.Add(new WarrantyFeatureMappingEntity()
                        {
                            WarrentyType = EncryptSaString(splitedFeatures.Trim()),
                            FeatureType = FeatureType
                        });
                    }
                }
                // The deletions and all added rows are committed together here.
                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                // The catch logs, rolls back and forces a false result whatever result held
                // before.
                Logger.Error("Exception encountered while saving the AppSettings value : " + exception.Message);
                UnitOfWork.Rollback();
                result = false;
            }
            return result;
        }

        #endregion "WarrentyFeature Mapping"

        #region "Error Code Information"

        /// <summary>
        /// Saves the error code information.
        /// </summary>
        /// <param name="errorInfoList">The error information list.</param>
        /// <returns>return true if all the information has been saved in DB successfully else false</returns>
        public bool SaveErrorCodeInfo(ErrorInfoList errorInfoList)
        {
            // result stays true unless the catch block runs.
            bool result = true;

            try
            {
                // A null list or an empty ErrorList returns true without opening a transaction, so
                // the stored error codes are left as they are.
                if (errorInfoList == null || errorInfoList.ErrorList.Count() <= 0)
                {
                    Logger.Info("Error Info list does not contains any record to save");
                    return true;
                }

                Logger.Info("Saving Code Information List in DB started.");

                // The transaction begins only once there is something to save.
                UnitOfWork.BeginTransaction();

                IEnumerable<ErrorCodeInformation> savedErrorCodeInfo = UnitOfWork.ErrorCodeInformation.GetAll();

                // Any stored codes are removed first, so the table ends up mirroring errorInfoList
                // exactly.
                if (savedErrorCodeInfo != null && savedErrorCodeInfo.Any())
                {
                    foreach (var saveError in savedErrorCodeInfo)
                    {
                        UnitOfWork.ErrorCodeInformation.Remove(saveError);
                    }
                }

                // Entries are added as given, with no duplicate check; if a code appears twice,
                // both rows are stored.
                foreach (var errorInfo in errorInfoList.ErrorList)
                {
                    {
                        UnitOfWork.ErrorCodeInformation.Add(new ErrorCodeInformation()
                        {
                            Code = errorInfo.Code,
                            Description = errorInfo.Description
                        });
                    }
                }

                // Complete commits the removals and additions together; success is then reported
                // through result.
                UnitOfWork.Complete();

                Logger.Info("Saving Code Information List in DB finished.");
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured while saving error code information : " + exception.Message);
                UnitOfWork.Rollback();
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Gets the error code information.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>return details if exist else returns null</returns>
        public ErrorInfo GetErrorCodeInfo(string errorCode)
        {
            // null is returned both when the code is not found and when an exception occurs, so
            // callers cannot tell the two apart.
            ErrorInfo errorInfo = null;
            try
            {
                UnitOfWork.BeginTransaction();
                ErrorCodeInformation errorCodeInformation = null;
                // All stored codes are fetched and the matching is done in memory after Complete.
                IEnumerable<ErrorCodeInformation> errorCodeEntities = UnitOfWork.ErrorCodeInformation.GetAll();

                UnitOfWork.Complete();

                // If GetAll returned null, Any throws, and the catch turns that into a null
                // result.
                if (errorCodeEntities.Any())
                {
                    // The match uses string ==, which is exact and case-sensitive. If duplicate
                    // codes are stored, the first one returned by GetAll wins.
                    errorCodeInformation = errorCodeEntities.FirstOrDefault(x => x.Code == errorCode);
                }
                if (errorCodeInformation != null)
                {
                    // The entity is copied into a new ErrorInfo, so callers do not hold the
                    // persistence entity.
                    errorInfo = new ErrorInfo()
                    {
                        Code = errorCodeInformation.Code,
                        Description = errorCodeInformation.Description
                    };
                }
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during Reading the GetPrepDetails : " + e.Message);
                UnitOfWork.Rollback();
                errorInfo = null;
            }

            return errorInfo;
        }

        #endregion "Error Code Information"

        #region TorritixConnect

        /// <summary>
        /// Saves the torritix connect details.
        /// </summary>
        /// <returns>
        /// returns true if Save was successfull.
        /// </returns>
        public bool SaveTorritixConnectDetails(DomainModel.TorritixConnectDetails torritixConnectDetails)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Only the first stored row is read or written, so the table is treated as holding
                // a single session record.
                var savedDetails = UnitOfWork.TorritixConnectSessionDetails.GetAll().FirstOrDefault();
                if (savedDetails == null)
                {
                    // With no stored record, a new one is created from the incoming values, with
                    // both timestamps converted to Unix form.
                    UnitOfWork.TorritixConnectSessionDetails.Add(new Persistence.IoTEntities.TorritixConnectDetails()
                    {
                        Passcode = torritixConnectDetails.Passcode,
                        TorritixConnectTimeStampUnixFormat = torritixConnectDetails.TorritixConnectTimeStamp.ToUnixTimeStamp(),
                        TorritixConnectStatus = torritixConnectDetails.TorritixConnectStatus,
                        ToolKitTimeStampUnixFormat = torritixConnectDetails.ToolKitTimeStamp.ToUnixTimeStamp(),
                        FileUploadStatus = torritixConnectDetails.FileUploadStatus,
                        Type = string.IsNullOrEmpty(torritixConnectDetails.Type) ? ETorritixConnect.Torritix_Connect.ToString() : torritixConnectDetails.Type
                    });
                }
                else
                {
                    // On update, a null or empty incoming Passcode keeps the stored one.
                    savedDetails.Passcode = string.IsNullOrEmpty(torritixConnectDetails.Passcode) ? savedDetails.Passcode : torritixConnectDetails.Passcode;
                    // The incoming time is taken if the stored value converts to
                    // DateTime.MinValue, or if the incoming time differs from the stored one and
                    // is not MinValue. For example, with 10:00 stored, an incoming MinValue keeps
                    // 10:00, while an incoming 11:00 replaces it. With MinValue stored, the
                    // incoming value is taken even if it is also MinValue.
                    savedDetails.TorritixConnectTimeStampUnixFormat = savedDetails.TorritixConnectTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() == DateTime.MinValue || (torritixConnectDetails.TorritixConnectTimeStamp != savedDetails.TorritixConnectTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() && torritixConnectDetails.TorritixConnectTimeStamp != DateTime.MinValue) ? torritixConnectDetails.TorritixConnectTimeStamp.ToUnixTimeStamp() : savedDetails.TorritixConnectTimeStampUnixFormat;
                    // A null incoming status keeps the stored status.
                    savedDetails.TorritixConnectStatus = torritixConnectDetails.TorritixConnectStatus ?? savedDetails.TorritixConnectStatus;
                    // The tool-kit timestamp follows the same keep-or-replace rule as the connect
                    // timestamp above.
                    savedDetails.ToolKitTimeStampUnixFormat = savedDetails.ToolKitTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() == DateTime.MinValue || (torritixConnectDetails.ToolKitTimeStamp != savedDetails.ToolKitTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() && torritixConnectDetails.ToolKitTimeStamp != DateTime.MinValue) ? torritixConnectDetails.ToolKitTimeStamp.ToUnixTimeStamp() : savedDetails.ToolKitTimeStampUnixFormat;
                    // FileUploadStatus is always overwritten, unlike the other fields, so a caller
                    // must pass the current value to keep it.
                    savedDetails.FileUploadStatus = torritixConnectDetails.FileUploadStatus;
                    // An empty or null Type keeps the stored type.
                    savedDetails.Type = string.IsNullOrEmpty(torritixConnectDetails.Type) ? savedDetails.Type : torritixConnectDetails.Type;
                }

                // No explicit update call is made; the changes are set on the entity returned by
                // GetAll and then committed by Complete.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured While saving TorritixConnect details : " + e.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Gets the torritix connect details.
        /// </summary>
        /// <returns> returns torritix connect details.</returns>
        public DomainModel.TorritixConnectDetails GetTorritixConnectDetails()
        {
            // A fresh default object is returned when nothing is stored or an exception occurs, so
            // this method never returns null.
            DomainModel.TorritixConnectDetails torritixConnectDetails = new DomainModel.TorritixConnectDetails();
            try
            {
                UnitOfWork.BeginTransaction();
                var torritixConnectSavedDetails = UnitOfWork.TorritixConnectSessionDetails.GetAll().FirstOrDefault();
                // Complete runs before the entity is read, so the mapping below works on the
                // already-loaded entity.
                UnitOfWork.Complete();
                if (torritixConnectSavedDetails != null)
                {
                    torritixConnectDetails.TorritixConnectStatus = torritixConnectSavedDetails.TorritixConnectStatus;
                    // Stored Unix values are converted back to DateTime for both timestamps.
                    torritixConnectDetails.TorritixConnectTimeStamp = torritixConnectSavedDetails.TorritixConnectTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp();
                    torritixConnectDetails.ToolKitTimeStamp = torritixConnectSavedDetails.ToolKitTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp();
                    torritixConnectDetails.Passcode = torritixConnectSavedDetails.Passcode;
                    torritixConnectDetails.Type = torritixConnectSavedDetails.Type;
                    // A null stored upload status is reported as false.
                    torritixConnectDetails.FileUploadStatus = torritixConnectSavedDetails.FileUploadStatus ?? false;
                }
                return torritixConnectDetails;
            }
            catch (Exception e)
            {
                Logger.Error("Get TorritixConnect Details : " + e.Message);
                UnitOfWork.Rollback();
            }

            return torritixConnectDetails;
        }

        #endregion TorritixConnect

        #region PreScan

        /// <summary>
        /// Saves the preparation details.
        /// </summary>
        /// <returns> True if Saved successfully.</returns>
        public bool SavePrepDetails(List<DomainModel.PrepDetails> prepDetails)
        {
            try
            {
                // A null or empty list returns false before any transaction is opened.
                if (prepDetails == null || prepDetails.Count <= 0)
                {
                    return false;
                }

                UnitOfWork.BeginTransaction();
                // This snapshot is taken once, before any additions, and is used only to decide
                // between insert and update.
                var prepSavedDetails = UnitOfWork.PrepDetails.GetAll().ToList();

                foreach (var prep in prepDetails)
                {
                    // An entry counts as new when no stored row has the same PrepType. Because the
                    // snapshot is not refreshed, two incoming entries with the same new PrepType
                    // both take the insert path.
                    bool isNewPoint = prepSavedDetails.Any(x => x.PrepType == prep.PrepType) ? false : true;
                    // A separate GetAll lookup fetches the tracked entity to update; it is null
                    // for new entries, which never reach the update branch.
                    var prepDetail = UnitOfWork.PrepDetails.GetAll().FirstOrDefault(x => x.PrepType == prep.PrepType);

                    if (isNewPoint)
                    {
                        // New rows store the given type and approximate time, stamped with the
                        // current local time.
                        UnitOfWork.PrepDetails.Add(new Persistence.IoTEntities.PrepDetails()
                        {
                            PrepType = prep.PrepType,
                            ApproxTime = prep.ApproxTime,
                            LastScanTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                        });
                    }
                    else
                    {
                        // Only an exact empty string keeps the stored value; a null incoming value
                        // overwrites it.
                        prepDetail.PrepType = (prep.PrepType == string.Empty ? prepDetail.PrepType : prep.PrepType);
                        prepDetail.ApproxTime = (prep.ApproxTime == string.Empty ? prepDetail.ApproxTime : prep.ApproxTime);
                        // LastScanTime is refreshed to now on every save, whether or not any other
                        // field changed.
                        prepDetail.LastScanTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                    }
                }

                // All inserts and updates in the loop are committed together.
                UnitOfWork.Complete();
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during the Saving the SavePrepDetails  : " + e.Message);
                UnitOfWork.Rollback();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the preparation details.
        /// </summary>
        /// <returns> Prep details.</returns>
        public List<DomainModel.PrepDetails> GetPrepDetails()
        {
            try
            {
                // An empty list is returned when nothing is stored; null is returned only on an
                // exception, which separates failure from no data.
                List<DomainModel.PrepDetails> prepDetails = new List<DomainModel.PrepDetails>();
                UnitOfWork.BeginTransaction();
                var prepSavedDetails = UnitOfWork.PrepDetails.GetAll();
                UnitOfWork.Complete();
                if (prepSavedDetails.Any())
                {
                    // Each stored row is mapped to the domain type, with its Unix scan time
                    // converted back to DateTime.
                    prepDetails = prepSavedDetails.Select(prepDetail => new DomainModel.PrepDetails
                    {
                        PrepType = prepDetail.PrepType,
                        ApproxTime = prepDetail.ApproxTime,
                        LastScanTime = prepDetail.LastScanTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()
                    }).ToList();
                }

                return prepDetails;
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during Reading the GetPrepDetails : " + e.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        #endregion PreScan

        /// <summary>
        /// gets the last times of scans.
        /// </summary>
        /// <returns> last scan time list</returns>
        public SoftwareScanLastScanTime GetLastTimesOfScans()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // For each of the four feature tables, the same filter picks the SoftwareScan row
                // with the highest ID whose DIY value is null or empty. The highest ID is taken as
                // the latest scan.
                var cleanFilesDetails = UnitOfWork.CleanFile.GetAll().Where(c => c.ScanType == ScanType.SoftwareScan.ToString()).OrderByDescending(x => x.ID).FirstOrDefault(x => String.IsNullOrEmpty(x.DIY));
                var tunePerformanceDetails = UnitOfWork.TunePerformance.GetAll().Where(c => c.ScanType == ScanType.SoftwareScan.ToString()).OrderByDescending(x => x.ID).FirstOrDefault(x => String.IsNullOrEmpty(x.DIY));
                var optimizeNetworkDetails = UnitOfWork.OptimizeNetwork.GetAll().Where(c => c.ScanType == ScanType.SoftwareScan.ToString()).OrderByDescending(x => x.ID).FirstOrDefault(x => String.IsNullOrEmpty(x.DIY));
                var antivirusDetails = UnitOfWork.AntiVirus.GetAll().Where(c => c.ScanType == ScanType.SoftwareScan.ToString()).OrderByDescending(x => x.ID).FirstOrDefault(x => String.IsNullOrEmpty(x.DIY));
                // Driver scans are filtered differently: by ScanSource instead of ScanType,
                // excluding CriticalFailure status, with no DIY filter.
                DriverScanDetails driverScanDetails = UnitOfWork.DriverScanDetails.GetAll()
                                                            .Where(d => d.Status != EDriverScanStatus.CriticalFailure && d.ScanSource == EDriverScanSource.SoftwareScan.ToString()).OrderByDescending(x => x.ID).FirstOrDefault();
                // Complete runs after all five queries, and the result is built from the entities
                // already fetched.
                UnitOfWork.Complete();

                //sets values if not scans were available.
                var lastScansTimeList = new SoftwareScanLastScanTime()
                {
                    DriversLastScanTime = driverScanDetails != null ? driverScanDetails.ModifiedTimeUnixFormat.ToString() : string.Empty,
                    CleanFilesLastScanTime = cleanFilesDetails != null ? cleanFilesDetails.ModifiedTimeUnixFormat.ToString() : string.Empty,
                    TunePerformanceLastScanTime = tunePerformanceDetails != null ? tunePerformanceDetails.ModifiedTimeUnixFormat.ToString() : string.Empty,
                    OptimizeNetworkLastScanTime = optimizeNetworkDetails != null ? optimizeNetworkDetails.ModifiedTimeUnixFormat.ToString() : string.Empty,
                    AntiVirusLastScanTime = antivirusDetails != null ? antivirusDetails.ModifiedTimeUnixFormat.ToString() : string.Empty
                };
                return lastScansTimeList;
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during Reading the GetLastTimesOfScans : " + e.Message);
                UnitOfWork.Rollback();
            }

            // null is returned only when an exception occurred; no matching scans still produce an
            // object with empty strings.
            return null;
        }
    }
}
