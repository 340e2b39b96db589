/*
 * None is 0, so an unset field reads as None rather than either PC.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public enum MigrationPcType
    {
        None,
        NewPC,
        OldPC
    }
}
