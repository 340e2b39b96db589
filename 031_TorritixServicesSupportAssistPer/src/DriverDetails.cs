/*
 * Stores one driver found by a driver scan, together with its NHibernate mapping. The record holds
 * the scanned and catalog device IDs, versions, download and hash data, dependency and inventory
 * flags, and display names. Each row belongs to a DriverScanDetails record, and
 * DriverInstallDetails rows point back to a driver row when an install is recorded. A scan
 * therefore fans out into drivers, and each driver into install attempts. Every property is
 * virtual for NHibernate proxies, and every property has a matching line in the map.
 */
using FluentNHibernate.Mapping;
using System;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class DriverDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Generated key; DriverInstallDetails refers to a driver through this value.
        /// </summary>
        public virtual long RecordID { get; protected set; }
        /// <summary>
        /// Parent scan, stored as a foreign key rather than as a column of its own.
        /// </summary>
        public virtual DriverScanDetails DriverScanDetails { get; set; }
        /// <summary>
        /// The scanned and catalog device IDs are stored as separate columns and are not compared
        /// by this class.
        /// </summary>
        public virtual string ScanPnpId { get; set; }
        public virtual string CatalogPnpId { get; set; }
        public virtual string DeviceDescription { get; set; }
        public virtual string DriverTorritixVersion { get; set; }
        public virtual string DriverId { get; set; }
        public virtual string DriverTitle { get; set; }
        /// <summary>
        /// Dates are stored as strings, so sorting or comparing them in a query compares text, not
        /// dates.
        /// </summary>
        public virtual string DriverReleaseDate { get; set; }
        public virtual string DriverLastUpdateDate { get; set; }
        public virtual string DriverDescription { get; set; }
        public virtual bool DriverIsCertified { get; set; }
        public virtual string DriverCategory { get; set; }
        public virtual string DriverType { get; set; }
        /// <summary>
        /// Versions are strings too. As text, "10.0" sorts before "9.0", so ordering by version has
        /// to happen outside the column.
        /// </summary>
        public virtual string ScanVersion { get; set; }
        public virtual string CatalogVersion { get; set; }
        public virtual bool RebootRequired { get; set; }
        public virtual string DriverImportanceLevel { get; set; }
        public virtual string DriverUniqeID { get; set; }
        public virtual string Type { get; set; }
        /// <summary>
        /// Size is a string, so it has to be parsed before any arithmetic.
        /// </summary>
        public virtual string DriverSize { get; set; }
        public virtual string DriverFormat { get; set; }
        public virtual string FileName { get; set; }
        public virtual string DownloadUrl { get; set; }
        public virtual bool IsManual { get; set; }
        public virtual string LocalFolder { get; set; }
        /// <summary>
        /// FluentNHibernate saves enums by name by default, so renaming a member of the enum leaves
        /// older rows unreadable.
        /// </summary>
        public virtual EDriverFilterCategory FilterCategory { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
        public virtual string ImportantUrl { get; set; }
        /// <summary>
        /// The hash algorithm name and the hash value are stored side by side; this class neither
        /// computes nor checks the hash.
        /// </summary>
        public virtual string HashAlgorithm { get; set; }
        public virtual string HashValue { get; set; }
        public virtual bool IsInventoryComponent { get; set; }
        /// <summary>
        /// Nothing here assigns SortOrder, so rows read back keep whatever order number the writer
        /// set.
        /// </summary>
        public virtual long SortOrder { get; set; }
        public virtual string ComponentIdMatchingInventory { get; set; }
        /// <summary>
        /// Dependencies and SharedModules are single string columns, so any list they hold is
        /// stored as one text value.
        /// </summary>
        public virtual string Dependencies { get; set; }
        public virtual string InventoryVersion { get; set; }
        public virtual bool IsDependency { get; set; }
        public virtual bool HasDependency { get; set; }
        public virtual bool IsDockUpdate { get; set; }
        public virtual bool IsIsvLocked { get; set; }
        public virtual string PluginId { get; set; }
        public virtual string SharedModules { get; set; }
        /// <summary>
        /// The display names are saved separately from DriverType and DriverCategory, so the two
        /// halves of each pair can drift apart.
        /// </summary>
        public virtual string DriverTypeName { get; set; }
        public virtual string DriverCategoryName { get; set; }
        public virtual bool IsBSodCausing { get; set; }
        public DriverDetails()
        {
        }
    }

    /// <summary>
    /// Column order in this map differs from property order. NHibernate matches by property, so the
    /// order of lines here has no effect.
    /// </summary>
    public class DriverDetailsMap : ClassMap<DriverDetails>
    {
        public DriverDetailsMap()
        {
            Id(x => x.RecordID);
            Map(x => x.ScanPnpId);
            Map(x => x.DriverTorritixVersion);
            Map(x => x.DriverId);
            Map(x => x.DriverTitle);
            Map(x => x.DriverReleaseDate);
            Map(x => x.DriverLastUpdateDate);
            Map(x => x.DriverDescription);
            Map(x => x.DriverIsCertified);
            Map(x => x.DriverCategory);
            Map(x => x.DriverCategoryName);
            Map(x => x.DriverType);
            Map(x => x.DriverTypeName);
            Map(x => x.ScanVersion);
            Map(x => x.CatalogVersion);
            Map(x => x.RebootRequired);
            Map(x => x.DriverImportanceLevel);
            Map(x => x.DriverUniqeID);
            Map(x => x.Type);
            Map(x => x.DriverSize);
            Map(x => x.DriverFormat);
            Map(x => x.FileName);
            Map(x => x.DownloadUrl);
            Map(x => x.IsManual);
            Map(x => x.LocalFolder);
            Map(x => x.FilterCategory);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
            Map(x => x.ImportantUrl);
            Map(x => x.HashAlgorithm);
            Map(x => x.HashValue);
            Map(x => x.SortOrder);
            Map(x => x.IsInventoryComponent);
            Map(x => x.CatalogPnpId);
            Map(x => x.DeviceDescription);
            Map(x => x.ComponentIdMatchingInventory);
            Map(x => x.Dependencies);
            Map(x => x.InventoryVersion);
            Map(x => x.IsDependency);
            Map(x => x.HasDependency);
            Map(x => x.IsDockUpdate);
            Map(x => x.IsIsvLocked);
            Map(x => x.PluginId);
            Map(x => x.SharedModules);
            Map(x => x.IsBSodCausing);
            // Not.LazyLoad loads the parent scan with each driver. DriverScanDetails is then a
            // real object rather than a proxy and can be read after the session ends.
            References(x => x.DriverScanDetails).Not.LazyLoad();
        }
    }
}
