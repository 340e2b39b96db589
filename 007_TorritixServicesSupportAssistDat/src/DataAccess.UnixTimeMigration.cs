/*
 * Fills the Unix-format timestamp fields of the support-assist tables from their DateTime fields
 * in a single pass. MigrateDateTimeToUnixTimeStamp opens a transaction on the UnitOfWork shared
 * with the rest of the partial DataAccess class. For each repository in turn it loads every row
 * with GetAll and sets one or more *UnixFormat properties through the ToUnixTimeStamp extension.
 * Nothing is saved table by table: the one UnitOfWork.Complete call at the end is the commit
 * point, and any exception on the way goes to a Rollback instead.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.Persistence.Repositories;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Migrate DateTime to TimeStamp
        /// </summary>    
        public void MigrateDateTimeToUnixTimeStamp()
        {
            // The whole migration sits in one try block, so a failure in any table, or in
            // BeginTransaction itself, reaches the catch below. There the exception is logged and
            // the transaction rolled back, but it is not rethrown, so the caller gets a normal
            // return whether or not the migration succeeded.
            try
            {
                // The transaction is opened before any GetAll so that every property change made
                // below belongs to the same unit that Complete commits or Rollback discards.
                UnitOfWork.BeginTransaction();

                // Every block that follows has the same shape: load all rows of one repository,
                // skip it when the result is null or empty, then set the Unix-format fields on
                // each row in place.
                IEnumerable<AlertDetails> alertDetailsDb = UnitOfWork.AlertDetails.GetAll();
                // The null test comes first, so Count() is never called on a null result; Count()
                // > 0 then skips tables that have no rows.
                if (alertDetailsDb != null && alertDetailsDb.Count() > 0)
                {
                    // ToList gives a List<T>, whose ForEach runs the lambda once per row; the
                    // lambda only assigns properties on the row objects and returns nothing.
                    alertDetailsDb.ToList().ForEach(data =>
                    {
                        // Alert rows carry two source times, and each Unix field is filled from
                        // its own DateTime, so the two values do not depend on each other.
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                        data.AlertTimeStampUnixFormat = data.AlertTimeStamp.ToUnixTimeStamp();
                    });
                }
                // Antivirus rows have a single converted field, ModifiedTime; any other DateTime
                // they may hold is left as it is.
                IEnumerable<AntiVirus> avDb = UnitOfWork.AntiVirus.GetAll();
                if (avDb != null && avDb.Count() > 0)
                {
                    avDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<AlertDetails> appSettingDetailsDb = UnitOfWork.AlertDetails.GetAll();
                if (appSettingDetailsDb != null && appSettingDetailsDb.Count() > 0)
                {
                    appSettingDetailsDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<AppSettings> appSettingsDb = UnitOfWork.AppSettings.GetAll();
                if (appSettingsDb != null && appSettingsDb.Count() > 0)
                {
                    appSettingsDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<AppSettingsExtension> broadcastDb = UnitOfWork.AppSettingsExtension.GetAll();
                if (broadcastDb != null && broadcastDb.Count() > 0)
                {
                    broadcastDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                // Batch rows follow the common pattern: only ModifiedTimeUnixFormat is written,
                // from ModifiedTime.
                IEnumerable<BatchDetails> batchDb = UnitOfWork.BatchDetails.GetAll();
                if (batchDb != null && batchDb.Count() > 0)
                {
                    batchDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                // For BSoD rows only the alert time is converted; no ModifiedTime conversion is
                // made for this table in this method.
                IEnumerable<BSoDDetails> bsodDb = UnitOfWork.BsoDDetails.GetAll();
                if (bsodDb != null && bsodDb.Count() > 0)
                {
                    bsodDb.ToList().ForEach(data =>
                    {
                        data.AlertTimeStampUnixFormat = data.AlertTimeStamp.ToUnixTimeStamp();
                    });
                }
                // Case rows are the only ones here with a nullable source date, so their lambda
                // branches, unlike the others.
                IEnumerable<CaseDetails> caseDb = UnitOfWork.CaseDetails.GetAll();
                if (caseDb != null && caseDb.Count() > 0)
                {
                    caseDb.ToList().ForEach(data =>
                    {
                        // The creation date and the modified time are always set, whatever the
                        // case's closed state.
                        data.CaseCreatedDateUnixFormat = data.CaseCreatedDate.ToUnixTimeStamp();
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                        DateTime caseClosedDate;
                        // An open case, with no CaseClosedDate, gets 0L, so in
                        // CaseClosedDateUnixFormat the value 0 marks "not closed". For example, a
                        // row with CaseClosedDate null ends with CaseClosedDateUnixFormat = 0,
                        // while a row with a close date gets that date converted.
                        if (data.CaseClosedDate.HasValue)
                        {
                            caseClosedDate = data.CaseClosedDate ?? DateTime.Now;
                            data.CaseClosedDateUnixFormat = caseClosedDate.ToUnixTimeStamp();
                        }
                        else
                        {
                            data.CaseClosedDateUnixFormat = 0L;
                        }
                    });
                }
                IEnumerable<CleanFile> cFDb = UnitOfWork.CleanFile.GetAll();
                if (cFDb != null && cFDb.Count() > 0)
                {
                    cFDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<CleanFileDetails> clnFileDb = UnitOfWork.CleanFileDetails.GetAll();
                if (clnFileDb != null && clnFileDb.Count() > 0)
                {
                    clnFileDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<ContactDetails> contactDb = UnitOfWork.ContactDetails.GetAll();
                if (contactDb != null && contactDb.Count() > 0)
                {
                    contactDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                // Connect-session rows hold two separate timestamps, the session time and the
                // toolkit time, and both are converted on each row.
                IEnumerable<TorritixConnectDetails> torritixConectDb = UnitOfWork.TorritixConnectSessionDetails.GetAll();
                if (torritixConectDb != null && torritixConectDb.Count() > 0)
                {
                    torritixConectDb.ToList().ForEach(data =>
                    {
                        data.TorritixConnectTimeStampUnixFormat = data.TorritixConnectTimeStamp.ToUnixTimeStamp();
                        data.ToolKitTimeStampUnixFormat = data.ToolKitTimeStamp.ToUnixTimeStamp();
                    });
                }
                IEnumerable<DeviceDetails> deviceDb = UnitOfWork.DeviceDetails.GetAll();
                if (deviceDb != null && deviceDb.Count() > 0)
                {
                    deviceDb.ToList().ForEach(data =>
                    {
                        // Device rows convert the manufacturing date rather than a modified time.
                        data.ManufacturingDateUnixFormat = data.ManufacturingDate.ToUnixTimeStamp();
                    });
                }
                // Diagnostic-history rows convert only ModifiedTime.
                IEnumerable<DiagHistories> histDb = UnitOfWork.DiagHistories.GetAll();
                if (histDb != null && histDb.Count() > 0)
                {
                    histDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<DIYNetwork> diyDb = UnitOfWork.DIYNetwork.GetAll();
                if (diyDb != null && diyDb.Count() > 0)
                {
                    diyDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<DriverDetails> driverDb = UnitOfWork.DriverDetails.GetAll();
                if (driverDb != null && driverDb.Count() > 0)
                {
                    driverDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<DriverInstallDetails> driverinstallDb = UnitOfWork.DriverInstallDetails.GetAll();
                if (driverinstallDb != null && driverinstallDb.Count() > 0)
                {
                    driverinstallDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<DriverScanDetails> driverCatalogDb = UnitOfWork.DriverScanDetails.GetAll();
                if (driverCatalogDb != null && driverCatalogDb.Count() > 0)
                {
                    driverCatalogDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                // Failure-upload rows follow the common pattern with ModifiedTime as the single
                // source.
                IEnumerable<FailureUploads> failDb = UnitOfWork.FailureUploads.GetAll();
                if (failDb != null && failDb.Count() > 0)
                {
                    failDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<FileUploadDetails> fileDb = UnitOfWork.FileUpload.GetAll();
                if (fileDb != null && fileDb.Count() > 0)
                {
                    fileDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                // The grey-list repository is reached through the GreyListRepository member, but
                // it is handled exactly like the other single-field tables.
                IEnumerable<GreyList> greyListDb = UnitOfWork.GreyListRepository.GetAll();
                if (greyListDb != null && greyListDb.Count() > 0)
                {
                    greyListDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<HashDbDetails> hashDb = UnitOfWork.HashDbDetails.GetAll();
                if (hashDb != null && hashDb.Count() > 0)
                {
                    hashDb.ToList().ForEach(data =>
                    {
                        // Hash database rows use LastUpdatedDate as their source, the only table
                        // here converting that field.
                        data.LastUpdatedDateUnixFormat = data.LastUpdatedDate.ToUnixTimeStamp();
                    });
                }
                IEnumerable<InstallDetails> installDetailsDb = UnitOfWork.InstallDetails.GetAll();
                // This block has no Count check. For an empty result ToList yields an empty list
                // and ForEach does nothing, so the outcome matches the guarded blocks; a null
                // result is still skipped.
                if (installDetailsDb != null)
                {
                    installDetailsDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                // Account rows convert only ModifiedTime.
                IEnumerable<MyAccountDetails> myAccountDb = UnitOfWork.MyAccount.GetAll();
                if (myAccountDb != null && myAccountDb.Count() > 0)
                {
                    myAccountDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<NotificationQueue> nQueueDb = UnitOfWork.NotificationQueue.GetAll();
                if (nQueueDb != null && nQueueDb.Count() > 0)
                {
                    nQueueDb.ToList().ForEach(data =>
                    {
                        // Notification-queue rows get two fields, modified and created, each from
                        // its own DateTime.
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                        data.CreatedDateUnixFormat = data.CreatedDate.ToUnixTimeStamp();
                    });
                }
                IEnumerable<OptimizeNetwork> optNWDb = UnitOfWork.OptimizeNetwork.GetAll();
                if (optNWDb != null && optNWDb.Count() > 0)
                {
                    optNWDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<OptimizeNetworkDetails> optNWDetailsDb = UnitOfWork.OptimizeNetworkDetails.GetAll();
                if (optNWDetailsDb != null && optNWDetailsDb.Count() > 0)
                {
                    optNWDetailsDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<PrepDetails> prepDb = UnitOfWork.PrepDetails.GetAll();
                if (prepDb != null && prepDb.Count() > 0)
                {
                    prepDb.ToList().ForEach(data =>
                    {
                        // Prep rows convert LastScanTime; this table has no ModifiedTime
                        // conversion in this method.
                        data.LastScanTimeUnixFormat = data.LastScanTime.ToUnixTimeStamp();
                    });
                }
                // Proxy settings rows follow the common single-field pattern.
                IEnumerable<ProxySettings> proxyDb = UnitOfWork.ProxySettings.GetAll();
                if (proxyDb != null && proxyDb.Count() > 0)
                {
                    proxyDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<RestorePoint> restorePointDb = UnitOfWork.RestorePoint.GetAll();
                if (restorePointDb != null && restorePointDb.Count() > 0)
                {
                    restorePointDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<ScheduleScanDetails> schScanDb = UnitOfWork.ScheduleScanDetails.GetAll();
                if (schScanDb != null && schScanDb.Count() > 0)
                {
                    schScanDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                // Shipping rows convert ModifiedTime only.
                IEnumerable<ShippingDetails> shipDb = UnitOfWork.ShippingDetails.GetAll();
                if (shipDb != null && shipDb.Count() > 0)
                {
                    shipDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<TakeOverNotification> toNotificationDb = UnitOfWork.TakeOverNotification.GetAll();
                if (toNotificationDb != null && toNotificationDb.Count() > 0)
                {
                    toNotificationDb.ToList().ForEach(data =>
                    {
                        // Take-over notifications store both a trigger time and a modified time,
                        // and both Unix fields are set per row.
                        data.TriggerTimeUnixFormat = data.TriggerTime.ToUnixTimeStamp();
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                // Both tune-performance tables, this one and the details table below, convert only
                // ModifiedTime.
                IEnumerable<TunePerformance> tpDb = UnitOfWork.TunePerformance.GetAll();
                if (tpDb != null && tpDb.Count() > 0)
                {
                    tpDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                IEnumerable<TunePerformanceDetails> tpdetailDb = UnitOfWork.TunePerformanceDetails.GetAll();
                if (tpdetailDb != null && tpdetailDb.Count() > 0)
                {
                    tpdetailDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                // WarrantyDetails is the last table handled; adding a new table means adding a
                // block before Complete, so that its changes join the same transaction.
                IEnumerable<WarrantyDetails> warrantyDb = UnitOfWork.WarrantyDetails.GetAll();
                if (warrantyDb != null && warrantyDb.Count() > 0)
                {
                    warrantyDb.ToList().ForEach(data =>
                    {
                        data.ModifiedTimeUnixFormat = data.ModifiedTime.ToUnixTimeStamp();
                    });
                }
                // Complete is reached only when every block above has run without an exception,
                // and it is the single commit point for all of their changes together.
                UnitOfWork.Complete();
            }
            catch (System.Exception exception)
            {
                // Only the exception's Message is logged; the stack trace and any inner exception
                // are not written.
                Logger.Error("An exception occured While Migrating DateTimeToUnixTimeStamp : " + exception.Message);
                // Rollback is called after logging to discard the transaction's changes, so a
                // failure in a late table such as WarrantyDetails also undoes the edits already
                // made to earlier tables in this run.
                UnitOfWork.Rollback();
            }
        }
    }
}
