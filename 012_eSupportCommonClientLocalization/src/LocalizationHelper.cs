/*
 * Exposes one lazily created LocalizationHelper whose constructor builds five ResourceManagers,
 * one per UI area, through LoadResourceManager. That method picks a culture-specific resource base
 * name by scanning the executing assembly's manifest resource names for the current UI culture,
 * then for its parent language, and otherwise uses the bare base name. GetResourceString takes one
 * of those managers and a key, and resolves the key through a product-specific resource set,
 * falling back across cultures. The culture in effect when Instance is first read fixes the five
 * managers for the rest of the process.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;

namespace eSupport.Common.Client.Localization
{
    public class LocalizationHelper
    {
        static LocalizationHelper _instance;
        readonly ResourceManager _downloadManagerFormResourceManager;
        readonly ResourceManager _isoGeneratorControlResourceManager;
        readonly ResourceManager _isoCreatedControlResourceManager;
        readonly ResourceManager _taskBarStringsResourceManager;
        readonly ResourceManager _aboutFormStringsResourceManager;

        /// <summary>
        /// The instance is created on the first read and returned on every later read.
        /// </summary>
        public static LocalizationHelper Instance {
            get {
                return _instance ?? (_instance = new LocalizationHelper());
            }
        }

        /// <summary>
        /// The five fields are readonly, so a later change of CurrentUICulture does not change
        /// which base names they use.
        /// </summary>
        private LocalizationHelper()
        {
            _downloadManagerFormResourceManager = LoadResourceManager("eSupport.Common.Client.Localization.Core.DownloadManagerFormStrings");
            _isoGeneratorControlResourceManager = LoadResourceManager("eSupport.Common.Client.Localization.IsoGenerator.IsoGeneratorControlStrings");
            _isoCreatedControlResourceManager = LoadResourceManager("eSupport.Common.Client.Localization.IsoCreated.IsoCreatedControlStrings");
            _taskBarStringsResourceManager = LoadResourceManager("eSupport.Common.Client.Localization.ClientCore.TaskbarStrings");
            _aboutFormStringsResourceManager = LoadResourceManager("eSupport.Common.Client.Localization.ClientAbout.AboutFormStrings");
        }

        public ResourceManager DownloadManagerFormResourceManager {
            get {
                return _downloadManagerFormResourceManager;

            }
        }

        public ResourceManager IsoGeneratorControlResourceManager {
            get {
                return _isoGeneratorControlResourceManager;

            }
        }

        public ResourceManager IsoCreatedControlResourceManager {
            get {
                return _isoCreatedControlResourceManager;

            }
        }

        public ResourceManager TaskBarStringsResourceManager {
            get {
                return _taskBarStringsResourceManager;

            }
        }
        public ResourceManager AboutFormStringsResourceManager {
            get {
                return _aboutFormStringsResourceManager;

            }
        }

        private ResourceManager LoadResourceManager(string resourceBaseName, bool canCheckCountryCode = true)
        {
            // This call sits outside the try, so a failed load propagates out of the constructor.
            // Resource names are matched against the executing assembly, but the managers read
            // from the assembly loaded here.
            var executingAssemblyNamespace = Assembly.Load("DorreRa.Localization");
            ResourceManager resourceManager = null;
            try
            {
                // For UI culture fr-FR and base "A.B", this gives "A.B_fr-FR" and "A.B_fr". For
                // the invariant culture the parent name is empty, so the second value ends in "_".
                string localisedLocale = string.Format("{0}_{1}", resourceBaseName, Thread.CurrentThread.CurrentUICulture);
                string languageLocale = string.Format("{0}_{1}", resourceBaseName, Thread.CurrentThread.CurrentUICulture.Parent.Name);

                foreach (var name in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                {
                    // Matching is case-insensitive and by substring, and the first name that
                    // matches the language form decides the outcome.
                    if (name.ToLower().Contains(languageLocale.ToLower()))
                    {
                        if (canCheckCountryCode && name.ToLower().Contains(localisedLocale.ToLower()))
                        {
                            resourceManager = new ResourceManager(localisedLocale, executingAssemblyNamespace);
                            break;
                        }
                        if (!canCheckCountryCode)
                        {
                            resourceManager = new ResourceManager(languageLocale, executingAssemblyNamespace);
                            break;
                        }
                        // If that first match lacks the full culture form, the scan restarts with
                        // country checking off and then takes the language-only base name.
                        return LoadResourceManager(resourceBaseName, false);
                    }
                }
                if (resourceManager == null)
                {
                    // Reached when no manifest name contains the language form; the unsuffixed
                    // base name is used.
                    resourceManager = new ResourceManager(resourceBaseName, executingAssemblyNamespace);
                }

            }
            catch (Exception)
            {
            }
            // Null when an exception was swallowed before a manager was assigned.
            return resourceManager;
        }

        public string GetResourceString(ResourceManager resourceManager, string key)
        {
            string value = string.Empty;
            // The prefix is the manager's string form, not a base name, followed by "_" and the
            // lowercase IETF tag, for example "_en-us".
            string resourceBaseName = string.Format("{0}_{1}", resourceManager, Thread.CurrentThread.CurrentUICulture.IetfLanguageTag.ToLower());
            try
            {
                ResourceManager productResourceManager = null;
                foreach (var name in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                {
                    if (name.ToLower().Contains(resourceBaseName))
                    {
                        productResourceManager = new ResourceManager(resourceBaseName, Assembly.Load("DorreRa.Localization"));
                        break;
                    }
                }
                // Content.Products is consulted only when no manifest name matched. If a name did
                // match, value keeps its initial empty string.
                if (productResourceManager == null)
                {
                    productResourceManager = new ResourceManager("Content.Products", Assembly.Load("DorreRa.Localization"));
                    try
                    {
                        value = productResourceManager.GetString(key, CultureInfo.CurrentUICulture);
                    }
                    catch
                    {
                        // On failure, the key is tried on the supplied manager with the thread's
                        // culture, and then with the invariant culture.
                        try
                        {
                            value = resourceManager.GetString(key);
                        }
                        catch
                        {
                            value = resourceManager.GetString(key, CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception that is not handled by the inner catches leaves value at string.Empty.
            return value;
        }
    }
}
