namespace Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Which PC-Doctor script a diagnostics flow runs (PCDRScriptMapping.xml beside the agent).
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class PCDRScriptMapping
    {
        [XmlElement("Script")]
        public PCDRScriptMappingScript[] Script { get; set; }
    }

    [Serializable]
    public class PCDRScriptMappingScript
    {
        /// <summary>
        /// A DiagnosticFlowType name.
        /// </summary>
        [XmlAttribute]
        public string FlowType { get; set; }

        /// <summary>
        /// The script type of the flow the entry is for; empty: any.
        /// </summary>
        [XmlAttribute]
        public string ScriptType { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }
}
