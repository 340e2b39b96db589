/*
 * Three-state answer where Unknown, the zero value, is the default.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Enums.SmartSupport
{
    public enum SmartHealthAppInstalledStatus
    {
        Unknown,
        True,
        False
    }
}
