/*
 * Serializable record of one DIY network item, keyed by Id and ScanningID, holding its type,
 * status, free-form info text and modification time.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
   using System;
    [Serializable]
    public class DIYNetwork
    {
        public string Id { get; set; }

        public string DIYType { get; set; }

        public string Status { get; set; }

        public string ScanningID { get; set; }

        public string Info { get; set; }

        public DateTime ModifiedTime { get; set; }
    }
}
