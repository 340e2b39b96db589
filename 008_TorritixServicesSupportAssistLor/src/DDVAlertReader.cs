using Torritix.Services.SupportAssist.LormeNo.TorritixDataVault;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Torritix.Services.SupportAssist.LormeNo
{
    /// <summary>
    /// Class to Read Alert information from DDV
    /// </summary>
    public class DDVAlertReader : IDDVAlertReader
    {
        /// <summary>
        /// Shared by all instances because the logger does not depend on instance state.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DDVAlertReader));

        /// <summary>
        /// Method to Read Alert Information
        /// </summary>
        /// <param name="alertDetails">alert information</param>
        /// <returns>object that contains alert informatation</returns>
        public GandalfAlerts Read(string alertDetails)
        {
            try
            {
                Logger.Info("Start serialize the alerts");
                // Any failure is logged together with the full alert text and then rethrown
                // unchanged.
                var ddvAlert = SerializeDeserializeUtility<GandalfAlerts>.DeSerialize(alertDetails);
                Logger.Info("Successfully serialize the alerts");
                return ddvAlert;
            }
            catch (Exception exception)
            {
                Logger.Error($"An error occured during the serialize the alerts {alertDetails}", exception);
                throw;
            }
        }

        /// <summary>
        /// Method to Read Alert Information from a file
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="isFile">true if reading from file</param>
        /// <returns>object that contains alert information </returns>
        public GandalfAlerts Read(string fileName, bool isFile)
        {
            try
            {
                Logger.Info("Start Reading File " + fileName);
                // The using block disposes the stream even when deserialization throws.
                using (var reader = new StreamReader(File.OpenRead(fileName)))
                {
                    var alertsFile = new XmlSerializer(typeof(GandalfAlerts));
                    var ddvAlert = (GandalfAlerts)alertsFile.Deserialize(reader);
                    Logger.Info("Successfully Read File " + fileName);
                    return ddvAlert;
                }
            }
            catch (FileNotFoundException e)
            {
                Logger.Error("File " + fileName + " doesn't exist", e);
                // Only a missing file and malformed XML are logged here; every error, these
                // included, still reaches the caller.
                throw;
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer wraps XML parse errors in InvalidOperationException, which is why
                // this type is caught.
                Logger.Error("InvalidOperationException while Reading the file " + fileName, e);
                throw;
            }
        }
    }
}
