namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    using System;
    using System.IO;
    using System.Reflection;
    using Commons.Objects;
    using Commons.Objects.Attributes;
    using Commons.Utils;
    using Commons.Wrapper;
    using log4net;

    /// <summary>
    /// Class.
    /// </summary>
    public static class AssemblyHelper
    {
        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AssemblyHelper));

        /// <summary>
        /// The log manager
        /// </summary>
        private static readonly IEventLog _logManager = EventLogManager.GetEventLogWrapper(typeof(AssemblyHelper));

        /// <summary>
        /// Gets the name of the assembly.
        /// </summary>
        /// <value>
        /// The name of the assembly.
        /// </value>
        private static string AssemblyName { get { return "AssemblyHelper"; } }

        /// <summary>
        /// Loads the hp signed from.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Assemenly if signed by IXVEVO sidnature else return null.</returns>
        public static Assembly LoadHPSignedFrom(string fileName)
        {
            try
            {
                var fileInfo = new FileInfo(fileName);
                // The file must pass the signature check before anything is loaded. Any failure
                // returns null rather than throwing.
                if (SecurityUtils.VerifyFileSignature(fileInfo, "ltIeoabx6sZpCYtMVqVijvLX1V5z13IUSHfe0f+k9Ugu4Oe831hjLbAgZytxD/QcC6VXJRphRf8TaXgeKUMHKQ=="))
                {
                    LOG.Info($"LoadHPSignedFrom: VerifyFileSignature success for assembly file{fileName}");
                    // LoadFrom uses the load-from context, so dependencies next to the file can
                    // resolve and a path already loaded returns the same assembly.
                    return Assembly.LoadFrom(fileName);
                }
                else
                {
                    LOG.Error("LoadHPSignedFrom: VerifyFileSignature Fail for assembly file" + fileName);
                }
            }
            catch (Exception ex)
            {
                { LOG.Error($"LoadHPSignedFrom: Exception while loading assembly file{fileName}{ex.GetType().Name}"); }
            }

            return null;
        }

        /// <summary>
        /// Loads the hp signed file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Loaded assembly.</returns>
        public static Assembly LoadHPSignedFile(string fileName)
        {
            try
            {
                var fileInfo = new FileInfo(fileName);
                if (SecurityUtils.VerifyFileSignature(fileInfo, "ltIeoabx6sZpCYtMVqVijvLX1V5z13IUSHfe0f+k9Ugu4Oe831hjLbAgZytxD/QcC6VXJRphRf8TaXgeKUMHKQ=="))
                {
                    // LoadFile loads the exact file without probing its folder for dependencies.
                    // Loading the same file twice from different paths yields separate assemblies.
                    return Assembly.LoadFile(fileName);
                }
            }
            catch (Exception)
            {
                var message = $"LoadHPSignedFrom: Exception while loading assembly file {fileName}";
                LOG.Error(message);
                // Unlike LoadHPSignedFrom, a failed check is silent here. Only exceptions are
                // logged and written to the Windows event log.
                _logManager.LogWindowsEventError(message, WindowsEventCodes.Assembly_LoadingAssemblyFileFailed);
            }

            return null;
        }

        /// <summary>
        /// Gets the data class key attribute.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>Object of type DataClassKey.</returns>
        public static DataClassKey GetDataClassKeyAttribute(this Type type)
        {
            DataClassKey dccKey = null;
            if (type != null)
            {
                // Inherited attributes are included, so a DataClassKey on a base type is found
                // too.
                object[] attributes = type.GetCustomAttributes(true) ?? new object[] { };

                foreach (object attribute in attributes)
                {
                    // The first matching attribute wins. Null is returned when the type is null or
                    // has no such attribute.
                    if (attribute is DataClassKey key)
                    {
                        dccKey = key;
                        break;
                    }
                }
            }

            return dccKey;
        }
    }
}
