/*
 * Plain settable-property holder for a file id, driver id, numeric record id and isAuto flag.
 */
namespace Torritix.Services.SupportAssist.DriverManager
{
    public class DriverInputFiles
    {
        public string fileUniqueId { get; set; }
        public string driverId { get; set; }
        public long recordId { get; set; }
        public bool isAuto { get; set; }
    }
}
