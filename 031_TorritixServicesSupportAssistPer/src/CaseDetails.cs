namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// Represents case details entity for io layer
    /// </summary>
    [Serializable]
    public class CaseDetails : ISupportAssistIoTEntity
    {
        #region Public Properties

        /// <summary>
        /// Gets the Id.
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        /// Gets or sets SRNo
        /// </summary>
        public virtual string SRNo { get; set; }

        /// <summary>
        /// Gets or sets CaseCreatedDate
        /// </summary>
        public virtual DateTime CaseCreatedDate { get; set; }

        /// <summary>
        /// Gets or sets CaseCreatedDateUnixFormat
        /// </summary>
        public virtual long CaseCreatedDateUnixFormat { get; set; }

        /// <summary>
        /// Gets or sets the ModifiedTime
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets the ModifiedTimeUnixFormat
        /// </summary>
        public virtual long ModifiedTimeUnixFormat { get; set; }

        /// <summary>
        /// Gets or sets CaseClosedDate
        /// </summary>
        public virtual DateTime? CaseClosedDate { get; set; }

        /// <summary>
        /// Gets or sets CaseClosedDateUnixFormat
        /// </summary>
        public virtual long CaseClosedDateUnixFormat { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the case is closed by end user
        /// </summary>
        public virtual bool IsClosedByUser { get; set; }

        /// <summary>
        /// Gets or sets Status
        /// </summary>
        public virtual string Status { get; set; }

        /// <summary>
        /// Gets or sets SubStatus
        /// </summary>
        public virtual string SubStatus { get; set; }

        /// <summary>
        /// Gets or sets CaseSource
        /// </summary>
        public virtual string CaseSource { get; set; }

        /// <summary>
        /// Gets or sets Title
        /// </summary>
        public virtual string Title { get; set; }

        /// <summary>
        /// Gets or sets Severity
        /// </summary>
        public virtual string Severity { get; set; }

        /// <summary>
        /// Gets or sets service req type
        /// </summary>
        public virtual string ServiceRequestType { get; set; }

        /// <summary>
        /// Gets or sets DispatchNumber
        /// </summary>
        public virtual string DispatchNumber { get; set; }

        /// <summary>
        /// Gets or sets DispatchStatus
        /// </summary>
        public virtual string DispatchStatus { get; set; }

        /// <summary>
        /// Gets or sets CaseStatus
        /// </summary>
        public virtual string CaseStatus { get; set; }

        /// <summary>
        /// Gets or sets WarrantyStatus
        /// </summary>
        public virtual string WarrantyStatus { get; set; }

        /// <summary>
        /// Gets or sets TrapID
        /// </summary>
        public virtual string TrapId { get; set; }

        /// <summary>
        /// Gets or sets EventID
        /// </summary>
        public virtual string EventId { get; set; }

        #endregion
    }

    /// <summary>
    /// Represents CaseDetails entity for NHibernate with the mapping
    /// </summary>
    public class CaseDetailsMap : ClassMap<CaseDetails>
    {
        public CaseDetailsMap()
            : base()
        {
            // Id is the default convention, so NHibernate generates the key; the protected setter
            // lets it assign the value on save while callers cannot set it.
            Id(x => x.Id);
            Map(x => x.SRNo);
            // CaseCreatedDate and CaseCreatedDateUnixFormat are separate columns. Nothing here
            // keeps them in step, so whoever writes one must also write the other.
            Map(x => x.CaseCreatedDate);
            Map(x => x.CaseCreatedDateUnixFormat);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
            // CaseClosedDate is nullable so an open case can store no closing date.
            // CaseClosedDateUnixFormat is a plain long and holds a number even when the date is
            // null.
            Map(x => x.CaseClosedDate);
            Map(x => x.CaseClosedDateUnixFormat);
            Map(x => x.Status);
            Map(x => x.SubStatus);
            Map(x => x.CaseSource);
            Map(x => x.Title);
            Map(x => x.Severity);
            Map(x => x.ServiceRequestType);
            Map(x => x.DispatchNumber);
            Map(x => x.DispatchStatus);
            Map(x => x.CaseStatus);
            Map(x => x.WarrantyStatus);
            Map(x => x.TrapId);
            Map(x => x.EventId);
            Map(x => x.IsClosedByUser);
        }
    }
}
