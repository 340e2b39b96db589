using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity which when meant to store the fields where response of triage DayZero 
    /// is application crash is updated
    /// </summary>
    [Serializable]
    public class AppCrashDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// AppCrash Details ID
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        /// The date of the alert
        /// </summary>
        public virtual string DateTime { get; set; }

        /// <summary>
        /// Alert observed status for application crash
        /// </summary>
        public virtual string Status { get; set; }

    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class AppCrashDetailsMap : ClassMap<AppCrashDetails>
    {
        /// <summary>
        /// DateTime is kept as a string, unlike BSoDDetails, which stores a real DateTime.
        /// </summary>
        public AppCrashDetailsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.DateTime);
            this.Map(x => x.Status);
        }
    }
}
