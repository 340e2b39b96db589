using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;

namespace TouchpointAnalyticsClientAPI.Code.Cloud.Utils
{
    /// <summary>
    /// Whether the device's data may be collected and processed: the device-health consent of the
    /// consent configuration, or the configuration's default for it ("cccConfigDefaults.deviceHealth")
    /// until a consent configuration has arrived.
    /// </summary>
    public static class ShouldHelper
    {
        public static bool ShouldCollect()
        {
            bool defaultConsent = TaConfigurationFile.Instance.ReadBool("cccConfigDefaults.deviceHealth") ?? false;
            return ConsentConfigurationFile.GetConsent(ConsentConfigurationFile.DEVICE_HEALTH, defaultConsent);
        }
    }
}
