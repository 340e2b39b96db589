/*
 * Holds one battery reading captured by BatteryMonitor when a time trigger or a power-mode trigger
 * fires. It also carries two integer codes that record which trigger and which power mode produced
 * the reading. Most readings are nullable ints, so an individual value can be null. Equals
 * compares every reading and both codes but not DateTime. GetHashCode mixes only a subset of those
 * fields, which still keeps equal objects hashing equal.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery.V2
{
    [DataClassKey("7.58")]
    public class BatteryMonitorDataClass : MonitorDataClass
    {
        public override string ClassVersion
        {
            get { return "1.0"; }
        }

        public override DateTime DateTime { get; set; }

        [JsonProperty("3")]
        public string BatteryCTNumber { get; set; }

        [JsonProperty("4")]
        public string BatterySerialNumber { get; set; }

        [JsonProperty("5")]
        public int? BatteryFullChargeCapacity { get; set; }

        [JsonProperty("6")]
        public int? BatteryRemainingChargeCapacity { get; set; }

        [JsonProperty("7")]
        public int? BatteryCurrent { get; set; }

        [JsonProperty("8")]
        public int? BatteryVoltage { get; set; }

        [JsonProperty("9")]
        public int? BatteryTemperature { get; set; }

        [JsonProperty("10")]
        public int? BatteryCycleCount { get; set; }

        [JsonProperty("11")]
        public int? BatteryChargeRate { get; set; }

        [JsonProperty("12")]
        public int? BatteryDischargeRate { get; set; }

        [JsonProperty("13")]
        public int? BatteryMaxError { get; set; }

        /// <summary>
        /// Cell voltages are carried as one string rather than as separate numbers, so Equals
        /// compares them as text.
        /// </summary>
        [JsonProperty("14")]
        public string BatteryCellVoltages { get; set; }

        [JsonProperty("15")]
        public int? BatteryStatusRegister { get; set; }

        [JsonProperty("16")]
        public int? BatteryChargeState { get; set; }

        /// <summary>
        /// BatteryMonitor sets this to 1 for a time trigger, 2 for an AC-to-DC switch, 3 for a
        /// DC-to-AC switch and -1 for anything else.
        /// </summary>
        [JsonProperty("17")]
        public int EventTrigger { get; set; }

        /// <summary>
        /// BatteryMonitor sets this to 0 for a time trigger, 1 for StatusChange, 2 for Resume, 3
        /// for Suspend and -1 when POWER_MODE does not parse.
        /// </summary>
        [JsonProperty("18")]
        public int EventPowerMode { get; set; }

        protected bool Equals(BatteryMonitorDataClass otherDataClass)
        {
            return string.Equals(this.BatteryCTNumber, otherDataClass.BatteryCTNumber) &&
                   string.Equals(this.BatterySerialNumber, otherDataClass.BatterySerialNumber) &&
                   this.BatteryFullChargeCapacity == otherDataClass.BatteryFullChargeCapacity &&
                   this.BatteryRemainingChargeCapacity == otherDataClass.BatteryRemainingChargeCapacity &&
                   this.BatteryCurrent == otherDataClass.BatteryCurrent &&
                   this.BatteryVoltage == otherDataClass.BatteryVoltage &&
                   this.BatteryTemperature == otherDataClass.BatteryTemperature &&
                   this.BatteryCycleCount == otherDataClass.BatteryCycleCount &&
                   this.BatteryChargeRate == otherDataClass.BatteryChargeRate &&
                   this.BatteryDischargeRate == otherDataClass.BatteryDischargeRate &&
                   this.BatteryMaxError == otherDataClass.BatteryMaxError &&
                   string.Equals(this.BatteryCellVoltages, otherDataClass.BatteryCellVoltages) &&
                   this.BatteryStatusRegister == otherDataClass.BatteryStatusRegister &&
                   this.BatteryChargeState == otherDataClass.BatteryChargeState &&
                   this.EventTrigger == otherDataClass.EventTrigger &&
                   this.EventPowerMode == otherDataClass.EventPowerMode;
        }

        /// <summary>
        /// The exact runtime-type check means instances of a derived class never equal an instance
        /// of this class.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return this.Equals((BatteryMonitorDataClass)obj);
        }

        /// <summary>
        /// Hashes only CTNumber, SerialNumber, ChargeState and the two event codes. Equals also
        /// compares each of these, so equal objects still hash equal, while readings such as
        /// voltage or current affect only equality.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = this.BatteryCTNumber != null ?
                            this.BatteryCTNumber.GetHashCode() : 0;

                hash = (hash * 397) ^
                       (this.BatterySerialNumber != null ?
                        this.BatterySerialNumber.GetHashCode() : 0);

                // An empty nullable int already returns 0 from GetHashCode, so this null check
                // gives the same result as calling it directly.
                hash = (hash * 397) ^
                       (this.BatteryChargeState != null ?
                        this.BatteryChargeState.GetHashCode() : 0);

                hash = (hash * 397) ^ this.EventTrigger;
                hash = (hash * 397) ^ this.EventPowerMode;

                return hash;
            }
        }
    }
}
