using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// Loads the plug-ins of type T from the assemblies (*.dll) of the Providers folder of the
    /// installation (ProgramFilesFolder\Providers), each assembly through LoadAssembliesFromDll; an
    /// assembly that fails is skipped. GetProvidersAvailableValue tells from the configuration which
    /// of them may run (lower-cased name: available).
    /// </summary>
    public abstract class DynamicTypeLoader<T>
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DynamicTypeLoader<T>));

        protected readonly Lazy<TaConfigurationFile> _taConfig = new Lazy<TaConfigurationFile>(() => TaConfigurationFile.Instance);

        private static string ProvidersFolder => Path.Combine(TouchpointAnalyticsClientConstants.ProgramFilesFolder, "Providers");

        protected abstract List<T> LoadAssembliesFromDll(string fileName);

        public abstract ConcurrentDictionary<string, bool> GetProvidersAvailableValue();

        public virtual List<T> LoadProviders()
        {
            return InternalLoadAssembly();
        }

        /// <summary>
        /// The public types of the assembly file that can be loaded.
        /// </summary>
        protected IEnumerable<Type> GetAssemblyExportedTypes(string fileName)
        {
            try
            {
                return Assembly.LoadFrom(fileName).GetExportedTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types whose dependencies are missing (e.g. a plug-in's views) are left out.
                return ex.Types.Where(t => t != null && t.IsVisible);
            }
        }

        /// <summary>
        /// The plug-ins of every assembly of the Providers folder, in file-name order.
        /// </summary>
        protected List<T> InternalLoadAssembly()
        {
            var loaded = new List<T>();
            var folder = new DirectoryInfo(ProvidersFolder);
            if (!folder.Exists)
            {
                LOG.Info($"No providers folder at '{folder.FullName}'.");
                return loaded;
            }

            foreach (FileInfo file in folder.GetFiles("*.dll").OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    loaded.AddRange(LoadAssembliesFromDll(file.FullName) ?? new List<T>());
                }
                catch (Exception ex)
                {
                    LOG.Warn($"Unable to load [{typeof(T).Name}] from '{file.Name}' :: {ex.Message}");
                }
            }

            LOG.Debug($"Loaded [{loaded.Count}] [{typeof(T).Name}] from '{folder.FullName}'.");
            return loaded;
        }
    }
}
