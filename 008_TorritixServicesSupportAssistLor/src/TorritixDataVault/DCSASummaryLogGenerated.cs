/*
 * Typed shape of the DDV summary file for XmlSerializer: each property is read from and written to
 * the child element of the same name, and each class ends in an Any array that takes every child
 * element no other member matches. The root keeps Software_Inventory as one raw XmlElement instead
 * of a typed tree. Under it, Hardware_Info holds the operating system block and arrays of network
 * adapters and Bluetooth modules.
 */
namespace Torritix.Services.SupportAssist.LormeNo.TorritixDataVault
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    // Classes of the DDV collector's summary file (DCSA_Summary_Log): 008 reads the device facts,
    // 033 masks the addresses and host name and drops the software inventory before it writes the
    // file back. Elements not named here are kept as they are (Any), so that rewrite loses nothing.

    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class DCSA_Summary_Log
    {
        public DCSA_Summary_LogHardware_Info Hardware_Info { get; set; }

        /// <summary>
        /// Only an element named Software_Inventory lands here; when the property is null,
        /// serializing writes no such element.
        /// </summary>
        [XmlAnyElement("Software_Inventory")]
        public XmlElement Software_Inventory { get; set; }

        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class DCSA_Summary_LogHardware_Info
    {
        public string System_Service_Tag { get; set; }

        public string System_Type { get; set; }

        /// <summary>
        /// Parsed as an xs:decimal: a missing element leaves 0, and text that is not a number makes
        /// deserialization throw.
        /// </summary>
        public decimal System_RAM_GB { get; set; }

        public string Processor_Information { get; set; }

        public DCSA_Summary_LogHardware_InfoOperating_System_Information Operating_System_Information { get; set; }

        public string Hostname { get; set; }

        /// <summary>
        /// Each LanAdapter child is one item, with no wrapper element around the list; the same
        /// holds for WlanAdapter and BTModule.
        /// </summary>
        [XmlElement("LanAdapter")]
        public DCSA_Summary_LogHardware_InfoLanAdapter[] LanAdapter { get; set; }

        [XmlElement("WlanAdapter")]
        public DCSA_Summary_LogHardware_InfoWlanAdapter[] WlanAdapter { get; set; }

        [XmlElement("BTModule")]
        public DCSA_Summary_LogHardware_InfoBTModule[] BTModule { get; set; }

        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class DCSA_Summary_LogHardware_InfoOperating_System_Information
    {
        public string EditionID { get; set; }

        public string OSArchitecture { get; set; }

        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class DCSA_Summary_LogHardware_InfoLanAdapter
    {
        public string MAC { get; set; }

        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class DCSA_Summary_LogHardware_InfoWlanAdapter
    {
        public string MAC { get; set; }

        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public class DCSA_Summary_LogHardware_InfoBTModule
    {
        public string Address { get; set; }

        public string Name { get; set; }

        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }
}
