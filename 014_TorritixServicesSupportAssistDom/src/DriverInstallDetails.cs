namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using Torritix.Services.SupportAssist.UtilityFiles;
    /// <summary>
    /// Unset enum fields hold their zero value, and ModifiedTime holds DateTime.MinValue.
    /// DriverDetails and RestorePoint stay null until set.
    /// </summary>
    [Serializable]
    public class DriverInstallDetails
    {
        public EDriverInstallType InstallType { get; set; }

        public DriverDetails DriverDetails { get; set; }

        public EDriverInstallationStatus InstallationStatus { get; set; }

        public RestorePoint RestorePoint { get; set; }

        public DateTime ModifiedTime { get; set; }

        public EDriverInstallationErrorCode InstallationErrorCode { get; set; }
    }
}
