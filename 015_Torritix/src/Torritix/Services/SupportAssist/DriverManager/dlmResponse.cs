/*
 * Property bag pairing a list of FileProgress entries with an installation status and a
 * cancelled-file count, which is held as a string.
 */
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// Wrapper class to hold response attributes
    /// </summary>
    public class dlmResponse
    {
        public List<FileProgress> FileProgress { get; set; }
        public string InstallationStatus { get; set; }
        public string CancelledFilesCount { get; set; }

    }
}
