/*
 * Static Unity container, which must be assigned before GetServiceResponse resolves from it.
 */
using Unity;

namespace Torritix.Services.SupportAssist.DriverManager
{
    public class DriverManagerUnityResolver
    {
        public static IUnityContainer UnityContainer { get; set; }
    }
}
