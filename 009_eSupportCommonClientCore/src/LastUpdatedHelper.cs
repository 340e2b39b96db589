/*
 * Keeps encrypted timestamp strings for each file type in an UpdatedConfig.xml file. The class is
 * also the XmlSerializer shape used to create that file with every element empty. After creation,
 * reads and writes go through XmlDocument by element name. Set and Get both create the file first
 * if it is missing. Both swallow every exception, so a failure appears only as an empty string
 * from Get or a value that was never saved.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace eSupport.Common.Client.Core
{

    [Serializable]
    [XmlRoot("UpdatedConfig")]
    public class LastUpdatedHelper
    {
        /// <summary>
        /// Fixed when the type is initialised. StreamWriter does not create the Resources folder;
        /// GetXmlDocument creates that folder before its first call into this class.
        /// </summary>
        private static string filePath = Path.Combine(DorreRaConfig.ResourcePath, @"Resources\UpdatedConfig.xml");

        [XmlElement("Products")]
        public string Products { get; set; }
        [XmlElement("Drivers")]
        public string Drivers { get; set; }
        [XmlElement("Devices")]
        public string Devices { get; set; }
        [XmlElement("OSInfo")]
        public string OsInfo { get; set; }
        [XmlElement("OSCodeInfo")]
        public string OsCodeInfo { get; set; }

        [XmlElement("ProductsLocal")]
        public string ProductsLocal { get; set; }
        [XmlElement("DriversLocal")]
        public string DriversLocal { get; set; }
        [XmlElement("DevicesLocal")]
        public string DevicesLocal { get; set; }
        [XmlElement("OSInfoLocal")]
        public string OsInfoLocal { get; set; }
        [XmlElement("OSCodeInfoLocal")]
        public string OsCodeInfoLocal { get; set; }

        /// <summary>
        /// Handles the creation of LastUpdatedConfig file
        /// </summary>
        private static void CreateLastUpdatedConfig()
        {
            try
            {
                // Runs on every Set and Get but writes only when the file is absent, so existing
                // values are never reset here.
                if (!File.Exists(filePath))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(LastUpdatedHelper));
                    TextWriter textWriter = new StreamWriter(filePath);
                    xmlSerializer.Serialize(textWriter, new LastUpdatedHelper
                    {
                        Devices = string.Empty,
                        Drivers = string.Empty,
                        OsCodeInfo = string.Empty,
                        OsInfo = string.Empty,
                        Products = string.Empty,
                        ProductsLocal= string.Empty,
                        DevicesLocal = string.Empty,
                        DriversLocal = string.Empty,
                        OsCodeInfoLocal = string.Empty,
                        OsInfoLocal = string.Empty
                    });
                    textWriter.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public static void SetLastUpdatedValue(string type, string value)
        {
            try
            {
                CreateLastUpdatedConfig();
                XmlDocument xmlFile = new XmlDocument();
                XmlNode node = null;
                xmlFile.Load(filePath);
                string AppPath = $"UpdatedConfig/{type}";
                node = xmlFile.SelectSingleNode(AppPath);
                // An unknown type is added as a new child of the root. The file can therefore hold
                // names beyond the serialized properties. A null value or an invalid element name
                // throws, and the exception is silently swallowed.
                if (node != null)
                {
                    node.InnerText = value.Trim();
                }
                else
                {
                    XmlNode nodeNew = xmlFile.CreateElement(type);
                    nodeNew.InnerText= value.Trim();
                    XmlNode rootNode = xmlFile.SelectSingleNode("UpdatedConfig");
                    if (rootNode != null)
                    {
                        rootNode.AppendChild(nodeNew);
                    }
                }
                xmlFile.Save(filePath);
            }
            catch (Exception)
            {
            }
        }

        public static string GetLastUpdatedValue(string type)
        {
            try
            {
                CreateLastUpdatedConfig();
                XmlDocument xmlFile = new XmlDocument();
                XmlNode node = null;
                xmlFile.Load(filePath);
                // type is placed directly into an XPath; for example "DriversLocal" selects
                // UpdatedConfig/DriversLocal. A missing node or any failure returns an empty
                // string.
                node = xmlFile.SelectSingleNode($"UpdatedConfig/{type}");
                if (node != null)
                {
                    return node.InnerText.Trim();
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }
    }
}
