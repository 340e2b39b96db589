/*
 * Exposes one static Unity container shared across the program; it stays null until something
 * assigns it.
 */
using Unity;

namespace eSupport.Common.Client.Service.Core
{
    public class DependencyResolver
    {
        #region Properties

        /// <summary>
        /// Dependency Injection Container
        /// </summary>
        public static IUnityContainer Container { get; set; }

        #endregion
    }
}
