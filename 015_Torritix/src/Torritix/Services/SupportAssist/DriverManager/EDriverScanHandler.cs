/*
 * Two handler names with implicit values DND = 0 and BDB = 1.
 */
namespace Torritix.Services.SupportAssist.DriverManager
{
    public enum EDriverScanHandler
    {
        DND,
        BDB
    }
}
