/*
 * Records one install attempt for a driver: its type, status, error code and the restore point
 * used. The attempt points to a DriverDetails row and a RestorePoint row by foreign key, and both
 * are loaded eagerly.
 */
using FluentNHibernate.Mapping;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class DriverInstallDetails : ISupportAssistIoTEntity
    {
        public virtual long ID { get; protected set; }
        public virtual DriverDetails DriverDetails { get; set; }
        /// <summary>
        /// Install type, status and error code are enum columns. Several install rows can point to
        /// the same driver, for example a failed attempt and a later success.
        /// </summary>
        public virtual EDriverInstallType InstallType { get; set; }
        public virtual EDriverInstallationStatus InstallationStatus { get; set; }
        public virtual RestorePoint RestorePoint { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
        public virtual EDriverInstallationErrorCode InstallationErrorCode { get; set; }

        public DriverInstallDetails()
        {
        }
    }
    public class DriverInstallDetailsMap : ClassMap<DriverInstallDetails>
    {
        public DriverInstallDetailsMap()
        {
            Id(x => x.ID);
            Map(x => x.InstallationStatus);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
            Map(x => x.InstallType);
            Map(x => x.InstallationErrorCode);
            References(x => x.DriverDetails).Not.LazyLoad();
            // RestorePoint is loaded together with the attempt; if none was set, the foreign key
            // stays null.
            References(x => x.RestorePoint).Not.LazyLoad();
        }
    }
}
