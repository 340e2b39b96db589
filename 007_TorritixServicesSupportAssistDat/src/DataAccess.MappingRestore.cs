/*
 * Replaces the contents of four lookup tables (feature mappings, behaviour mappings, constants and
 * error codes) with supplied records during data migration. Each restore method runs the same
 * sequence on the shared UnitOfWork: BeginTransaction, read every existing row, remove them if
 * there are any, add a new entity per input record, then Complete. Any exception in that sequence
 * is logged, Rollback is called and false is returned instead of the exception propagating, so
 * callers learn of a failure only from the boolean result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// One logger for the whole class, created once from the class type together with the
        /// executing assembly's version string.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DataAccess), Assembly.GetExecutingAssembly().GetName().Version.ToString());

        #region DataMigration

        /// <summary>
        /// Returns true once the feature mapping table holds copies of the given records, false if
        /// any step threw; an empty input leaves the table empty, while a null input makes the
        /// foreach throw, which the catch turns into false.
        /// </summary>
        private bool RestoreFeatureMapping(IEnumerable<FeatureMappingEntity> featureMappingEntity)
        {
            try
            {
                Logger.Info("Restoring feature mapping details into DB");
                // The transaction starts before the delete so that the removal and the inserts
                // that follow are undone together by the Rollback in the catch.
                UnitOfWork.BeginTransaction();
                IEnumerable<FeatureMappingEntity> existingFeatureMappingEntities = UnitOfWork.FeatureMappingEntity.GetAll();
                // The null and Any checks skip RemoveRange when there is nothing to delete; a
                // table with zero rows goes straight to the inserts.
                if (existingFeatureMappingEntities != null && existingFeatureMappingEntities.Any())
                {
                    UnitOfWork.FeatureMappingEntity.RemoveRange(existingFeatureMappingEntities);
                }

                foreach (FeatureMappingEntity featureMapping in featureMappingEntity)
                {
                    // New entities are built instead of adding the incoming objects, so only the
                    // listed properties carry over and IsEncrypted is set to false whatever the
                    // source record held.
                    UnitOfWork.FeatureMappingEntity.Add(new FeatureMappingEntity
                    {
                        Feature = featureMapping.Feature,
                        WarrantyType = featureMapping.WarrantyType,
                        Architecture = featureMapping.Architecture,
                        ExcludeCountry = featureMapping.ExcludeCountry,
                        ExcludeLanguage = featureMapping.ExcludeLanguage,
                        ExcludeOS = featureMapping.ExcludeOS,
                        ProjectType = featureMapping.ProjectType,
                        Platform = featureMapping.Platform,
                        IsEncrypted = false
                    });
                }

                // Complete is reached only after every record was added; a throw from any Add
                // jumps past it straight to the catch.
                UnitOfWork.Complete();
                Logger.Info("Feature mapping details restored Successfully.");
                return true;
            }
            catch (Exception exception)
            {
                // Rollback runs before logging here, and the exception is swallowed, with only its
                // message kept in the log.
                UnitOfWork.Rollback();
                Logger.Error("Error occurred while restoring feature mappings details" + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Same replace-all sequence as RestoreFeatureMapping, applied to behaviour mappings; only
        /// Task, Admin and NonAdmin are copied into each new entity.
        /// </summary>
        private bool RestoreBehaviourMapping(IEnumerable<BehaviourMappingEntity> behaviourMappingEntities)
        {
            try
            {
                Logger.Info("Restoring behaviour mapping details into DB");
                UnitOfWork.BeginTransaction();
                IEnumerable<BehaviourMappingEntity> existingBehaviourMapping = UnitOfWork.BehaviourMappingEntity.GetAll();
                if (existingBehaviourMapping != null && existingBehaviourMapping.Any())
                {
                    UnitOfWork.BehaviourMappingEntity.RemoveRange(existingBehaviourMapping);
                }

                foreach (var behaviourMapping in behaviourMappingEntities)
                {
                    UnitOfWork.BehaviourMappingEntity.Add(new BehaviourMappingEntity
                    {
                        Task = behaviourMapping.Task,
                        Admin = behaviourMapping.Admin,
                        NonAdmin = behaviourMapping.NonAdmin
                    });
                }
                UnitOfWork.Complete();
                Logger.Info("Restoring Behaviour mapping information successfully done");
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred while restoring behaviour mapping information in db" + exception.Message);
                UnitOfWork.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Replaces every Constants row with the supplied key and value pairs; duplicate keys in
        /// the input are added as they come, with no check in this method.
        /// </summary>
        private bool RestoreConstantsMapping(IEnumerable<Constants> constantsEntity)
        {
            try
            {
                Logger.Info("Restoring Constants Information List in DB started.");
                UnitOfWork.BeginTransaction();
                IEnumerable<Constants> existingConstants = UnitOfWork.ConstantsEntity.GetAll();
                if (existingConstants != null && existingConstants.Any())
                {
                    UnitOfWork.ConstantsEntity.RemoveRange(existingConstants);
                }

                foreach (var constants in constantsEntity)
                {
                    UnitOfWork.ConstantsEntity.Add(new Constants
                    {
                        Key = constants.Key,
                        Value = constants.Value
                    });
                }

                UnitOfWork.Complete();
                Logger.Info("Restoring Constants Information List in DB finished.");
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred while restoring Constants mapping file in db" + exception.Message);
                UnitOfWork.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Replaces all error code rows with new entities that hold only Code and Description;
        /// unlike the other restore methods, it writes no log entry on success.
        /// </summary>
        private bool RestoreErrorCodeInfo(IEnumerable<ErrorCodeInformation> errorCodeInformation)
        {
            try
            {
                Logger.Info("Restoring Code Information List in DB started.");
                UnitOfWork.BeginTransaction();
                IEnumerable<ErrorCodeInformation> existingErrorCodeInformation = UnitOfWork.ErrorCodeInformation.GetAll();
                if (existingErrorCodeInformation != null && existingErrorCodeInformation.Any())
                {
                    UnitOfWork.ErrorCodeInformation.RemoveRange(existingErrorCodeInformation);
                }

                foreach (var errorCode in errorCodeInformation)
                {
                    UnitOfWork.ErrorCodeInformation.Add(new ErrorCodeInformation
                    {
                        Code = errorCode.Code,
                        Description = errorCode.Description
                    });
                }

                UnitOfWork.Complete();
                return true;
            }

            catch (Exception exception)
            {
                Logger.Error("Error occured while Restoring error code information : " + exception.Message);
                UnitOfWork.Rollback();
                return false;
            }
        }

        #endregion
    }
}
