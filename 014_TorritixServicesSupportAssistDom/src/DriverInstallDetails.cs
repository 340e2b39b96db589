/*
 * Serializable record of one driver install: the DriverDetails being installed, the install type,
 * installation status and error code, a restore point and the modification time. Status is
 * computed from InstallationStatus on each read, so it always follows that field and is never
 * stored.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
    [Serializable]
    public class DriverInstallDetails
    {
        public EDriverInstallType InstallType { get; set; }

        public DriverDetails DriverDetails { get; set; }

        public EDriverInstallationStatus InstallationStatus { get; set; }

        public RestorePoint RestorePoint { get; set; }

        public DateTime ModifiedTime { get; set; }

        /// <summary>
        /// Status ignores the error code, so two installs with the same InstallationStatus report
        /// the same outcome whatever their codes are.
        /// </summary>
        public EDriverInstallationErrorCode InstallationErrorCode { get; set; }

        /// <summary>
        /// The install's outcome as the remote-command reports name it: a download error is
        /// FailedToDownload, a failed or aborted install Failed, a finished one Submitted.
        /// </summary>
        public ERecommendationStatus Status
        {
            get
            {
                switch (InstallationStatus)
                {
                    case EDriverInstallationStatus.Error:
                        return ERecommendationStatus.FailedToDownload;
                    case EDriverInstallationStatus.InstallError:
                    case EDriverInstallationStatus.ABORTED:
                        return ERecommendationStatus.Failed;
                    case EDriverInstallationStatus.Installed:
                    case EDriverInstallationStatus.Done:
                    case EDriverInstallationStatus.Complete:
                        return ERecommendationStatus.Submitted;
                    // Every InstallationStatus not listed above maps to None.
                    default:
                        return ERecommendationStatus.None;
                }
            }
        }
    }
}
