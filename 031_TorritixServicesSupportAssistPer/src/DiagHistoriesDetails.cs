using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// One row per device and test pair within a diagnostic run. Most fields are free-form strings
    /// copied from the run result.
    /// </summary>
    [Serializable]
    public class DiagHistoryDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// DiagHistories Details ID
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        /// Represents foreign key of diagHistory table
        /// </summary>
        public virtual DiagHistories diagHistory { get; set; }

        /// <summary>
        /// PNP device ID
        /// </summary>
        public virtual string DeviceId { get; set; }

        /// <summary>
        /// Parent device id of the device
        /// </summary>
        public virtual string ParentDeviceId { get; set; }

        /// <summary>
        /// Test name which was run against this device
        /// </summary>
        public virtual string TestName { get; set; }

        /// <summary>
        /// Device type
        /// </summary>
        public virtual string Type { get; set; }

        /// <summary>
        /// Description of the device
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// Device capabilities tags concatenated as string
        /// </summary>
        public virtual string Capabilities { get; set; }

        /// <summary>
        /// Device model tags concatenated as string
        /// </summary>
        public virtual string Model { get; set; }

        /// <summary>
        /// Device parent PID(product id) concatenated as string
        /// </summary>
        public virtual string ParentPID { get; set; }

        /// <summary>
        /// Device Manifactorer concatenated as string
        /// </summary>
        public virtual string Manufacturer { get; set; }

        /// <summary>
        /// Device category id concatenated as string
        /// </summary>
        public virtual string CatagoryId { get; set; }

        /// <summary>
        /// Device category concatenated as string
        /// </summary>
        public virtual string Category { get; set; }

        /// <summary>
        /// Device - script run key
        /// </summary>
        public virtual string ScriptKey { get; set; }

        /// <summary>
        /// Device - script run Name
        /// </summary>
        public virtual string ScriptName { get; set; }

        /// <summary>
        /// Device- script duration
        /// </summary>
        public virtual string Duration { get; set; }

        /// <summary>
        /// Device test run duration
        /// </summary>
        public virtual string TestDuration { get; set; }

        /// <summary>
        /// Device diag result file location
        /// </summary>
        public virtual string FullResultsLocation { get; set; }

        /// <summary>
        /// Overal device run result key
        /// </summary>
        public virtual string DeviceResultKey { get; set; }

        /// <summary>
        /// Overal device result
        /// </summary>
        public virtual string DeviceResult { get; set; }

        /// <summary>
        /// Current device's test run result key
        /// </summary>
        public virtual string TestResultKey { get; set; }

        /// <summary>
        /// Current device's test run result
        /// </summary>
        public virtual string TestResult { get; set; }

        /// <summary>
        /// Customer error code
        /// </summary>
        public virtual string CustomerErrorCode { get; set; }

        /// <summary>
        /// Set to True, if the device is identified as logic device
        /// For example, while running COM port test overall status is failed, but
        /// internal there will be 4 devices(2Com1, 2Com3, 2Com2, 2Com4) that can not be detected and test can fail
        /// Here replica devices (2Com1, 2Com3, 2Com2, 2Com4)fails due to comm port(LPT1 or COM3) that has been failed.
        /// Hence this key will be true by code
        /// </summary>
        public virtual string IsLogicalDevice { get; set; }
    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class DiagHistoryDetailsMap : ClassMap<DiagHistoryDetails>
    {
        public DiagHistoryDetailsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.DeviceId);
            this.Map(x => x.ParentDeviceId);
            this.Map(x => x.TestName);
            this.Map(x => x.Type);
            this.Map(x => x.Description);
            this.Map(x => x.Capabilities);
            this.Map(x => x.Model);
            this.Map(x => x.ParentPID);
            this.Map(x => x.Manufacturer);
            // The property keeps the spelling CatagoryId. Renaming it would change the default
            // column name and break existing databases.
            this.Map(x => x.CatagoryId);
            this.Map(x => x.Category);

            this.Map(x => x.ScriptKey);
            this.Map(x => x.ScriptName);
            this.Map(x => x.Duration);
            this.Map(x => x.TestDuration);
            this.Map(x => x.FullResultsLocation);

            this.Map(x => x.DeviceResultKey);
            this.Map(x => x.DeviceResult);

            this.Map(x => x.TestResultKey);
            this.Map(x => x.TestResult);

            this.Map(x => x.CustomerErrorCode);

            // Stored as a string rather than a bool, so any text the caller writes is kept as is.
            this.Map(x => x.IsLogicalDevice);

            // Eager link to the parent run. The foreign key column takes its default name from the
            // lower-case property diagHistory, so renaming the property changes the column.
            this.References(x => x.diagHistory).Not.LazyLoad();
        }
    }
}
