/*
 * Maps a DownloadRequest XML element: the action comes from its attribute, the files from "file"
 * items inside "files", and BootImage from a child element of that name.
 */
using System.Xml.Serialization;

namespace eSupport.Common.Client.DownloadManager
{
    /// <summary>
    /// Mirror the DL schema
    /// </summary>
    [XmlRoot("DownloadRequest")]
    public class DownloadManagerRequestData
    {
        [XmlAttribute("action")]
        public DownloadAction Action { get; set; }

        [XmlArray("files")]
        [XmlArrayItem("file")]
        public File[] Files { get; set; }
        public File BootImage { get; set; }
        
    }
}
