using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
 
 
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.torritix.com/openmanage/cm/2009/1/1/staticinventory.xsd", IsNullable=false)]
public class staticinventory {
    
    private staticinventoryBiosinformation biosinformationField;
    
    private staticinventorySysteminfo systeminfoField;
    
    private staticinventoryPnpdevicesPnpdevice[] pnpdevicesField;
    
    private staticinventoryMsisMsi[] msisField;
    
    private staticinventoryRegistrykeysRegistrykey[] registrykeysField;

    private string icexecutableversionField;
    
    private string icapplicationnameField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("biosinformation")]
    public staticinventoryBiosinformation biosinformation {
        get {
            return this.biosinformationField;
        }
        set {
            this.biosinformationField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("systeminfo")]
    public staticinventorySysteminfo systeminfo {
        get {
            return this.systeminfoField;
        }
        set {
            this.systeminfoField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("pnpdevice", typeof(staticinventoryPnpdevicesPnpdevice), IsNullable=false)]
    public staticinventoryPnpdevicesPnpdevice[] pnpdevices {
        get {
            return this.pnpdevicesField;
        }
        set {
            this.pnpdevicesField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("msi", typeof(staticinventoryMsisMsi), IsNullable=false)]
    public staticinventoryMsisMsi[] msis {
        get {
            return this.msisField;
        }
        set {
            this.msisField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("registrykey", typeof(staticinventoryRegistrykeysRegistrykey), IsNullable=false)]
    public staticinventoryRegistrykeysRegistrykey[] registrykeys {
        get {
            return this.registrykeysField;
        }
        set {
            this.registrykeysField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string icexecutableversion {
        get {
            return this.icexecutableversionField;
        }
        set {
            this.icexecutableversionField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string icapplicationname {
        get {
            return this.icapplicationnameField;
        }
        set {
            this.icapplicationnameField = value;
        }
    }
}
 
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class staticinventoryBiosinformation {
    
    private string versionField;
    
    /// <remarks/>
    public string version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
}
 
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class staticinventorySysteminfo {
    
    private string systemidField;
    
    private string svctagField;
    
    private string productnameField;
    
    private staticinventorySysteminfoOsidentification osidentificationField;
    
    /// <remarks/>
    public string systemid {
        get {
            return this.systemidField;
        }
        set {
            this.systemidField = value;
        }
    }
    
    /// <remarks/>
    public string svctag {
        get {
            return this.svctagField;
        }
        set {
            this.svctagField = value;
        }
    }
    
    /// <remarks/>
    public string productname {
        get {
            return this.productnameField;
        }
        set {
            this.productnameField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("osidentification")]
    public staticinventorySysteminfoOsidentification osidentification {
        get {
            return this.osidentificationField;
        }
        set {
            this.osidentificationField = value;
        }
    }
}
 
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class staticinventorySysteminfoOsidentification {
    
    private string nameField;
    
    private string architectureField;
    
    private string vendorField;
    
    private string majorversionField;
    
    private string minorversionField;
    
    private string spmajorversionField;
    
    private string spminorversionField;
    
    private string localeField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string architecture {
        get {
            return this.architectureField;
        }
        set {
            this.architectureField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string vendor {
        get {
            return this.vendorField;
        }
        set {
            this.vendorField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string majorversion {
        get {
            return this.majorversionField;
        }
        set {
            this.majorversionField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string minorversion {
        get {
            return this.minorversionField;
        }
        set {
            this.minorversionField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string spmajorversion {
        get {
            return this.spmajorversionField;
        }
        set {
            this.spmajorversionField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string spminorversion {
        get {
            return this.spminorversionField;
        }
        set {
            this.spminorversionField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string locale {
        get {
            return this.localeField;
        }
        set {
            this.localeField = value;
        }
    }
}
 
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class staticinventoryPnpdevicesPnpdevice {
    
    private string driverversionField;
    
    private string pnpidstringField;
    
    private staticinventoryPnpdevicesPnpdevicePciinfo[] pciinfoField;
    
    private string busField;
    
    private string deviceField;
    
    private string functionField;
    
    private string displayField;
    
    private string componentinstanceField;
    
    /// <remarks/>
    public string driverversion {
        get {
            return this.driverversionField;
        }
        set {
            this.driverversionField = value;
        }
    }
    
    /// <remarks/>
    public string pnpidstring {
        get {
            return this.pnpidstringField;
        }
        set {
            this.pnpidstringField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("pciinfo")]
    public staticinventoryPnpdevicesPnpdevicePciinfo[] pciinfo {
        get {
            return this.pciinfoField;
        }
        set {
            this.pciinfoField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string bus {
        get {
            return this.busField;
        }
        set {
            this.busField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string device {
        get {
            return this.deviceField;
        }
        set {
            this.deviceField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string function {
        get {
            return this.functionField;
        }
        set {
            this.functionField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string display {
        get {
            return this.displayField;
        }
        set {
            this.displayField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string componentinstance {
        get {
            return this.componentinstanceField;
        }
        set {
            this.componentinstanceField = value;
        }
    }
}
 
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class staticinventoryPnpdevicesPnpdevicePciinfo {
    
    private string deviceidField;
    
    private string vendoridField;
    
    private string subdeviceidField;
    
    private string subvendoridField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string deviceid {
        get {
            return this.deviceidField;
        }
        set {
            this.deviceidField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string vendorid {
        get {
            return this.vendoridField;
        }
        set {
            this.vendoridField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string subdeviceid {
        get {
            return this.subdeviceidField;
        }
        set {
            this.subdeviceidField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string subvendorid {
        get {
            return this.subvendoridField;
        }
        set {
            this.subvendoridField = value;
        }
    }
}
 
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class staticinventoryMsisMsi {
    
    private string identifyingnumberField;
    
    private string upgradecodeField;
    
    private string vendorField;
    
    private string nameField;
    
    private string versionField;
    
    private string captionField;
    
    /// <remarks/>
    public string identifyingnumber {
        get {
            return this.identifyingnumberField;
        }
        set {
            this.identifyingnumberField = value;
        }
    }
    
    /// <remarks/>
    public string upgradecode {
        get {
            return this.upgradecodeField;
        }
        set {
            this.upgradecodeField = value;
        }
    }
    
    /// <remarks/>
    public string vendor {
        get {
            return this.vendorField;
        }
        set {
            this.vendorField = value;
        }
    }
    
    /// <remarks/>
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    public string version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
    
    /// <remarks/>
    public string caption {
        get {
            return this.captionField;
        }
        set {
            this.captionField = value;
        }
    }
}
 
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class staticinventoryRegistrykeysRegistrykey {
    
    private string nameField;
    
    private string valueField;
    
    /// <remarks/>
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    public string value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}
 
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.torritix.com/openmanage/cm/2009/1/1/staticinventory.xsd", IsNullable=false)]
public class NewDataSet {
    
    private staticinventory[] itemsField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("staticinventory")]
    public staticinventory[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }
}
