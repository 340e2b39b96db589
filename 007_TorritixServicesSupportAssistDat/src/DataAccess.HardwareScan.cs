using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using ScanHardwareDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.PcdrScanHardwareDetails;
using ScanDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.PcdrScanDetails;
using PcdrScan = Torritix.Services.SupportAssist.Persistence.IoTEntities.PcdrScan;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// The data access class
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Save Hardware Scan to Database
        /// </summary>
        /// <param name="scans">PCDR Scan data</param>
        /// <returns>
        /// true if successful, otherwise false.
        /// </returns>
        public bool SaveHardwareScan(List<SystemScanInfo> scans)
        {
            try
            {
                // A null list returns false before any transaction is opened. An empty list
                // commits an empty transaction and returns true.
                if (scans == null)
                    return false;

                // Every scan, detail, hardware and test row goes into one transaction, so a
                // failure partway saves nothing.
                UnitOfWork.BeginTransaction();
                foreach (SystemScanInfo scan in scans)
                {
                    //GetScan Instance
                    // Null or empty DateTime is stored as is. Any other value is parsed with the
                    // invariant culture and stored as a Unix timestamp string. A parse failure
                    // throws, so the whole batch is rolled back.
                    var hwscanheader = new PcdrScan
                    {
                        DateTime = string.IsNullOrEmpty(scan.DateTime) ? scan.DateTime : DateTime.Parse(scan.DateTime, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString(),
                        Status = scan.Status

                    };
                    UnitOfWork.PcdrScan.Add(hwscanheader);

                    // These defaults are replaced by the rows just added before any child row
                    // uses them.
                    var pscanDetails = new ScanDetails();
                    var pscanHardwareDetails = new ScanHardwareDetails();

                    // Null collections at any level are skipped, so a scan run with no scans is
                    // still saved as a header row.
                    if (scan.Scans != null)
                    {
                        //add Scans
                        foreach (Scan item in scan.Scans)
                        {
                            // Each detail row points at hwscanheader, the PcdrScan row just
                            // added above.
                            pscanDetails = new ScanDetails
                            {
                                ScriptName = item.ScriptName,
                                ScanType = item.ScanType,
                                OveralResult = item.OveralResult,
                                ScanDateTimeFinished = item.ScanDateTimeFinished,
                                ScriptId = item.ScriptId,
                                PcdrScan = hwscanheader,
                            };
                            UnitOfWork.PcdrScanDetails.Add(pscanDetails);
                            //Check Hardware scan is valid
                            if (item.HardwareScans != null)
                            {
                                //add Hardwarescan details
                                foreach (var pcdrScanHardware in item.HardwareScans)
                                {
                                    // The parent detail is the ScanDetails row just added above.
                                    pscanHardwareDetails = new ScanHardwareDetails
                                    {
                                        Device = pcdrScanHardware.Device,
                                        DeviceTestResult = pcdrScanHardware.DeviceTestResult,
                                        PcdrScanDetail = pscanDetails
                                    };
                                    UnitOfWork.PcdrScanHardwareDetails.Add(pscanHardwareDetails);
                                    //Check hardware tests is valid
                                    if (pcdrScanHardware.Tests != null)
                                    {
                                        //add Hardwarscan details
                                        foreach (var item1 in pcdrScanHardware.Tests)
                                            UnitOfWork.PcdrScanHardwareTestsDetails.Add(new Persistence.IoTEntities.PcdrScanHardwareTestsDetails
                                            {
                                                TestName = item1.TestName,
                                                TestResult = item1.TestResult,
                                                ErrorCode = item1.ErrorCode,
                                                PcdrScanHardwareDetail = pscanHardwareDetails
                                            });
                                    }
                                }
                            }
                        }
                    }
                }

                // Nothing is committed until every scan in the list has been added.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving SaveSaveHardwareScan details : " + ex.Message);
                // The log line is written before the rollback, so the message is kept even if the
                // rollback throws.
                UnitOfWork.Rollback();
            }
            // This is reached only after an exception has been caught and the rollback has run.
            return false;
        }
    }
}
