/*
 * Builds the installer's single Unity container on the first Configure call.
 */
using Unity;
using Unity.Lifetime;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller.DependencyConfiguration
{
    /// <summary>
    /// The installer's Unity container, built once by App at start.
    /// </summary>
    public static class DependencyConfig
    {
        private static readonly object Lock = new object();

        public static IUnityContainer UnityContainer { get; private set; }

        public static void Configure()
        {
            lock (Lock)
            {
                // Checked under the lock, so later or concurrent calls keep the first container.
                if (UnityContainer == null)
                {
                    // One shared InstallSupportAssist answers every IInstaller resolve.
                    UnityContainer = new UnityContainer()
                        .RegisterType<IInstaller, InstallSupportAssist>(new ContainerControlledLifetimeManager());
                }
            }
        }
    }
}
