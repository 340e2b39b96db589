/*
 * Names the 14 SRE init fields, IsEulaAccepted 0 through JobId 13; the four proxy keys occupy 7 to
 * 10.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for the SRE Initialization
    /// </summary>
    public enum ESREInit
    {
        IsEulaAccepted,
        IsRegistered,
        Firstname,
        Lastname,
        Platform,
        ServiceTag,
        Context,
        ProxyIP,
        ProxyPort,
        ProxyUser,
        ProxyPassword,
        Entitlement,
        HashLookupURL,
        JobId
    }
}
