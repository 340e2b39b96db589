/*
 * Represents one device change event, both as sent in a payload and as persisted in JSON between
 * send attempts. Json.NET uses the attribute names when serializing, writes the get-only
 * ClassVersion too, and skips ID. Equality, hashing and ordering let records be compared by
 * content and by timestamp.
 */
using System;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Providers
{
    public class PnPDeviceDataClass
    {
        /// <summary>
        /// Generated UTC time in yyyyMMdd'T'HHmmss format
        /// </summary>
        public string DateTime { get; set; }

        /// <summary>
        /// Constant; it is written to JSON but never set from it.
        /// </summary>
        public string ClassVersion { get { return "1.0"; } }
        /// <summary>
        /// The defaults of MTR here and 1 below remain when JSON lacks these fields or the creator
        /// does not set them.
        /// </summary>
        [JsonPropertyAttribute("ApplicationType")]
        public string ApplicationType { get; set; } = "MTR";

        /// <summary>
        /// Alias for DevicePnPID that is kept out of JSON; GetMissingParent matches on it.
        /// </summary>
        [JsonIgnore]
        public string ID { get { return DevicePnPID; } }

        [JsonPropertyAttribute("PeripheralType")]
        public int PeripheralType { get; set; } = 1;

        [JsonPropertyAttribute("DevicePnPID")]
        public string DevicePnPID { get; set; }

        [JsonPropertyAttribute("DeviceName")]
        public string DeviceName { get; set; }

        [JsonPropertyAttribute("Detected")]
        public string Detected { get; set; }

        [JsonPropertyAttribute("PnPDeviceClass")]
        public string PnPDeviceClass { get; set; }

        [JsonPropertyAttribute("Manufacturer")]
        public string Manufacturer { get; set; }

        [JsonPropertyAttribute("HardwareID")]
        public string HardwareID { get; set; }

        [JsonPropertyAttribute("DeviceService")]
        public string DeviceService { get; set; }

        [JsonPropertyAttribute("DeviceConfigurationError")]
        public int DeviceConfigurationError { get; set; }

        [JsonPropertyAttribute("DeviceStatus")]
        public string DeviceStatus { get; set; }

        [JsonPropertyAttribute("ParentPnPID")]
        public string ParentPnPID { get; set; }

        [JsonPropertyAttribute("ClassGuid")]
        public string ClassGuid { get; set; }
      
        public override string ToString()
        {
            return ClassVersion + "; " + Detected + "; " + DeviceName + "; " + DevicePnPID + "; " + DeviceService + "; " + DeviceConfigurationError + "; " + DeviceStatus;
        }

        /// <summary>
        /// Compares seven fields, DateTime among them. ParentPnPID, HardwareID, Manufacturer and
        /// the type fields are ignored, so records that differ only there count as equal.
        /// </summary>
        protected bool Equals(PnPDeviceDataClass other)
        {
            return string.Equals(Detected, other.Detected) && string.Equals(DeviceName, other.DeviceName) && string.Equals(DevicePnPID, other.DevicePnPID) 
                && string.Equals(DateTime, other.DateTime) && string.Equals(DeviceService, other.DeviceService) && DeviceConfigurationError == other.DeviceConfigurationError && string.Equals(DeviceStatus, other.DeviceStatus);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type check, so an instance of a derived type never equals a base instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PnPDeviceDataClass) obj);
        }
        /// <summary>
        /// Combines six of the seven fields that Equals uses, leaving out DateTime. Equal records
        /// still hash alike, while records that differ only in time share a hash. The unchecked
        /// block lets the multiplications wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Detected.GetHashCode() * 397) ^ (DeviceName != null ? DeviceName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DevicePnPID != null ? DevicePnPID.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DeviceService != null ? DeviceService.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DeviceConfigurationError;
                hashCode = (hashCode * 397) ^ (DeviceStatus != null ? DeviceStatus.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// String comparison of the fixed-width timestamps, which follows time order. A null
        /// DateTime on this record throws.
        /// </summary>
        public int CompareTo(PnPDeviceDataClass obj)
        {
            return DateTime.CompareTo(obj.DateTime);
        }

        /// <summary>
        /// Any object of another type sorts as -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj.GetType() != typeof(PnPDeviceDataClass))
                return -1;
            return CompareTo((PnPDeviceDataClass) obj);
        }
    }
}
