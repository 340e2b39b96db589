using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;
using DomainModel = Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// DataAccess class for SoftwareScan module which reads the values from the database with all the required conditions.
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Gets the Optimize Network Details by using ScanningID.
        /// </summary>
        /// <param name="scanningID">This scanningID is the ID of Optimize Network Details.</param>
        public List<DomainModel.SoftwareScanDetails> GetOptimizeNetworkDetails(string scanningID)
        {
            // The callers see three outcomes. A matching scan gives a list, a missing scan gives
            // an empty list, and any exception gives null after a rollback.
            try
            {
                // Open the database connection.
                UnitOfWork.BeginTransaction();

                IEnumerable<OptimizeNetworkDetails> optimizeNetworkDetails = null;
                List<DomainModel.SoftwareScanDetails> optimizeNetworkDetailsFileDetailList = new List<DomainModel.SoftwareScanDetails>();

                // Get the details from OptimizeNetwork table.
                var optimizeNetwordata = UnitOfWork.OptimizeNetwork.GetAll()?.Where(x => x.ScanningID == scanningID && x.ScanType == ScanType.B2B.ToString())
                    ?.SingleOrDefault();

                // SingleOrDefault throws if two B2B rows share this ScanningID, and that throw
                // goes to the catch. If no row matches, the result is an empty list rather than
                // null.
                if (optimizeNetwordata != null)
                {
                    // Get the details from OptimizeNetworkDetails table.
                    optimizeNetworkDetails = UnitOfWork.OptimizeNetworkDetails.GetAll()?.Where(x => x.OptimizeNetwork.ID == optimizeNetwordata.ID);
                }

                // Close the database connection.
                UnitOfWork.Complete();

                if (optimizeNetworkDetails != null)
                {
                    // The query stays deferred until this ToList runs. That happens after
                    // Complete, so the detail rows are actually read once the transaction has
                    // closed.
                    optimizeNetworkDetailsFileDetailList = optimizeNetworkDetails.Select(optimizeNetworDetailsFileDetail => new DomainModel.SoftwareScanDetails
                    {
                        ID = Convert.ToString(optimizeNetworDetailsFileDetail.ID),
                        Description = Convert.ToString(optimizeNetworDetailsFileDetail.Description)
                    }).ToList();
                }

                return optimizeNetworkDetailsFileDetailList;
            }
            catch (Exception ex)
            {
                // Only the message is logged, so the stack trace is lost.
                Logger.Error("An exception occured during Reading the GetOptimizeNetworkDetails : " + ex.Message);
                // Rollback runs even when the failure happens after Complete, for example during
                // the projection.
                UnitOfWork.Rollback();
            }

            // This null is returned only after an exception has been caught.
            return null;
        }

        /// <summary>
        /// Gets Tune Performance Details by using ScanningID and DIY which are stored in Database.
        /// </summary>
        /// <param name="scanningID">Scanning ID which is primary key to the scan which user has selected.</param>
        /// <param name="diy">DIY key of the download which is having notification, identifier that corresponds to unique notification message.</param>
        public List<DomainModel.SoftwareScanDetails> GetTunePerformanceDetails(string scanningID, string diy)
        {
            // The callers see three outcomes. A matching scan gives a list, a missing scan gives
            // an empty list, and any exception gives null after a rollback.
            try
            {
                // Open the database connection.
                UnitOfWork.BeginTransaction();

                IEnumerable<TunePerformanceDetails> tunePerformanceData = null;
                List<DomainModel.SoftwareScanDetails> tunePerformanceDetails = new List<DomainModel.SoftwareScanDetails>();

                // Get the details from TunePerformance table.
                var tunePerformance = UnitOfWork.TunePerformance.GetAll()?.Where(x => x.ScanningID == scanningID && x.DIY == diy && x.ScanType == ScanType.B2B.ToString())?.SingleOrDefault();

                // SingleOrDefault throws if more than one B2B row matches both ScanningID and DIY.
                // If none matches, the result is an empty list.
                if (tunePerformance != null)
                {
                    // Get the details from TunePerformanceDetails table.
                    tunePerformanceData = UnitOfWork.TunePerformanceDetails.GetAll()?.Where(x => x.TunePerformance.ID == tunePerformance.ID);
                }

                // Close the database connection.
                UnitOfWork.Complete();

                // Generate the list for Tune Performance Details.
                if (tunePerformanceData != null)
                {
                    // Like the other detail lists, the deferred query is only enumerated here,
                    // after Complete.
                    tunePerformanceDetails = tunePerformanceData.Select(tunePerformanceFileDetail => new DomainModel.SoftwareScanDetails
                    {
                        ID = Convert.ToString(tunePerformanceFileDetail.ID),
                        Description = Convert.ToString(tunePerformanceFileDetail.Description)
                    }).ToList();
                }

                return tunePerformanceDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetTunePerformanceDetails : " + ex.Message);
                // Rollback runs even when the failure happens after Complete, for example during
                // the projection.
                UnitOfWork.Rollback();
            }

            return null;
        }

        /// <summary>
        /// Gets AntiVirus Details by using ScanningID and DIY which are stored in Database.
        /// </summary>
        /// <param name="scanningID">Scanning ID which is primary key to the scan which user has selected</param>
        /// <param name="diy">DIY key of the download which is having notification, identifier that corresponds to unique notification message.</param>
        public List<DomainModel.SoftwareScanAntiVirusDetails> GetAntiVirusDetails(string scanningID, string diy)
        {
            // The callers see three outcomes. A matching scan gives a list, a missing scan gives
            // an empty list, and any exception gives null after a rollback.
            try
            {
                // Open the database connection.
                UnitOfWork.BeginTransaction();

                IEnumerable<AntiVirusDetails> antiVirusDetailsData = null;
                List<DomainModel.SoftwareScanAntiVirusDetails> antiVirusDetails = new List<DomainModel.SoftwareScanAntiVirusDetails>();

                // Get the details from AntiVirus table.
                var antiVirus = UnitOfWork.AntiVirus.GetAll()?.Where(x => x.ScanningID == scanningID && x.DIY == diy && x.ScanType == ScanType.B2B.ToString())?.SingleOrDefault();

                // SingleOrDefault throws if more than one B2B row matches both ScanningID and DIY.
                // If none matches, the result is an empty list.
                if (antiVirus != null)
                {
                    // Get the details from AntiVirusDetails table.
                    antiVirusDetailsData = UnitOfWork.AntiVirusDetails.GetAll()?.Where(x => x.AntiVirus.ID == antiVirus.ID);
                }

                // Close the database connection.
                UnitOfWork.Complete();

                // Generate the list for Anti Virus Details.
                if (antiVirusDetailsData != null)
                {
                    // Like the other detail lists, the deferred query is only enumerated here,
                    // after Complete.
                    antiVirusDetails = antiVirusDetailsData.Select(antiVirusFileDetail => new DomainModel.SoftwareScanAntiVirusDetails
                    {
                        ID = Convert.ToString(antiVirusFileDetail.ID),
                        Description = Convert.ToString(antiVirusFileDetail.Description),
                        Path = Convert.ToString(antiVirusFileDetail.Path),
                        Group = antiVirusFileDetail.AVGroup
                    }).ToList();
                }

                return antiVirusDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetAntiVirusDetails : " + ex.Message);
                // Rollback runs even when the failure happens after Complete, for example during
                // the projection.
                UnitOfWork.Rollback();
            }

            return null;
        }

        /// <summary>
        /// Gets the AntiVirus pup details of the latest scan without DIY from database.
        /// </summary>
        public DomainModel.PupFixesAvailable GetAntiVirusPupDetails()
        {
            // The caller gets null only when an exception occurs. Otherwise a PupFixesAvailable
            // object is always returned.
            try
            {
                // Open the database connection.
                UnitOfWork.BeginTransaction();

                DomainModel.PupFixesAvailable pupFixesAvailable = new DomainModel.PupFixesAvailable();
                IEnumerable<AntiVirusDetails> antiVirusDetailsData = null;

                // Get the details from AntiVirus table.
                var antiVirus = UnitOfWork.AntiVirus.GetAll()?.Where(x => string.IsNullOrEmpty(x.DIY) && x.ScanType == ScanType.B2B.ToString())
                    .OrderByDescending(x => x.ID).FirstOrDefault();

                // This is the newest scan by ID among B2B scans with a null or empty DIY. If there
                // is no such scan, the result has no groups.
                if (antiVirus != null)
                {
                    // Get the details from AntiVirusDetails table.
                    antiVirusDetailsData = UnitOfWork.AntiVirusDetails.GetAll()?.
                        Where(x => (x.AntiVirus.ID == antiVirus.ID) && (x.ID != ((ESecurityID)((int)ESecurityID.Torritix + (int)ESecurityType.PUP)).ToString()) && !string.IsNullOrEmpty(x.AVGroup) && x.IsFix == false);
                }

                // Close the database connection.
                UnitOfWork.Complete();

                if (antiVirusDetailsData != null)
                {
                    // Rows are grouped by AVGroup, and each group keeps the Path of every row in
                    // it, in the order the rows came back. Rows with an empty AVGroup were already
                    // filtered out, so no group has a blank name. When no row qualifies, Group is
                    // an empty list.
                    pupFixesAvailable.Group = antiVirusDetailsData.GroupBy(x => new { x.AVGroup }).Select(pupDetails => new DomainModel.Group
                    {
                        Name = pupDetails.Key.AVGroup,
                        Path = pupDetails.Select(s => s.Path).ToList()
                    }).ToList();
                }

                return pupFixesAvailable;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetAntiVirusPupDetails : " + ex.Message);
                // Rollback runs even when the failure happens after Complete, for example during
                // the grouping.
                UnitOfWork.Rollback();
            }

            return null;
        }
    }
}
