#pragma warning disable 1591
namespace Torritix.Services.SupportAssist.TechDirectServer.TechDirectServiceReference {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SupportAssistDispatchInfo", Namespace="http://www.dosd.torritix.com/")]
    [System.SerializableAttribute()]
    public partial class SupportAssistDispatchInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string serviceTagField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string primaryContactNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string primaryContactPhoneField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string primaryContactEmailField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string alternativeContactNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string alternativeContactPhoneField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private AddressInfo shipToAddressField;
        
        private System.Nullable<bool> requestCompleteCareField;
        
        private System.Nullable<bool> requestReturnToDepotField;
        
        private System.Nullable<bool> requestOnSiteTechnicianField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string referencePONumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string troubleshootingNoteField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private PartInfo[] partsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string fUSidField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ePSAValidationCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ePSACodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string notesField;
        
        private System.Nullable<System.DateTime> customerArrangedDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string primaryContactPhoneExtField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string alternativeContactPhoneExtField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string deltaQueueField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string deltaAlertIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string deltaSourceIDField;
        
        private System.Nullable<bool> autoDispatchField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string ServiceTag {
            get {
                return this.serviceTagField;
            }
            set {
                if ((object.ReferenceEquals(this.serviceTagField, value) != true)) {
                    this.serviceTagField = value;
                    this.RaisePropertyChanged("ServiceTag");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string PrimaryContactName {
            get {
                return this.primaryContactNameField;
            }
            set {
                if ((object.ReferenceEquals(this.primaryContactNameField, value) != true)) {
                    this.primaryContactNameField = value;
                    this.RaisePropertyChanged("PrimaryContactName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string PrimaryContactPhone {
            get {
                return this.primaryContactPhoneField;
            }
            set {
                if ((object.ReferenceEquals(this.primaryContactPhoneField, value) != true)) {
                    this.primaryContactPhoneField = value;
                    this.RaisePropertyChanged("PrimaryContactPhone");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string PrimaryContactEmail {
            get {
                return this.primaryContactEmailField;
            }
            set {
                if ((object.ReferenceEquals(this.primaryContactEmailField, value) != true)) {
                    this.primaryContactEmailField = value;
                    this.RaisePropertyChanged("PrimaryContactEmail");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string AlternativeContactName {
            get {
                return this.alternativeContactNameField;
            }
            set {
                if ((object.ReferenceEquals(this.alternativeContactNameField, value) != true)) {
                    this.alternativeContactNameField = value;
                    this.RaisePropertyChanged("AlternativeContactName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string AlternativeContactPhone {
            get {
                return this.alternativeContactPhoneField;
            }
            set {
                if ((object.ReferenceEquals(this.alternativeContactPhoneField, value) != true)) {
                    this.alternativeContactPhoneField = value;
                    this.RaisePropertyChanged("AlternativeContactPhone");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public AddressInfo ShipToAddress {
            get {
                return this.shipToAddressField;
            }
            set {
                if ((object.ReferenceEquals(this.shipToAddressField, value) != true)) {
                    this.shipToAddressField = value;
                    this.RaisePropertyChanged("ShipToAddress");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=7)]
        public System.Nullable<bool> RequestCompleteCare {
            get {
                return this.requestCompleteCareField;
            }
            set {
                if ((this.requestCompleteCareField.Equals(value) != true)) {
                    this.requestCompleteCareField = value;
                    this.RaisePropertyChanged("RequestCompleteCare");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=8)]
        public System.Nullable<bool> RequestReturnToDepot {
            get {
                return this.requestReturnToDepotField;
            }
            set {
                if ((this.requestReturnToDepotField.Equals(value) != true)) {
                    this.requestReturnToDepotField = value;
                    this.RaisePropertyChanged("RequestReturnToDepot");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=9)]
        public System.Nullable<bool> RequestOnSiteTechnician {
            get {
                return this.requestOnSiteTechnicianField;
            }
            set {
                if ((this.requestOnSiteTechnicianField.Equals(value) != true)) {
                    this.requestOnSiteTechnicianField = value;
                    this.RaisePropertyChanged("RequestOnSiteTechnician");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=10)]
        public string ReferencePONumber {
            get {
                return this.referencePONumberField;
            }
            set {
                if ((object.ReferenceEquals(this.referencePONumberField, value) != true)) {
                    this.referencePONumberField = value;
                    this.RaisePropertyChanged("ReferencePONumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=11)]
        public string TroubleshootingNote {
            get {
                return this.troubleshootingNoteField;
            }
            set {
                if ((object.ReferenceEquals(this.troubleshootingNoteField, value) != true)) {
                    this.troubleshootingNoteField = value;
                    this.RaisePropertyChanged("TroubleshootingNote");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=12)]
        public PartInfo[] Parts {
            get {
                return this.partsField;
            }
            set {
                if ((object.ReferenceEquals(this.partsField, value) != true)) {
                    this.partsField = value;
                    this.RaisePropertyChanged("Parts");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=13)]
        public string FUSid {
            get {
                return this.fUSidField;
            }
            set {
                if ((object.ReferenceEquals(this.fUSidField, value) != true)) {
                    this.fUSidField = value;
                    this.RaisePropertyChanged("FUSid");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=14)]
        public string ePSAValidationCode {
            get {
                return this.ePSAValidationCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.ePSAValidationCodeField, value) != true)) {
                    this.ePSAValidationCodeField = value;
                    this.RaisePropertyChanged("ePSAValidationCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=15)]
        public string ePSACode {
            get {
                return this.ePSACodeField;
            }
            set {
                if ((object.ReferenceEquals(this.ePSACodeField, value) != true)) {
                    this.ePSACodeField = value;
                    this.RaisePropertyChanged("ePSACode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=16)]
        public string Notes {
            get {
                return this.notesField;
            }
            set {
                if ((object.ReferenceEquals(this.notesField, value) != true)) {
                    this.notesField = value;
                    this.RaisePropertyChanged("Notes");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=17)]
        public System.Nullable<System.DateTime> CustomerArrangedDate {
            get {
                return this.customerArrangedDateField;
            }
            set {
                if ((this.customerArrangedDateField.Equals(value) != true)) {
                    this.customerArrangedDateField = value;
                    this.RaisePropertyChanged("CustomerArrangedDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=18)]
        public string PrimaryContactPhoneExt {
            get {
                return this.primaryContactPhoneExtField;
            }
            set {
                if ((object.ReferenceEquals(this.primaryContactPhoneExtField, value) != true)) {
                    this.primaryContactPhoneExtField = value;
                    this.RaisePropertyChanged("PrimaryContactPhoneExt");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=19)]
        public string AlternativeContactPhoneExt {
            get {
                return this.alternativeContactPhoneExtField;
            }
            set {
                if ((object.ReferenceEquals(this.alternativeContactPhoneExtField, value) != true)) {
                    this.alternativeContactPhoneExtField = value;
                    this.RaisePropertyChanged("AlternativeContactPhoneExt");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=20)]
        public string DeltaQueue {
            get {
                return this.deltaQueueField;
            }
            set {
                if ((object.ReferenceEquals(this.deltaQueueField, value) != true)) {
                    this.deltaQueueField = value;
                    this.RaisePropertyChanged("DeltaQueue");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=21)]
        public string DeltaAlertID {
            get {
                return this.deltaAlertIDField;
            }
            set {
                if ((object.ReferenceEquals(this.deltaAlertIDField, value) != true)) {
                    this.deltaAlertIDField = value;
                    this.RaisePropertyChanged("DeltaAlertID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=22)]
        public string DeltaSourceID {
            get {
                return this.deltaSourceIDField;
            }
            set {
                if ((object.ReferenceEquals(this.deltaSourceIDField, value) != true)) {
                    this.deltaSourceIDField = value;
                    this.RaisePropertyChanged("DeltaSourceID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=23)]
        public System.Nullable<bool> AutoDispatch {
            get {
                return this.autoDispatchField;
            }
            set {
                if ((this.autoDispatchField.Equals(value) != true)) {
                    this.autoDispatchField = value;
                    this.RaisePropertyChanged("AutoDispatch");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AddressInfo", Namespace="http://www.dosd.torritix.com/")]
    [System.SerializableAttribute()]
    public partial class AddressInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string addressBookNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string countryISOCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string cityField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string stateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string zipPostalCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string addressLine1Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string addressLine2Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string addressLine3Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string addressLine4Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string timeZoneField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string AddressBookName {
            get {
                return this.addressBookNameField;
            }
            set {
                if ((object.ReferenceEquals(this.addressBookNameField, value) != true)) {
                    this.addressBookNameField = value;
                    this.RaisePropertyChanged("AddressBookName");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string CountryISOCode {
            get {
                return this.countryISOCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.countryISOCodeField, value) != true)) {
                    this.countryISOCodeField = value;
                    this.RaisePropertyChanged("CountryISOCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string City {
            get {
                return this.cityField;
            }
            set {
                if ((object.ReferenceEquals(this.cityField, value) != true)) {
                    this.cityField = value;
                    this.RaisePropertyChanged("City");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string State {
            get {
                return this.stateField;
            }
            set {
                if ((object.ReferenceEquals(this.stateField, value) != true)) {
                    this.stateField = value;
                    this.RaisePropertyChanged("State");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string ZipPostalCode {
            get {
                return this.zipPostalCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.zipPostalCodeField, value) != true)) {
                    this.zipPostalCodeField = value;
                    this.RaisePropertyChanged("ZipPostalCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string AddressLine1 {
            get {
                return this.addressLine1Field;
            }
            set {
                if ((object.ReferenceEquals(this.addressLine1Field, value) != true)) {
                    this.addressLine1Field = value;
                    this.RaisePropertyChanged("AddressLine1");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string AddressLine2 {
            get {
                return this.addressLine2Field;
            }
            set {
                if ((object.ReferenceEquals(this.addressLine2Field, value) != true)) {
                    this.addressLine2Field = value;
                    this.RaisePropertyChanged("AddressLine2");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string AddressLine3 {
            get {
                return this.addressLine3Field;
            }
            set {
                if ((object.ReferenceEquals(this.addressLine3Field, value) != true)) {
                    this.addressLine3Field = value;
                    this.RaisePropertyChanged("AddressLine3");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string AddressLine4 {
            get {
                return this.addressLine4Field;
            }
            set {
                if ((object.ReferenceEquals(this.addressLine4Field, value) != true)) {
                    this.addressLine4Field = value;
                    this.RaisePropertyChanged("AddressLine4");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=9)]
        public string TimeZone {
            get {
                return this.timeZoneField;
            }
            set {
                if ((object.ReferenceEquals(this.timeZoneField, value) != true)) {
                    this.timeZoneField = value;
                    this.RaisePropertyChanged("TimeZone");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SupportAssistCreateDispatchResult", Namespace="http://www.dosd.torritix.com/")]
    [System.SerializableAttribute()]
    public partial class SupportAssistCreateDispatchResult : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string responseStatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private SupportAssistCreateDispatchResponse responseField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string responseStatus {
            get {
                return this.responseStatusField;
            }
            set {
                if ((object.ReferenceEquals(this.responseStatusField, value) != true)) {
                    this.responseStatusField = value;
                    this.RaisePropertyChanged("responseStatus");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public SupportAssistCreateDispatchResponse response {
            get {
                return this.responseField;
            }
            set {
                if ((object.ReferenceEquals(this.responseField, value) != true)) {
                    this.responseField = value;
                    this.RaisePropertyChanged("response");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SupportAssistCreateDispatchResponse", Namespace="http://www.dosd.torritix.com/")]
    [System.SerializableAttribute()]
    public partial class SupportAssistCreateDispatchResponse : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string responseFieldField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string wOCodeField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string responseField {
            get {
                return this.responseFieldField;
            }
            set {
                if ((object.ReferenceEquals(this.responseFieldField, value) != true)) {
                    this.responseFieldField = value;
                    this.RaisePropertyChanged("responseField");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string WOCode {
            get {
                return this.wOCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.wOCodeField, value) != true)) {
                    this.wOCodeField = value;
                    this.RaisePropertyChanged("WOCode");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SupportAssistCreateTechSupportCaseRequest", Namespace="http://www.dosd.torritix.com/")]
    [System.SerializableAttribute()]
    public partial class SupportAssistCreateTechSupportCaseRequest : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string serviceTagField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string incidentTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string oSTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string priorityField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string caseNotesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string firstNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string lastNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string phoneField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string emailField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string addressLine1Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string addressLine2Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string addressLine3Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string addressLine4Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string cityField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string stateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string zipField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string countryCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string fUSidField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string deltaQueueField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string deltaAlertIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string deltaSourceIDField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string ServiceTag {
            get {
                return this.serviceTagField;
            }
            set {
                if ((object.ReferenceEquals(this.serviceTagField, value) != true)) {
                    this.serviceTagField = value;
                    this.RaisePropertyChanged("ServiceTag");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string IncidentType {
            get {
                return this.incidentTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.incidentTypeField, value) != true)) {
                    this.incidentTypeField = value;
                    this.RaisePropertyChanged("IncidentType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string OSType {
            get {
                return this.oSTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.oSTypeField, value) != true)) {
                    this.oSTypeField = value;
                    this.RaisePropertyChanged("OSType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Priority {
            get {
                return this.priorityField;
            }
            set {
                if ((object.ReferenceEquals(this.priorityField, value) != true)) {
                    this.priorityField = value;
                    this.RaisePropertyChanged("Priority");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string CaseNotes {
            get {
                return this.caseNotesField;
            }
            set {
                if ((object.ReferenceEquals(this.caseNotesField, value) != true)) {
                    this.caseNotesField = value;
                    this.RaisePropertyChanged("CaseNotes");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string FirstName {
            get {
                return this.firstNameField;
            }
            set {
                if ((object.ReferenceEquals(this.firstNameField, value) != true)) {
                    this.firstNameField = value;
                    this.RaisePropertyChanged("FirstName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string LastName {
            get {
                return this.lastNameField;
            }
            set {
                if ((object.ReferenceEquals(this.lastNameField, value) != true)) {
                    this.lastNameField = value;
                    this.RaisePropertyChanged("LastName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                if ((object.ReferenceEquals(this.phoneField, value) != true)) {
                    this.phoneField = value;
                    this.RaisePropertyChanged("Phone");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string Email {
            get {
                return this.emailField;
            }
            set {
                if ((object.ReferenceEquals(this.emailField, value) != true)) {
                    this.emailField = value;
                    this.RaisePropertyChanged("Email");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=9)]
        public string AddressLine1 {
            get {
                return this.addressLine1Field;
            }
            set {
                if ((object.ReferenceEquals(this.addressLine1Field, value) != true)) {
                    this.addressLine1Field = value;
                    this.RaisePropertyChanged("AddressLine1");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=10)]
        public string AddressLine2 {
            get {
                return this.addressLine2Field;
            }
            set {
                if ((object.ReferenceEquals(this.addressLine2Field, value) != true)) {
                    this.addressLine2Field = value;
                    this.RaisePropertyChanged("AddressLine2");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=11)]
        public string AddressLine3 {
            get {
                return this.addressLine3Field;
            }
            set {
                if ((object.ReferenceEquals(this.addressLine3Field, value) != true)) {
                    this.addressLine3Field = value;
                    this.RaisePropertyChanged("AddressLine3");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=12)]
        public string AddressLine4 {
            get {
                return this.addressLine4Field;
            }
            set {
                if ((object.ReferenceEquals(this.addressLine4Field, value) != true)) {
                    this.addressLine4Field = value;
                    this.RaisePropertyChanged("AddressLine4");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=13)]
        public string City {
            get {
                return this.cityField;
            }
            set {
                if ((object.ReferenceEquals(this.cityField, value) != true)) {
                    this.cityField = value;
                    this.RaisePropertyChanged("City");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=14)]
        public string State {
            get {
                return this.stateField;
            }
            set {
                if ((object.ReferenceEquals(this.stateField, value) != true)) {
                    this.stateField = value;
                    this.RaisePropertyChanged("State");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=15)]
        public string Zip {
            get {
                return this.zipField;
            }
            set {
                if ((object.ReferenceEquals(this.zipField, value) != true)) {
                    this.zipField = value;
                    this.RaisePropertyChanged("Zip");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=16)]
        public string CountryCode {
            get {
                return this.countryCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.countryCodeField, value) != true)) {
                    this.countryCodeField = value;
                    this.RaisePropertyChanged("CountryCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=17)]
        public string FUSid {
            get {
                return this.fUSidField;
            }
            set {
                if ((object.ReferenceEquals(this.fUSidField, value) != true)) {
                    this.fUSidField = value;
                    this.RaisePropertyChanged("FUSid");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=18)]
        public string DeltaQueue {
            get {
                return this.deltaQueueField;
            }
            set {
                if ((object.ReferenceEquals(this.deltaQueueField, value) != true)) {
                    this.deltaQueueField = value;
                    this.RaisePropertyChanged("DeltaQueue");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=19)]
        public string DeltaAlertID {
            get {
                return this.deltaAlertIDField;
            }
            set {
                if ((object.ReferenceEquals(this.deltaAlertIDField, value) != true)) {
                    this.deltaAlertIDField = value;
                    this.RaisePropertyChanged("DeltaAlertID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=20)]
        public string DeltaSourceID {
            get {
                return this.deltaSourceIDField;
            }
            set {
                if ((object.ReferenceEquals(this.deltaSourceIDField, value) != true)) {
                    this.deltaSourceIDField = value;
                    this.RaisePropertyChanged("DeltaSourceID");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
#pragma warning restore 1591
