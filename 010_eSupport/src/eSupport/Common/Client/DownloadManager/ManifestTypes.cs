/*
 * Shapes of manifest software-component elements for XmlSerializer. Each is marked anonymous, so
 * it maps to an element whose type is declared inline in the schema, not to a named schema type.
 * The classes without members still deserialize: XmlSerializer skips child elements and attributes
 * it has no member for, which leaves an empty instance.
 */
namespace eSupport.Common.Client.DownloadManager
{
    // The xsd classes that Manifest.cs names and the commit lacked. Nothing reads a manifest's
    // content, so they carry only the members their siblings show.

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentComponentType
    {
        /// <summary>
        /// Filled from a child element named Display; stays null when that element is absent.
        /// </summary>
        public ManifestSoftwareComponentComponentTypeDisplay Display { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentDescriptionDisplay
    {
        /// <summary>
        /// Bound to the lang attribute: an element such as &lt;Display
        /// lang="en"&gt;Text&lt;/Display&gt; gives lang "en" and Value "Text".
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute]
        public string lang { get; set; }

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentCategory
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentSupportedDevices
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentOperatingSystem
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentLUCategory
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentSupportedSystems
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentImportantInfo
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentCriticality
    {
    }
}
