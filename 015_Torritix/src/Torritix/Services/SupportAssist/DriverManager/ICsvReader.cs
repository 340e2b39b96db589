/*
 * Contract for reading a driver's BSOD rate and version from a CSV file.
 */
namespace Torritix.Services.SupportAssist.DriverManager
{
    public interface ICsvReader
    {
        BsodRateInformation GetBSODRateAndVersion(string csvFilePath, string os, string platform, string driverID);
    }
}
