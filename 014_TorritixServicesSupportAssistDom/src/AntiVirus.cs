/*
 * Data holders for anti-virus results with no logic and no shared state: one class gives the
 * counts and flags of a scan, one describes a single threat, and PupFixesAvailable holds Group
 * entries, each a name paired with its file paths.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Result of an anti-virus (security) scan or fix.
    /// </summary>
    public class AntiVirus
    {
        /// <summary>
        /// The counts are long, so totals above the int range fit.
        /// </summary>
        public long FilesScanned { get; set; }
        public long VirusDetected { get; set; }
        public long VirusDeleted { get; set; }
        public long SpywareDetected { get; set; }
        public long SpywareDeleted { get; set; }
        public long SpywareMarkedToDelete { get; set; }
        public long MarkedForDeletion { get; set; }
        public long TotalUnknowns { get; set; }
        public long UploadedtoSGS { get; set; }
        public bool RebootRequired { get; set; }
        public int ElapsedTime { get; set; }
        public string Status { get; set; }
        public string ScanningID { get; set; }
        public string DIY { get; set; }
        public string ScanType { get; set; }
        public string LaunchContext { get; set; }
    }

    /// <summary>
    /// One threat found by an anti-virus scan.
    /// </summary>
    public class AntiVirusDetails
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public string Group { get; set; }
        public bool IsIgnore { get; set; }
        public bool IsFix { get; set; }
    }

    /// <summary>
    /// The potentially unwanted programs still to fix, by group.
    /// </summary>
    public class PupFixesAvailable
    {
        /// <summary>
        /// Null until a caller or deserializer sets it, since no constructor creates the list.
        /// </summary>
        public List<Group> Group { get; set; }
    }

    public class Group
    {
        public string Name { get; set; }
        /// <summary>
        /// One group can hold several paths; like Group above, it stays null unless set.
        /// </summary>
        public List<string> Path { get; set; }
    }
}
