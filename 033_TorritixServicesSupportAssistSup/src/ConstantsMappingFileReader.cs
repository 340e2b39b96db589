/*
 * Loads a ConstantsMappings object from an XML file on disk through XmlSerializer, logging the
 * file name at the start and on success. Each call reads the file again and returns a new object.
 * Errors are logged with the file name and rethrown rather than turned into a null result.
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
    /// Class for constants mapping file reader
    /// </summary>
    public class ConstantsMappingFileReader: IConstantsMappingFileReader
    {
        #region Private Declarations
        /// <summary>
        /// Instance variable for handling the Logger Functionality
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConstantsMappingFileReader));
        #endregion

        /// <summary>
        /// Gets the constants mapping file data.
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>Constants mappings detail</returns>
        public ConstantsMappings GetConstantsMappingDetails(string fileName)
        {
            try
            {
                Logger.Info($"Start Reading File {fileName}");
                // The using block disposes the reader and, with it, the underlying file stream,
                // even when deserialization fails.
                using (StreamReader sr = new StreamReader(File.OpenRead(fileName)))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(ConstantsMappings));
                    // XmlSerializer reports XML that does not fit the ConstantsMappings shape as
                    // an InvalidOperationException.
                    var featureMapping = (ConstantsMappings)deserializer.Deserialize(sr);
                    Logger.Info($"Successfully Read File {fileName}");
                    return featureMapping;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"InvalidOperationException while Reading the file {fileName}", ex);
                // The exception is rethrown as is, keeping its type and stack trace for the
                // caller.
                throw;
            }
        }
    }
}
