/*
 * Holds one driver's BSOD rate with its OS, platform and driver id, all as strings.
 */
namespace Torritix.Services.SupportAssist.DriverManager
{
    public class DriversStaticalRecordInfo
    {
        public string OS { set; get; }
        public string Platform { set; get; }
        public string Driver_Id { set; get; }
        public string BsodRate { set; get; }
    }
}
