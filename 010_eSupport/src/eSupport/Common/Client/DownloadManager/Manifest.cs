using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace eSupport.Common.Client.DownloadManager
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentComponentTypeDisplay
    {

        private string langField;

        private string valueField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute]
        public string lang
        {
            get
            {
                return this.langField;
            }
            set
            {
                this.langField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class Manifest
    {

        private ManifestInventoryComponent inventoryComponentField;

        private ManifestSoftwareComponent[] softwareComponentField;

        private string baseLocationField;

        private System.DateTime dateTimeField;

        private string releaseIDField;

        /// <remarks/>
        public ManifestInventoryComponent InventoryComponent
        {
            get
            {
                return this.inventoryComponentField;
            }
            set
            {
                this.inventoryComponentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SoftwareComponent")]
        public ManifestSoftwareComponent[] SoftwareComponent
        {
            get
            {
                return this.softwareComponentField;
            }
            set
            {
                this.softwareComponentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string baseLocation
        {
            get
            {
                return this.baseLocationField;
            }
            set
            {
                this.baseLocationField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime dateTime
        {
            get
            {
                return this.dateTimeField;
            }
            set
            {
                this.dateTimeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string releaseID
        {
            get
            {
                return this.releaseIDField;
            }
            set
            {
                this.releaseIDField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestInventoryComponent
    {	private string releaseIDField;

        private decimal schemaVersionField;

        private string torritixVersionField;

        private string vendorVersionField;

        private System.DateTime dateTimeField;

        private string releaseDateField;

        private string pathField;

        private string osCodeField;

        private string hashMD5Field;

        private long sizeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string releaseID
        {
            get
            {
                return this.releaseIDField;
            }
            set
            {
                this.releaseIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal schemaVersion
        {
            get
            {
                return this.schemaVersionField;
            }
            set
            {
                this.schemaVersionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string torritixVersion
        {
            get
            {
                return this.torritixVersionField;
            }
            set
            {
                this.torritixVersionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vendorVersion
        {
            get
            {
                return this.vendorVersionField;
            }
            set
            {
                this.vendorVersionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime dateTime
        {
            get
            {
                return this.dateTimeField;
            }
            set
            {
                this.dateTimeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string releaseDate
        {
            get
            {
                return this.releaseDateField;
            }
            set
            {
                this.releaseDateField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string path
        {
            get
            {
                return this.pathField;
            }
            set
            {
                this.pathField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string osCode
        {
            get
            {
                return this.osCodeField;
            }
            set
            {
                this.osCodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string hashMD5
        {
            get
            {
                return this.hashMD5Field;
            }
            set
            {
                this.hashMD5Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long size
        {
            get
            {
                return this.sizeField;
            }
            set
            {
                this.sizeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponent
    {
        private ManifestSoftwareComponentName nameField;

        private ManifestSoftwareComponentComponentType componentTypeField;

        private ManifestSoftwareComponentDescription descriptionField;

        private ManifestSoftwareComponentCategory categoryField;

        private ManifestSoftwareComponentSupportedDevices supportedDevicesField;

        private ManifestSoftwareComponentOperatingSystem[] supportedOperatingSystemsField;

        private ManifestSoftwareComponentLUCategory lUCategoryField;

        private ManifestSoftwareComponentSupportedSystems supportedSystemsField;

        private ManifestSoftwareComponentImportantInfo importantInfoField;

        private ManifestSoftwareComponentCriticality criticalityField;

        private decimal schemaVersionField;

        private string packageIDField;

        private string releaseIDField;

        private string hashMD5Field;

        private string pathField;

        private System.DateTime dateTimeField;

        private string releaseDateField;

        private string vendorVersionField;

        private string torritixVersionField;

        private string packageTypeField;

        private long sizeField;

        /// <remarks/>
        public ManifestSoftwareComponentName Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        public ManifestSoftwareComponentComponentType ComponentType
        {
            get
            {
                return this.componentTypeField;
            }
            set
            {
                this.componentTypeField = value;
            }
        }

        /// <remarks/>
        public ManifestSoftwareComponentDescription Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        /// <remarks/>
        public ManifestSoftwareComponentCategory Category
        {
            get
            {
                return this.categoryField;
            }
            set
            {
                this.categoryField = value;
            }
        }

        /// <remarks/>
        public ManifestSoftwareComponentSupportedDevices SupportedDevices
        {
            get
            {
                return this.supportedDevicesField;
            }
            set
            {
                this.supportedDevicesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("OperatingSystem", IsNullable = false)]
        public ManifestSoftwareComponentOperatingSystem[] SupportedOperatingSystems
        {
            get
            {
                return this.supportedOperatingSystemsField;
            }
            set
            {
                this.supportedOperatingSystemsField = value;
            }
        }

        /// <remarks/>
        public ManifestSoftwareComponentLUCategory LUCategory
        {
            get
            {
                return this.lUCategoryField;
            }
            set
            {
                this.lUCategoryField = value;
            }
        }

        /// <remarks/>
        public ManifestSoftwareComponentSupportedSystems SupportedSystems
        {
            get
            {
                return this.supportedSystemsField;
            }
            set
            {
                this.supportedSystemsField = value;
            }
        }

        /// <remarks/>
        public ManifestSoftwareComponentImportantInfo ImportantInfo
        {
            get
            {
                return this.importantInfoField;
            }
            set
            {
                this.importantInfoField = value;
            }
        }

        /// <remarks/>
        public ManifestSoftwareComponentCriticality Criticality
        {
            get
            {
                return this.criticalityField;
            }
            set
            {
                this.criticalityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal schemaVersion
        {
            get
            {
                return this.schemaVersionField;
            }
            set
            {
                this.schemaVersionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string packageID
        {
            get
            {
                return this.packageIDField;
            }
            set
            {
                this.packageIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string releaseID
        {
            get
            {
                return this.releaseIDField;
            }
            set
            {
                this.releaseIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string hashMD5
        {
            get
            {
                return this.hashMD5Field;
            }
            set
            {
                this.hashMD5Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string path
        {
            get
            {
                return this.pathField;
            }
            set
            {
                this.pathField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime dateTime
        {
            get
            {
                return this.dateTimeField;
            }
            set
            {
                this.dateTimeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string releaseDate
        {
            get
            {
                return this.releaseDateField;
            }
            set
            {
                this.releaseDateField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vendorVersion
        {
            get
            {
                return this.vendorVersionField;
            }
            set
            {
                this.vendorVersionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string torritixVersion
        {
            get
            {
                return this.torritixVersionField;
            }
            set
            {
                this.torritixVersionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string packageType
        {
            get
            {
                return this.packageTypeField;
            }
            set
            {
                this.packageTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long size
        {
            get
            {
                return this.sizeField;
            }
            set
            {
                this.sizeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentName
    {
        private ManifestSoftwareComponentNameDisplay displayField;

        /// <remarks/>
        public ManifestSoftwareComponentNameDisplay Display
        {
            get
            {
                return this.displayField;
            }
            set
            {
                this.displayField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentNameDisplay
    {
        private string langField;

        private string valueField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string lang
        {
            get
            {
                return this.langField;
            }
            set
            {
                this.langField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class ManifestSoftwareComponentDescription
    {
        private ManifestSoftwareComponentDescriptionDisplay displayField;

        /// <remarks/>
        public ManifestSoftwareComponentDescriptionDisplay Display
        {
            get
            {
                return this.displayField;
            }
            set
            {
                this.displayField = value;
            }
        }
    }
}
