/*
 * Deserializes a WarrantyFeatureMappings object from the XML file at the given path using
 * XmlSerializer, logging the file name before and after the read. Every call reopens the file and
 * returns a new object, with no caching. Failures are logged with the file name and rethrown,
 * leaving error handling to the caller.
 */
#region Namespace
using System;
using System.IO;
using System.Xml.Serialization;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
#endregion

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Class for warranty feature mapping file reader
    /// </summary>
    public class WarrantyFeatureMappingFileReader: IWarrantyFeatureMappingFileReader
    {
        #region Private Declarations
        /// <summary>
        /// Instance variable for handling the Logger Functionality
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WarrantyFeatureMappingFileReader));
        #endregion

        /// <summary>
        /// Gets warranty feature mapping detail.
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>Warranty feature mapping detail</returns>
        public WarrantyFeatureMappings GetWarrantyFeatureMappingDetails(string fileName)
        {
            try
            {
                Logger.Info($"Start Reading File {fileName}");
                // The using block closes both the reader and the FileStream beneath it, even when
                // Deserialize throws.
                using (StreamReader sr = new StreamReader(File.OpenRead(fileName)))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(WarrantyFeatureMappings));
                    // XML that does not fit the WarrantyFeatureMappings shape makes Deserialize
                    // throw an InvalidOperationException.
                    var warrantyFeatureMapping = (WarrantyFeatureMappings)deserializer.Deserialize(sr);
                    Logger.Info($"Successfully Read File {fileName}");
                    return warrantyFeatureMapping;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"InvalidOperationException while Reading the file {fileName}", ex);
                // The original exception and its stack trace are passed on unchanged.
                throw;
            }
        }
    }
}
