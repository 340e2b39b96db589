#region "Reference"

using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.IO;
using System.Reflection;
using Unity;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;

#endregion "Reference"

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// This KeyCodeConverterBase provides the server access keys from the resource file.
    /// </summary>
    public abstract class KeyCodeConverterBase : IKeyCodeConverter
    {
        /// <summary>
        /// Forms the manifest resource prefix; SetAssemblyName replaces it only with a non-empty
        /// value.
        /// </summary>
        internal string assemblyName = "Torritix.Services.SupportAssist.SupportAssistAgentCore";
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(KeyCodeConverterBase));

        /// <summary>
        /// Gets the file name.
        /// </summary>
        /// <returns></returns>
        internal abstract string GetFileName();

        [Dependency]
        public IEncryptionDecryption Encrypter { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyCodeConverterBase"/> class.
        /// </summary>
        public KeyCodeConverterBase()
        {
        }
        /// <summary>
        /// Sets the field value.
        /// </summary>
        /// <param name="assemblyFullName">Full name of the assembly.</param>
        public virtual void SetFieldValue(string assemblyFullName = "")
        {
            try
            {
                Logger.Info("Fetching server access code started.");
                // The assemblyFullName argument is not used here; only the assemblyName field
                // chooses the resource.
                var keyValueMapperInfo =
                                SerializeDeserializeUtility<KeyValueMapperInfo>.DeSerialize(GetResourceXmlFile(this.assemblyName));
                // Subclasses may add keys before the values are injected into the shared access
                // provider.
                AppendKeys(keyValueMapperInfo);
                TorritixServerAccessProvider.Instance.InjectValues(keyValueMapperInfo);
                Logger.Info("Fetching server access code done sucessfully.");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the provider keeps whatever values it held
                // before.
                Logger.Error(string.Format("Error occure while updating server access code. {0}", ex.Message));
            }
        }

        /// <summary>
        /// Appends the keys.
        /// </summary>
        /// <param name="keyValueMapperInfo">The key value mapper information.</param>
        internal virtual void AppendKeys(KeyValueMapperInfo keyValueMapperInfo)
        {
           
        }

        /// <summary>
        /// Sets the name of the assembly.
        /// </summary>
        /// <param name="assemblyFullName">Full name of the assembly.</param>
        internal void SetAssemblyName(string assemblyFullName = "")
        {
            if (!string.IsNullOrEmpty(assemblyFullName))
                assemblyName = assemblyFullName;
        }
        /// <summary>
        /// Gets the XML file content.
        /// </summary>
        internal string GetResourceXmlFile(string assemblyName)
        {
            string resourceFileContent = string.Empty;

            using (Stream stream = GetType().Assembly.GetManifestResourceStream(string.Format("{0}.{1}", assemblyName, GetFileName())))
            {
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    resourceFileContent = streamReader.ReadToEnd();
                }
            }
            return resourceFileContent;
        }
    }
}
