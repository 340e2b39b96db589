/*
 * Decides whether a battery is in or out of warranty by comparing a warranty length in days with
 * the age of either the battery or the system. The warranty length comes from a numeric warranty
 * type. Battery age comes from a date decoded from the battery serial, system age from the born-on
 * date, and the system manufacturing date from the device serial. InWarranty is the entry point:
 * it returns "InWarranty", "OutofWarranty" or "NA" and sets an end date through warDate only in
 * its full-data branch. Most helpers log failures and return sentinels (-1, 0, 36135 or null)
 * rather than throwing.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{
    internal static class BatteryWarrantyStatus
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(BatteryWarrantyStatus));
        private static readonly IEventLog _logManager = EventLogManager.GetEventLogWrapper(typeof(BatteryWarrantyStatus));

        /// <summary>
        /// Gets the warranty status(string) of the laptop
        /// </summary>
        internal static string InWarranty(string warrantyType, string batterySerialNumber, out DateTime? warDate)
        {
            string warrantyStatus = string.Empty;
            // warDate stays null unless the full-data branch below computes it.
            warDate = new DateTime?();
            try
            {
                int warrantyTypeConvert = 0;
                // A non-numeric type becomes -1, which GetBatteryWarranty maps to 0 days.
                if (!int.TryParse(warrantyType, out warrantyTypeConvert))
                    warrantyTypeConvert = -1;

                DateTime? batteryManufacturingDate = GetBatteryManufacturingDate(batterySerialNumber);
                LOG.Debug($"batteryManufacturingDate: {batteryManufacturingDate}");

                DateTime? systemManufacturingDate = SystemManufacturingDate;
                LOG.Debug($"systemManufacturingDate: {systemManufacturingDate}");

                int batteryWarranty = GetBatteryWarranty(warrantyTypeConvert);
                LOG.Debug("batteryWarranty : " + batteryWarranty);

                int batteryAge = GetBatteryAge(batteryManufacturingDate);
                LOG.Debug("batteryAge : " + batteryAge);

                int systemAge = SystemAge;
                LOG.Debug("systemAge : " + systemAge);

                // SystemAge returns this value when its date arithmetic throws, so an age equal to
                // it is treated as unusable.
                int maxDayToConsider = 36135;

                // This branch needs both dates, a positive warranty and positive ages. An age of 0
                // (same-day or future date) or -1 fails it and falls through to the later
                // branches.
                if (batteryManufacturingDate != null && systemManufacturingDate != null &&
                     batteryWarranty > 0 && batteryAge > 0 && systemAge > 0 &&
                     batteryAge != maxDayToConsider && systemAge != maxDayToConsider)
                {
                    // The later-made part decides. Example: type 1 gives 365 days; a battery 200
                    // days old and newer than the system is InWarranty, with an end date 365 days
                    // after the battery date.
                    if (batteryManufacturingDate > systemManufacturingDate)
                    {
                        if (batteryWarranty > batteryAge)
                        {
                            warrantyStatus = "InWarranty";
                        }
                        else
                        {
                            warrantyStatus = "OutofWarranty";
                        }
                        warDate = GetBatteryWarrantyDate(batteryManufacturingDate, batteryWarranty);
                    }
                    else
                    {
                        if (batteryWarranty > systemAge)
                        {
                            warrantyStatus = "InWarranty";
                        }
                        else
                        {
                            warrantyStatus = "OutofWarranty";
                        }
                        // The end date here is based on the born-on date, not on the system
                        // manufacturing date used in the comparison; a null born-on date gives a
                        // null end date.
                        var bornOnDate = SystemUtils.ReadBornOnDate();
                        warDate = GetBatteryWarrantyDate(bornOnDate, batteryWarranty);
                    }
                }
                else if (systemManufacturingDate != null && systemAge != maxDayToConsider) //battery is staticly defined //system is not staticly defined
                {
                    // Reached when the full branch fails but the system date exists and its age is
                    // not the error value. A warranty of 0 (unknown type) always gives
                    // OutofWarranty here.
                    if (batteryWarranty > systemAge)
                    {
                        warrantyStatus = "InWarranty";
                    }
                    else
                    {
                        warrantyStatus = "OutofWarranty";
                    }

                }
                else if (batteryManufacturingDate != null && batteryWarranty > 0) //system is staticly defined // battery is not staticly defined
                {
                    // Reached when the system date is missing or its age is the error value.
                    // Battery age may be 0 here, so any positive warranty gives InWarranty.
                    if (batteryWarranty > batteryAge)
                    {
                        warrantyStatus = "InWarranty";
                    }
                    else
                    {
                        warrantyStatus = "OutofWarranty";
                    }
                }
                else
                {
                    // With no usable date the result is "OutofWarranty", not "NA".
                    warrantyStatus = "OutofWarranty";
                }
            }
            catch (Exception ex)
            {
                string msg = "Error While Fetching Battery-Warranty Info." + ex.Message;
                LOG.Warn(msg);
                _logManager.LogWindowsEventError(msg, WindowsEventCodes.BLS_ERROR_WARRENTY);
                // Any exception, including one from decoding the battery serial, gives "NA".
                warrantyStatus = "NA";
            }

            // An empty status becomes "NA".
            if (string.IsNullOrEmpty(warrantyStatus))
            {
                warrantyStatus = "NA";
                LOG.Info("No data found for battery warranty status");
            }

            return warrantyStatus;
        }
        /// <summary>
        /// Returns age of the laptop
        /// </summary>
        private static int GetSystemAge()
        {
            DateTime toDaysDate;
            int ageInDays = 0;
            // A missing born-on date becomes default(DateTime), which yields a very large age
            // rather than 0.
            DateTime bornOnDate = SystemUtils.ReadBornOnDate() ?? default(DateTime);
            try
            {
                toDaysDate = DateTime.Now;
                ageInDays = toDaysDate.Subtract(bornOnDate).Days;
                // A born-on date in the future counts as age 0.
                if (ageInDays < 0)
                {
                    ageInDays = 0;
                }
            }
            catch (Exception ex)
            {
                string msg = "Error While Getting System-Age in Day(s)." + ex.Message;
                LOG.Info(msg);
                _logManager.LogWindowsEventError(msg, WindowsEventCodes.BLS_ERROR_SYSTEM_AGE);
                ageInDays = 36135;
            }
            return ageInDays;
        }

        /// <summary>
        /// Days since the born-on date: 0 when that date is missing or in the future, and 36135 if
        /// the calculation throws.
        /// </summary>
        private static int SystemAge
        {
            get
            {
                DateTime? toDaysDate; int ageInDays = 0;
                DateTime? bornOnDate = SystemUtils.ReadBornOnDate();
                try
                {
                    toDaysDate = DateTime.Now;

                    if (toDaysDate.HasValue && bornOnDate.HasValue)
                        ageInDays = toDaysDate.Value.Subtract(bornOnDate.Value).Days;
                    if (ageInDays < 0)
                    {
                        ageInDays = 0;
                    }
                }
                catch (Exception)
                {
                    string msg = "Error While Setting System-Age in Day(s).";
                    LOG.Info(msg);
                    _logManager.LogWindowsEventError(msg, WindowsEventCodes.BLS_ERROR_SYSTEM_AGE);
                    ageInDays = 36135;
                }
                return ageInDays;
            }
        }
        /// <summary>
        /// Returns age of battery
        /// </summary>
        private static int GetBatteryAge(DateTime? batteryManufacturingDate)
        {
            DateTime? toDaysDate; int ageInDays = 0;
            // No battery date gives -1, which fails the positive-age checks in InWarranty.
            if (batteryManufacturingDate == null)
                return -1;
            try
            {
                toDaysDate = DateTime.Now;
                if (batteryManufacturingDate.HasValue && toDaysDate.HasValue)
                    ageInDays = toDaysDate.Value.Subtract(batteryManufacturingDate.Value).Days;
                // A same-day or future date gives 0.
                if (ageInDays <= 0)
                {
                    ageInDays = 0;
                }
            }
            catch (Exception)
            {
                string msg = "Error While Getting Battery-Age in Day(s).";
                LOG.Info(msg);
                _logManager.LogWindowsEventError(msg, WindowsEventCodes.BLS_ERROR_BATTERY_AGE);
                return -1;
            }
            return ageInDays;
        }

        /// <summary>
        /// Returns warranty of battery
        /// </summary>
        private static int GetBatteryWarranty(int warrantyType)
        {
            LOG.Debug("Warranty Type: " + warrantyType);
            // Mapping: -1 or any unlisted type gives 0 days, 0 gives 183, 1 gives 365, 2 gives
            // 730, and 3 or 8 give 1095.
            if (warrantyType == -1)
                return 0;
            int batteryWarranty = 0;

            try
            {
                if (warrantyType != 0 && warrantyType != 1 && warrantyType != 2 && warrantyType != 3 && warrantyType != 8)
                {
                    batteryWarranty = 0;
                }
                else if (warrantyType == 0)
                {
                    batteryWarranty = 183;
                }
                else
                {
                    if (warrantyType == 8)
                    {
                        warrantyType = 3;
                    }
                    batteryWarranty = warrantyType * 365;
                }
            }
            catch (Exception)
            {
                string msg = "Error While Getting Battery-Warranty in Day(s).";
                LOG.Info(msg);
                _logManager.LogWindowsEventError(msg, WindowsEventCodes.BLS_ERROR_SYSTEM_WARRENTY);
                batteryWarranty = 0;
            }
            return batteryWarranty;
        }

        /// <summary>
        /// Get the date on which, the laptop manufacturing time
        /// </summary>
        private static DateTime GetSystemManufacturingDate()
        {
            // Returns default(DateTime) instead of null when decoding fails, unlike the
            // SystemManufacturingDate property that InWarranty uses.
            DateTime? convertedDate = TimeUtils.DecodeManufactureDateTimeFromSerialNumber(GetIdentifyingNumber());

            if (!convertedDate.HasValue)
                return default(DateTime);
            return convertedDate.Value;
        }


        private static DateTime? SystemManufacturingDate
        {
            get
            {
                DateTime? convertedDate = TimeUtils.DecodeManufactureDateTimeFromSerialNumber(GetIdentifyingNumber());
                return convertedDate;
            }
        }

        /// <summary>
        /// Get the time at which the battery was manufactured
        /// </summary>
        private static DateTime? GetBatteryManufacturingDate(string batterySerialNumber)
        {
            // An empty serial gives null without decoding. Decoding errors are not caught here and
            // reach the catch in InWarranty.
            if (String.IsNullOrEmpty(batterySerialNumber))
            {
                return default(DateTime?);
            }
            return TimeUtils.DecodeBatteryManufactureDateTimeFromSerialNumber(batterySerialNumber);
        }


        /// <summary>
        /// Get the laptop serial number
        /// </summary>
        private static string GetIdentifyingNumber()
        {
            return SystemInfoUtils.DeviceSerialNumber;
        }

        /// <summary>
        /// Returns the date(string) on which the battery warranty will end
        /// </summary>
        private static DateTime? GetBatteryWarrantyDate(DateTime? manufacturingDate, int batteryWarranty)
        {
            DateTime? dateOfWarrantyEnd = null;
            try
            {
                // A null or default date or a non-positive warranty gives no end date. Otherwise,
                // for example, warranty type 3 gives the start date plus 1095 days.
                if (!manufacturingDate.HasValue || manufacturingDate.Value.CompareTo(default(DateTime)) == 0 || batteryWarranty <= 0)
                {
                    LOG.Info("Invalid input values found while calculating battery manufacturing date. Cannot provide battery warranty date.");
                    LOG.Debug("batteryManufacturingDate : " + manufacturingDate);
                    LOG.Debug("batteryWarranty" + batteryWarranty);
                    dateOfWarrantyEnd = null;

                }
                else
                {
                    dateOfWarrantyEnd = manufacturingDate.Value.AddDays(batteryWarranty);
                }
            }
            catch (Exception)
            {
                string msg = "Error While Getting Battery-Warranty in Date(s).";
                LOG.Warn(msg);
                _logManager.LogWindowsEventError(msg, WindowsEventCodes.BLS_ERROR_WARRENTY);
                dateOfWarrantyEnd = null;
            }
            return dateOfWarrantyEnd;
        }
    }

}
