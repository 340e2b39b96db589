/*
 * Stores the totals of one antivirus scan and maps them with NHibernate. The totals cover files
 * scanned, viruses and spyware found or removed, the reboot flag, elapsed time and status.
 * AntiVirusDetails rows point back to one of these records, so a scan row is the parent of its
 * per-item findings. Every property is virtual for NHibernate proxies, and each has a line in
 * AntiVirusMap.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class AntiVirus : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Key assigned by NHibernate on save; AntiVirusDetails rows refer to a scan through this
        /// value.
        /// </summary>
        public virtual long ID { get; protected set; }
        public virtual long FilesScanned { get; set; }
        public virtual long VirusDetected { get; set; }
        public virtual long VirusDeleted { get; set; }
        public virtual long SpywareDetected { get; set; }
        public virtual long SpywareDeleted { get; set; }
        public virtual long SpywareMarkedToDelete { get; set; }
        public virtual long MarkedForDeletion { get; set; }
        public virtual long TotalUnknowns { get; set; }
        public virtual long UploadedtoSGS { get; set; }
        public virtual bool RebootRequired { get; set; }
        /// <summary>
        /// Elapsed time is an int while the counters are long. No unit is fixed here, so the value
        /// is stored in whatever unit the writer used.
        /// </summary>
        public virtual int ElapsedTime { get; set; }
        public virtual string Status { get; set; }
        public virtual string ScanningID { get; set; }
        public virtual string DIY { get; set; }
        public virtual string ScanType { get; set; }
        public virtual string LaunchContext { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }

        public AntiVirus()
        {
        }
    }
    /// <summary>
    /// One column per property. No collection of findings is mapped, so the link to findings exists
    /// only on the AntiVirusDetails side.
    /// </summary>
    public class AntiVirusMap : ClassMap<AntiVirus>
    {
        public AntiVirusMap()
        {
            Id(x => x.ID);
            Map(x => x.FilesScanned);
            Map(x => x.VirusDetected);
            Map(x => x.VirusDeleted);
            Map(x => x.SpywareDetected);
            Map(x => x.SpywareDeleted);
            Map(x => x.SpywareMarkedToDelete);
            Map(x => x.MarkedForDeletion);
            Map(x => x.TotalUnknowns);
            Map(x => x.UploadedtoSGS);
            Map(x => x.RebootRequired);
            Map(x => x.ElapsedTime);
            Map(x => x.Status);
            Map(x => x.ScanningID);
            Map(x => x.DIY);
            Map(x => x.ScanType);
            Map(x => x.LaunchContext);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
