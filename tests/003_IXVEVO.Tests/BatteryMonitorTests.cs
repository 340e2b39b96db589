/*
 * Drives the V2 battery monitor with power and timer triggers over a one-battery WMI repository
 * written through BatteryMachine. The tests check the record fields it reads and which events
 * produce no record. Each test keeps one monitor across calls, because whether a power change
 * yields a record depends on the charge state it last recorded.
 */
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Triggers;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery.V2;
using IXVEVO.TouchpointAnalyticsClient.Monitors.Battery.V2;
using Xunit;
using static IXVEVO.TouchpointAnalyticsClient.Battery.Tests.BatteryMachine;

namespace IXVEVO.TouchpointAnalyticsClient.Battery.Tests
{
    public class BatteryMonitorTests
    {
        /// <summary>
        /// One battery, BAT0, across four WMI classes. When charging, ChargeRate is 15000,
        /// DischargeRate is 0 and PowerOnline is true; otherwise ChargeRate is 0 and DischargeRate
        /// is 9000.
        /// </summary>
        private static void Battery(bool charging)
        {
            Wmi(("root\\WMI:BatteryStatus", new[]
                {
                    Row("InstanceName", "BAT0", "RemainingCapacity", 30000, "Voltage", 12400, "ChargeRate", charging ? 15000 : 0,
                        "DischargeRate", charging ? 0 : 9000, "Charging", charging, "Discharging", !charging, "PowerOnline", charging)
                }),
                ("root\\WMI:BatteryStaticData", new[] { Row("InstanceName", "BAT0", "SerialNumber", "01234 2023/05/17") }),
                ("root\\WMI:BatteryFullChargedCapacity", new[] { Row("InstanceName", "BAT0", "FullChargedCapacity", 47000) }),
                ("root\\WMI:BatteryCycleCount", new[] { Row("InstanceName", "BAT0", "CycleCount", 123) }));
        }

        /// <summary>
        /// The trigger is built with null; the mode travels in the event data under POWER_MODE.
        /// </summary>
        private static TriggerEventData PowerEvent(string mode) =>
            new TriggerEventData(new PowerModeChangeTrigger(null), new Dictionary<string, string> { { "POWER_MODE", mode } });

        [Fact]
        public void APowerStatusChangeIsRecordedOncePerChargeState()
        {
            Battery(charging: true);
            IMonitor monitor = new BatteryMonitor();

            var record = (BatteryMonitorDataClass)monitor.GetDataClass(new List<Sample>(), PowerEvent("StatusChange"));

            Assert.Equal("01234 2023/05/17", record.BatterySerialNumber);
            Assert.Equal(47000, record.BatteryFullChargeCapacity);
            Assert.Equal(30000, record.BatteryRemainingChargeCapacity);
            Assert.Equal(123, record.BatteryCycleCount);
            // EventTrigger is 3 for a power change while charging and 2 while discharging; the
            // timer tick in the next test gives 1.
            Assert.Equal(3, record.EventTrigger);
            Assert.Equal(1, record.EventPowerMode);
            // The charge state is unchanged, so this power change yields no record.
            Assert.Null(monitor.GetDataClass(new List<Sample>(), PowerEvent("StatusChange")));

            // Rewriting the repository flips the charge state, so the next power change is
            // recorded again.
            Battery(charging: false);
            record = (BatteryMonitorDataClass)monitor.GetDataClass(new List<Sample>(), PowerEvent("StatusChange"));
            Assert.Equal(2, record.EventTrigger);
            Assert.Equal(9000, record.BatteryDischargeRate);
        }

        [Fact]
        public void TimerTicksAreRecordedAndSuspendIsNot()
        {
            Battery(charging: true);
            IMonitor monitor = new BatteryMonitor();

            // The timer trigger carries no event data, and its record has EventPowerMode 0.
            var record = (BatteryMonitorDataClass)monitor.GetDataClass(new List<Sample>(), new TriggerEventData(new TimeTrigger("3600"), null));

            Assert.Equal(1, record.EventTrigger);
            Assert.Equal(0, record.EventPowerMode);
            // A Suspend power mode yields no record.
            Assert.Null(monitor.GetDataClass(new List<Sample>(), PowerEvent("Suspend")));
        }
    }
}
