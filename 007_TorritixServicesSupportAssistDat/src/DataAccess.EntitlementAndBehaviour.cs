/*
 * Keeps several local tables in check and answers feature and behaviour questions from stored
 * data. The Delete methods remove rows whose Unix timestamp is more than `frequency` days old;
 * methods covering two tables clear the details table first, each in its own transaction, so one
 * can commit while the other rolls back. Most public methods wrap their work in
 * UnitOfWork.BeginTransaction and Complete, roll back and log on an exception, and return a
 * fallback value instead of throwing. IsFeatureAvailableForEntitlementCheck and
 * CheckIfBehaviorAvailable open no transaction of their own; they run inside the one their public
 * caller has begun.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.Persistence.Repositories;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.Logger;
using TunePerformanceDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.TunePerformanceDetails;
using TunePerformance = Torritix.Services.SupportAssist.Persistence.IoTEntities.TunePerformance;
using OptimizeNetworkDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.OptimizeNetworkDetails;
using OptimizeNetwork = Torritix.Services.SupportAssist.Persistence.IoTEntities.OptimizeNetwork;
using AntiVirusDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.AntiVirusDetails;
using AntiVirus = Torritix.Services.SupportAssist.Persistence.IoTEntities.AntiVirus;
using DIYNetwork = Torritix.Services.SupportAssist.Persistence.IoTEntities.DIYNetwork;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// Generic DataAccess class
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        #region Public Methods

        /// <summary>
        /// Deletes the BSOD details based on frequency
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        public void DeleteBsodDetails(int frequency)
        {
            // Whole cleanup is one transaction: on any exception the removal is rolled back and
            // only the message is logged, so callers cannot tell success from failure.
            try
            {
                UnitOfWork.BeginTransaction();

                // Age is now minus the stored Unix alert time, in days, and the comparison is
                // strict: with frequency 30, a row 31.5 days old is removed but one exactly 30
                // days old is kept. A frequency of 0 or less selects every row stamped in the
                // past. The sequence is deferred, so Any and RemoveRange each evaluate the filter.
                IEnumerable<BSoDDetails> bsodDetailsEntities =
                    UnitOfWork.BsoDDetails.GetAll()
                        .Where(x => (DateTime.Now - x.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).TotalDays > frequency);

                // RemoveRange is skipped when nothing qualifies, but Complete below still runs so
                // the transaction begun above is always closed.
                if (bsodDetailsEntities.Any())
                {
                    UnitOfWork.BsoDDetails.RemoveRange(bsodDetailsEntities);
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While removing the bsod Details: " + exception.Message);
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// Deletes the tune performance details based on frequency
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        public void DeleteTunePerformance(int frequency)
        {
            //Delete Tune Performance details
            try
            {
                // First transaction clears the details rows; if it fails it is logged and rolled
                // back, and the second transaction for the parent rows is still attempted.
                UnitOfWork.BeginTransaction();

                IEnumerable<TunePerformanceDetails> performanceDetailsEntities =
                  UnitOfWork.TunePerformanceDetails.GetAll()
                      .Where(x => (DateTime.Now - x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).TotalDays > frequency);

                if (performanceDetailsEntities.Any())
                {
                    UnitOfWork.TunePerformanceDetails.RemoveRange(performanceDetailsEntities);
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While removing the Tune Performance Details: " + exception.Message);
                UnitOfWork.Rollback();
            }

            //Delete Tune Performance
            try
            {
                // Parent rows are filtered on their own ModifiedTimeUnixFormat, not on any link to
                // the details just removed, so the two deletions are independent.
                UnitOfWork.BeginTransaction();

                IEnumerable<TunePerformance> performanceEntities =
                  UnitOfWork.TunePerformance.GetAll()
                      .Where(x => (DateTime.Now - x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).TotalDays > frequency);

                if (performanceEntities.Any())
                {
                    UnitOfWork.TunePerformance.RemoveRange(performanceEntities);
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While removing the Tune Performance : " + exception.Message);
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// Deletes the optimize network details based on frequency
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        public void DeleteOptimizeNetwork(int frequency)
        {
            //Delete optimize network Details
            try
            {
                // Same two-step pattern as DeleteTunePerformance: details rows by
                // ModifiedTimeUnixFormat in one transaction, then the parent table in a second.
                UnitOfWork.BeginTransaction();

                IEnumerable<OptimizeNetworkDetails> optimizeNetworkDetailsEntities =
                   UnitOfWork.OptimizeNetworkDetails.GetAll()
                       .Where(x => (DateTime.Now - x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).TotalDays > frequency);

                if (optimizeNetworkDetailsEntities.Any())
                {
                    UnitOfWork.OptimizeNetworkDetails.RemoveRange(optimizeNetworkDetailsEntities);
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While removing the Optimize Network Details: " + exception.Message);
                UnitOfWork.Rollback();
            }

            //Delete optimize network
            try
            {
                UnitOfWork.BeginTransaction();

                // Runs even if the details deletion above rolled back, so parent rows can be
                // removed while their older details remain.
                IEnumerable<OptimizeNetwork> optimizeNetworkEntities =
                   UnitOfWork.OptimizeNetwork.GetAll()
                       .Where(x => (DateTime.Now - x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).TotalDays > frequency);

                if (optimizeNetworkEntities.Any())
                {
                    UnitOfWork.OptimizeNetwork.RemoveRange(optimizeNetworkEntities);
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While removing the Optimize Network : " + exception.Message);
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// Deletes the anti virus details based on frequency
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        public void DeleteAntiVirus(int frequency)
        {
            //Delete Anti Virus Details Details
            try
            {
                // Same two-step pattern again, for the anti virus details and then the anti virus
                // rows, each committed or rolled back on its own.
                UnitOfWork.BeginTransaction();

                IEnumerable<AntiVirusDetails> antiVirusDetailsDetailsEntities =
                   UnitOfWork.AntiVirusDetails.GetAll()
                       .Where(x => (DateTime.Now - x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).TotalDays > frequency);

                if (antiVirusDetailsDetailsEntities.Any())
                {
                    UnitOfWork.AntiVirusDetails.RemoveRange(antiVirusDetailsDetailsEntities);
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While removing the AntiVirus Details Details: " + exception.Message);
                UnitOfWork.Rollback();
            }

            //Delete Anti Virus
            try
            {
                UnitOfWork.BeginTransaction();

                // Parent anti virus rows older than `frequency` days are removed independently of
                // the outcome of the details step.
                IEnumerable<AntiVirus> antiVirusEntities =
                   UnitOfWork.AntiVirus.GetAll()
                       .Where(x => (DateTime.Now - x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).TotalDays > frequency);

                if (antiVirusEntities.Any())
                {
                    UnitOfWork.AntiVirus.RemoveRange(antiVirusEntities);
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While removing the AntiVirus : " + exception.Message);
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// Deletes the diy network based on frequency
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        public void DeleteDiyNetwork(int frequency)
        {
            // Single table, so a single transaction; the age rule is the same strict greater-than
            // test on ModifiedTimeUnixFormat.
            try
            {
                UnitOfWork.BeginTransaction();

                IEnumerable<DIYNetwork> diyNetworks =
                    UnitOfWork.DIYNetwork.GetAll()
                        .Where(x => (DateTime.Now - x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).TotalDays > frequency);

                if (diyNetworks.Any())
                {
                    UnitOfWork.DIYNetwork.RemoveRange(diyNetworks);
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While removing the DIY Network Details: " + exception.Message);
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// Gets the alerts count in maintenance mode.
        /// </summary>
        public int GetAlertsCountInMaintenanceMode()
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // Counts alerts stamped after one hour before now: at 10:00 an alert from 09:30 is
                // counted and one from 08:59 is not; timestamps later than now are counted too.
                int count = UnitOfWork.AlertDetails.GetAll().Count(x => x.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() > DateTime.Now.AddHours(-1));

                UnitOfWork.Complete();
                return count;
            }
            catch (Exception ex)
            {
                // On failure 0 is returned, which callers cannot tell apart from an hour with no
                // alerts.
                Logger.Error("Error occurred while Getting Alerts Count In Maintenance Mode. Returning 0", ex);
                UnitOfWork.Rollback();
            }
            return 0;
        }

        /// <summary>
        /// Gets the alerts in maintenance mode.
        /// </summary>
        public IEnumerable<UniqueAlert> GetAlertsInMaintenanceMode()
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // Same one-hour window as GetAlertsCountInMaintenanceMode, but the matching rows
                // are returned rather than counted.
                IEnumerable<AlertDetails> alertDetails = UnitOfWork.AlertDetails.GetAll().Where(x => x.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() > DateTime.Now.AddHours(-1));

                UnitOfWork.Complete();
                // ToList materialises the projection, copying only EventID, EventSource, TrapID
                // and Commodity into each UniqueAlert.
                return alertDetails.Select(alert => new UniqueAlert()
                {
                    EventId = alert.EventID,
                    EventSource = alert.EventSource,
                    TrapId = alert.TrapID,
                    Commodity = alert.Commodity
                }).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while Getting Alerts Count In Maintenance Mode. Returning 0", ex);
                UnitOfWork.Rollback();
            }
            // Failure yields null here, not an empty list, so callers must check for null.
            return null;
        }

        /// <summary>
        /// Deletes Contact
        /// </summary>
        /// <param name="type">type of contact</param>
        /// <returns>true/false based on status</returns>
        public bool DeleteContact(EContactType type)
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // Rows match when their stored Type string equals the enum member's name exactly,
                // as produced by ToString.
                IEnumerable<ContactDetails> contactDetailsEntities = UnitOfWork.ContactDetails.GetAll().Where(x => x.Type == type.ToString());

                // Materialising once lets Any and RemoveRange share the same array instead of
                // evaluating the filter twice; an existing array is reused as is.
                ContactDetails[] contactDetails = contactDetailsEntities as ContactDetails[] ?? contactDetailsEntities.ToArray();
                if (contactDetails.Any())
                {
                    UnitOfWork.ContactDetails.RemoveRange(contactDetails);
                }

                UnitOfWork.Complete();
                // True means the transaction committed, including the case where no contact of
                // that type existed.
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While Deleting contact : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Saves TD user
        /// </summary>
        /// <param name="isTdUser">isTdUser</param>
        public bool SaveTdUser(bool isTdUser)
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // Only the first MyAccount row is touched; with no rows nothing changes and the
                // method still returns true.
                var tdUser = UnitOfWork.MyAccount.GetAll().FirstOrDefault();

                if (tdUser != null)
                {
                    // No explicit update call is made; the flag is set on the entity returned by
                    // GetAll before Complete runs.
                    tdUser.IsTDAccount = isTdUser;
                }
                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error($"An exception has been encountered while saving TD user: {exception.Message}");
                UnitOfWork.Rollback();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Check whether feature is available based on the clients asset warranty
        /// </summary>
        /// <param name="feature">Featzure</param>
        /// <returns>
        /// true if feature is available
        /// </returns>
        public bool IsFeatureAvailableForEntitlement(ESupportAssistFeatures feature)
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // The helper reads within this transaction and does not commit it; Complete here
                // closes it.
                bool featureAvailable = IsFeatureAvailableForEntitlementCheck(feature);
                UnitOfWork.Complete();
                return featureAvailable;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while Getting Features based on entitlement", ex);
                UnitOfWork.Rollback();
            }
            return false;
        }

        private bool IsFeatureAvailableForEntitlementCheck(ESupportAssistFeatures feature)
        {
            // NOCAPS is the status used when no warranty row exists.
            EWarrantyStatus warranty = EWarrantyStatus.NOCAPS;
            string exclusiveWarranty = string.Empty;
            try
            {
                WarrantyDetails warrentyDetails = UnitOfWork.WarrantyDetails.GetAll().FirstOrDefault();
                if (warrentyDetails != null)
                {
                    // Stored status is decrypted before parsing into EWarrantyStatus. An elevated
                    // row with a real status is treated as Expired: elevated with PremiumSupport
                    // becomes Expired, while elevated with Invalid stays Invalid.
                    warranty = EnumUtility<EWarrantyStatus>.Parse(DecryptSaString(warrentyDetails.Status));
                    if (warrentyDetails.IsElevated && warranty != EWarrantyStatus.DataUnavailable && warranty != EWarrantyStatus.Invalid && warranty != EWarrantyStatus.NOCAPS)
                    {
                        warranty = EWarrantyStatus.Expired;
                    }
                }

                //Check the feature against the asset's warranty first; if it is not available, check the exclusive entitlement
                bool result = UnitOfWork.WarrantyFeatureMappingEntity != null && UnitOfWork.WarrantyFeatureMappingEntity.GetAll().Any(x => DecryptSaString(x.WarrentyType).Equals(warranty.ToString()) && DecryptSaString(x.FeatureType).Equals(feature.ToString()));
                // Result came from a mapping row whose decrypted WarrentyType equals the warranty
                // name and whose decrypted FeatureType equals the feature name; a null repository
                // gives false. A match on the asset's own warranty wins outright.
                if (result)
                {
                    return result;
                }

                // Fallback path: only a DEPLOYABLE_UPDATE_PRO_E exclusive entitlement is
                // considered, and the null-conditional tolerates a null list.
                List<ExclusiveEntitlementDetail> exclusiveEntitlements = GetExclusiveEntitlements();
                ExclusiveEntitlementDetail deployableUpdateProEntitlement = exclusiveEntitlements?.FirstOrDefault(x => x.ServiceLevelCode == ExclusiveEntitlementType.DEPLOYABLE_UPDATE_PRO_E.ToString());
                // The entitlement qualifies only if its end date is not past and its status equals
                // Active ignoring case; the second lookup is then done as though the warranty were
                // PremiumSupport.
                if (deployableUpdateProEntitlement != null && deployableUpdateProEntitlement.EndDate >= DateTime.Now && string.Compare(deployableUpdateProEntitlement.Status, "Active", true) == 0)
                {
                    exclusiveWarranty = EWarrantyStatus.PremiumSupport.ToString();
                }

                result = UnitOfWork.WarrantyFeatureMappingEntity != null && UnitOfWork.WarrantyFeatureMappingEntity.GetAll().Any(x => DecryptSaString(x.WarrentyType).Equals(exclusiveWarranty) && DecryptSaString(x.FeatureType).Equals(feature.ToString()));
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while Getting Features based on entitlement", ex);
                // Rolls back the transaction begun by the public caller and returns false, so a
                // read error means the feature is reported unavailable.
                UnitOfWork.Rollback();
            }

            return false;
        }

        /// <summary>   
        /// Removes all stored feature mapping
        /// </summary>
        public void RemoveAllWarrantyFeatureMapping()
        {
            // BeginTransaction sits outside the try, so an exception while starting it reaches the
            // caller instead of being logged here.
            UnitOfWork.BeginTransaction();
            try
            {
                var allFeatureEntries = UnitOfWork.WarrantyFeatureMappingEntity.GetAll();
                if (allFeatureEntries != null)
                {
                    // Rows are removed one at a time; a null collection is skipped and Complete
                    // still commits the empty change.
                    foreach (var oldEntry in allFeatureEntries)
                    {
                        UnitOfWork.WarrantyFeatureMappingEntity.Remove(oldEntry);
                    }
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error($"Error Occured while removing all mapings {ex.Message}");
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// Update the behaviour details.
        /// </summary>
        /// <param name="behaviourMappings">behaviourMappings</param>
        /// <returns>True if save is successful, False otherwise.</returns>
        public bool SaveBehaviourMapping(BehaviourMappings behaviourMappings)
        {
            try
            {
                Logger.Info($"Saving behaviour mapping details into DB");
                UnitOfWork.BeginTransaction();

                // The table is fully replaced: every existing row is removed and the new set added
                // in the same transaction, so a failure rolls back to the old mappings.
                IEnumerable<BehaviourMappingEntity> existingEntitiesCoolection = UnitOfWork.BehaviourMappingEntity.GetAll();
                if (existingEntitiesCoolection != null && existingEntitiesCoolection.Any())
                {
                    Logger.Debug($"Deleting existing feature mapping details");
                    foreach (var oldEntry in existingEntitiesCoolection)
                    {
                        UnitOfWork.BehaviourMappingEntity.Remove(oldEntry);
                    }
                }

                // Each Admin task gets one row with Admin true and NonAdmin true only if the
                // NonAdmin list also names it. With Admin {A, B} and NonAdmin {B, C}, this yields
                // A (true, false) and B (true, true).
                foreach (string task in behaviourMappings.Admin)
                {
                    UnitOfWork.BehaviourMappingEntity.Add(new BehaviourMappingEntity
                    {
                        Task = task,
                        Admin = true,
                        NonAdmin = behaviourMappings.NonAdmin.Contains(task)
                    });
                }

                // Tasks already written by the Admin loop are skipped, so C above becomes C
                // (false, true) and B is not duplicated; a task repeated within one list is added
                // once per occurrence.
                foreach (string task in behaviourMappings.NonAdmin)
                {
                    if (!behaviourMappings.Admin.Contains(task))
                    {
                        UnitOfWork.BehaviourMappingEntity.Add(new BehaviourMappingEntity
                        {
                            Task = task,
                            Admin = false,
                            NonAdmin = true
                        });
                    }
                }

                UnitOfWork.Complete();
                Logger.Info($"Behaviour mapping saved successfully");
                return true;
            }
            catch (Exception exception)
            {
                // A null Admin or NonAdmin list throws inside the loops and lands here, rolling
                // back so the old mappings stay.
                Logger.Error("Error occurred while saving behaviour mapping file in db" + exception.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Checks whether behavior available
        /// </summary>
        /// <param name="feature">feature</param>
        /// <returns>retrns true if available</returns>
        private bool CheckIfBehaviorAvailable(ESupportAssistFeatures feature, bool isAdminUser)
        {
            try
            {
                // Reads inside the caller's transaction; no mappings at all, or no row for the
                // feature, falls through to false.
                IEnumerable<BehaviourMappingEntity> existingBehaviours = UnitOfWork.BehaviourMappingEntity.GetAll();
                if (existingBehaviours != null && existingBehaviours.Any())
                {
                    // Task must equal the enum member's name exactly (case-sensitive); only the
                    // first matching row is used.
                    BehaviourMappingEntity requiredBehaviour = existingBehaviours.Where(x => x.Task.Equals(feature.ToString())).FirstOrDefault();
                    if (requiredBehaviour != null)
                    {
                        Logger.Debug($"Behaviour available for admin {requiredBehaviour.Admin} for Non Admin{requiredBehaviour.NonAdmin}");

                        // The row's flag for the caller's role decides availability: an admin gets
                        // the Admin flag, anyone else the NonAdmin flag.
                        if (isAdminUser)
                        {
                            return requiredBehaviour.Admin;
                        }
                        else
                        {
                            return requiredBehaviour.NonAdmin;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred while checi=king the behaviour" + exception.Message);
                // Rolls back the caller's transaction and returns false, because any exception is
                // caught here and not passed up.
                UnitOfWork.Rollback();
            }
            return false;
        }
        /// <summary>
        /// Check if behaviour available for feature
        /// </summary>
        /// <param name="feature">feature</param>
        /// <param name="isAdminUser">isAdminUser</param>
        /// <returns>availability of behaviour</returns>
        public bool IsBehaviourAvailable(ESupportAssistFeatures feature, bool isAdminUser)
        {
            // The initial true is returned only if BeginTransaction throws; if Complete throws,
            // the helper's result already assigned is kept.
            bool isAvailable = true;
            try
            {
                UnitOfWork.BeginTransaction();

                isAvailable = CheckIfBehaviorAvailable(feature, isAdminUser);
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                UnitOfWork.Rollback();
                Logger.Error("Error occurred while checking the behaviour. " + ex.Message);
            }

            Logger.Debug($"Availability of {feature.ToString()}: {isAvailable.ToString()}");

            return isAvailable;
        }

        #endregion
    }
}
