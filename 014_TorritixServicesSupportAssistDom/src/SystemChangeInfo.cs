/*
 * Shapes a report of system changes for one date and status. It holds lists of startup program and
 * service changes, software programs added, removed or changed, and hardware added or removed.
 * Hardware entries nest: each HardwareAdded can hold a tree of Propertiesx and a list of HwDevice,
 * whose own properties form a recursive HwDeviceProperties tree.
 */
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel
{
    public class State
    {
        public string Code { get; set; }

        public string Description { get; set; }
    }

    public class StartupProgramsChange
    {
        public string ProgramName { get; set; }

        public string ProgramStatus { get; set; }
    }

    public class ServiceChange
    {
        public string ServiceName { get; set; }

        public string ServiceStatus { get; set; }
    }

    public class ProgramsProperty
    {
        public string LocalizedName { get; set; }
        public string Value { get; set; }
    }

    public class ProgramsAdded
    {
        public string ProgramName { get; set; }
        /// <summary>
        /// Each program carries its details as pairs of localized name and value.
        /// </summary>
        public List<ProgramsProperty> Properties { get; set; }
    }

    public class SoftwareChanges
    {
        /// <summary>
        /// All three lists use ProgramsAdded as their element type, so removed and changed programs
        /// have the same shape as added ones.
        /// </summary>
        public List<ProgramsAdded> ProgramsAdded { get; set; }

        public List<ProgramsAdded> ProgramsRemoved { get; set; }

        public List<ProgramsAdded> ProgramsChanged { get; set; }
    }

    public class Propertiesx
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Properties nest recursively, and the child lists stay null unless set, so code that
        /// walks this tree must stop at null or empty lists.
        /// </summary>
        public List<Propertiesx> Properties { get; set; }
    }

    public class HardwareAdded
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public List<string> Capabilities { get; set; }
        public string DeviceID { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public List<Propertiesx> Properties { get; set; }
        public List<HwDevice> Devices { get; set; }
    }

    public class HwDevice
    {
        /// <summary>
        /// ID can be set only from within HwDevice or a derived type, so outside code can read it
        /// but not assign it.
        /// </summary>
        public long ID { get; protected set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string Capabilities { get; set; }
        public string DeviceGUID { get; set; }
        public string HadwareChangeType { get; set; }
        public List<HwDeviceProperties> HwDeviceProperties { get; set; }
    }

    public class HwDeviceProperties
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Child properties recurse in the same way as Propertiesx.Properties.
        /// </summary>
        public List<HwDeviceProperties> DeviceProperties { get; set; }
    }

    public class HwChanges
    {
        public List<HardwareAdded> HardwareAdded { get; set; }

        /// <summary>
        /// HardwareRemoved reuses HardwareAdded as its element type.
        /// </summary>
        public List<HardwareAdded> HardwareRemoved { get; set; }

    }

    public class SystemChangeInfo
    {
        /// <summary>
        /// Date is stored as text, not as DateTime.
        /// </summary>
        public string Date { get; set; }

        public string Status { get; set; }

        public List<StartupProgramsChange> StartupProgramsChanges { get; set; }

        public List<ServiceChange> ServiceChanges { get; set; }

        public SoftwareChanges SoftwareChanges { get; set; }

        public HwChanges HardwareChanges { get; set; }
    }
}
