/*
 * One winnotify XML element. Each property is read from the attribute with the lowercase name
 * given, such as driver_id. All values, including installed_once, are strings.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using System.Xml.Serialization;
    [Serializable]
    public class Winnotify
    {
        [XmlAttribute("description")]
        public string Description { get; set; }
       
        [XmlAttribute("driver_id")]
        public string Driver_id { get; set; }

        [XmlAttribute("sys_id")]
        public string Sys_id { get; set; }

        [XmlAttribute("installed_once")]
        public string Installed_once { get; set; }
    }
}
