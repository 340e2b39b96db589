/*
 * Bundles two messages about a system with the modified date used to find the latest response. The
 * device list carries a job id, a duration, two result locations and a tree of devices. The
 * diagnostics list carries top-level scripts and categories, and each category lists devices with
 * their scripts. Devices nest through Device.Devices, and properties nest through
 * Property.Properties.
 */
using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel
{
    [Serializable]
    public class SystemInformation
    {
        /// <summary>
        /// This will have the device list message.
        /// </summary>
        public DeviceListMessage DeviceListMessage { get; set; }

        /// <summary>
        /// DiagsListMessage will handle the diagnostic list messages.
        /// </summary>
        public DiagsListMessage DiagsListMessage { get; set; }

        /// <summary>
        /// Indicates the modifed date for the response.
        /// This is used to identify the last response and show the data according to that last response.
        /// </summary>
        public DateTime ModifiedDate { get; set; }  
    }

    #region Device List Class
    public class DeviceListMessage
    {
        public string JobID { get; set; }

        public int Duration { get; set; }

        public string FullResultsLocation { get; set; }

        public string FilteredResultsLocation { get; set; }

        public List<Device> Devices { get; set; }
    }
    #endregion

    #region Diagnostics List Class
    public class DiagsListMessage
    {
        public string JobID { get; set; }

        public int Duration { get; set; }

        public List<SystemScript> Scripts { get; set; }

        public List<DiagCategory> DiagCategories { get; set; }
    } 
    #endregion

    #region DeviceListMessage Class
    /// <summary>
    /// Holds a key, name and value with a single string value, unlike Property, whose value is a
    /// list.
    /// </summary>
    public class ChildProperties
    {
        public string key { get; set; }

        public string name { get; set; }

        public string value { get; set; }
    }

    public class Property
    {
        public string key { get; set; }

        public string name { get; set; }

        /// <summary>
        /// value is a list of strings, so one key can carry several values.
        /// </summary>
        public List<string> value { get; set; }

        /// <summary>
        /// Child properties recurse to any depth, and this list stays null unless set.
        /// </summary>
        public List<Property> Properties { get; set; }
    }

    public class Device
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Description { get; set; }

        public List<string> Capabilities { get; set; }

        public string DeviceID { get; set; }

        public List<Property> Properties { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string PPID { get; set; }

        /// <summary>
        /// Child devices have the same type, so each device can hold a subtree under
        /// DeviceListMessage.Devices.
        /// </summary>
        public List<Device> Devices { get; set; }
    }

    #endregion

    #region DiagsListMessage Class
    /// <summary>
    /// Has the fields of Script plus DurationEstimate; the top-level script list uses this form,
    /// while the per-device lists use Script.
    /// </summary>
    public class SystemScript
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public string Interactive { get; set; }

        public string DurationEstimate { get; set; }
    }

    public class Script
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public string Interactive { get; set; }
    }

    /// <summary>
    /// Devices is a separate class from Device: it pairs a device id with the scripts offered for
    /// that device inside a DiagCategory.
    /// </summary>
    public class Devices
    {
        public string DeviceID { get; set; }

        public List<Script> Scripts { get; set; }
    }

    /// <summary>
    /// Pairs a CategoryID and its Category text with the devices in that category and their
    /// scripts.
    /// </summary>
    public class DiagCategory
    {
        public string CategoryID { get; set; }

        public string Category { get; set; }

        public List<Devices> Devices { get; set; }
    }
    #endregion
}
