using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller
{
    /// <summary>
    /// Installer functionality
    /// </summary>
    public interface IInstaller
    {
        /// <summary>
        /// Function to install SA application.
        /// </summary>
        /// <returns></returns>
        bool InstallSupportAssistAgent();

        /// <summary>
        /// Function to install .Net Framework
        /// </summary>
        /// <returns></returns>
        bool InstallDotNetFramework();
    }
}
