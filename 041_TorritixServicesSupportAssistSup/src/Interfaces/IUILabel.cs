/*
 * Exposes a single read-only text label for implementers to supply.
 */
namespace Torritix.Services.SupportAssist.SupportAssistUI.Interfaces
{
    public interface IUILabel
    {
        string Label { get; }
    }
}
