using System;
using System.Linq;
using System.Management;

namespace Torritix.Services.SupportAssist.CommonUtilities
{
    /// <summary>
    /// Rolls the system back to a Windows restore point (WMI SystemRestore in root\default).
    /// </summary>
    public static class SystemRestore
    {
        /// <summary>
        /// Starts the restore to the newest restore point whose description is <paramref name="restorePointName"/>;
        /// 0 when Windows accepted it (the restore happens at the next restart), otherwise the WMI result,
        /// or 1 when no such point exists.
        /// </summary>
        public static int RestoreSystem(string restorePointName)
        {
            uint sequenceNumber;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"\\.\root\default", "SELECT Description, SequenceNumber FROM SystemRestore"))
            {
                ManagementBaseObject point = searcher.Get().Cast<ManagementBaseObject>()
                    .Where(item => string.Equals(Convert.ToString(item["Description"]), restorePointName, StringComparison.Ordinal))
                    .OrderByDescending(item => Convert.ToUInt32(item["SequenceNumber"]))
                    .FirstOrDefault();
                if (point == null)
                {
                    return 1;
                }

                sequenceNumber = Convert.ToUInt32(point["SequenceNumber"]);
            }

            using (ManagementClass systemRestore = new ManagementClass(@"\\.\root\default", "SystemRestore", null))
            {
                return Convert.ToInt32(systemRestore.InvokeMethod("Restore", new object[] { sequenceNumber }));
            }
        }
    }
}
