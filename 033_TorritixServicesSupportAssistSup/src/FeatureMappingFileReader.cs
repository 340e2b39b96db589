/*
 * Deserializes a FeatureMapping object from the XML file at the given path with XmlSerializer,
 * logging the file name before and after the read. There is no caching: every call reopens the
 * file and returns a fresh object. When opening or parsing fails, the exception is logged together
 * with the file name and then rethrown, so callers receive the original error.
 */
#region Namespace

using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using System;
using System.IO;
using System.IO.Compression;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Serialization;
#endregion

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Class for feature mapping file reader
    /// </summary>
    public class FeatureMappingFileReader: IFeatureMappingFileReader
    {
        #region Private Declarations
        /// <summary>
        /// Instance variable for handling the Logger Functionality
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(FeatureMappingFileReader));
        #endregion

        /// <summary>
        /// Gets the feature mapping detail.
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>Feature mapping</returns>
        public FeatureMapping GetFeatureMappingDetails(string fileName)
        {
            try
            {
                Logger.Info($"Start Reading File {fileName}");
                // Disposing the StreamReader closes the FileStream opened here, so the file is
                // released whether Deserialize succeeds or throws.
                using (StreamReader sr = new StreamReader(File.OpenRead(fileName)))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(FeatureMapping));
                    // Content that does not match the FeatureMapping schema makes Deserialize
                    // throw an InvalidOperationException.
                    var featureMapping = (FeatureMapping)deserializer.Deserialize(sr);
                    Logger.Info($"Successfully Read File {fileName}");
                    return featureMapping;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"InvalidOperationException while Reading the file {fileName}", ex);
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }
    }
}
