/*
 * Three component kinds, Migration, Backup and Wipe, with explicit values zero to two.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public enum ECDMComponent
    {
        Migration = 0,
        Backup = 1,
        Wipe = 2
    }

}
