/*
 * Persists one reported system-change snapshot, and separately a clean-file scan result, through
 * the shared UnitOfWork inside a single transaction per call. SaveHardwareChange creates one
 * SystemChanges header row and then attaches child rows for startup programs, services, software
 * and hardware changes, each referencing the header object rather than an id. SaveCleanFile finds
 * or creates a CleanFile header keyed by ScanningID and ScanType and appends one detail row per
 * list item. Both methods call BeginTransaction before adding anything and Complete at the end,
 * call Rollback on any exception, and report the outcome as a bool instead of throwing.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// DataAccess class to handle database functions on the hardware changes
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Save HardwareChanges into Database
        /// </summary>
        /// <param name="SystemChange"></param>
        /// <returns>Return true if save success else fail</returns>
        public bool SaveHardwareChange(SystemChangeInfo SystemChange)
        {
            // Everything after the null check runs inside this try, so any exception thrown while
            // mapping or adding rows ends in the catch below and the method returns false.
            try
            {
                // A null snapshot returns false before BeginTransaction, so there is no open
                // transaction to roll back on this path.
                if (SystemChange == null)
                {
                    return false;
                }

                Logger.Debug("SaveHardwareChange data saving started");
                // The transaction has to be open before the first Add, so that Complete commits
                // all the rows below together and Rollback can discard them on failure.
                UnitOfWork.BeginTransaction();

                // A null or empty Date is stored unchanged, for example "" stays "". Any other
                // value is parsed with the invariant culture and stored as the string form of its
                // Unix timestamp. A Date that cannot be parsed throws here, before any row is
                // added.
                SystemChanges sysChanges = new SystemChanges
                {
                    Date = string.IsNullOrEmpty(SystemChange.Date) ? SystemChange.Date : DateTime.Parse(SystemChange.Date, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString(),
                    Status = SystemChange.Status
                };

                // The header row is added first. Every child entity below references this same
                // sysChanges instance through its navigation property, which is how each child is
                // tied to this snapshot.
                UnitOfWork.SystemChanges.Add(sysChanges);

                Logger.Debug("SystemChanges saved");

                // A null StartupProgramsChanges list writes no rows. An empty list adds an empty
                // range.
                if (SystemChange.StartupProgramsChanges != null)
                {
                    // Startup programs and services go into the same SystemProgramServiceChange
                    // table. Only the Type string, the enum name StartupProgramsChanged or
                    // ServiceChanged, tells them apart when the rows are read back.
                    List<SystemProgramServiceChange> systemStartUpPrograms = SystemChange.StartupProgramsChanges.Select(p => new SystemProgramServiceChange
                    {
                        Name = p.ProgramName,
                        Status = p.ProgramStatus,
                        Type = ESystemChanges.StartupProgramsChanged.ToString(),
                        SystemChanges = sysChanges
                    }).ToList();

                    UnitOfWork.SystemProgramServiceChange.AddRange(systemStartUpPrograms);

                    Logger.Debug("SystemProgramServiceChange saved");
                }

                // Service entries map ServiceName and ServiceStatus onto the same Name and Status
                // columns that startup programs use.
                if (SystemChange.ServiceChanges != null)
                {
                    List<SystemProgramServiceChange> systemServices = SystemChange.ServiceChanges.Select(p => new SystemProgramServiceChange
                    {
                        Name = p.ServiceName,
                        Status = p.ServiceStatus,
                        Type = ESystemChanges.ServiceChanged.ToString(),
                        SystemChanges = sysChanges
                    }).ToList();

                    UnitOfWork.SystemProgramServiceChange.AddRange(systemServices);

                    Logger.Debug("SystemProgramServiceChange saved");
                }

                // Software changes come in three lists: added, removed and changed. Each list is
                // null-checked on its own and written with the same shape: one
                // SystemSoftwareChanges row per program, plus its property rows.
                if (SystemChange.SoftwareChanges != null)
                {
                    #region ProgramsAdded

                    if (SystemChange.SoftwareChanges.ProgramsAdded != null)
                    {
                        // Null entries in the list are skipped without error, unlike the hardware
                        // loops further down.
                        foreach (ProgramsAdded programsAdded in SystemChange.SoftwareChanges.ProgramsAdded)
                        {
                            if (programsAdded != null)
                            {
                                // ProgramType holds the enum name ProgramAdded. This is the only
                                // field that separates these rows from removed or changed programs
                                // in the same table.
                                SystemSoftwareChanges swData = new SystemSoftwareChanges
                                {
                                    ProgramType = ESystemChanges.ProgramAdded.ToString(),
                                    ProgramName = programsAdded.ProgramName,
                                    SystemChanges = sysChanges
                                };

                                UnitOfWork.SystemSoftwareChanges.Add(swData);

                                Logger.Debug("ProgramsAdded SystemSoftwareChanges saved");

                                //save Properties into table 
                                if (programsAdded.Properties != null)
                                {
                                    // Each property row points at swData, the program row created
                                    // just above, so properties stay grouped under their program.
                                    List<SystemSoftwarePropertyChanges> ssPropertyData = programsAdded.Properties.Select(p => new SystemSoftwarePropertyChanges
                                    {
                                        LocalizedName = p.LocalizedName,
                                        Value = p.Value,
                                        SoftwareChanges = swData
                                    }).ToList();

                                    UnitOfWork.SystemSoftwarePropertyChanges.AddRange(ssPropertyData);

                                    Logger.Debug("SystemSoftwarePropertyChanges saved");

                                }
                            }
                        }
                    }
                    #endregion

                    #region ProgramRemoved

                    if (SystemChange.SoftwareChanges.ProgramsRemoved != null)
                    {
                        // Removed programs use the same ProgramsAdded element type as added ones.
                        // Only the ProgramRemoved label written into ProgramType tells them apart.
                        foreach (ProgramsAdded programsRemoved in SystemChange.SoftwareChanges.ProgramsRemoved)
                        {
                            if (programsRemoved != null)
                            {
                                SystemSoftwareChanges swData = new SystemSoftwareChanges
                                {
                                    ProgramType = ESystemChanges.ProgramRemoved.ToString(),
                                    ProgramName = programsRemoved.ProgramName,
                                    SystemChanges = sysChanges
                                };

                                UnitOfWork.SystemSoftwareChanges.Add(swData);

                                Logger.Debug("SystemSoftwareChanges saved");

                                //save Properties into table 

                                if (programsRemoved.Properties != null)
                                {
                                    // These property rows are linked to the removed program's
                                    // swData in the same way as for added programs.
                                    List<SystemSoftwarePropertyChanges> ssPropertyData = programsRemoved.Properties.Select(p => new SystemSoftwarePropertyChanges
                                    {
                                        LocalizedName = p.LocalizedName,
                                        Value = p.Value,
                                        SoftwareChanges = swData
                                    }).ToList();

                                    UnitOfWork.SystemSoftwarePropertyChanges.AddRange(ssPropertyData);

                                    Logger.Debug("ProgramsRemoved SystemSoftwarePropertyChanges saved");

                                }
                            }
                        }
                    }
                    #endregion

                    #region ProgramChanged

                    #region Properties
                    if (SystemChange.SoftwareChanges.ProgramsChanged != null)
                    {
                        // Changed programs follow the same pattern and are labelled with
                        // ProgramChanged.
                        foreach (ProgramsAdded programsChanged in SystemChange.SoftwareChanges.ProgramsChanged)
                        {
                            if (programsChanged != null)
                            {
                                SystemSoftwareChanges swData = new SystemSoftwareChanges
                                {
                                    ProgramType = ESystemChanges.ProgramChanged.ToString(),
                                    ProgramName = programsChanged.ProgramName,
                                    SystemChanges = sysChanges
                                };

                                UnitOfWork.SystemSoftwareChanges.Add(swData);

                                Logger.Debug("SystemSoftwareChanges saved");

                                //save Properties into table 
                                if (programsChanged.Properties != null)
                                {
                                    // Each property row references the changed program's swData.
                                    var ssPropertyData = programsChanged.Properties.Select(p => new SystemSoftwarePropertyChanges
                                    {
                                        LocalizedName = p.LocalizedName,
                                        Value = p.Value,
                                        SoftwareChanges = swData
                                    }).ToList();

                                    UnitOfWork.SystemSoftwarePropertyChanges.AddRange(ssPropertyData);

                                    Logger.Debug("ProgramsChanged SystemSoftwarePropertyChanges saved");
                                }
                            }
                        }
                    }

                    #endregion
                    #endregion
                }

                // Hardware changes are split into added and removed lists. Each hardware item can
                // produce a hardware row, property rows, sub-property rows, and a separate
                // hardware row for every device it contains.
                if (SystemChange.HardwareChanges != null)
                {
                    #region HardwareAdded

                    if (SystemChange.HardwareChanges.HardwareAdded != null)
                    {
                        // Entries are not null-checked here. A null item throws when its members
                        // are read, which sends control to the catch and rolls back the whole
                        // snapshot.
                        foreach (HardwareAdded hardwareAdded in SystemChange.HardwareChanges.HardwareAdded)
                        {
                            // Capabilities is stored as a single comma-joined string, so ["a","b"]
                            // becomes "a,b". HardwareType reuses the ProgramAdded enum name as the
                            // added label.
                            SystemHardwareChanges hardwareData = new SystemHardwareChanges
                            {
                                Capabilities = System.Convert.ToString(string.Join(",", hardwareAdded.Capabilities)),
                                Description = hardwareAdded.Description,
                                DeviceID = hardwareAdded.DeviceID,
                                Manufacturer = hardwareAdded.Manufacturer,
                                Model = hardwareAdded.Model,
                                Name = hardwareAdded.Name,
                                Type = hardwareAdded.Type,
                                HardwareType = ESystemChanges.ProgramAdded.ToString(),
                                SystemChanges = sysChanges
                            };

                            UnitOfWork.SystemHardwareChanges.Add(hardwareData);

                            Logger.Debug("HardwareAdded SystemHardwareChanges saved");

                            //save Properties into table 
                            if (hardwareAdded.Properties != null)
                            {
                                // Each property is processed for its sub-properties even when its
                                // own row is skipped because Key is null.
                                foreach (Propertiesx prop in hardwareAdded.Properties)
                                {
                                    // A property with a null Key gets no row of its own. Its
                                    // sub-properties below are still written, with a null
                                    // ParentKey.
                                    if (prop.Key != null)
                                    {
                                        UnitOfWork.SystemHardwarePropertyChanges.Add(new SystemHardwarePropertyChanges
                                        {
                                            Name = prop.Name,
                                            Value = prop.Value,
                                            Key = prop.Key,
                                            SystemHardwareChange = hardwareData
                                        });

                                        Logger.Debug("HardwareAdded SystemHardwarePropertyChanges saved");
                                    }
                                    //save subproperties

                                    if (prop.Properties != null)
                                    {
                                        // Sub-property rows do not set SystemHardwareChange. They
                                        // are tied to their parent only through ParentKey, which
                                        // holds the parent property's Key.
                                        List<SystemHardwarePropertyChanges> subPropertyData = prop.Properties.Select(p => new SystemHardwarePropertyChanges
                                        {
                                            Name = p.Name,
                                            Value = p.Value,
                                            Key = p.Key,
                                            ParentKey = prop.Key,

                                        }).ToList();

                                        UnitOfWork.SystemHardwarePropertyChanges.AddRange(subPropertyData);

                                        Logger.Debug("HardwareAdded SubProperty SystemHardwarePropertyChanges saved");
                                    }
                                }
                            }

                            //save devices
                            if (hardwareAdded.Devices != null)
                            {
                                // Each device becomes a SystemHardwareChanges row of its own under
                                // the same snapshot. The device is linked to its hardware item
                                // through ParentDeviceId, which is set to the parent's DeviceID.
                                foreach (HwDevice hwDevice in hardwareAdded.Devices)
                                {
                                    // A device row copies the parent hardware's Capabilities and
                                    // uses the device's DeviceGUID as its DeviceID. Manufacturer,
                                    // Model and HardwareType are left unset.
                                    SystemHardwareChanges hwDeviceData = new SystemHardwareChanges
                                    {
                                        Capabilities = System.Convert.ToString(string.Join(",", hardwareAdded.Capabilities)),
                                        Description = hwDevice.Description,
                                        DeviceID = hwDevice.DeviceGUID,
                                        Name = hwDevice.Name,
                                        Type = hwDevice.Type,
                                        ParentDeviceId = hardwareAdded.DeviceID,
                                        SystemChanges = sysChanges

                                    };

                                    UnitOfWork.SystemHardwareChanges.Add(hwDeviceData);

                                    Logger.Debug("HardwareAdded Devices SystemHardwareChanges saved");

                                    if (hwDevice.HwDeviceProperties != null)
                                    {
                                        // Device properties reference hwDeviceData, the row just
                                        // added for this device, not the parent hardware row.
                                        List<SystemHardwarePropertyChanges> hwDevicePropertyData = hwDevice.HwDeviceProperties.Select(p => new SystemHardwarePropertyChanges
                                        {
                                            Name = p.Name,
                                            Value = p.Value,
                                            Key = p.Key,
                                            SystemHardwareChange = hwDeviceData

                                        }).ToList();

                                        UnitOfWork.SystemHardwarePropertyChanges.AddRange(hwDevicePropertyData);

                                        Logger.Debug("HardwareAdded HwDeviceProperties SystemHardwarePropertyChanges saved");
                                    }
                                }
                            }
                        }
                    }

                    #endregion

                    #region HardwareRemoved
                    if (SystemChange.HardwareChanges.HardwareRemoved != null)
                    {
                        // Removed hardware mirrors the added branch step for step, using the same
                        // HardwareAdded element type.
                        foreach (HardwareAdded hardwareRemoved in SystemChange.HardwareChanges.HardwareRemoved)
                        {
                            // HardwareType reuses the ProgramRemoved enum name as the removed
                            // label.
                            SystemHardwareChanges hardwareData = new SystemHardwareChanges
                            {
                                Capabilities = System.Convert.ToString(string.Join(",", hardwareRemoved.Capabilities)),
                                Description = hardwareRemoved.Description,
                                DeviceID = hardwareRemoved.DeviceID,
                                Manufacturer = hardwareRemoved.Manufacturer,
                                Model = hardwareRemoved.Model,
                                Name = hardwareRemoved.Name,
                                Type = hardwareRemoved.Type,
                                HardwareType = ESystemChanges.ProgramRemoved.ToString(),
                                SystemChanges = sysChanges
                            };

                            UnitOfWork.SystemHardwareChanges.Add(hardwareData);

                            Logger.Debug("HardwareRemoved SystemHardwareChanges saved");

                            //save Properties into table 
                            if (hardwareRemoved.Properties != null)
                            {
                                // Properties and sub-properties follow the same Key and ParentKey
                                // rules as in the added branch.
                                foreach (Propertiesx prop in hardwareRemoved.Properties)
                                {
                                    if (prop.Key != null)
                                    {
                                        UnitOfWork.SystemHardwarePropertyChanges.Add(new SystemHardwarePropertyChanges
                                        {
                                            Name = prop.Name,
                                            Value = prop.Value,
                                            Key = prop.Key,
                                            SystemHardwareChange = hardwareData

                                        });

                                        Logger.Debug("HardwareRemoved SystemHardwarePropertyChanges saved");
                                    }
                                    //save subproperties

                                    if (prop.Properties != null)
                                    {
                                        // As in the added branch, these sub-property rows carry
                                        // only ParentKey and no reference to the hardware row.
                                        List<SystemHardwarePropertyChanges> subPropertyData = prop.Properties.Select(p => new SystemHardwarePropertyChanges
                                        {
                                            Name = p.Name,
                                            Value = p.Value,
                                            Key = p.Key,
                                            ParentKey = prop.Key,

                                        }).ToList();

                                        UnitOfWork.SystemHardwarePropertyChanges.AddRange(subPropertyData);

                                        Logger.Debug("HardwareRemoved SubProperties SystemHardwarePropertyChanges saved");
                                    }
                                }
                            }


                            //save devices
                            if (hardwareRemoved.Devices != null)
                            {
                                foreach (HwDevice hwDevice in hardwareRemoved.Devices)
                                {
                                    // Device rows for removed hardware take Capabilities and
                                    // ParentDeviceId from the removed parent item.
                                    SystemHardwareChanges deviceData = new SystemHardwareChanges
                                    {
                                        Capabilities = System.Convert.ToString(string.Join(",", hardwareRemoved.Capabilities)),
                                        Description = hwDevice.Description,
                                        DeviceID = hwDevice.DeviceGUID,
                                        Name = hwDevice.Name,
                                        Type = hwDevice.Type,
                                        ParentDeviceId = hardwareRemoved.DeviceID,
                                        SystemChanges = sysChanges

                                    };

                                    UnitOfWork.SystemHardwareChanges.Add(deviceData);

                                    Logger.Debug("HardwareAdded HwDeviceProperties SystemHardwareChanges saved");

                                    if (hwDevice.HwDeviceProperties != null)
                                    {
                                        // Properties of a removed device link to deviceData, the
                                        // row just added for that device.
                                        List<SystemHardwarePropertyChanges> hwDevicepropData = hwDevice.HwDeviceProperties.Select(p => new SystemHardwarePropertyChanges
                                        {
                                            Name = p.Name,
                                            Value = p.Value,
                                            Key = p.Key,
                                            SystemHardwareChange = deviceData

                                        }).ToList();

                                        UnitOfWork.SystemHardwarePropertyChanges.AddRange(hwDevicepropData);

                                        Logger.Debug("HardwareRemoved HwDeviceProperties SystemHardwarePropertyChanges saved");
                                    }
                                }
                            }

                        }
                    }
                    #endregion
                }

                // Complete runs only after every row above has been added. It is the single point
                // where the snapshot is committed.
                UnitOfWork.Complete();
                Logger.Debug("SaveHardwareChange data saving Completed");
                return true;
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, not the stack trace.
                Logger.Error("An exception occured While saving SaveHardwareChange details : " + exception.Message);
                // Rollback runs for any exception thrown after BeginTransaction, discarding the
                // rows added by this call.
                UnitOfWork.Rollback();
            }

            // Reached only through the catch path. A successful save returns true above.
            return false;

        }

        /// <summary>
        /// Save CleanFile and its details into Database
        /// </summary>
        /// <param name="cleanFile"></param>
        /// <param name="cleanFileList"></param>
        /// <returns>Return true if save success else fail</returns>
        public bool SaveCleanFile(DomainModel.CleanFile cleanFile, List<DomainModel.CleanFileDetails> cleanFileList)
        {
            // Any exception, including one caused by a null cleanFileList in the loop below, is
            // caught, logged and rolled back, and false is returned.
            try
            {
                // A null header returns false before BeginTransaction. Only this case is logged at
                // Info level.
                if (cleanFile == null)
                {
                    Logger.Info("Cleanfile has no data to save");
                    return false;
                }

                UnitOfWork.BeginTransaction();

                // The header is identified by the pair ScanningID and ScanType. If a matching row
                // already exists it is reused as it is, and its ElapsedTime, Status and other
                // fields are not updated.
                var cleanfiledata = UnitOfWork.CleanFile.GetAll().FirstOrDefault(x => x.ScanningID == cleanFile.ScanningID && x.ScanType == cleanFile.ScanType);

                if (cleanfiledata == null)
                {
                    // A new header is stamped with the Unix timestamp of the local current time,
                    // DateTime.Now, at the moment it is created.
                    UnitOfWork.CleanFile.Add(new Persistence.IoTEntities.CleanFile
                    {
                        ScanType = cleanFile.ScanType,
                        ElapsedTime = cleanFile.ElapsedTime,
                        Status = cleanFile.Status,
                        ScanningID = cleanFile.ScanningID,
                        LaunchContext = cleanFile.LaunchContext,
                        DIY = cleanFile.DIY,
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                    });

                }

                // Details are always appended. Calling this again for an existing ScanningID and
                // ScanType adds another set of detail rows instead of replacing the earlier ones.
                foreach (DomainModel.CleanFileDetails item in cleanFileList)
                {
                    // The header is looked up again for every detail with the same ScanningID and
                    // ScanType filter, so each detail references the CleanFile row that GetAll
                    // returns at that point.
                    var cleanfilelist = UnitOfWork.CleanFile.GetAll().FirstOrDefault(x => x.ScanningID == cleanFile.ScanningID && x.ScanType == cleanFile.ScanType);

                    // The detail's ID comes from the input item, not from the database. Each row
                    // gets its own DateTime.Now timestamp, so rows in one call can differ
                    // slightly.
                    UnitOfWork.CleanFileDetails.Add(new Persistence.IoTEntities.CleanFileDetails
                    {
                        ID = item.ID,
                        Size = item.Size,
                        Count = item.Count,
                        Description = item.Description,
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                        CleanFile = cleanfilelist
                    });

                }

                // All header and detail rows are committed together here. An empty cleanFileList
                // commits only the header.
                UnitOfWork.Complete();
                return true;
            }
            catch(Exception exception)
            {
                Logger.Error("An exception occured While saving SaveCleanFile details : " + exception.Message);
                // Rollback discards everything added since BeginTransaction in this call.
                UnitOfWork.Rollback();
            }

            // Reached only after an exception has been caught and the transaction rolled back.
            return false;
        }
    }
}
