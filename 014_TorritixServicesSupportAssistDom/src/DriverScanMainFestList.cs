/*
 * XML root named Root that holds a list of winnotify elements, each read into a Winnotify.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.Xml;
    [XmlRoot("Root")]
    [Serializable]
    public class DriverScanMainFestList
    {
        /// <summary>
        /// Items sit directly under Root as repeated winnotify elements, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement("winnotify")]
        public List<Winnotify> Winnotify { get; set; }
    }
}
