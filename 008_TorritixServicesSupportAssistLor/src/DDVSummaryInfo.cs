/*
 * Reads a DDV summary XML file into a DCSA_Summary_Log and copies hardware and operating-system
 * fields from it into a DeviceDetails object, deriving an express service code from the service
 * tag. GetDeviceDetailsFromDDV drives the flow: it loads the log through the caching reader, fills
 * the device fields, then converts the tag from base 36 to a decimal number split into groups of
 * three digits. Failures are logged and swallowed, so callers see either no change or a partial
 * update.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.LormeNo.TorritixDataVault;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.IO;
using System.Xml.Serialization;
using Logger = Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.LormeNo
{
    public class DDVSummaryInfo : IDDVSummaryInfo
    {
        /// <summary>
        /// Holds the first successfully read log for the life of this instance; later reads return
        /// it even when a different file name is passed.
        /// </summary>
        private DCSA_Summary_Log _dcsaSummaryLog = null;
        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(DDVSummaryInfo));
        private const string Type = "UNKN";

        /// <summary>
        /// Method to read the summary log from file
        /// </summary>
        /// <returns>DCSA_Summary_Log</returns>
        public DCSA_Summary_Log ReadSupportAssistAgentSoftwareBundle(string fileName)
        {
            if (_dcsaSummaryLog != null)
            {
                return _dcsaSummaryLog;
            }

            try
            {
                Logger.Info($"Start Reading File {fileName}");
                using (var reader = new StreamReader(File.OpenRead(fileName)))
                {
                    var dcsaSummaryLog = new XmlSerializer(typeof(DCSA_Summary_Log));
                    _dcsaSummaryLog = (DCSA_Summary_Log)dcsaSummaryLog.Deserialize(reader);
                    Logger.Info($"Successfully Read File {fileName}");
                    return _dcsaSummaryLog;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"InvalidOperationException while Reading the file {fileName}", e);
                // Returns the cached log, which is null unless an earlier read succeeded; missing
                // files, bad XML and any other error all end here.
                return _dcsaSummaryLog;
            }
        }

        /// <summary>
        /// Method to convert decimal service tag to express code
        /// </summary>
        /// <returns>ExpressCode</returns>
        private string GetExpressCode(long number)
        {
            var chars = number.ToString().ToCharArray();
            var remainder = string.Empty;

            // A dash goes before every third character counted from the start, a minus sign
            // included: 1234567 becomes "123-456-7", and -1234 becomes "-12-34".
            for (var i = 0; i < chars.Length; i++)
            {
                if ((i != 0) && ((i % 3) == 0))
                {
                    remainder += "-";
                }

                remainder += chars[i].ToString();
            }

            return remainder;
        }

        /// <summary>
        /// Method to Convert Base36 Digit To decimal number
        /// </summary>
        /// <returns>Decimal Number</returns>
        private static byte Base36DigitToNumber(char base36Digit)
        {
            // Any character other than a letter or digit counts as zero, so stray punctuation does
            // not stop the conversion.
            if (!char.IsLetterOrDigit(base36Digit))
            {
                return (byte)0;
            }

            if (char.IsDigit(base36Digit))
            {
                return byte.Parse(base36Digit.ToString());
            }
            else
            {
                // Letters map by code point: 'A' (65) minus 55 gives 10 and 'Z' gives 35.
                // Base36ToNumber upper-cases its input first, so lower-case letters get the same
                // values.
                return (byte)(base36Digit - (char)55);
            }
        }

        /// <summary>
        /// This method is used to convert the BASE36 coded string to decimal value
        /// </summary>
        /// <returns>Decimal value of the input value</returns>
        private long Base36ToNumber(string base36Value)
        {
            try
            {
                if (string.IsNullOrEmpty(base36Value))
                {
                    return 0;
                }
                base36Value = base36Value.ToUpper();
                bool isNegative = false;
                if (base36Value[0] == '-')
                {
                    base36Value = base36Value.Substring(1);
                    isNegative = true;
                }

                // The last character is the units digit, and each step to the left multiplies by
                // the next power of 36: "1Z" is 35 + 36 × 1 = 71.
                long value = Base36DigitToNumber(base36Value[base36Value.Length - 1]);
                for (int i = 1; i < base36Value.Length; i++)
                {
                    value += (long)Math.Pow(36, i) * Base36DigitToNumber(base36Value[base36Value.Length - (i + 1)]);
                }

                if (isNegative)
                {
                    return value * -1;
                }

                return value;
            }
            catch (Exception exception)
            {
                // Any conversion error gives 0, which GetExpressCode turns into "0".
                Logger.Error("An error occured during Converting Express code : " + exception.Message);
                return 0;
            }
        }

        /// <summary>
        /// This method is used to fetch device details from DDV for inventory collection.
        /// </summary>
        /// <returns>DeviceDetails is returned containing the details.</returns>
        public void GetDeviceDetailsFromDDV(string fileName, IDDVSettings ddvSettings, ref DeviceDetails deviceDetails)
        {
            try
            {
                // The file name is resolved inside the DDV data directory; because of the cache,
                // the file is read only on the first successful call.
                var dcsaSummaryLog = ReadSupportAssistAgentSoftwareBundle(Path.Combine(ddvSettings.DDVDataDirectory, fileName));
                if (deviceDetails != null && dcsaSummaryLog != null && dcsaSummaryLog.Hardware_Info != null)
                {
                    // An existing non-blank service tag is kept in preference to the one in the
                    // log.
                    if (deviceDetails.ServiceTag == null || string.IsNullOrEmpty(deviceDetails.ServiceTag.Trim()))
                    {
                        deviceDetails.ServiceTag = dcsaSummaryLog.Hardware_Info.System_Service_Tag;
                    }

                    deviceDetails.SystemType = dcsaSummaryLog.Hardware_Info.System_Type;
                    deviceDetails.SystemRam = dcsaSummaryLog.Hardware_Info.System_RAM_GB.ToString() + " GB";
                    deviceDetails.Processor = dcsaSummaryLog.Hardware_Info.Processor_Information;
                    // Uses the tag as it stands after the step above, so a tag taken from the log
                    // is converted too; a null tag gives 0 and an express code of "0".
                    deviceDetails.ExpressServiceCode = GetExpressCode(Base36ToNumber(deviceDetails.ServiceTag));
                    if (dcsaSummaryLog.Hardware_Info.Operating_System_Information != null)
                    {
                        deviceDetails.EditionID = dcsaSummaryLog.Hardware_Info.Operating_System_Information.EditionID;
                        deviceDetails.OSArchitecture = dcsaSummaryLog.Hardware_Info.Operating_System_Information.OSArchitecture;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error($"Error Occurred while fetching device details from DDV. {exception}");
            }
        }
    }
}
