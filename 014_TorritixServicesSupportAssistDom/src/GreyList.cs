/*
 * Serializable entry that marks a driver by id, with a status and a modification time.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    [Serializable]
    public class GreyList
    {
        public string DriverID { get; set; }

        public string Status { get; set; }

        public DateTime ModifiedTime { get; set; }
    }
}
