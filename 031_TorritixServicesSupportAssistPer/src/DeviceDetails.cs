namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// Represents device details entity for io layer
    /// </summary>
    [Serializable]
    public class DeviceDetails : ISupportAssistIoTEntity
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets Client Type
        /// </summary>
        public virtual string ClientType { get; set; }

        /// <summary>
        /// Gets or sets Service tag
        /// </summary>
        public virtual string ServiceTag { get; set; }

        /// <summary>
        /// Gets or sets Express Service Code
        /// </summary>
        public virtual string ExpressServiceCode { get; set; }

        /// <summary>
        /// Gets or sets Model
        /// </summary>
        public virtual string Model { get; set; }

        /// <summary>
        /// Gets or sets Type
        /// </summary>
        public virtual string Type { get; set; }

        /// <summary>
        /// Gets or sets Device Name
        ///</summary>
        public virtual string DeviceName { get; set; }

        /// <summary>
        ///Gets or sets Operating System
        /// </summary>
        public virtual string OperatingSystem { get; set; }

        /// <summary>
        /// Gets or sets IP Address
        /// </summary>
        public virtual string IPAddress { get; set; }

        /// <summary>
        /// System Type
        /// </summary>
        public virtual string SystemType { get; set; }

        /// <summary>
        /// Processor
        /// </summary>
        public virtual string Processor { get; set; }

        /// <summary>
        /// System Ram
        /// </summary>
        public virtual string SystemRam { get; set; }

        /// <summary>
        /// System Id
        /// </summary>
        public virtual string SystemId { get; set; }

        /// <summary>
        /// Platform
        /// </summary>
        public virtual string Platform { get; set; }

        /// <summary>
        /// Manufacture date
        /// </summary>
        public virtual DateTime ManufacturingDate { get; set; }

        /// <summary>
        /// Manufacturing date unix format
        /// </summary>
        public virtual long ManufacturingDateUnixFormat { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        public virtual string Version { get; set; }

        /// <summary>
        /// Service pack
        /// </summary>
        public virtual string ServicePack { get; set; }

        /// <summary>
        /// Edition ID
        /// </summary>
        public virtual string EditionID { get; set; }

        /// <summary>
        /// OS architecture
        /// </summary>
        public virtual string OSArchitecture { get; set; }

        /// <summary>
        /// country
        /// </summary>
        public virtual string Country { get; set; }

        /// <summary>
        /// company
        /// </summary>
        public virtual string Company { get; set; }

        /// <summary>
        /// Installation ID
        /// </summary>
        public virtual string InstallID { get; set; }

        /// <summary>
        /// MAC address
        /// </summary>
        public virtual string MACAddress { get; set; }

        /// <summary>
        /// Manufacturer code
        /// </summary>
        public virtual string ManufacturerCode { get; set; }

        /// <summary>
        /// Serial number
        /// </summary>
        public virtual string SerialNumber { get; set; }

        /// <summary>
        /// System image file path
        /// </summary>
        public virtual string SystemImageSrc { get; set; }

        /// <summary>
        /// Time zone
        /// </summary>
        public virtual string TimeZone { get; set; }

        /// <summary>
        /// First boot date
        /// </summary>
        public virtual long FirstBootDate { get; set; }

        /// <summary>
        /// Os version
        /// </summary>
        public virtual string osVersion { get; set; }

        /// <summary>
        /// Os service pack
        /// </summary>
        public virtual string osSPVersion { get; set; }

        /// <summary>
        /// Bios version
        /// </summary>
        public virtual string biosVersion { get; set; }

        /// <summary>
        /// System last boot up time
        /// </summary>
        public virtual long lastBootUpTime { get; set; }

        /// <summary>
        /// System disk partition size
        /// </summary>
        public virtual string diskSize { get; set; }

        /// <summary>
        /// Gets or sets the Id
        /// </summary>
        public virtual long Id { get; set; }

        #endregion
    }

    /// <summary>
    /// Represents DeviceDetails entity for NHibernate with the mapping
    /// </summary>
    public class DeviceDetailsMap : ClassMap<DeviceDetails>
    {
        public DeviceDetailsMap()
            : base()
        {
            // Unlike the other entities, Id has a public setter and Default(1). Default only sets
            // the column default in generated schema. It does not choose the value NHibernate
            // inserts.
            Id(x => x.Id).Default(1);
            Map(x => x.ServiceTag);
            Map(x => x.ExpressServiceCode);
            Map(x => x.Model);
            Map(x => x.Type);
            Map(x => x.DeviceName);
            Map(x => x.OperatingSystem);
            Map(x => x.ClientType);
            Map(x => x.IPAddress);
            Map(x => x.SystemType);
            Map(x => x.Processor);
            Map(x => x.SystemRam);
            Map(x => x.SystemId);
            Map(x => x.Platform);
            Map(x => x.ManufacturingDate);
            Map(x => x.ManufacturingDateUnixFormat);
            Map(x => x.Country);
            Map(x => x.Company);
            Map(x => x.Version);           
            Map(x => x.ServicePack);           
            Map(x => x.EditionID);
            Map(x => x.OSArchitecture);            
            Map(x => x.InstallID);
            Map(x => x.MACAddress);
            Map(x => x.SystemImageSrc);
            Map(x => x.ManufacturerCode);
            Map(x => x.SerialNumber);
            Map(x => x.TimeZone);
            // FirstBootDate and lastBootUpTime are longs with no DateTime pair, unlike
            // ManufacturingDate, which is stored both ways.
            Map(x => x.FirstBootDate);
            // Lower-case property names map to column names spelled the same way. Changing the
            // case could break queries against existing data on case-sensitive stores.
            Map(x => x.osVersion);          
            Map(x => x.osSPVersion);           
            Map(x => x.biosVersion);           
            Map(x => x.lastBootUpTime);           
            Map(x => x.diskSize);           
        }
    }
}
