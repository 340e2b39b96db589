using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity which when meant to store the fields where response of triage DayZero 
    /// is monitored and BSoD Alert is updated
    /// </summary>
    [Serializable]
    public class BSoDDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// BSoD Details ID
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        /// BSoD bugcheck code in case the diag exited in BSoD mode
        /// </summary>
        public virtual string BugCheckCode { get; set; }

        /// <summary>
        /// Parameter1 of BSoD bugcheck code
        /// </summary>
        public virtual string Parameter1 { get; set; }

        /// <summary>
        /// Parameter2 of BSoD bugcheck code
        /// </summary>
        public virtual string Parameter2 { get; set; }

        /// <summary>
        /// Parameter3 of BSoD bugcheck code
        /// </summary>
        public virtual string Parameter3 { get; set; }

        /// <summary>
        /// Parameter4 of BSoD bugcheck code
        /// </summary>
        public virtual string Parameter4 { get; set; }

        /// <summary>
        /// AlertTimeTick of BSoD
        /// </summary>
        public virtual DateTime AlertTimeStamp { get; set; }

        /// <summary>
        /// AlertTimeTick of BSoD in Unixformat
        /// </summary>
        public virtual long AlertTimeStampUnixFormat { get; set; }

        /// <summary>
        /// Machine Identifier of Triage's BSOD
        /// </summary>
        public virtual string DeviceName { get; set; }

        /// <summary>
        /// Driver version of Triage's BSOD
        /// </summary>
        public virtual string DriverVersion { get; set; }

        /// <summary>
        /// Driver path of Triage's BSOD
        /// </summary>
        public virtual string DriverPath { get; set; }

        /// <summary>
        /// ReportId of Triage's BSOD
        /// </summary>
        public virtual string ReportId { get; set; }

        /// <summary>
        /// Alert details - has one to one relation
        /// </summary>
        public virtual AlertDetails AlertDetails { get; set; }

    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class BSoDDetailsMap : ClassMap<BSoDDetails>
    {
        /// <summary>
        /// Shares its primary key with AlertDetails, so each alert has at most one BSoD row.
        /// </summary>
        public BSoDDetailsMap()
        {
            // The Id is copied from the AlertDetails property at save time. AlertDetails must be
            // set before saving, or no Id can be produced.
            this.Id(x => x.Id).Column("Id").GeneratedBy.Foreign("AlertDetails");
            this.Map(x => x.BugCheckCode);
            this.Map(x => x.Parameter1);
            this.Map(x => x.Parameter2);
            this.Map(x => x.Parameter3);
            this.Map(x => x.Parameter4);
            this.Map(x => x.AlertTimeStamp);
            this.Map(x => x.AlertTimeStampUnixFormat);
            this.Map(x => x.DeviceName);
            this.Map(x => x.DriverVersion);
            this.Map(x => x.DriverPath);
            this.Map(x => x.ReportId);
            // Constrained means a foreign key to the alert's key. With Cascade.None the
            // AlertDetails row must already be saved, since it is not inserted from here.
            this.HasOne(x => x.AlertDetails).Constrained().Cascade.None();
        }
    }
}
