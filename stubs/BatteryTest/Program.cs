// Stand-in for the vendor's BatteryTest.exe (the battery test the 003 CASL strategy launches, then reads the XML it
// leaves). The vendor tool tests the battery through its controller; this one runs no test: it writes what the
// battery classes of WMI (root\WMI BatteryStaticData, BatteryFullChargedCapacity, BatteryCycleCount, BatteryStatus)
// report, one <result> a battery, to %ProgramData%\MellaDor\IXVEVO Support Framework\Resources\Temp\Battery.xml,
// numbered as the strategy reads it: p (properties) 1 design capacity, 2 full charge capacity, 3 remaining
// capacity, 5 cycle count, 7 voltage, 15 serial number, 16 manufacturer; r (results) 4 installed count, 5 battery
// index, 6 test result (0). Exit code 0 when the file is written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Xml.Linq;

namespace BatteryTest
{
    internal static class Program
    {
        private static List<ManagementBaseObject> Read(string wmiClass)
        {
            var rows = new List<ManagementBaseObject>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM " + wmiClass))
                    foreach (ManagementBaseObject row in searcher.Get())
                        rows.Add(row);
            }
            catch (ManagementException)
            {
                // The battery does not report this class.
            }
            return rows;
        }

        private static object Value(List<ManagementBaseObject> rows, string instanceName, string property)
        {
            foreach (var row in rows)
                if (Equals(row["InstanceName"], instanceName))
                    return row[property];
            return null;
        }

        private static int Main()
        {
            try
            {
                var batteries = Read("BatteryStaticData");
                var fullCharge = Read("BatteryFullChargedCapacity");
                var cycles = Read("BatteryCycleCount");
                var status = Read("BatteryStatus");

                var results = new XElement("results");
                for (int i = 0; i < batteries.Count; i++)
                {
                    string name = batteries[i]["InstanceName"]?.ToString();
                    var result = new XElement("result");
                    void Add(string kind, int index, object value)
                    {
                        if (value != null)
                            result.Add(new XElement(kind, new XAttribute("i", index), value));
                    }
                    Add("p", 1, batteries[i]["DesignedCapacity"]);
                    Add("p", 2, Value(fullCharge, name, "FullChargedCapacity"));
                    Add("p", 3, Value(status, name, "RemainingCapacity"));
                    Add("p", 5, Value(cycles, name, "CycleCount"));
                    Add("p", 7, Value(status, name, "Voltage"));
                    Add("p", 15, batteries[i]["SerialNumber"]);
                    Add("p", 16, batteries[i]["ManufactureName"]);
                    Add("r", 4, batteries.Count);
                    Add("r", 5, i);
                    Add("r", 6, 0);
                    results.Add(result);
                }

                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "MellaDor", "IXVEVO Support Framework", "Resources", "Temp");
                Directory.CreateDirectory(folder);
                results.Save(Path.Combine(folder, "Battery.xml"));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
