/*
 * Describes one downloadable driver file; XmlToDriverObject fills it from catalog File attributes,
 * and GetDriversByScan copies it and adds DownloadUrl and IsMup.
 */
using System;

namespace eSupport.Common.Client.Drivers.Models
{
    /// <summary>
    /// Driver file object
    /// </summary>
    public class DriverFile
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public String Size { get; set; }

        public string Format { get; set; }

        public string FileName { get; set; }

        public string DownloadUrl { get; set; }
        public bool IsMup { get; set; }
    }
}
