/*
 * Three window states, numbered implicitly Maximized 0, Normal 1 and Minimized 2.
 */
namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    public enum LaunchMode
    {
        Maximized,
        Normal,
        Minimized
    }
}
