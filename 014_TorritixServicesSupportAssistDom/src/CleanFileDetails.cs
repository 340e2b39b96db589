/*
 * Serializable record of one cleanup item with its size and count, linked to the CleanFile run it
 * belongs to, plus its own modification time.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    [Serializable]
    public class CleanFileDetails
    {
        public string ID { get; set; }

        public long Size { get; set; }

        public string Description { get; set; }

        public long Count { get; set; }

        public CleanFile CleanFile { get; set; }

        public DateTime ModifiedTime { get; set; }
    }
}
