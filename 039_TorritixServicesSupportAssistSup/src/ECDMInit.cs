/*
 * Ten initialization fields, Context through Entitlement, numbered zero to nine in declaration
 * order.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public enum ECDMInit
    {
        Context=0,
        Locale=1,
        ProxyURL=2,
        ProxyPort=3,
        ProxyUser=4,
        ProxyPassword=5,
        Upload=6,
        Download=7,
        ServiceTag=8,
        Entitlement=9
    }

}
