/*
 * Defines the stored record for one alert and how NHibernate maps it. AlertDetails holds the
 * alert's identity, severity and message, its timestamps, recommendation results, case data and
 * processing flags. AlertDetailsMap turns each of these into a column. Every property is virtual
 * so NHibernate can build proxy subclasses, and each one has a matching line in the map, so a new
 * property is saved only once it is added in both places. Each alert points to one BatchDetails
 * row and owns one BSoDDetails record.
 */
using UtilityObjects = Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Linq;
using FluentNHibernate.Mapping;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class AlertDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Row key. NHibernate assigns it on save, because the map leaves the generator at its
        /// default. The protected setter stops ordinary callers from setting it, so a new alert
        /// holds 0 until it is saved.
        /// </summary>
        public virtual long Id { get; protected set; }
        public virtual string EventID { get; set; }
        public virtual string TrapID { get; set; }
        public virtual string EventSource { get; set; }
        public virtual string Severity { get; set; }
        public virtual string AlertMessage { get; set; }
        /// <summary>
        /// The alert time is kept twice, as a DateTime and as a Unix-format long. The class derives
        /// neither value from the other, so code that writes one must also write the other to keep
        /// them matching.
        /// </summary>
        public virtual DateTime AlertTimeStamp { get; set; }
        public virtual long AlertTimeStampUnixFormat { get; set; }
        public virtual string Commodity { get; set; }
        public virtual string ServiceTag { get; set; }
        public virtual string EPpid { get; set; }
        public virtual string EpsaValidationCode { get; set; }
        public virtual string RecommendationId { get; set; }
        public virtual string RecommendationCode { get; set; }
        public virtual string RecommendationStatus { get; set; }
        public virtual string RecommendationMessage { get; set; }
        public virtual bool IsAlertProcessedToServer { get; set; }
        public virtual bool IsEnqued { get; set; }
        public virtual string AlertStatus { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
        public virtual BatchDetails BatchDetails { get; set; }
        /// <summary>
        /// These enums are nullable, so a null column can mean no value was given. A plain enum
        /// column would always have to hold one of the enum's members.
        /// </summary>
        public virtual EServiceType? ServiceType { get; set; }
        public virtual EReplacebleUnitType? ReplacebleUnit { get; set; }
        public virtual EServiceType? RecommendedServiceType { get; set; }
        /// <summary>
        /// A nullable bool keeps three states, so null (never answered) stays distinct from false;
        /// ShowSkip works the same way.
        /// </summary>
        public virtual bool? RequestTechnician { get; set; }
        public virtual bool IsManualCase { get; set; }
        public virtual string CaseId { get; set; }
        /// <summary>
        /// Unlike AlertTimeStamp, this timestamp is a string, so the column holds whatever text the
        /// caller supplies, with no date checking.
        /// </summary>
        public virtual string LastAlertSentTimestamp { get; set; }
        public virtual bool IsDisabledOrOoEntitlement { get; set; }
        public virtual string AutoCaseType { get; set; }
        public virtual string AlertType { get; set; }
        public virtual BSoDDetails BsoDDetails { get; set; }
        public virtual bool? ShowSkip { get; set; }
        public virtual string ODEDiagnosticId { get; set; }
        public virtual bool RecommendedForPurchage { get; set; }
        public AlertDetails()
        {
        }
    }
    /// <summary>
    /// Each Map call makes one column from one property; the last two lines map the links to other
    /// entities instead of columns.
    /// </summary>
    public class AlertDetailsMap : ClassMap<AlertDetails>
    {
        public AlertDetailsMap()
        {
            Id(x => x.Id);
            Map(x => x.EventID);
            Map(x => x.TrapID);
            Map(x => x.EventSource);
            Map(x => x.Severity);
            Map(x => x.AlertMessage);
            Map(x => x.AlertTimeStamp);
            Map(x => x.AlertTimeStampUnixFormat);
            Map(x => x.Commodity);
            Map(x => x.ServiceTag);
            Map(x => x.EPpid);
            Map(x => x.EpsaValidationCode);
            Map(x => x.RecommendationId);
            Map(x => x.RecommendationCode);
            Map(x => x.RecommendationStatus);
            Map(x => x.RecommendationMessage);
            Map(x => x.IsAlertProcessedToServer);
            Map(x => x.IsEnqued);
            Map(x => x.AlertStatus);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
            Map(x => x.ServiceType);
            Map(x => x.ReplacebleUnit);
            Map(x => x.RecommendedServiceType);
            Map(x => x.RequestTechnician);
            Map(x => x.IsManualCase);
            Map(x => x.CaseId);
            Map(x => x.LastAlertSentTimestamp);
            Map(x => x.IsDisabledOrOoEntitlement);
            Map(x => x.AutoCaseType);
            Map(x => x.AlertType);
            Map(x => x.ShowSkip);
            Map(x => x.ODEDiagnosticId);
            Map(x => x.RecommendedForPurchage);
            // HasOne maps a one-to-one link, which NHibernate by default matches on the primary
            // keys of the two rows. Cascade.All saves, updates and deletes the BSoDDetails record
            // together with the alert, so deleting an alert removes its crash details as well.
            HasOne(x => x.BsoDDetails).Cascade.All();
            // Many alerts can share one BatchDetails row through a foreign key. Not.LazyLoad loads
            // the batch together with the alert instead of as a proxy, so BatchDetails can still
            // be read after the session closes.
            References(x => x.BatchDetails).Not.LazyLoad();
        }
    }
}
