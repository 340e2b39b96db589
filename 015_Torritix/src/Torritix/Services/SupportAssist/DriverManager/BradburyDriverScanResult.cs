using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// A scan result of the update service ("Bradbury" path), as BradburyDriverWrapper builds it.
    /// </summary>
    public class BradburyDriverScanResult : DriverScanResult
    {
    }
}
