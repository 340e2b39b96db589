using System.Resources;

namespace Torritix.Services.SupportAssist.SupportAssistShared.Resources
{
    /// <summary>
    /// The home page's localized status strings (SupportAssistClient.resx, English; other languages go in
    /// satellite SupportAssistClient.xx-YY.resx files), looked up by name in the culture the caller gives.
    /// </summary>
    public static class SupportAssistClient
    {
        public static ResourceManager ResourceManager { get; } =
            new ResourceManager("Torritix.Services.SupportAssist.SupportAssistShared.Resources.SupportAssistClient", typeof(SupportAssistClient).Assembly);
    }
}
