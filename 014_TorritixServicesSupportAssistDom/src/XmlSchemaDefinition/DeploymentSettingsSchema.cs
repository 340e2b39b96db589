/*
 * Plain data types that XmlSerializer maps to XML: properties without attributes become child
 * elements named as the property, those marked XmlAttribute become attributes, and enum values are
 * written by member name unless XmlEnum gives the text.
 */
namespace Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated
{
    using System;
    using System.Xml.Serialization;

    // Classes of the deployment settings schema (scheduled scan, scheduled tasks, user opt-in)
    // that DeploymentDetails reads and writes; member names follow the schema's element names.

    [Serializable]
    public class monthly_scan
    {
        public string day { get; set; }

        public string hour_of_day { get; set; }
    }

    [Serializable]
    public class weekly_scan
    {
        /// <summary>
        /// Written by member name, so the element text is lowercase, for example monday; any other
        /// text fails deserialization.
        /// </summary>
        public day_of_week day_of_week { get; set; }

        public string hour_of_day { get; set; }
    }

    [Serializable]
    public enum day_of_week
    {
        sunday,
        monday,
        tuesday,
        wednesday,
        thursday,
        friday,
        saturday
    }

    [Serializable]
    public class scheduled_tasks
    {
        [XmlAttribute]
        public user_type type { get; set; }
    }

    [Serializable]
    public enum user_type
    {
        /// <summary>
        /// Item0 is read and written as the text 0, and since it is the only member, no other value
        /// is accepted.
        /// </summary>
        [XmlEnum("0")]
        Item0
    }

    [Serializable]
    public class user_optin
    {
        [XmlAttribute]
        public user_optin_type type { get; set; }

        /// <summary>
        /// XmlSerializer writes a bool attribute as true or false.
        /// </summary>
        [XmlAttribute]
        public bool value { get; set; }
    }

    [Serializable]
    public enum user_optin_type
    {
        [XmlEnum("0")]
        Item0
    }
}
