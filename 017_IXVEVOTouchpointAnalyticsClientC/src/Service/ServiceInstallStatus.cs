/*
 * Three install states a service can be in, Unknown among them.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Service
{
    public enum ServiceInstallStatus
    {
        /// <summary>
        /// Unknown is value 0, so it is the enum's default.
        /// </summary>
        Unknown,
        Installed,
        NotInstalled
    }
}
