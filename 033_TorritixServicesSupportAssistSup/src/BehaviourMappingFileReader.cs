/*
 * Reads an XML file from disk and deserializes it into a BehaviourMappings object with
 * XmlSerializer, logging the file name before and after. Nothing is cached: each call opens the
 * file again and builds a new serializer. Any failure is logged with the file name and then passed
 * on, so the caller must handle it.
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
    /// Class for behaviour mapping file reader
    /// </summary>
    public class BehaviourMappingFileReader: IBehaviourMappingFileReader
    {
        #region Private Declarations
        /// <summary>
        /// Instance variable for handling the Logger Functionality
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(BehaviourMappingFileReader));
        #endregion

        /// <summary>
        /// Gets the behaviour mapping file data.
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>Behaviour mappings detail</returns>
        public BehaviourMappings GetBehaviourMappingDetails(string fileName)
        {
            try
            {
                Logger.Info($"Start Reading File {fileName}");
                // Disposing the StreamReader also closes the FileStream from File.OpenRead. The
                // file handle is therefore released even when Deserialize throws.
                using (StreamReader sr = new StreamReader(File.OpenRead(fileName)))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(BehaviourMappings));
                    var behaviourMapping = (BehaviourMappings)deserializer.Deserialize(sr);
                    Logger.Info($"Successfully Read File {fileName}");
                    return behaviourMapping;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"InvalidOperationException while Reading the file {fileName}", ex);
                // A bare throw rethrows the original exception with its stack trace, so a missing
                // file or malformed XML reaches the caller unchanged.
                throw;
            }
        }
    }
}
