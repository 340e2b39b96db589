/*
 * Holds one static Unity container that any code can read or replace.
 */
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class UnityResolver
    {
        public static IUnityContainer Container { get; set; }
    }
}
