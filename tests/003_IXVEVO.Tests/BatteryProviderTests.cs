/*
 * Runs the battery provider against prepared WMI rows and checks the single BatteryDataClass it
 * hands to the collector. Collect gives Wmi one Win32_Battery row, two BatteryStaticData rows, and
 * one full-charge, cycle-count and status row for the first instance. It then runs
 * CollectNewDataClasses with a state file under Root and returns what was collected. The tests
 * vary only the remaining capacity, full charge and cycle count, passing strings where numbers are
 * expected to show how unreadable values are handled.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery;
using IXVEVO.TouchpointAnalyticsClient.Providers.Battery;
using Xunit;
using static IXVEVO.TouchpointAnalyticsClient.Battery.Tests.BatteryMachine;

namespace IXVEVO.TouchpointAnalyticsClient.Battery.Tests
{
    public class BatteryProviderTests
    {
        /// <summary>
        /// Keeps every data class handed to Collect, in order, so a test can assert on the
        /// provider's whole output.
        /// </summary>
        private class Collector : IDataClassCollector
        {
            public readonly List<DataClass> Collected = new List<DataClass>();

            public void Collect(DataClass dataClass) => Collected.Add(dataClass);
        }

        /// <summary>
        /// The parameters are object so a test can pass a string in place of a number. A null
        /// fullCharge or cycleCount selects the values 47000 and 123, so a null reading itself
        /// can't be passed this way.
        /// </summary>
        private static List<BatteryDataClass> Collect(object remainingCapacity, object fullCharge = null, object cycleCount = null)
        {
            // Only instance 1_0 has full charge, cycle count and status rows; the 2_0 instance
            // appears in static data alone.
            Wmi(("root\\cimv2:Win32_Battery", new[] { Row("Name", "Primary", "DesignCapacity", 0, "DesignVoltage", 11550, "Status", "OK") }),
                ("root\\WMI:BatteryStaticData", new[]
                {
                    Row("InstanceName", "ACPI\\PNP0C0A\\1_0", "SerialNumber", "01234 2023/05/17", "DesignedCapacity", 52000, "ManufactureName", "312345"),
                    Row("InstanceName", "ACPI\\PNP0C0A\\2_0", "SerialNumber", "00001 2000/01/31", "DesignedCapacity", 40000, "ManufactureName", "Other")
                }),
                ("root\\WMI:BatteryFullChargedCapacity", new[] { Row("InstanceName", "ACPI\\PNP0C0A\\1_0", "FullChargedCapacity", fullCharge ?? 47000) }),
                ("root\\WMI:BatteryCycleCount", new[] { Row("InstanceName", "ACPI\\PNP0C0A\\1_0", "CycleCount", cycleCount ?? 123) }),
                ("root\\WMI:BatteryStatus", new[]
                {
                    Row("InstanceName", "ACPI\\PNP0C0A\\1_0", "RemainingCapacity", remainingCapacity, "Voltage", 12400, "ChargeRate", 15000, "DischargeRate", 0)
                }));

            var collector = new Collector();
            new BatteryProvider().CollectNewDataClasses(new ProviderStateFile(new FileInfo(Path.Combine(Root, "state", "Battery.json"))), collector);
            // Cast throws InvalidCastException if the provider collected anything other than a
            // BatteryDataClass.
            return collector.Collected.Cast<BatteryDataClass>().ToList();
        }

        [Fact]
        public void WithoutCaslOrFusionTheBatteryIsReadFromWmi()
        {
            // Assert.Single fails the test if the second static-data row produced a battery of its
            // own.
            var battery = Assert.Single(Collect(30000));

            Assert.Equal("01234 2023/05/17", battery.SerialNumber);
            Assert.Equal("detected", battery.Detected);
            Assert.Equal("primary", battery.BatteryInstance);
            // InstalledCount matches the two BatteryStaticData rows even though only one battery
            // is collected.
            Assert.Equal(2, battery.InstalledCount);
            // The expected design capacity is the static data's 52000, not the Win32_Battery
            // DesignCapacity of 0.
            Assert.Equal(52000, battery.DesignCapacity);
            Assert.Equal(47000, battery.FullChargeCapacity);
            Assert.Equal(30000, battery.RemainingCapacity);
            Assert.Equal(123, battery.CycleCount);
            Assert.Equal(12400, battery.Voltage);
            // DesignVoltage comes from the Win32_Battery row, while Voltage, ChargeRate and the
            // capacities come from the rows of instance 1_0.
            Assert.Equal(11550, battery.DesignVoltage);
            Assert.Equal(15000, battery.ChargeRate);
            Assert.Equal("312345", battery.Manufacturer);
            Assert.Equal("OK", battery.Status);
            Assert.Equal("NA", battery.WarrStatus);
            Assert.Equal(1, battery.Instance);
        }

        [Fact]
        public void AnUnreadableRemainingCapacityIsMarkedAndTheBatteryStillCollected()
        {
            var battery = Assert.Single(Collect("unknown"));

            // -1 marks the unreadable remaining capacity, while the other fields of the same
            // status row, such as Voltage, are still read.
            Assert.Equal(-1, battery.RemainingCapacity);
            Assert.Equal(12400, battery.Voltage);
        }

        [Fact]
        public void AnUnreadableCycleCountOrFullChargeRowStillCollectsTheBattery()
        {
            var battery = Assert.Single(Collect(30000, cycleCount: "unknown"));
            // An unreadable cycle count gives 0, unlike the -1 for remaining capacity, and leaves
            // the full charge alone. The second call checks the reverse case.
            Assert.Equal(0, battery.CycleCount);
            Assert.Equal(47000, battery.FullChargeCapacity);

            battery = Assert.Single(Collect(30000, fullCharge: "unknown"));
            Assert.Equal(0, battery.FullChargeCapacity);
            Assert.Equal(123, battery.CycleCount);
        }
    }
}
