/*
 * Names HTTP methods; NONE is 0, the default, before GET.
 */
namespace Torritix.Services.SupportAssist.UtilityFiles
{
    public enum HttpRestVerb
    {
        NONE,
        GET,
        POST,
        PUT,
        PATCH,
        DELETE
    }
}
