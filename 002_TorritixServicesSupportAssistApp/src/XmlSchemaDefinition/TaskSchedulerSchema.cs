/*
 * XmlSerializer maps these classes onto the task XML, with taskType as the root and every type
 * placed in one namespace so each element is written and read in it. Triggers are declared as the
 * abstract base, and the element attributes tie the CalendarTrigger and ScheduleByWeek names to
 * their concrete classes. The principal's id and the actions' Context are an xs:ID and xs:IDREF
 * pair that links the actions to the account they run under.
 */
using System;
using System.Xml.Serialization;

// The Task Scheduler 2.0 task definition (schema namespace below), as XmlSerializer classes: the parts of
// the schema that the auto-update task uses.
namespace Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated
{
    /// <summary>
    /// A task definition (the root element Task)
    /// </summary>
    [XmlType(Namespace = TaskSchema.Namespace)]
    [XmlRoot("Task", Namespace = TaskSchema.Namespace, IsNullable = false)]
    public class taskType
    {
        /// <summary>
        /// A null section is left out of the XML by the serializer.
        /// </summary>
        public registrationInfoType RegistrationInfo { get; set; }

        public triggersType Triggers { get; set; }

        public settingsType Settings { get; set; }

        public principalsType Principals { get; set; }

        public actionsType Actions { get; set; }
    }

    /// <summary>
    /// The namespace of the task schema
    /// </summary>
    internal static class TaskSchema
    {
        /// <summary>
        /// Both the XmlRoot and every XmlType use this constant; reading only matches documents in
        /// this namespace.
        /// </summary>
        public const string Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task";
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class registrationInfoType
    {
        /// <summary>
        /// Serialized as an xs:dateTime.
        /// </summary>
        public DateTime Date { get; set; }

        public string Author { get; set; }

        public string Description { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class triggersType
    {
        /// <summary>
        /// Each array item becomes its own CalendarTrigger element, and only calendarTriggerType is
        /// mapped here.
        /// </summary>
        [XmlElement("CalendarTrigger", typeof(calendarTriggerType))]
        public triggerBaseType[] Items { get; set; }
    }

    /// <summary>
    /// XmlInclude makes the derived trigger type known to the serializer when the abstract base
    /// type is used.
    /// </summary>
    [XmlType(Namespace = TaskSchema.Namespace)]
    [XmlInclude(typeof(calendarTriggerType))]
    public abstract class triggerBaseType
    {
        public DateTime StartBoundary { get; set; }

        /// <summary>
        /// Written as "true" or "false"; value types are always written.
        /// </summary>
        public bool Enabled { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class calendarTriggerType : triggerBaseType
    {
        /// <summary>
        /// The schedule (only the weekly one is used)
        /// </summary>
        [XmlElement("ScheduleByWeek", typeof(weeklyScheduleType))]
        public object Item { get; set; }
    }

    /// <summary>
    /// Appears only as the ScheduleByWeek choice of a calendar trigger.
    /// </summary>
    [XmlType(Namespace = TaskSchema.Namespace)]
    public class weeklyScheduleType
    {
        /// <summary>
        /// A byte, so the interval can range only from 0 to 255.
        /// </summary>
        public byte WeeksInterval { get; set; }

        public daysOfWeekType DaysOfWeek { get; set; }
    }

    /// <summary>
    /// The week days of a weekly schedule: a day is chosen when its field is not null (an empty element)
    /// </summary>
    [XmlType(Namespace = TaskSchema.Namespace)]
    public class daysOfWeekType
    {
        /// <summary>
        /// Null days are omitted from the XML.
        /// </summary>
        public object Sunday { get; set; }

        public object Monday { get; set; }

        public object Tuesday { get; set; }

        public object Wednesday { get; set; }

        public object Thursday { get; set; }

        public object Friday { get; set; }

        public object Saturday { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class settingsType
    {
        /// <summary>
        /// None of these bools has a matching Specified flag, so every setting is written,
        /// including those left false.
        /// </summary>
        public bool AllowStartOnDemand { get; set; }

        public bool DisallowStartIfOnBatteries { get; set; }

        public bool StopIfGoingOnBatteries { get; set; }

        public bool AllowHardTerminate { get; set; }

        public bool StartWhenAvailable { get; set; }

        public bool RunOnlyIfNetworkAvailable { get; set; }

        public bool WakeToRun { get; set; }

        public bool Enabled { get; set; }

        public bool Hidden { get; set; }

        /// <summary>
        /// Null leaves out the whole IdleSettings element.
        /// </summary>
        public idleSettingsType IdleSettings { get; set; }

        /// <summary>
        /// An xs:duration, e.g. PT72H
        /// </summary>
        public string ExecutionTimeLimit { get; set; }

        /// <summary>
        /// A byte, as the interval is.
        /// </summary>
        public byte Priority { get; set; }

        public bool RunOnlyIfIdle { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class idleSettingsType
    {
        /// <summary>
        /// An xs:duration, e.g. PT0S
        /// </summary>
        public string Duration { get; set; }

        public bool StopOnIdleEnd { get; set; }

        /// <summary>
        /// Always written, like the other bools.
        /// </summary>
        public bool RestartOnIdle { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class principalsType
    {
        public principalType Principal { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class principalType
    {
        /// <summary>
        /// The enum's only member has the value 0, so a new principal defaults to InteractiveToken.
        /// </summary>
        public logonType LogonType { get; set; }

        public string GroupId { get; set; }

        /// <summary>
        /// Likewise, HighestAvailable is the default run level.
        /// </summary>
        public runLevelType RunLevel { get; set; }

        /// <summary>
        /// As an xs:ID it must be a valid XML name, and Actions.Context must refer to it.
        /// </summary>
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public enum logonType
    {
        InteractiveToken
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public enum runLevelType
    {
        HighestAvailable
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class actionsType
    {
        /// <summary>
        /// With no wrapper element, each item is written as its own Exec element directly under
        /// Actions.
        /// </summary>
        [XmlElement("Exec")]
        public execType[] Exec { get; set; }

        /// <summary>
        /// Holds the id of the principal that the actions run as.
        /// </summary>
        [XmlAttribute(DataType = "IDREF")]
        public string Context { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class execType
    {
        /// <summary>
        /// The program the task starts; null leaves the element out.
        /// </summary>
        public string Command { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }
    }
}
