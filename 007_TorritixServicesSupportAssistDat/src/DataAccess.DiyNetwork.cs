/*
 * Reads and writes scan results, DIY network rows, the shipping address and alert records through
 * the shared UnitOfWork, mapping persistence entities to domain objects such as ScanResult,
 * SoftwareScanDetails and Alert. Each public method wraps its repository work in BeginTransaction
 * and Complete. On any exception a public method logs the message, calls Rollback and returns null
 * or false instead of throwing. The DIY network methods work as a pair: SaveDIYNetworkAnalysis
 * adds a row, and UpdateDIYNetworkAnalysis later amends the last row and appends to its
 * comma-separated Info. GetDIYNetworkDetails splits that Info back apart, and GetDIYNetworkResult
 * reports the status and time.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.Persistence.Repositories;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using System;
using System.Collections.Generic;
using System.Linq;
using AntiVirus = Torritix.Services.SupportAssist.Persistence.IoTEntities.AntiVirus;
using DIYNetwork = Torritix.Services.SupportAssist.Persistence.IoTEntities.DIYNetwork;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Gets the anti virus result
        /// </summary>
        /// <returns>ScanResult object containing values for AntiVirus Threats</returns>
        public ScanResult GetAntiVirusResult(string scanningID, string diy)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                ScanResult antiVirusScanResult = new ScanResult();
                // Where is deferred, so this filter runs again each time antiVirusDetails is
                // enumerated below, after Complete, once for each ScanResult property that reads
                // it.
                IEnumerable<AntiVirus> antiVirusDetails = UnitOfWork.AntiVirus.GetAll()?.Where(x => x.ScanningID == scanningID && x.DIY == diy && x.ScanType == ScanType.AntiVirus.ToString());
                // SingleOrDefault throws if more than one ActionCenter row matches the same
                // scanning ID and DIY value; the catch then logs, rolls back and returns null.
                AntiVirus actionCenterDetails = UnitOfWork.AntiVirus.GetAll()?.SingleOrDefault(x => x.ScanningID == scanningID && x.DIY == diy && x.ScanType == ScanType.ActionCenter.ToString());
                UnitOfWork.Complete();
                // A filter with no matching rows still gives a non-null sequence, so this block
                // runs and each field takes whatever FirstOrDefault yields for an empty sequence;
                // only a null GetAll skips it.
                if (antiVirusDetails != null)
                {
                    // Counts, LaunchContext and StartTime come from the first AntiVirus row. When
                    // an ActionCenter row exists it overrides VirusDeleted, SpywareDeleted,
                    // EndTime and FinalResult; for example, an AntiVirus row with VirusDeleted 2
                    // and an ActionCenter row with 5 gives VirusDeleted 5.
                    antiVirusScanResult = new ScanResult
                    {
                        LaunchContext = antiVirusDetails.Select(y => y.LaunchContext).FirstOrDefault(),
                        FilesScanned = Convert.ToInt64(antiVirusDetails.Select(y => y.FilesScanned).FirstOrDefault()),
                        VirusDetected = Convert.ToInt64(antiVirusDetails.Select(y => y.VirusDetected).FirstOrDefault()),
                        VirusDeleted = actionCenterDetails == null ? Convert.ToInt64(antiVirusDetails.Select(y => y.VirusDeleted).FirstOrDefault()) : Convert.ToInt64(actionCenterDetails.VirusDeleted),
                        SpywareDetected = Convert.ToInt64(antiVirusDetails.Select(y => y.SpywareDetected).FirstOrDefault()),
                        SpywareDeleted = actionCenterDetails == null ? Convert.ToInt64(antiVirusDetails.Select(y => y.SpywareDeleted).FirstOrDefault()) : Convert.ToInt64(actionCenterDetails.SpywareDeleted),
                        TotalUnknowns = Convert.ToInt64(antiVirusDetails.Select(y => y.TotalUnknowns).FirstOrDefault()),
                        UploadedtoSGS = Convert.ToInt64(antiVirusDetails.Select(y => y.UploadedtoSGS).FirstOrDefault()),
                        StartTime = antiVirusDetails.Select(y => y.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).FirstOrDefault().ToString("yyyy/MM/dd HH:mm:ss zzz"),//ScanResult set StartTime in format yyyy/MM/dd HH:mm:ss zzz
                        EndTime = actionCenterDetails == null ? antiVirusDetails.Select(y => y.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).FirstOrDefault().ToString("yyyy/MM/dd HH:mm:ss zzz") : actionCenterDetails.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().ToString("yyyy/MM/dd HH:mm:ss zzz"),
                        FinalResult = actionCenterDetails == null ? Convert.ToString(antiVirusDetails.Select(y => y.Status).FirstOrDefault()) : actionCenterDetails.Status
                    };
                }
                // An empty ScanResult is returned only when GetAll returned null.
                return antiVirusScanResult;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetAntiVirusResult : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // Reached only after the catch has logged and rolled back.
            return null;
        }

        #region DIY Network
        /// <summary>
        /// Save the DIY Network scan details to database.
        /// </summary>
        /// <returns></returns>
        public bool SaveDIYNetworkAnalysis(string[] diyDetails)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // An array shorter than four elements throws IndexOutOfRangeException, which the
                // catch turns into a false result. The row is stamped with the current local time
                // as a Unix timestamp.
                UnitOfWork.DIYNetwork.Add(new DIYNetwork
                {
                    //Size of diyDetails is 4 as it contains {<DIYType>, <STATUS>, <ScaningID>, <INFO>}
                    DIYType = diyDetails[0],
                    Status = diyDetails[1],
                    ScanningID = diyDetails[2],
                    Info = diyDetails[3],
                    ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                });
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An exception has been encountered while saving DIY-Network details: {0}", ex.Message));
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Update the DIY Network scan details to database.
        /// </summary>
        /// <returns></returns>
        public bool UpdateDIYNetworkAnalysis(string[] diyDetails)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Last takes the final row GetAll returns, whatever its ScanningID or DIYType, so
                // positions 0 and 2 of diyDetails are not used here. An empty table makes Last
                // throw, and the method returns false.
                DIYNetwork details = UnitOfWork.DIYNetwork.GetAll().Last();
                details.Status = diyDetails[1];
                // New info is appended after a comma, so Info "a" updated with "b" becomes "a,b".
                // An empty or null new value leaves Info unchanged. This comma list is what
                // GetDIYNetworkDetails splits back into items.
                details.Info = !string.IsNullOrEmpty(diyDetails[3]) ? details.Info + "," + diyDetails[3] : details.Info;
                details.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An exception has been encountered while saving DIY-Network details: {0}", ex.Message));
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Get list of details of DIY-Network Analysis. 
        /// </summary>
        /// <param name="scanningID"></param>
        /// <param name="diy"></param>
        /// <returns></returns>
        public List<SoftwareScanDetails> GetDIYNetworkDetails(string scanningID, string diy)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // The null-conditional lets a null GetAll flow through to the null-conditional on
                // the return, so the method returns null without an exception.
                var diyNetworkDetails = UnitOfWork.DIYNetwork.GetAll()?.Where(x => x.ScanningID == scanningID && x.DIYType == diy);
                UnitOfWork.Complete();
                // ToList forces the deferred filter here, after Complete. Every matching row's
                // Info is split on commas into one SoftwareScanDetails per piece; for example,
                // rows "a,b" and "c" yield IDs a, b and c. A row with null Info throws, and the
                // catch returns null.
                return diyNetworkDetails?.SelectMany(diyDetail => diyDetail.Info.Split(',')
                                    .Select(diyInfo => new SoftwareScanDetails { ID = Convert.ToString(diyInfo) })).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While Reading the GetDIYNetworkDetails: " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Get the final scan result of given DIY-Network
        /// </summary>
        /// <param name="scanningID"></param>
        /// <param name="diy"></param>
        /// <returns></returns>
        public ScanResult GetDIYNetworkResult(string scanningID, string diy)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                ScanResult networkAnalysisResult = new ScanResult();
                // Unlike the other readers this has no null-conditional, so a null GetAll throws
                // here and the catch returns null.
                var diyNetworkDetails = UnitOfWork.DIYNetwork.GetAll().Where(x => x.ScanningID == scanningID && x.DIYType == diy);
                UnitOfWork.Complete();
                if (diyNetworkDetails.Any())
                {
                    // StartTime and EndTime are both taken from the first row's
                    // ModifiedTimeUnixFormat, so they always hold the same value. With no matching
                    // rows the empty ScanResult from above is returned.
                    networkAnalysisResult = new ScanResult()
                    {
                        FinalResult = Convert.ToString(diyNetworkDetails.Select(y => y.Status).FirstOrDefault()),
                        StartTime = diyNetworkDetails.Select(y => y.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).FirstOrDefault().ToString("yyyy/MM/dd HH:mm:ss zzz"),
                        EndTime = diyNetworkDetails.Select(y => y.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).FirstOrDefault().ToString("yyyy/MM/dd HH:mm:ss zzz")
                    };
                }
                return networkAnalysisResult;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetDIYNetworkResult: " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }
        #endregion DIY Network

        #region UpdateDetails
        /// <summary>
        /// Encrypt the sa string data
        /// </summary>
        /// <param name="valueToEncrypt">string data to encrypt</param>
        /// <returns>encrypted string data</returns>
        private string EncryptSaString(string valueToEncrypt)
        {
            // Null or empty input is returned unchanged without calling EncryptString; other
            // values are encrypted with _supportAssistKeyProvider.
            return !string.IsNullOrEmpty(valueToEncrypt) ?
                EncryptionDecryption.EncryptString(valueToEncrypt, _supportAssistKeyProvider) : valueToEncrypt;
        }

        /// <summary>
        /// Decrypt the sa string data.
        /// </summary>
        /// <param name="valueToDecrypt">string data to decrypt</param>
        /// <returns>decrpyted string data</returns> 
        private string DecryptSaString(string valueToDecrypt)
        {
            // Mirrors EncryptSaString with the same key provider, so a value encrypted there
            // decrypts here; null or empty passes through unchanged.
            return !string.IsNullOrEmpty(valueToDecrypt) ?
                EncryptionDecryption.DecryptString(valueToDecrypt, _supportAssistKeyProvider) : valueToDecrypt;
        }

        /// <summary>
        /// Save the address details.
        /// </summary>
        /// <param name="address">address object.</param>
        /// <returns>true if address details saved successfully; else false.</returns>
        private bool SaveAddressDetails(DomainModel.Address address, string compantName)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Only the first shipping row is treated as the stored address. If it exists, its
                // fields are overwritten in place; otherwise a new row with the same field mapping
                // is added.
                var shippingDetails = UnitOfWork.ShippingDetails.GetAll().FirstOrDefault();
                if (shippingDetails != null)
                {
                    shippingDetails.Address1 = address.AddressLine1;
                    shippingDetails.Address2 = address.AddressLine2;
                    shippingDetails.Address3 = address.AddressLine3;
                    shippingDetails.City = address.City;
                    // The company name comes from the separate parameter, not from the address
                    // object.
                    shippingDetails.CompanyName = compantName;
                    shippingDetails.CountryCode = address.Country;
                    shippingDetails.StateCode = address.StateCode;
                    shippingDetails.StateDescription = address.StateDecsription;
                    shippingDetails.Zip = address.ZipOrPostalCode;
                    shippingDetails.Cnpj = address.Cnpj;
                    shippingDetails.Ie = address.Ie;
                    shippingDetails.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                }
                else
                {
                    UnitOfWork.ShippingDetails.Add(new ShippingDetails
                    {
                        Address1 = address.AddressLine1,
                        Address2 = address.AddressLine2,
                        Address3 = address.AddressLine3,
                        City = address.City,
                        CompanyName = compantName,
                        CountryCode = address.Country,
                        StateCode = address.StateCode,
                        StateDescription = address.StateDecsription,
                        Zip = address.ZipOrPostalCode,
                        Cnpj = address.Cnpj,
                        Ie = address.Ie,
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                    });
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An exception has been encountered while saving address details: {0}", ex.Message));
                UnitOfWork.Rollback();
                // A null address or any repository failure ends here, after rollback, with false.
                return false;
            }
            return true;
        }
        #endregion

        #region DisplayAlerts
        /// <summary>
        /// Gets the batch id from alerts.
        /// </summary>
        /// <param name="filteredAlerts">The filtered alerts.</param>
        /// <returns></returns>
        private string GetBatchIdFromAlerts(IEnumerable<AlertDetails> filteredAlerts)
        {
            //Get the latest alert for storage refurbished.
            IOrderedEnumerable<AlertDetails> prioritizedAlerts = filteredAlerts.Where(x => string.Compare(x.Commodity, "HardDrive", StringComparison.OrdinalIgnoreCase) == 0
                                                                                            || string.Compare(x.Commodity, "Memory", StringComparison.OrdinalIgnoreCase) == 0).OrderByDescending(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp());
            // Storage alerts, meaning Commodity HardDrive or Memory compared case-insensitively,
            // are preferred, newest ModifiedTime first. For example, a Memory alert at 10:00 and a
            // Network alert at 11:00 yield the Memory alert's batch.
            if (prioritizedAlerts.Any())
            {
                // FirstOrDefault re-runs the deferred sort; after Any succeeds it can be null only
                // if the sequence holds a null element.
                AlertDetails storageAlert = prioritizedAlerts.FirstOrDefault();
                if (storageAlert != null)
                {
                    //Batch ID will be populated if alert is a storage alert.
                    return storageAlert.BatchDetails.BatchID;
                }
            }
            //Normally the query returns only 1 alert, because we assign one alert to one existing batch, Thus for every alert there will be only one BatchDetails record linked.
            AlertDetails batchIDFromalert = filteredAlerts.FirstOrDefault();
            // With no storage alert, the first alert in the caller's order supplies the batch. A
            // null BatchDetails throws, and the exception reaches the caller because this method
            // has no catch.
            if (batchIDFromalert != null)
            {
                return batchIDFromalert.BatchDetails.BatchID;
            }
            // An empty alert sequence gives an empty string; a null sequence instead throws from
            // Where.
            return string.Empty;
        }
        #endregion

        #region takeOverAlerts
        /// <summary>
        /// Gets the alert details needed by take over notification process
        /// </summary>
        /// <returns></returns>
        public List<Alert> GetAlertDetailsForTakeOverNotificationProcess()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Each row's AlertStatus string is parsed to EAlertStatus, and only Published
                // alerts are kept. The filter is deferred and runs when ToList enumerates it after
                // Complete.
                IEnumerable<AlertDetails> alertDetailsFromDb = UnitOfWork.AlertDetails.GetAll().Where(x => EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.Published);
                UnitOfWork.Complete();
                // Each alert's Unix timestamps become DateTime values, and severity and
                // recommendation status are parsed from strings. RecommendationDetails is filled
                // only when RecommendationCode is non-empty; otherwise it is a new, empty object
                // rather than null.
                return alertDetailsFromDb != null ?

                         alertDetailsFromDb.Select<AlertDetails, Alert>(alert =>
                         new Alert(alert.ServiceTag)
                         {
                             Severity = EnumUtility<ESeverity>.Parse(alert.Severity),
                             Message = alert.AlertMessage,
                             TimeStamp = alert.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                             EventId = alert.EventID,
                             EventSource = alert.EventSource,
                             TrapId = alert.TrapID,
                             Commodity = alert.Commodity,
                             EPpid = alert.EPpid,
                             EpsaValidationCode = alert.EpsaValidationCode,
                             ModifiedTime = alert.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                             CaseId = alert.CaseId,
                             RecommendationDetails = !string.IsNullOrEmpty(alert.RecommendationCode) ?
                             new DomainModel.RecommendationDetails()
                             {
                                 RecommendationId = alert.RecommendationId,
                                 Code = alert.RecommendationCode,
                                 Message = alert.RecommendationMessage,
                                 Status = EnumUtility<ERecommendationStatus>.Parse(alert.RecommendationStatus),
                                 RecommendedServiceType = alert.RecommendedServiceType,
                                 ReplacebleUnit = alert.ReplacebleUnit,
                                 ServiceType = alert.ServiceType
                             } : new DomainModel.RecommendationDetails()
                         }).ToList() : null;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While Reading the alert details for takeover notification : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // Reached only after the catch has logged and rolled back.
            return null;
        }
        #endregion //takeOverAlerts
    }
}
