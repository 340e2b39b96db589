/*
 * Looks up one driver's BSOD rate in a CSV file by scanning it line by line. The first line gives
 * the column positions by name, and each later line is split and trimmed. The first row whose OS,
 * Platform and Driver_Id match the arguments, ignoring case, gives the result; null when the file
 * is empty or no row matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// Reads the driver statistics file: comma-separated, a header row naming the columns OS, Platform,
    /// Driver_Id, BsodRate (DriversStaticalRecordInfo) and optionally Version, then one row per driver.
    /// </summary>
    public class CsvReader : ICsvReader
    {
        public BsodRateInformation GetBSODRateAndVersion(string csvFilePath, string os, string platform, string driverID)
        {
            // File.ReadAllLines throws when the file is missing; DetermineDriverBSodRateFilter
            // checks File.Exists before calling.
            string[] lines = File.ReadAllLines(csvFilePath);
            if (lines.Length == 0)
            {
                return null;
            }
            List<string> header = Split(lines[0]);
            // Column positions are looked up by name on each call; a column missing from the
            // header, or a row shorter than the header, yields null.
            Func<string[], string, string> column = (row, name) =>
            {
                int index = header.FindIndex(h => string.Equals(h, name, StringComparison.OrdinalIgnoreCase));
                return index >= 0 && index < row.Length ? row[index] : null;
            };
            foreach (string[] row in lines.Skip(1).Select(line => Split(line).ToArray()))
            {
                DriversStaticalRecordInfo record = new DriversStaticalRecordInfo
                {
                    OS = column(row, "OS"),
                    Platform = column(row, "Platform"),
                    Driver_Id = column(row, "Driver_Id"),
                    BsodRate = column(row, "BsodRate")
                };
                if (string.Equals(record.OS, os, StringComparison.OrdinalIgnoreCase) && string.Equals(record.Platform, platform, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(record.Driver_Id, driverID, StringComparison.OrdinalIgnoreCase))
                {
                    // Version is optional: with no Version column, the result has the rate and a
                    // null Version.
                    return new BsodRateInformation { BsodRate = record.BsodRate, Version = column(row, "Version") };
                }
            }
            return null;
        }

        private static List<string> Split(string line)
        {
            // Spaces and then quotes around each value are removed, so  "0.5"  becomes 0.5.
            return line.Split(',').Select(value => value.Trim().Trim('"')).ToList();
        }
    }
}
