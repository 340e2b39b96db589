/*
 * Member names are used through ToString as message dictionary keys, so renaming a member changes
 * the keys sent.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public enum ECDMMigrationDetails
    {
        UserAccounts=0,
        UserSettings=1, 
        DriveSpaceInfo=2, 
        DriveMapping=3 
    }

}
