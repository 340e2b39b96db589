/*
 * XmlSerializer maps these classes by shape. A property with no attribute is a child element of
 * its own name, and [XmlAttribute] reads an attribute of the element. [XmlElement] on an array
 * takes repeated elements straight under the parent, while [XmlArrayItem] expects a wrapper
 * element, named after the property, holding items of the given name. Each root class sets an
 * empty namespace, so the files' root elements carry none and are named after the class. No class
 * holds logic, and values are kept as read.
 */
namespace Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated
{
    using System;
    using System.Xml.Serialization;

    // Classes of the rule-set files the agent downloads (feature, warranty-feature, behaviour and
    // constants mappings; agent, out-of-plan and feature-settings configuration). 033 reads the
    // files with XmlSerializer and 007 stores them; members are those the two parts read and set,
    // named as the schema's elements.

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class FeatureMapping
    {
        /// <summary>
        /// Each &lt;Mappings&gt; element directly under &lt;FeatureMapping&gt; becomes one array
        /// entry; no wrapper element is expected.
        /// </summary>
        [XmlElement("Mappings")]
        public FeatureMappingMappings[] Mappings { get; set; }
    }

    [Serializable]
    public class FeatureMappingMappings
    {
        /// <summary>
        /// Each of these is the text of a child element of the same name, kept as an unparsed
        /// string.
        /// </summary>
        public string Feature { get; set; }

        public string WarrantyType { get; set; }

        public string ProjectType { get; set; }

        public string ExcludeOS { get; set; }

        public string Platform { get; set; }

        public string Architecture { get; set; }

        public string ExcludeCountry { get; set; }

        public string ExcludeLanguage { get; set; }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class WarrantyFeatureMappings
    {
        /// <summary>
        /// Same layout as FeatureMapping: repeated &lt;Mappings&gt; children, each pairing a
        /// WarrantyType with a FeatureType.
        /// </summary>
        [XmlElement("Mappings")]
        public WarrantyFeatureMappingsMappings[] Mappings { get; set; }
    }

    [Serializable]
    public class WarrantyFeatureMappingsMappings
    {
        public string WarrantyType { get; set; }

        public string FeatureType { get; set; }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class BehaviourMappings
    {
        /// <summary>
        /// Read from &lt;Admin&gt;&lt;Task&gt;…&lt;/Task&gt;…&lt;/Admin&gt;; because IsNullable is
        /// false, a null item is left out when written rather than emitted as nil.
        /// </summary>
        [XmlArrayItem("Task", IsNullable = false)]
        public string[] Admin { get; set; }

        [XmlArrayItem("Task", IsNullable = false)]
        public string[] NonAdmin { get; set; }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class ConstantsMappings
    {
        /// <summary>
        /// The path to a value is ConstantsMappings, Constants, Projects, then one ProjectType per
        /// project with its KeyValue elements.
        /// </summary>
        public ConstantsMappingsConstants Constants { get; set; }
    }

    [Serializable]
    public class ConstantsMappingsConstants
    {
        [XmlArrayItem("ProjectType", IsNullable = false)]
        public ConstantsMappingsConstantsProjectType[] Projects { get; set; }
    }

    [Serializable]
    public class ConstantsMappingsConstantsProjectType
    {
        /// <summary>
        /// ProjectName is an attribute of &lt;ProjectType&gt;, and its KeyValue children repeat
        /// directly under it, e.g. &lt;ProjectType ProjectName="A"&gt;&lt;KeyValue Key="k"
        /// Value="v"/&gt;&lt;/ProjectType&gt;.
        /// </summary>
        [XmlAttribute]
        public string ProjectName { get; set; }

        [XmlElement("KeyValue")]
        public ConstantsMappingsConstantsProjectTypeKeyValue[] KeyValue { get; set; }
    }

    [Serializable]
    public class ConstantsMappingsConstantsProjectTypeKeyValue
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class SupportAssistAgentConfiguration
    {
        /// <summary>
        /// Version is an attribute of the root element, not a child element.
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }

        public PeriodicConfiguration PeriodicConfiguration { get; set; }

        /// <summary>
        /// CommercialPeriodicConfiguration adds no members, so this element holds the same children
        /// as PeriodicConfiguration but fills a separate object.
        /// </summary>
        public CommercialPeriodicConfiguration CommercialPeriodicConfiguration { get; set; }
    }

    /// <summary>
    /// Upload schedule of one model line: the term in days after which the upload renews.
    /// </summary>
    [Serializable]
    public class RenewablePeriodConfig
    {
        public string ModelName { get; set; }

        /// <summary>
        /// Parsed with XmlConvert, so the text uses a culture-independent decimal point, e.g. 365
        /// or 90.5.
        /// </summary>
        public double TermExtension { get; set; }
    }

    [Serializable]
    public class PeriodicConfiguration
    {
        /// <summary>
        /// Booleans accept true, false, 1 or 0; other text makes deserialization throw.
        /// </summary>
        public bool IsConfigurationEnabled { get; set; }

        /// <summary>
        /// A missing int element leaves the property at 0, so 0 and an absent value can't be told
        /// apart.
        /// </summary>
        public int DDVArchiveDataNumberOfDays { get; set; }

        public int NotificationIdleTime { get; set; }

        public int RangeMinimumValue { get; set; }

        public int RangeMaximumValue { get; set; }

        public string ServiceTagRegularExpression { get; set; }

        public bool AzureFileUpload { get; set; }

        /// <summary>
        /// Each schedule list is a wrapper element named as the property, holding &lt;Config&gt;
        /// items with ModelName and TermExtension children.
        /// </summary>
        [XmlArrayItem("Config", IsNullable = false)]
        public RenewablePeriodConfig[] AnonymousConfig { get; set; }

        [XmlArrayItem("Config", IsNullable = false)]
        public RenewablePeriodConfig[] PeriodicConfig { get; set; }

        [XmlArrayItem("Config", IsNullable = false)]
        public RenewablePeriodConfig[] AlertConfig { get; set; }

        [XmlArrayItem("Config", IsNullable = false)]
        public RenewablePeriodConfig[] HeartBeatConfig { get; set; }

        [XmlArrayItem("Config", IsNullable = false)]
        public RenewablePeriodConfig[] ClickStreamUploadConfig { get; set; }

        /// <summary>
        /// Versions come as
        /// &lt;SreExcludeVersions&gt;&lt;Version&gt;…&lt;/Version&gt;&lt;/SreExcludeVersions&gt;.
        /// </summary>
        [XmlArrayItem("Version", IsNullable = false)]
        public string[] SreExcludeVersions { get; set; }

        public int RetryCountForPeriodicUpload { get; set; }

        public int ClickFeedPeriodicUploadInterval { get; set; }

        public bool IsBradburyEnabled { get; set; }
    }

    [Serializable]
    public class CommercialPeriodicConfiguration : PeriodicConfiguration
    {
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class SupportAssistOutofPlanConfiguration
    {
        public SupportAssistOutofPlanConfigurationOutOfPlanConfiguration OutOfPlanConfiguration { get; set; }
    }

    [Serializable]
    public class SupportAssistOutofPlanConfigurationOutOfPlanConfiguration
    {
        /// <summary>
        /// Nullable, so an absent SystemAge element stays null instead of becoming 0.
        /// </summary>
        public int? SystemAge { get; set; }

        [XmlArrayItem("Region", IsNullable = false)]
        public string[] RegionInclude { get; set; }

        [XmlArrayItem("Commodity", IsNullable = false)]
        public string[] CommodityInclude { get; set; }

        /// <summary>
        /// The LOB wrapper holds items named Model, not LOB.
        /// </summary>
        [XmlArrayItem("Model", IsNullable = false)]
        public string[] LOB { get; set; }
    }

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class SupportAssistFeatureSettings
    {
        /// <summary>
        /// Each feature element here carries the RegionInclude, LOB and EntitlementInclude lists of
        /// the shared base class; an absent feature element leaves its property null.
        /// </summary>
        public SupportAssistFeatureSettingsAPOSNotification APOSNotification { get; set; }

        public SupportAssistFeatureSettingsDSSNotification DSSNotification { get; set; }

        public SupportAssistFeatureSettingsDataMigration DataMigration { get; set; }

        public SupportAssistFeatureSettingsSprinklrChatBot SprinklrChatBot { get; set; }

        public SupportAssistFeatureSettingsSDU SDU { get; set; }
    }

    /// <summary>
    /// The regions, business lines (LOB) and entitlements a feature is offered to.
    /// </summary>
    [Serializable]
    public class SupportAssistFeatureSettingsFeature
    {
        /// <summary>
        /// Items are &lt;Region&gt; elements inside a &lt;RegionInclude&gt; wrapper; the LOB items
        /// below are named Model.
        /// </summary>
        [XmlArrayItem("Region", IsNullable = false)]
        public string[] RegionInclude { get; set; }

        [XmlArrayItem("Model", IsNullable = false)]
        public string[] LOB { get; set; }

        [XmlArrayItem("Entitlement", IsNullable = false)]
        public string[] EntitlementInclude { get; set; }
    }

    [Serializable]
    public class SupportAssistFeatureSettingsAPOSNotification : SupportAssistFeatureSettingsFeature
    {
    }

    [Serializable]
    public class SupportAssistFeatureSettingsDSSNotification : SupportAssistFeatureSettingsFeature
    {
    }

    [Serializable]
    public class SupportAssistFeatureSettingsDataMigration : SupportAssistFeatureSettingsFeature
    {
    }

    [Serializable]
    public class SupportAssistFeatureSettingsSprinklrChatBot : SupportAssistFeatureSettingsFeature
    {
    }

    [Serializable]
    public class SupportAssistFeatureSettingsSDU : SupportAssistFeatureSettingsFeature
    {
    }
}
