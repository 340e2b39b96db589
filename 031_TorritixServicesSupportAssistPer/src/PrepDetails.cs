/*
 * Persists preparation entries with their type, an estimated time and the time of the last scan,
 * mapped column for column by PrepDetailsMap.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class PrepDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Id has a protected setter, so NHibernate fills it when saving or loading and application
        /// code cannot assign it.
        /// </summary>
        public virtual int Id { get; protected set; }
        public virtual string PrepType { get; set; }
        /// <summary>
        /// ApproxTime is stored as text, not as a number or TimeSpan.
        /// </summary>
        public virtual string ApproxTime { get; set; }
        /// <summary>
        /// LastScanTime and LastScanTimeUnixFormat are stored as two independent columns that this
        /// class never reconciles.
        /// </summary>
        public virtual DateTime LastScanTime { get; set; }
        public virtual long LastScanTimeUnixFormat { get; set; }
    }

    /// <summary>
    /// The map class for the PrepDetails class
    /// </summary>
    public class PrepDetailsMap : ClassMap<PrepDetails>
    {
        public PrepDetailsMap()
        {
            this.Id(x => x.Id);            
            this.Map(x => x.PrepType);
            this.Map(x => x.ApproxTime);
            this.Map(x => x.LastScanTime);
            this.Map(x => x.LastScanTimeUnixFormat);
        }
    }
}
