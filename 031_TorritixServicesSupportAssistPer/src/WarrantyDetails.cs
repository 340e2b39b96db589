/*
 * Declares four persisted entities with their FluentNHibernate maps: a warranty record, a list
 * form of warranty entries, feature rules and a pairing of warranty type to feature type. None of
 * the maps declares a reference, so each table is read and written on its own. Every entity
 * exposes virtual members for NHibernate proxies and a protected key setter that NHibernate fills.
 */
using System;
using System.Collections.Generic;
using FluentNHibernate.Mapping;
using Torritix.Services.SupportAssist.Persistence;
namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Class for warranty entity
    /// </summary>
    [Serializable]
    public class WarrantyDetails : ISupportAssistIoTEntity
    {
        public virtual int Id { get; protected set; }
        public virtual string Status { get; set; }
        /// <summary>
        /// StartDate and ExpiryDate are plain strings, so no date format is enforced and comparing
        /// them in a query compares text, not dates.
        /// </summary>
        public virtual string StartDate { get; set; }
        public virtual string ExpiryDate { get; set; }
        /// <summary>
        /// Callers must set both modification columns, because neither is derived from the other.
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
        public virtual string DisplayName { get; set; }
        public virtual bool SubscriptionEnabled { get; set; }
        public virtual bool IsElevated { get; set; }
        public virtual string StatusCode { get; set; }
    }
    public class WarrantyDetailsMap : ClassMap<WarrantyDetails>
    {
        public WarrantyDetailsMap()
        {
            Id(x => x.Id);
            Map(x => x.Status);
            Map(x => x.StartDate);
            Map(x => x.ExpiryDate);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
            Map(x => x.DisplayName);
            Map(x => x.SubscriptionEnabled);
            Map(x => x.IsElevated);
            Map(x => x.StatusCode);

        }
    }

    /// <summary>
    /// Class for Feature Mappings  Entity
    /// </summary>
    [Serializable]
    public class FeatureMappingEntity : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        public virtual string Feature { get; set; }
        public virtual string ProjectType { get; set; }
        /// <summary>
        /// ExcludeOS, ExcludeCountry and ExcludeLanguage are single string columns, so any set of
        /// values they carry has to be packed into one string by the code that writes them.
        /// </summary>
        public virtual string ExcludeOS { get; set; }
        public virtual string Platform { get; set; }
        public virtual string WarrantyType { get; set; }
        public virtual string Architecture { get; set; }
        public virtual string ExcludeCountry { get; set; }
        public virtual string ExcludeLanguage { get; set; }
        public virtual bool IsEncrypted { get; set; }
    }
    public class FeatureMappingsMap : ClassMap<FeatureMappingEntity>
    {
        public FeatureMappingsMap()
        {
            // The property order in this map differs from the class. FluentNHibernate binds each
            // column by its expression, so the order has no effect on which column holds what.
            Id(x => x.Id);
            Map(x => x.Feature);
            Map(x => x.WarrantyType);
            Map(x => x.ProjectType);
            Map(x => x.ExcludeOS);
            Map(x => x.Architecture);
            Map(x => x.ExcludeCountry);
            Map(x => x.ExcludeLanguage);
            Map(x => x.IsEncrypted);
            Map(x => x.Platform);
        }
    }


    /// <summary>
    /// Class for warranty List entity
    /// </summary>
    [Serializable]
    public class WarrantyList : ISupportAssistIoTEntity
    {
        public virtual int Id { get; protected set; }
        public virtual string Status { get; set; }
        public virtual string StartDate { get; set; }
        public virtual string ExpiryDate { get; set; }
        /// <summary>
        /// Unlike WarrantyDetails, ModifiedTime here is a long with no DateTime twin, so the two
        /// warranty tables store modification time differently.
        /// </summary>
        public virtual long ModifiedTime { get; set; }
        public virtual string DisplayName { get; set; }
        public virtual bool SubscriptionEnabled { get; set; }
        public virtual string RegionId { get; set; }
        public virtual string BUId { get; set; }
        public virtual string ServiceLevelCode { get; set; }
        public virtual string StatusDescription { get; set; }
    }
    public class WarrantyListMap : ClassMap<WarrantyList>
    {
        public WarrantyListMap()
        {
            Id(x => x.Id);
            Map(x => x.Status);
            Map(x => x.StartDate);
            Map(x => x.ExpiryDate);
            Map(x => x.ModifiedTime);
            Map(x => x.DisplayName);
            Map(x => x.SubscriptionEnabled);
            Map(x => x.RegionId);
            Map(x => x.BUId);
            Map(x => x.ServiceLevelCode);
            Map(x => x.StatusDescription);
        }
    }
    /// <summary>
    /// Class for Warranty  ffeatures mapping entity
    /// </summary>
    [Serializable]
    public class WarrantyFeatureMappingEntity : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        /// <summary>
        /// The spelling WarrentyType is also the default column name, so renaming the property
        /// changes the column the map expects.
        /// </summary>
        public virtual string WarrentyType { get; set; }
        public virtual string FeatureType { get; set; }
    }

    /// <summary>
    /// Pairs one warranty type with one feature type per row, so a type that appears in several
    /// pairings needs several rows.
    /// </summary>
    public class WarrentyFeatureMappingsMap : ClassMap<WarrantyFeatureMappingEntity>
    {
        public WarrentyFeatureMappingsMap()
        {
            Id(x => x.Id);
            Map(x => x.FeatureType);
            Map(x => x.WarrentyType);
        }
    }

}
