/*
 * Maps between the persistence entities reached through UnitOfWork and the domain models for
 * drivers, driver install history, restore points and app crash reports. Most methods open a
 * transaction with UnitOfWork.BeginTransaction, read or stage changes through the repositories,
 * and end with Complete. On any exception they log it, call Rollback, and return false, null or
 * the list built so far. GetInstallDrivers takes driver domain models like those GetDriverDetails
 * returns and pairs each with its newest install row, while SaveDriverInstallDetails writes those
 * rows and can link them to a restore point. Restore points are a pool of rows that
 * SaveRestorPoint seeds once, UpdateRestorePoint fills in and DeleteRestorePoint resets rather
 * than removes.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        #region Get Driver Details

        /// <summary>
        /// Builds one domain DriverDetails per requested record ID, copying every column. In
        /// commercial mode it narrows the result to chipset, firmware and BIOS drivers.
        /// </summary>
        public List<global::Torritix.Services.SupportAssist.DomainModel.DriverDetails> GetDriverDetails(List<int> recordIdList = null)
        {
            List<global::Torritix.Services.SupportAssist.DomainModel.DriverDetails> driversDetailsList = new List<global::Torritix.Services.SupportAssist.DomainModel.DriverDetails>();
            // A null ID list returns an empty list without opening a transaction.
            if(null == recordIdList)
            {
                return driversDetailsList;
            }

            try
            {
                // Sets the shared isCommercial field on each call. A missing or empty setting
                // means false. Text that Convert.ToBoolean cannot read throws, and the catch below
                // handles it.
                string appSetting = GetAppSettingValue(EAppSetting.IsCommercial);
                isCommercial = !string.IsNullOrEmpty(appSetting) && Convert.ToBoolean(appSetting);
                UnitOfWork.BeginTransaction();

                // Runs one query per ID, so the output keeps the order of recordIdList and repeats
                // a driver if its ID is repeated.
                foreach (int recordId in recordIdList)
                {
                    var driverDetails = UnitOfWork.DriverDetails.GetAll().Where(x => x.RecordID == recordId);
                    if (null != driverDetails)
                    {
                        var driverList = driverDetails.Select(
                            driversDetail =>
                            new global::Torritix.Services.SupportAssist.DomainModel.DriverDetails
                            {
                                RecordID = driversDetail.RecordID,
                                DriverId = driversDetail.DriverId,
                                DriverTitle = driversDetail.DriverTitle,
                                DriverReleaseDate = driversDetail.DriverReleaseDate,
                                DriverLastUpdateDate = driversDetail.DriverLastUpdateDate,
                                DriverIsCertified = driversDetail.DriverIsCertified,
                                DriverCategory = driversDetail.DriverCategory,
                                CatalogVersion = driversDetail.CatalogVersion,
                                RebootRequired = driversDetail.RebootRequired,
                                DriverImportanceLevel = driversDetail.DriverImportanceLevel,
                                DriverUniqeID = driversDetail.DriverUniqeID,
                                Type = driversDetail.Type,
                                DriverSize = driversDetail.DriverSize,
                                DriverFormat = driversDetail.DriverFormat,
                                FileName = driversDetail.FileName,
                                DownloadUrl = driversDetail.DownloadUrl,
                                IsManual = driversDetail.IsManual,
                                LocalFolder = driversDetail.LocalFolder,
                                DriverType = driversDetail.DriverType,
                                ImportantUrl = driversDetail.ImportantUrl,
                                IsInventoryComponent = driversDetail.IsInventoryComponent,
                                HashAlgorithm = driversDetail.HashAlgorithm,
                                HashValue = driversDetail.HashValue,
                                SortOrder = driversDetail.SortOrder,
                                ComponentIdMatchingInventory = driversDetail.ComponentIdMatchingInventory,
                                InventoryVersion = driversDetail.InventoryVersion,
                                IsDependency = driversDetail.IsDependency,
                                HasDependency = driversDetail.HasDependency,
                                IsDockUpdate = driversDetail.IsDockUpdate,
                                IsIsvLocked = driversDetail.IsIsvLocked,
                                SharedModules = driversDetail.SharedModules,
                                PluginId = driversDetail.PluginId,
                                DriverTypeName = driversDetail.DriverTypeName,
                                DriverCategoryName = driversDetail.DriverCategoryName
                            }).ToList();

                        // Only the first matching row is kept. When no row has the ID,
                        // FirstOrDefault yields null and that null is added, so non-commercial
                        // callers can receive null entries.
                        driversDetailsList.Add(driverList.FirstOrDefault());
                    }
                }
                UnitOfWork.Complete();

                if (isCommercial && driversDetailsList?.Count > 0)
                {
                    // Keeps only non-null entries whose type name matches Chipset, Firmware or
                    // BIOS, comparing lowercased text on both sides. For example, a DriverTypeName
                    // of "BIOS" or "bios" is kept and "Audio" is dropped.
                    return driversDetailsList.Where(x => x != null && (x.DriverTypeName.ToLower().EqualsAny
                    (BradburyDriverTypeNames.Chipset.ToString().ToLower(), BradburyDriverTypeNames.Firmware.ToString().ToLower(), BradburyDriverTypeNames.BIOS.ToString().ToLower()))).ToList();
                }
            }
            catch (Exception ex)
            {
                // After rollback, the method returns whatever drivers were collected before the
                // failure, without the commercial filter.
                Logger.Error("An exception occured during Reading the GetDriverDetails : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return driversDetailsList;
        }
        #endregion

        #region Get Driver Record Details

        /// <summary>
        /// For each driver passed in, finds the install row with the highest ID for that RecordID
        /// and wraps it with the caller's own DriverDetails object. Drivers with no install history
        /// are left out, so the result can be shorter than the input.
        /// </summary>
        public List<global::Torritix.Services.SupportAssist.DomainModel.DriverInstallDetails> GetInstallDrivers(List<global::Torritix.Services.SupportAssist.DomainModel.DriverDetails> driverDetailList)
        {
            List<global::Torritix.Services.SupportAssist.DomainModel.DriverInstallDetails> driverinstall = new List<global::Torritix.Services.SupportAssist.DomainModel.DriverInstallDetails>();
            try
            {
                UnitOfWork.BeginTransaction();
                foreach (var driver in driverDetailList)
                {
                    // Ordering by ID descending treats the highest ID as the newest attempt, so
                    // only the latest status and error code are reported for each driver.
                    var drivers = UnitOfWork.DriverInstallDetails.GetAll().Where(x => x.DriverDetails.RecordID == driver.RecordID).OrderByDescending(y => y.ID).FirstOrDefault();
                    if (null != drivers)
                    {
                        driverinstall.Add(new global::Torritix.Services.SupportAssist.DomainModel.DriverInstallDetails
                        {
                            // The stored Unix timestamp is turned back into a DateTime, the
                            // reverse of the conversion in SaveDriverInstallDetails.
                            ModifiedTime = drivers.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            InstallType = drivers.InstallType,
                            InstallationStatus = drivers.InstallationStatus,
                            InstallationErrorCode = drivers.InstallationErrorCode,
                            DriverDetails = driver
                        });
                    }
                }
                UnitOfWork.Complete();
                return driverinstall;
            }
            catch (Exception ex)
            {
                // A null driverDetailList throws in the loop and ends here, giving an empty list.
                // A failure partway through returns the entries gathered before it.
                Logger.Error("An exception occured While saving GetDriverInstallStatus : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return driverinstall;
        }

        /// <summary>
        /// Appends one install history row per FileProgress entry whose RecordID matches a stored
        /// driver. All rows share the given restore point and install type, and they are committed
        /// together or not at all.
        /// </summary>
        public bool SaveDriverInstallDetails(List<FileProgress> fileProgress, global::Torritix.Services.SupportAssist.DomainModel.RestorePoint restorePoint, EDriverInstallType DriverInstallType)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                global::Torritix.Services.SupportAssist.Persistence.IoTEntities.RestorePoint restorepoint = new global::Torritix.Services.SupportAssist.Persistence.IoTEntities.RestorePoint();
                restorepoint = null;
                // With no restore point argument, or an ID that matches no row, the new install
                // rows get a null RestorePoint.
                if (null != restorePoint)
                {
                    restorepoint = UnitOfWork.RestorePoint.GetAll().FirstOrDefault(x => x.ID == restorePoint.ID);
                }
                foreach (var drivers in fileProgress)
                {
                    // RecordID is converted from the progress entry with Convert.ToInt32. Entries
                    // that match no driver are skipped silently.
                    var driverName = UnitOfWork.DriverDetails.GetAll().FirstOrDefault(x => x.RecordID == Convert.ToInt32(drivers.RecordID));
                    if (null != driverName)
                    {
                        UnitOfWork.DriverInstallDetails.Add(new global::Torritix.Services.SupportAssist.Persistence.IoTEntities.DriverInstallDetails
                        {
                            // Installer message statuses are mapped before parsing:
                            // TorritixInstallerMessage becomes Success, UserInstallerMessage
                            // becomes Incomplete, and any other text must be an
                            // EDriverInstallationStatus name. A status that is not a name throws,
                            // which rolls back the whole batch and returns false.
                            DriverDetails = driverName,
                            InstallationStatus = (EDriverInstallationStatus)Enum.Parse(typeof(EDriverInstallationStatus), drivers.Status == EDriverInstallationStatus.TorritixInstallerMessage.ToString() ? EDriverInstallationStatus.Success.ToString() : (drivers.Status == EDriverInstallationStatus.UserInstallerMessage.ToString() ? EDriverInstallationStatus.Incomplete.ToString() : drivers.Status)),
                            RestorePoint = restorepoint,
                            InstallType=DriverInstallType,
                            ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                            InstallationErrorCode = drivers.BradburyStatus != null ? (EDriverInstallationErrorCode)Enum.Parse(typeof(EDriverInstallationErrorCode), drivers.BradburyStatus) : EDriverInstallationErrorCode.SourceExecutableLaunchnFailedwithouterrorcode,
                        });
                    }
                }
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                // Any parse or lookup failure undoes every row staged in this call, not just the
                // failing one.
                Logger.Error("An exception occured While saving SaveDriverInstallDetails details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Reads the first dependency row for a driver record and splits its comma-separated
        /// Requires and RequiredBy lists into arrays. For example, "A,B" becomes ["A","B"], and an
        /// empty or null column becomes an empty array.
        /// </summary>
        private global::Torritix.Services.SupportAssist.DomainModel.DependencyDetails GetDriverDependency(long recordId)
        {
            try
            {
                global::Torritix.Services.SupportAssist.DomainModel.DependencyDetails dependency = new global::Torritix.Services.SupportAssist.DomainModel.DependencyDetails();
                var depndencyData = UnitOfWork.UpdateDependencyDetails.GetAll().Where(x => x.DriverDetailsID.RecordID == recordId).FirstOrDefault();
                // When no dependency row exists, the returned object keeps whatever defaults
                // DependencyDetails has for both properties.
                if (null != depndencyData)
                {
                    dependency.Requires = string.IsNullOrEmpty(depndencyData.Requires) ? new string[0] : depndencyData.Requires.Split(',');
                    dependency.RequiredBy = string.IsNullOrEmpty(depndencyData.RequiredBy) ? new string[0] : depndencyData.RequiredBy.Split(',');
                }
                return dependency;
            }
            catch (Exception ex)
            {
                // On failure the method returns null instead of an empty DependencyDetails, so
                // callers must tell the two apart.
                Logger.Error("An exception occured during Reading the GetDependencyDetails : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }
        #endregion

        #region RestorePoint

        /// <summary>
        /// Seeds the restore point table with three blank, unused rows, but only when the table is
        /// empty. Later calls just commit and return true, so calling it repeatedly never creates
        /// more than three rows.
        /// </summary>
        public bool SaveRestorPoint()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                global::Torritix.Services.SupportAssist.DomainModel.RestorePoint dataList = new global::Torritix.Services.SupportAssist.DomainModel.RestorePoint();
                var restorepoint = UnitOfWork.RestorePoint.GetAll();
                // Seeding is skipped if even one row exists. A table with one or two rows is not
                // topped up to three.
                if (restorepoint != null && restorepoint.Count() == 0)
                {
                    //Saving Data
                    List<global::Torritix.Services.SupportAssist.DomainModel.RestorePoint> restoreData = new List<global::Torritix.Services.SupportAssist.DomainModel.RestorePoint>();
                    // ModifiedTime on these domain objects is not copied. Each stored row gets its
                    // own DateTime.Now timestamp in the loop below.
                    restoreData.Add(new global::Torritix.Services.SupportAssist.DomainModel.RestorePoint { IsUsed = false, Name = string.Empty, ModifiedTime = DateTime.Now });
                    restoreData.Add(new global::Torritix.Services.SupportAssist.DomainModel.RestorePoint { IsUsed = false, Name = string.Empty, ModifiedTime = DateTime.Now });
                    restoreData.Add(new global::Torritix.Services.SupportAssist.DomainModel.RestorePoint { IsUsed = false, Name = string.Empty, ModifiedTime = DateTime.Now });
                    foreach (global::Torritix.Services.SupportAssist.DomainModel.RestorePoint restore in restoreData)
                    {
                        UnitOfWork.RestorePoint.Add(new global::Torritix.Services.SupportAssist.Persistence.IoTEntities.RestorePoint
                        {
                            IsUsed = restore.IsUsed,
                            Name = restore.Name,
                            ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                        });
                    }
                }
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving SaveRestorPoint details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Copies Name, IsUsed and SequenceNumber onto the stored row with the same ID and stamps
        /// the current time. This is how a blank slot from SaveRestorPoint is taken into use.
        /// </summary>
        public bool UpdateRestorePoint(global::Torritix.Services.SupportAssist.DomainModel.RestorePoint restorePoint)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // If no row has that ID, the assignment below throws, which the catch turns into a
                // rollback and false. A null restorePoint argument ends the same way.
                var restorepoint = UnitOfWork.RestorePoint.GetAll().Where(x => x.ID == restorePoint.ID).FirstOrDefault();
                restorepoint.Name = restorePoint.Name;
                restorepoint.IsUsed = restorePoint.IsUsed;
                restorepoint.SequenceNumber = restorePoint.SequenceNumber;
                restorepoint.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                UnitOfWork.Complete();               
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving UpdateRestorPoint details : " + ex.Message);
                UnitOfWork.Rollback();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns every restore point when restoreId is 0, otherwise only the row with that ID. An
        /// unknown ID gives an empty list, while a failure gives null.
        /// </summary>
        public List<global::Torritix.Services.SupportAssist.DomainModel.RestorePoint> GetRestorePointDetails(int restoreId = 0)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                List<global::Torritix.Services.SupportAssist.Persistence.IoTEntities.RestorePoint> restorepointList = new List<global::Torritix.Services.SupportAssist.Persistence.IoTEntities.RestorePoint>();
                if (restoreId == 0)
                {
                    restorepointList = UnitOfWork.RestorePoint.GetAll().ToList();
                }
                else
                {
                    restorepointList = UnitOfWork.RestorePoint.GetAll().Where(x => x.ID == restoreId).ToList();  
                }
                // The transaction is completed before mapping. The projection works on the already
                // materialized entity list.
                UnitOfWork.Complete();
                return restorepointList.Select(restore => new DomainModel.RestorePoint
                {
                    ID = restore.ID,
                    IsUsed = restore.IsUsed,
                    Name = restore.Name,
                    ModifiedTime = restore.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                    SequenceNumber = restore.SequenceNumber,
                }
                ).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving GetRestorePointDetails details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Resets restore point rows so their slots can be reused, instead of deleting them. With
        /// deleteAllIfMatched true it resets every row whose SequenceNumber is below the given one.
        /// With false it resets only rows whose SequenceNumber equals it. For example, with stored
        /// sequences 1, 2 and 3 and a given 3, true resets 1 and 2, while false resets 3.
        /// </summary>
        public bool DeleteRestorePoint(global::Torritix.Services.SupportAssist.DomainModel.RestorePoint restorePoint, bool deleteAllIfMatched)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                var olderrestorePoint = UnitOfWork.RestorePoint.GetAll();
                if (deleteAllIfMatched)
                {
                    // The filter is composed onto the query and evaluated when the loop enumerates
                    // it.
                    olderrestorePoint = olderrestorePoint.Where(x => x.SequenceNumber < restorePoint.SequenceNumber);
                }
                else
                {
                    olderrestorePoint = olderrestorePoint.Where(x => x.SequenceNumber == restorePoint.SequenceNumber);
                }

                var driverInstall = UnitOfWork.DriverInstallDetails.GetAll();
                if (olderrestorePoint != null)
                {
                    foreach (var olderRestorePoint in olderrestorePoint)
                    {
                        // Install history rows that point at the slot are detached by setting
                        // RestorePoint to null, so they stay in the history but no longer
                        // reference a slot that will be reused.
                        foreach (var driverInstallitems in driverInstall.Where(x => x.RestorePoint.ID == olderRestorePoint.ID).ToList())
                        {
                            driverInstallitems.RestorePoint = null;
                        }

                        // These values match the blank state that SaveRestorPoint seeds, returning
                        // the row to the unused pool with sequence 0.
                        olderRestorePoint.Name = string.Empty;
                        olderRestorePoint.IsUsed = false;
                        olderRestorePoint.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                        olderRestorePoint.SequenceNumber = 0;
                    }
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving DeleteRestorePoint details : " + ex.Message);
                UnitOfWork.Rollback();
                return false;
            }
            return true;
        }
        #endregion

        #region AppCrash

        /// <summary>
        /// Stores one crash report as a parent row with child event rows, child BSOD rows, and
        /// troubleshooting step rows under each BSOD, all committed in a single transaction.
        /// </summary>
        public bool SaveAppCrash(AppCrash appCrash)
        {
            try
            {
                // A null report returns false before any transaction is opened. No rollback is
                // needed.
                if (null == appCrash)
                {
                    return false;
                }
                UnitOfWork.BeginTransaction();
                // The event and BSOD rows below point at the crash row just added.
                var appCrashData = new global::Torritix.Services.SupportAssist.Persistence.IoTEntities.AppCrashDetails
                {
                    DateTime = appCrash.DateTime,
                    Status = appCrash.Status
                };
                UnitOfWork.AppCrashDetails.Add(appCrashData);
                // This initial instance is never added. It is replaced for each BSOD before being
                // stored.
                global::Torritix.Services.SupportAssist.Persistence.IoTEntities.AppCrashBsodDetails appCrashBsodData = new global::Torritix.Services.SupportAssist.Persistence.IoTEntities.AppCrashBsodDetails();
                // A null Events or BSODs list simply adds no rows of that kind, and the crash row
                // is still saved.
                if (appCrash.Events != null)
                {
                    foreach (Event Events in appCrash.Events)
                    {
                        UnitOfWork.AppCrashEventDetails.Add(new global::Torritix.Services.SupportAssist.Persistence.IoTEntities.AppCrashEventDetails
                        {
                            EventDetail = Events.EventDetail,
                            EventTitle = Events.EventTitle,
                            AppCrash = appCrashData,
                        });
                    }
                }

                if (appCrash.BSODs != null)
                {
                    foreach (BSOD BSOD in appCrash.BSODs)
                    {
                        // A new entity is created for each BSOD so that each gets its own row and
                        // its own set of step rows.
                        appCrashBsodData = new global::Torritix.Services.SupportAssist.Persistence.IoTEntities.AppCrashBsodDetails
                        {
                            Key = BSOD.Key,
                            Message = BSOD.Message,
                            Cause = BSOD.Cause,
                            Date = BSOD.Date,
                            BugCheckCode = BSOD.BugCheckCode,
                            BugCheckParams = System.Convert.ToString(string.Join(",", BSOD.BugCheckParams.Select(x => x))),
                            Driver = BSOD.Driver,
                            DriverVersion = BSOD.DriverVersion,
                            Device = BSOD.Device,
                            ReportID = BSOD.ReportID,
                            AppCrash = appCrashData,
                        };
                        UnitOfWork.AppCrashBsodDetails.Add(appCrashBsodData);
                        if (BSOD.TroubleshootingSteps != null)
                        {
                            // The step rows point at the BSOD row just added. A BSOD whose
                            // TroubleshootingSteps list is null gets no step rows.
                            foreach (TroubleshootingSteps TroubleshootingSteps in BSOD.TroubleshootingSteps)
                            {
                                UnitOfWork.AppCrashTroubleshootingSteps.Add(new global::Torritix.Services.SupportAssist.Persistence.IoTEntities.AppCrashTroubleshootingSteps
                                {
                                    // Step parameters are joined with commas the same way as the
                                    // bug check parameters. A step whose Parameters is null throws
                                    // and rolls back the whole report.
                                    Parameters = System.Convert.ToString(string.Join(",", TroubleshootingSteps.Parameters.Select(x => x))),
                                    TipMessage = TroubleshootingSteps.TipMessage,
                                    TaskType = TroubleshootingSteps.TaskType,
                                    AppCrashBsod = appCrashBsodData
                                });
                            }
                        }
                    }
                }
                UnitOfWork.Complete();
                return true;

            }
            catch (Exception ex)
            {
                // Because everything shares one transaction, a failure on any child row also
                // discards the crash row itself.
                Logger.Error("An exception occured While saving SaveAppCrash details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }
        #endregion
    }
}
