/*
 * Deserializes an XML script-mapping file into a PCDRScriptMapping and caches it on the instance.
 * The first successful read therefore decides the result of every later call, whatever file name
 * those calls pass. DTD processing is prohibited and no resolver is set, so the reader does not
 * fetch external entities.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class PCDRScriptMappingFileReader : IPCDRScriptMappingFileReader
    {

        #region Private Members

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PCDRScriptMappingFileReader));
        private PCDRScriptMapping _mappings;
        #endregion

        public PCDRScriptMapping GetScriptMapping(string fileName)
        {
            // The cache check ignores fileName, so a later call with a different path returns the
            // first mapping.
            if (_mappings != null)
            {
                return _mappings;
            }

            try
            {
                Logger.Info(string.Format("Start Reading File {0}", fileName));

                using (var reader = new StreamReader(File.OpenRead(fileName)))
                using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    var serializer = new XmlSerializer(typeof(PCDRScriptMapping));
                    // If deserialization throws, _mappings stays null and a later call tries the
                    // read again.
                    _mappings = (PCDRScriptMapping)serializer.Deserialize(xmlReader);
                    Logger.Info(string.Format("Successfully Read File {0}", fileName));
                    return _mappings;
                }
            }
            catch (Exception ex)
            {
                // Every exception type is logged with the same message, then rethrown with its
                // original stack.
                Logger.Error(string.Format("InvalidOperationException while Reading the file {0}", fileName), ex);
                throw;
            }
        }
    }
}
