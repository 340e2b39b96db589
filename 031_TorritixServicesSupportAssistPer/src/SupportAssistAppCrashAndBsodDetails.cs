/*
 * Persists AppCrashBsodDetails entries, each with a message, cause, bug check data, driver and
 * device information and a report id. Each entry is linked many-to-one to an AppCrashDetails row,
 * so several entries can point to the same AppCrashDetails.
 */
using System;
using FluentNHibernate.Mapping;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class AppCrashBsodDetails : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        public virtual AppCrashDetails AppCrash { get; set; }
        public virtual string Key { get; set; }
        public virtual string Message { get; set; }
        public virtual string Cause { get; set; }
        /// <summary>
        /// Date is kept as a string, not a DateTime, so it is stored, sorted and compared as text.
        /// </summary>
        public virtual string Date { get; set; }
        public virtual string BugCheckCode { get; set; }
        /// <summary>
        /// BugCheckParams is a single string column, so any list of parameters must be packed into
        /// one value by the caller.
        /// </summary>
        public virtual string BugCheckParams { get; set; }
        public virtual string Driver { get; set; }
        public virtual string DriverVersion { get; set; }
        public virtual string Device { get; set; }
        public virtual string ReportID { get; set; }
    }

    /// <summary>
    /// The map class for the AppCrashBsodDetails class
    /// </summary>
    public class AppCrashBsodDetailsMap : ClassMap<AppCrashBsodDetails>
    {
        public AppCrashBsodDetailsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.Key);
            this.Map(x => x.Message);
            this.Map(x => x.Cause);
            this.Map(x => x.Date);
            this.Map(x => x.BugCheckCode);
            this.Map(x => x.BugCheckParams);
            this.Map(x => x.Driver);
            this.Map(x => x.DriverVersion);
            this.Map(x => x.Device);
            this.Map(x => x.ReportID);
            // Not.LazyLoad loads the referenced AppCrashDetails row together with every entry.
            this.References(x => x.AppCrash).Not.LazyLoad();
        }
    }
}
