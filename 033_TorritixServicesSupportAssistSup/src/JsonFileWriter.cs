using Torritix.Services.SupportAssist.Logger;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Json file writer class
    /// </summary>
    public class JsonFileWriter
    {
        /// <summary>
        /// Logger declaration
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(JsonFileWriter));

        /// <summary>
        /// Write Json file data
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="data">data to be written into file</param>
        /// <returns>A boolean whether the data is written to file</returns>
        public static bool WriteJsonFileData(string filePath, object data)
        {
            // Returns false on empty serialization or any I/O or serialization error; nothing is
            // thrown to the caller.
            bool result;
            try
            {
                string jsonData = JsonConvert.SerializeObject(data);
                // Each call appends one JSON document per line, so the file holds line-delimited
                // records, not a single JSON array.
                if (!string.IsNullOrEmpty(jsonData))
                {
                    if (!File.Exists(filePath))
                    {
                        // The FileStream from Create is closed at once so AppendText can open the
                        // file again without a sharing conflict.
                        File.Create(filePath).Close();
                    }

                    using (StreamWriter sw = File.AppendText(filePath))
                    {
                        sw.WriteLine(jsonData);
                        sw.Close();
                        Logger.Info(string.Format("JSON file created {0}", filePath));
                    }
                    
                    result = true;
                }
                else
                {
                    result = false;
                    Logger.Info("Can't create JSON file for empty data.");
                }
            }
            catch (Exception ex)
            {
                result = false;
                Logger.Error("An exception occured during Write to JSON: " + ex.Message);
            }

            return result;
        }
    }
}
