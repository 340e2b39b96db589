using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity which when meant to store the fields where response of triage DayZero 
    /// is application crash is updated
    /// </summary>
    [Serializable]
    public class AppCrashEventDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Row ID
        /// </summary>
        public virtual long Id { get; protected set; }
        
        /// <summary>
        /// AppCrash Event Details - property of type AppCrashDetails
        /// </summary>
        public virtual AppCrashDetails AppCrash { get; set; }
        
        /// <summary>
        /// Alert Details Title
        /// </summary>
        public virtual string EventTitle { get; set; }
        
        
        /// <summary>
        /// Detail of the Alert
        /// </summary>
        public virtual string EventDetail{ get; set; }
        
    }
    
    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class AppCrashEventDetailsMap : ClassMap<AppCrashEventDetails>
    {
        public AppCrashEventDetailsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.EventTitle);
            this.Map(x => x.EventDetail);
            // Eager many-to-one, so loading an event row also loads its parent crash record.
            this.References(x => x.AppCrash).Not.LazyLoad();
            
        }
    }
}
