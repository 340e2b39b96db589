namespace Torritix.Services.SupportAssist.DiagnosticDataProvider.Generated
{
    using System;
    using System.Xml.Serialization;

    // Classes of the diagnostics engine's logs: the system-info log (SysInfo: the device tree with
    // its properties) and the scan log (DiagInfo: test runs, the scripts run, software diagnostics).
    // Both are a DiagLog. Members are those 013, 033 and 039 read and set, named as the elements.

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class DiagLog
    {
        [XmlElement("DiagInfo")]
        public DiagInfoType[] DiagInfo { get; set; }

        [XmlArray("SysInfo")]
        [XmlArrayItem("Device", typeof(DeviceType), IsNullable = false)]
        public object[] SysInfo { get; set; }
    }

    [Serializable]
    public class DiagInfoType
    {
        [XmlElement("TestRun")]
        public TestRunType[] TestRun { get; set; }

        public TestsType Tests { get; set; }

        [XmlElement("SoftwareDiagnostic")]
        public SoftwareDiagnosticType[] SoftwareDiagnostic { get; set; }
    }

    /// <summary>
    /// The scripts and tests the run was asked for, by name (e.g. a scheduled scan script).
    /// </summary>
    [Serializable]
    public class TestsType
    {
        [XmlElement("Test", typeof(string))]
        public object[] Items { get; set; }
    }

    /// <summary>
    /// One test on one device: the test, the device, when it ran, its result and error codes, in
    /// document order; ItemsElementName names the element of each item.
    /// </summary>
    [Serializable]
    public class TestRunType
    {
        [XmlElement("Action", typeof(ActionType))]
        [XmlElement("CustomerErrorCode", typeof(string))]
        [XmlElement("Device", typeof(DeviceType))]
        [XmlElement("Test", typeof(TestType))]
        [XmlElement("TestResult", typeof(TestResultType))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType1[] ItemsElementName { get; set; }
    }

    [Serializable]
    [XmlType(IncludeInSchema = false)]
    public enum ItemsChoiceType1
    {
        Action,
        CustomerErrorCode,
        Device,
        Test,
        TestResult,
    }

    [Serializable]
    public class TestType
    {
        [XmlAttribute]
        public string GUID { get; set; }
    }

    /// <summary>
    /// The result as shown in the run's language, and in English (PASS, FAIL, USER ABORTED, ...).
    /// </summary>
    [Serializable]
    public class TestResultType
    {
        [XmlAttribute]
        public string EnglishResult { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class ActionType
    {
        public ActionTypeTime Time { get; set; }
    }

    [Serializable]
    public class ActionTypeTime
    {
        [XmlText]
        public DateTime Value { get; set; }
    }

    /// <summary>
    /// A device of the system and the devices under it; index identifies it across the logs.
    /// </summary>
    [Serializable]
    public class DeviceType
    {
        [XmlAttribute]
        public int index { get; set; }

        [XmlElement("DeviceType")]
        public DeviceTypeDeviceType DeviceType1 { get; set; }

        public DeviceTypeDescription Description { get; set; }

        [XmlElement("Capability")]
        public CapabilityType[] Capability { get; set; }

        [XmlElement("Property")]
        public PropertyType[] Property { get; set; }

        [XmlElement("Device")]
        public DeviceType[] Device { get; set; }
    }

    [Serializable]
    public class DeviceTypeDeviceType
    {
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class DeviceTypeDescription
    {
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class CapabilityType
    {
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class PropertyType
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlElement("Value")]
        public string[] Value { get; set; }

        [XmlElement("Property")]
        public PropertyType[] Property { get; set; }
    }

    [Serializable]
    public class SoftwareDiagnosticType
    {
        [XmlAttribute]
        public string GUID { get; set; }

        [XmlAttribute]
        public string name { get; set; }

        public TestResultType TestResult { get; set; }

        [XmlArrayItem("Issue", IsNullable = false)]
        public IssueType[] Issues { get; set; }

        [XmlArrayItem("FixAction", IsNullable = false)]
        public FixActionType[] FixActions { get; set; }
    }

    [Serializable]
    public class IssueType
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public StatusForFixActionType Status { get; set; }

        public IssueDataType IssueData { get; set; }
    }

    [Serializable]
    public class IssueDataType
    {
        [XmlArrayItem("Parameter", IsNullable = false)]
        public ParameterDefinitionType[] Parameters { get; set; }
    }

    [Serializable]
    public class ParameterDefinitionType
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class FixActionType
    {
        [XmlAttribute]
        public string GUID { get; set; }

        public string Description { get; set; }

        public string IssueNames { get; set; }

        public StatusForFixActionType Status { get; set; }
    }

    [Serializable]
    public enum StatusForFixActionType
    {
        Failed,
    }
}
