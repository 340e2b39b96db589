/*
 * Checks a hardware scan against a driver catalog and returns the devices for which the catalog
 * has a newer driver. MapScannedDrivers goes through each scanned PnP device and uses DevicesMatch
 * to find catalog entries for the given OS code. It keeps the entry with the highest version,
 * finds that entry's driver by ID and asks DriverIsUpdate whether the scanned version is older.
 * Each device that passes becomes a ProductDevice, and its file list holds download URLs built
 * from the configured download location.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Drivers.DataAdapters.PublishedObjects.Devices;
using eSupport.Common.Client.Drivers.DataAdapters.PublishedObjects.Drivers;
using eSupport.Common.Client.Drivers.Models;
 
namespace eSupport.Common.Client.Drivers
{
    public abstract class AbstractProductDrivers
    {
        /// <summary>
        /// Format string taken from configuration; each driver file name is put into it to build
        /// that file's download URL.
        /// </summary>
        private readonly string DownloadUrlHost = DorreRaConfig.DriversDownloadLocation;
 
        /// <summary>
        /// Returns an empty list when no scanned device has a matching, newer catalog driver.
        /// pnpdevices must be non-null because it is iterated directly, and a device that appears
        /// twice in the scan is reported twice.
        /// </summary>
        protected List<ProductDevice> MapScannedDrivers(string osCode, staticinventory scannedDevices,
                                                         List<ProductDevicesDevice> catalogDevices,
                                                         List<ProductDriversDriver> catalogDrivers)
        {
            var productDevices = new List<ProductDevice>();
 
            foreach (var scannedDevice in scannedDevices.pnpdevices)
            {
                var catalogDevicesDevices = catalogDevices.FindAll(d => DevicesMatch(d.PnP, scannedDevice.pnpidstring) && (d.OS.Contains(osCode)));
 
 
                if (catalogDevicesDevices.Count > 0)
                {
                    // Return the latest version of driver as the mapped catalog device
                    var mappedCatalogDevice = catalogDevicesDevices[0];
                    // System.Version compares numerically part by part, so "1.10" beats "1.9". If
                    // a version string cannot be parsed, the loop stops there and keeps the
                    // highest entry found so far.
                    try
                    {
                        foreach (var mappedCatalogDe in catalogDevicesDevices)
                        {
                            var v1 = new Version(mappedCatalogDevice.Version);
                            var v2 = new Version(mappedCatalogDe.Version);
                            if (v2.CompareTo(v1) > 0)
                                mappedCatalogDevice = mappedCatalogDe;
                        }
                    }
                    catch
                    {
                        //Do not do anything. Some versions cannot be parsed.
                    }
 
                    if (mappedCatalogDevice != null)
                    {
                        var driverCatalogEntry = catalogDrivers.Find(d => mappedCatalogDevice.DriverID == d.ID);
 
                        // A device is reported only when its driver is in the catalog and the
                        // scanned version is strictly older than the chosen catalog version.
                        if (driverCatalogEntry != null && DriverIsUpdate(scannedDevice.driverversion, mappedCatalogDevice.Version))
                        {
                                DateTime releaseDate;
                                string driverDate = string.Empty;
                                // The release text is parsed with invariant culture and then shown
                                // as a long date in the current culture; if parsing fails, both
                                // date fields stay empty.
                                if (DateTime.TryParse(driverCatalogEntry.Released, CultureInfo.InvariantCulture,
                                        DateTimeStyles.None, out releaseDate))
                                {
                                    driverDate = releaseDate.ToLongDateString();
                                }
 
                                var productDevice = new ProductDevice
                                {
                                    CatalogPnpId = mappedCatalogDevice.PnP,
                                    ScanPnpId = scannedDevice.pnpidstring,
                                    DeviceDescription = scannedDevice.display,
                                    DriverTorritixVersion = driverCatalogEntry.Version,
                                    DriverCategory = driverCatalogEntry.Category,
                                    DriverDescription = driverCatalogEntry.Description,
                                    DriverFiles = new List<DriverFile>(),
                                    DriverId = driverCatalogEntry.ID,
                                    DriverImportanceLevel = driverCatalogEntry.Importance,
                                    DriverReleaseDate = driverDate,
                                    DriverLastUpdateDate = driverDate,
                                    DriverTitle = driverCatalogEntry.Title,
                                    DriverType = driverCatalogEntry.Type,
                                    RebootRequired = false,
                                    ScanVersion = scannedDevice.driverversion,
                                    CatalogVersion = mappedCatalogDevice.Version
                                };
                                // The URL uses the catalog file name as given, but FileName keeps
                                // only its last path segment, so "drivers\net\nic.exe" is listed
                                // as "nic.exe".
                                foreach (var driverFile in driverCatalogEntry.File)
                                {
                                    var documentUri = new Uri(string.Format(DownloadUrlHost, driverFile.FileName));
                                    productDevice.DriverFiles.Add(new DriverFile
                                    {
                                        Id = driverFile.ID,
                                        FileName = Path.GetFileName(driverFile.FileName),
                                        Size = driverFile.Size,
                                        DownloadUrl = documentUri.AbsoluteUri,
                                        Type = driverFile.Type,
                                        Format = driverFile.Format
                                    });
                                }
                                productDevices.Add(productDevice);
                            }
                        }
                }
            }
 
            return productDevices;
        }
 
        /// <summary>
        /// Compares PnP ids case-sensitively, first as a whole, then by the text before the first
        /// "&amp;REV" on each side. For example, "PCI\VEN_8086&amp;DEV_1234&amp;REV_02" and
        /// "PCI\VEN_8086&amp;DEV_1234" both reduce to "PCI\VEN_8086&amp;DEV_1234" and match.
        /// </summary>
        private bool DevicesMatch(string catalogPnp, string scannedPnp)
        {
            // exactly match in most cases
            if (catalogPnp == scannedPnp) return true;
 
            // but there are some edge cases where the catalogPnp may include the Rev of the hardware, where scanned does not
            var catalogPieces = catalogPnp.Split(new string[] { "&REV" }, StringSplitOptions.RemoveEmptyEntries);
            var scannedPieces = scannedPnp.Split(new string[] { "&REV" }, StringSplitOptions.RemoveEmptyEntries);
            return catalogPieces[0] == scannedPieces[0];
        }
 
        private bool DriverIsUpdate(string scanVersionString, string catalogVersionString)
        {
            //if the driver or BIOS cannot be found, do not include it in list.
            var scanVersion = string.IsNullOrEmpty(scanVersionString)
                ? new Version("0.0.0.0")
                : new Version(scanVersionString);
            var catalogVersion = string.IsNullOrEmpty(catalogVersionString)
                ? new Version("0.0.0.0")
                : new Version(catalogVersionString);
 
            if (scanVersion.Major != 0 && catalogVersion.Major != 0)
            {
                var compareResult = scanVersion.CompareTo(catalogVersion);
                if (compareResult < 0)
                {
                    return true;
                }
 
                return false;
            }
 
            return false;
        }
    }
}
