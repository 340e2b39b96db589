namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// A driver's BSOD rate and version as the driver statistics file lists them for an OS and platform
    /// (ICsvReader.GetBSODRateAndVersion); both null when the file has no such record.
    /// </summary>
    public class BsodRateInformation
    {
        public string BsodRate { get; set; }

        public string Version { get; set; }
    }
}
