using System;
using System.IO;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// The members of ApplicationConstant that the driver manager (part 015) reads.
    /// </summary>
    public static partial class ApplicationConstant
    {
        /// <summary>
        /// Version of the agent's assemblies, sent back in every driver-manager response.
        /// </summary>
        public static Version AssemblyVersion => typeof(ApplicationConstant).Assembly.GetName().Version;

        /// <summary>
        /// Folder that update packages downloaded through the update service are saved under (consumer builds;
        /// commercial builds take theirs from the constants table).
        /// </summary>
        public static string BradburyDownloadFolderPath => Path.Combine(AgentDataFolder, "Drivers");
    }
}
