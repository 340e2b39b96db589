/*
 * Normal, Error and Warning tile states with fixed values zero, one and two.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public enum EAVTileStatus
    {
        Normal = 0,
        Error = 1,
        Warning = 2
    }

}
