/*
 * Opens a summary file and deserializes its whole XML content into a new DCSA_Summary_Log with
 * XmlSerializer on each call.
 */
using Torritix.Services.SupportAssist.LormeNo.TorritixDataVault;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Torritix.Services.SupportAssist.LormeNo
{
    /// <summary>
    /// Class to Read Summary information from DDV
    /// </summary>
    public class DDVSummaryReader : IDDVSummaryReader
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DDVSummaryReader));

        /// <summary>
        /// Method to Read Summary Information
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="isFile">true if reading from file</param>
        /// <returns>object that contains summary information </returns>
        public DCSA_Summary_Log Read(string fileName, bool isFile)
        {
            try
            {
                Logger.Info($"Start Reading File {fileName}");
                // The using block closes the stream on both success and failure.
                using (var reader = new StreamReader(File.OpenRead(fileName)))
                {
                    var dcsaSummaryLog = new XmlSerializer(typeof(DCSA_Summary_Log));
                    var ddvSummary = (DCSA_Summary_Log)dcsaSummaryLog.Deserialize(reader);
                    Logger.Info($"Successfully Read File {fileName}");
                    return ddvSummary;
                }
            }
            catch (FileNotFoundException e)
            {
                // A missing file is logged and rethrown; other I/O errors, such as a missing
                // directory, are not caught here and propagate without logging.
                Logger.Error($"File {fileName} doesn't exist", e);
                throw;
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer reports malformed or mismatched XML as InvalidOperationException,
                // which is logged and then rethrown to the caller.
                Logger.Error($"InvalidOperationException while Reading the file {fileName}", e);
                throw;
            }
        }
    }
}
