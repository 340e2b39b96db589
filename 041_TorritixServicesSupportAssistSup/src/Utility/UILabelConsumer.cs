using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// Product name shown by the consumer edition.
    /// </summary>
    public class UILabelConsumer : IUILabel
    {
        public string Label => "SupportAssist";
    }

    /// <summary>
    /// Product name shown by the commercial and ProManage editions.
    /// </summary>
    public class UILabelCommercial : IUILabel
    {
        public string Label => "SupportAssist for Business PCs";
    }
}
