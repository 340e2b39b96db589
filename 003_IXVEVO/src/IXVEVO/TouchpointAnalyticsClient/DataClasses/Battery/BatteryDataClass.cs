/*
 * Holds one battery inventory and health snapshot that Newtonsoft.Json writes under short numeric
 * property keys, with two date fields passed through the client's own date converter. ID exposes
 * SerialNumber as the identity that IDetectable asks for. Equality and hashing are value-based
 * over every JSON-mapped property. Neither DateTime nor ClassVersion is included, so two snapshots
 * with the same readings compare equal even when they were taken at different times.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Json;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery
{
    [DataClassKey("7.2")]
    public class BatteryDataClass : DataClass, IDetectable
    {
        /// <summary>
        /// A constant version string that is not compared by Equals and not mixed into GetHashCode.
        /// </summary>
        public override string ClassVersion
        {
            get { return "4.0"; }
        }

        /// <summary>
        /// This timestamp is left out of Equals and GetHashCode, so samples taken at different
        /// moments with identical readings are equal.
        /// </summary>
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// Returns SerialNumber unchanged, so it is null whenever SerialNumber is null, and two
        /// batteries that report the same serial share one ID.
        /// </summary>
        public string ID
        {
            get { return SerialNumber; }
        }

        /// <summary>
        /// The wire names are number strings starting at "2". Renaming a C# property does not
        /// change the JSON, but editing a key string does.
        /// </summary>
        [JsonProperty("2")]
        public string Detected { get; set; }

        [JsonProperty("3")]
        public int SystemSupported { get; set; }

        [JsonProperty("4")]
        public int InstalledCount { get; set; }

        [JsonProperty("5")]
        public string BatteryInstance { get; set; }

        [JsonProperty("6")]
        public int TestResult { get; set; }

        [JsonProperty("7")]
        public string TestVersion { get; set; }

        [JsonProperty("8")]
        public int DesignCapacity { get; set; }

        [JsonProperty("9")]
        public int FullChargeCapacity { get; set; }

        [JsonProperty("10")]
        public int RemainingCapacity { get; set; }

        [JsonProperty("11")]
        public int MaxError { get; set; }

        [JsonProperty("12")]
        public int CycleCount { get; set; }

        [JsonProperty("13")]
        public int Temperature { get; set; }

        [JsonProperty("14")]
        public int Voltage { get; set; }

        [JsonProperty("15")]
        public int Current { get; set; }

        [JsonProperty("16")]
        public int DesignVoltage { get; set; }

        [JsonProperty("17")]
        public int StatusRegister { get; set; }

        [JsonProperty("18")]
        public int CellVoltage1 { get; set; }

        [JsonProperty("19")]
        public int CellVoltage2 { get; set; }

        [JsonProperty("20")]
        public int CellVoltage3 { get; set; }

        [JsonProperty("21")]
        public int CellVoltage4 { get; set; }

        [JsonProperty("22")]
        public string SerialNumber { get; set; }

        [JsonProperty("23")]
        public string Manufacturer { get; set; }

        [JsonProperty("24")]
        public string CTNumber { get; set; }

        [JsonProperty("25")]
        public string CTAssembly { get; set; }

        [JsonProperty("26")]
        public string CTRevision { get; set; }

        [JsonProperty("27")]
        public string CTSupplier { get; set; }

        /// <summary>
        /// This date is not nullable, so a value that was never set stays default(DateTime) rather
        /// than null. Equals compares it with DateTime.Equals.
        /// </summary>
        [JsonProperty("28"), JsonConverter(typeof(TouchpointAnalyticsClientDateTimeConverter))]
        public DateTime CTMfgWeek { get; set; }

        [JsonProperty("29")]
        public int ChargeRate { get; set; }

        [JsonProperty("30")]
        public int DischargeRate { get; set; }

        [JsonProperty("31")]
        public string Status { get; set; }

        [JsonProperty("32")]
        public string WarrStatus { get; set; }

        /// <summary>
        /// Unlike CTMfgWeek, this date is nullable, so a missing warranty date can be held as null.
        /// The lifted == in Equals treats two nulls as equal.
        /// </summary>
        [JsonProperty("33"), JsonConverter(typeof(TouchpointAnalyticsClientDateTimeConverter))]
        public DateTime? WarDate { get; set; }

        [JsonProperty("34")]
        public string AdapBattOptimizer { get; set; }

        [JsonProperty("35")]
        public string BatteryCare { get; set; }

        /// <summary>
        /// Compares every JSON-mapped property in declaration order. Strings use the static ordinal
        /// string.Equals, where null equals null, and numbers and dates use ==. It assumes other is
        /// non-null, which the public Equals ensures before calling it.
        /// </summary>
        protected bool Equals(BatteryDataClass other)
        {
            return string.Equals(Detected, other.Detected) && SystemSupported == other.SystemSupported && InstalledCount == other.InstalledCount && string.Equals(BatteryInstance, other.BatteryInstance) && TestResult == other.TestResult && string.Equals(TestVersion, other.TestVersion) && DesignCapacity == other.DesignCapacity && FullChargeCapacity == other.FullChargeCapacity && RemainingCapacity == other.RemainingCapacity && MaxError == other.MaxError && CycleCount == other.CycleCount && Temperature == other.Temperature && Voltage == other.Voltage && Current == other.Current && DesignVoltage == other.DesignVoltage && StatusRegister == other.StatusRegister && CellVoltage1 == other.CellVoltage1 && CellVoltage2 == other.CellVoltage2 && CellVoltage3 == other.CellVoltage3 && CellVoltage4 == other.CellVoltage4 && string.Equals(SerialNumber, other.SerialNumber) && string.Equals(Manufacturer, other.Manufacturer) && string.Equals(CTNumber, other.CTNumber) && string.Equals(CTAssembly, other.CTAssembly) && string.Equals(CTRevision, other.CTRevision) && string.Equals(CTSupplier, other.CTSupplier) && CTMfgWeek.Equals(other.CTMfgWeek) && ChargeRate == other.ChargeRate && DischargeRate == other.DischargeRate && string.Equals(Status, other.Status) && string.Equals(WarrStatus, other.WarrStatus) && WarDate == other.WarDate && string.Equals(AdapBattOptimizer, other.AdapBattOptimizer) && string.Equals(BatteryCare, other.BatteryCare);
        }

        /// <summary>
        /// Requires exactly the same runtime type, so an instance of a derived class never equals a
        /// BatteryDataClass even when all fields match, and equality stays symmetric.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((BatteryDataClass)obj);
        }

        /// <summary>
        /// Folds in the same fields that Equals compares, in the same order, by multiplying by 397
        /// and then XOR-ing. Unchecked lets the multiplication wrap on overflow instead of
        /// throwing, and null strings add 0. Example: Detected null gives 0, SystemSupported 1
        /// gives (0*397)^1 = 1, and InstalledCount 1 gives (1*397)^1 = 396.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Detected != null ? Detected.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ SystemSupported;
                hashCode = (hashCode * 397) ^ InstalledCount;
                hashCode = (hashCode * 397) ^ (BatteryInstance != null ? BatteryInstance.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ TestResult;
                hashCode = (hashCode * 397) ^ (TestVersion != null ? TestVersion.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DesignCapacity;
                hashCode = (hashCode * 397) ^ FullChargeCapacity;
                hashCode = (hashCode * 397) ^ RemainingCapacity;
                hashCode = (hashCode * 397) ^ MaxError;
                hashCode = (hashCode * 397) ^ CycleCount;
                hashCode = (hashCode * 397) ^ Temperature;
                hashCode = (hashCode * 397) ^ Voltage;
                hashCode = (hashCode * 397) ^ Current;
                hashCode = (hashCode * 397) ^ DesignVoltage;
                hashCode = (hashCode * 397) ^ StatusRegister;
                hashCode = (hashCode * 397) ^ CellVoltage1;
                hashCode = (hashCode * 397) ^ CellVoltage2;
                hashCode = (hashCode * 397) ^ CellVoltage3;
                hashCode = (hashCode * 397) ^ CellVoltage4;
                hashCode = (hashCode * 397) ^ (SerialNumber != null ? SerialNumber.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Manufacturer != null ? Manufacturer.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CTNumber != null ? CTNumber.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CTAssembly != null ? CTAssembly.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CTRevision != null ? CTRevision.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CTSupplier != null ? CTSupplier.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ CTMfgWeek.GetHashCode();
                hashCode = (hashCode * 397) ^ ChargeRate;
                hashCode = (hashCode * 397) ^ DischargeRate;
                hashCode = (hashCode * 397) ^ (Status != null ? Status.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (WarrStatus != null ? WarrStatus.GetHashCode() : 0);
                // GetHashCode on an empty Nullable<DateTime> returns 0, so WarDate needs no
                // explicit null check, unlike the string fields.
                hashCode = (hashCode * 397) ^ WarDate.GetHashCode();
                hashCode = (hashCode * 397) ^ (AdapBattOptimizer != null ? AdapBattOptimizer.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (BatteryCare != null ? BatteryCare.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
