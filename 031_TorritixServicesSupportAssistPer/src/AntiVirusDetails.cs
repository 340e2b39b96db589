/*
 * Stores one finding from an antivirus scan, with its description, path, group and the ignore and
 * fix choices, linked to its parent AntiVirus record. The map turns each property into a column
 * and the link into a foreign key.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class AntiVirusDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// RecordID is the generated row key. ID is a separate string supplied by the caller, and
        /// this mapping places no uniqueness rule on it.
        /// </summary>
        public virtual long RecordID { get; protected set; }
        public virtual string ID { get; set; }
        public virtual string Description { get; set; }
        public virtual string Path { get; set; }
        public virtual string AVGroup { get; set; }
        public virtual bool IsIgnore { get; set; }
        public virtual bool IsFix { get; set; }
        public virtual AntiVirus AntiVirus { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }

        public AntiVirusDetails()
        {
        }
    }
    public class AntiVirusDetailsMap : ClassMap<AntiVirusDetails>
    {
        public AntiVirusDetailsMap()
        {
            Id(x => x.RecordID);
            Map(x => x.ID);
            Map(x => x.Description);
            Map(x => x.Path);
            Map(x => x.AVGroup);
            Map(x => x.IsIgnore);
            Map(x => x.IsFix);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);

            // Not.LazyLoad loads the parent scan with each finding, so reading AntiVirus does not
            // need an open session.
            References(x => x.AntiVirus).Not.LazyLoad();
        }
    }
}
