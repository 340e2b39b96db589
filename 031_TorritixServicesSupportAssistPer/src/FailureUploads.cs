/*
 * Stores a file that failed to upload, with its name, type and toolkit-log flag, grouped under a
 * batch record.
 */
using FluentNHibernate.Mapping;
using System;
namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class FailureUploads : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        public virtual string FileName { get; set; }
        public virtual string FileType { get; set; }
        /// <summary>
        /// Separates toolkit logs from other uploads; stored as a plain bool column.
        /// </summary>
        public virtual bool IsToolKitLog { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
        public virtual BatchDetails BatchDetails { get; set; }
        public FailureUploads()
        {
        }
    }
    public class FailureUploadsMap : ClassMap<FailureUploads>
    {
        public FailureUploadsMap()
        {
            Id(x => x.Id);
            Map(x => x.FileName);
            Map(x => x.FileType);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
            Map(x => x.IsToolKitLog);
            // Each failed file belongs to one BatchDetails row, which is loaded eagerly with it,
            // and several files may share a batch. No cascade is set, so the batch must already be
            // saved before the file is.
            References(x => x.BatchDetails).Not.LazyLoad();
        }
    }
}
