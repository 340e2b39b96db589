/*
 * Checks where a battery's warranty period starts. Device sets up BIOS rows for a machine made two
 * years ago, and the tests ask BatteryWarrantyStatus about batteries whose serials end in a date.
 * A battery made after the device counts 365 days from its own date; one made before it counts
 * from the device's born-on date.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Providers.Battery;
using Xunit;
using static IXVEVO.TouchpointAnalyticsClient.Battery.Tests.BatteryMachine;

namespace IXVEVO.TouchpointAnalyticsClient.Battery.Tests
{
    public class BatteryWarrantyStatusTests
    {
        /// <summary>
        /// A device made in week 10 two years ago (serial "ABC" + year digit + week), first started on bornOn.
        /// </summary>
        private static DateTime Device(DateTime bornOn)
        {
            int year = DateTime.Now.Year - 2;
            // The serial's single year digit is year % 10, so a year ending in 4 gives
            // "ABC410XYZ".
            Wmi(("root\\cimv2:Win32_BIOS", new[] { Row("SerialNumber", $"ABC{year % 10}10XYZ") }),
                ("root\\IXVEVO\\InstrumentedBIOS:HP_BIOSSetting", new[] { Row("Name", "Born On Date", "Value", bornOn.ToString("yyyy/MM/dd")) }));
            // Adding 63 days to 1 January gives the start of week 10, since (10 - 1) * 7 = 63.
            return new DateTime(year, 1, 1).AddDays(63);
        }

        private static string Serial(DateTime made) => "01234 " + made.ToString("yyyy/MM/dd");

        [Fact]
        public void ABatteryNewerThanTheDeviceCountsFromItsOwnDate()
        {
            Device(DateTime.Today.AddDays(-600));
            DateTime made = DateTime.Today.AddDays(-100);

            string status = BatteryWarrantyStatus.InWarranty("1", Serial(made), out DateTime? end);

            Assert.Equal("InWarranty", status);
            // The battery is 100 days old, so its 365-day period from its own date still has 265
            // days to run.
            Assert.Equal(made.AddDays(365), end);
        }

        [Fact]
        public void ABatteryAsOldAsTheDeviceCountsFromTheBornOnDate()
        {
            DateTime bornOn = DateTime.Today.AddDays(-400);
            DateTime deviceMade = Device(bornOn);

            string status = BatteryWarrantyStatus.InWarranty("1", Serial(deviceMade.AddDays(-30)), out DateTime? end);

            // The born-on date was 400 days ago, so the 365-day period ended 35 days ago and the
            // status is out of warranty.
            Assert.Equal("OutofWarranty", status);
            Assert.Equal(bornOn.AddDays(365), end);
        }
    }
}
