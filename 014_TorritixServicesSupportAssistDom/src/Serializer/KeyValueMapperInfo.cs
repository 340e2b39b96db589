namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Torritix.Services.SupportAssist.DomainModel.Serializer;

    /// <summary>
    /// Key/value list read (XmlSerializer) from an access-provider XML resource.
    /// </summary>
    [Serializable]
    public class KeyValueMapperInfo
    {
        [XmlElement("KeyValue")]
        public List<PropInfo> KeyValue { get; set; }
    }
}

namespace Torritix.Services.SupportAssist.DomainModel.Serializer
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// One entry of a KeyValueMapperInfo: the name of the value and its text.
    /// </summary>
    [Serializable]
    public class PropInfo
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
