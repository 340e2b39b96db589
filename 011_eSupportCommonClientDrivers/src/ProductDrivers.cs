/*
 * Compares a system's scanned packages, devices and BIOS against two downloaded catalog XML
 * documents and returns the drivers that have a newer catalog version. GetDriversByScan drives the
 * work: it matches each inventory item to catalog entries with XPath queries that GetOSQuery
 * filters by OS. XmlToDriverObject turns the matched driver nodes into AgileDriver objects, and
 * VersionCompare ranks their versions. It also gathers the IDs of drivers already installed, from
 * exact version matches, registry values and uninstall entries; that list and a per-ID duplicate
 * check filter the final update list. Unless isTriggeredBySA is set, the result is also sent as
 * JSON to a remote log.
 */
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Drivers.Exceptions;
using eSupport.Common.Client.Drivers.InventoryCollector;
using eSupport.Common.Client.Drivers.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace eSupport.Common.Client.Drivers
{
    /// <summary>
    /// Has no fields; each call works only from its arguments, the downloaded catalogs and registry
    /// reads.
    /// </summary>
    public class ProductDrivers
    {

        /// <summary>
        /// This will compare local infromation with the information stored in the product XML and return the newest versions of drivers
        /// and firmware that it find for the product.
        /// </summary>
        /// <returns>Upgrades for any devices found with a newer version available</returns>
        public ProductDeviceUpdates GetDriversByScan(bool isTriggeredBySA)
        {
            //Get the inventory for the system using driver logic
            InventoryResult lInventory = InternalIC.Scan(isTriggeredBySA);

            //Use generic list object
            ProductDeviceUpdates lDeviceUpdates = new ProductDeviceUpdates();
            // Header fields are filled before the scan-enabled check, so a product with scanning
            // disabled still returns its product code, tag and OS.
            lDeviceUpdates.ProductCode = lInventory.ProductID;
            lDeviceUpdates.ServiceTag = lInventory.Tag;
            lDeviceUpdates.OSCode = lInventory.OS.Code;
            lDeviceUpdates.OSLocale = lInventory.OS.Locale;
            lDeviceUpdates.ProductScanEnabled = lInventory.ScanEnabled;

            var osArchitecture = lInventory.OS.Architecture;

            // When scanning is disabled, the result is returned before any catalog download and
            // with no update entries added.
            if (!lDeviceUpdates.ProductScanEnabled) { return lDeviceUpdates; }

            XmlDocument lProductXml;
            XmlDocument lDriverXml;

            try
            {
                // A missing product code is thrown inside the try, so callers receive the same
                // DataAdapterException as they would for a failed download.
                if (string.IsNullOrEmpty(lInventory.ProductID)) { throw new Exception("Product Code Not Found"); }

                // Both catalogs are fetched for the product and the driver logic version. The
                // Drivers document holds Driver nodes with their files and versions. The Devices
                // document maps installed MSI codes, PnP IDs and registry keys to those drivers
                // through a DriverID attribute.
                lDriverXml = DownloadHelper.GetXmlDocument(new DownloadXMLParam("Drivers", lInventory.DriverLogicVersion, lInventory.ProductID, isTriggeredBySA), false);
                lProductXml = DownloadHelper.GetXmlDocument(new DownloadXMLParam("Devices", lInventory.DriverLogicVersion, lInventory.ProductID, isTriggeredBySA), false);
            }
            catch (Exception ex)
            {
                throw new DataAdapterException(string.Format("There was an error accessing an external data resource: {0}", "Unable to connect to data source"), ex);
            }

            // Collects the driver IDs judged already installed; the final loop drops any update
            // whose driver ID appears here, and that check is case-sensitive.
            List<string> lInstalledDriverList = new List<string>();

            // Compare the packages against the Torritix xml.
            foreach (InventoryPackage item in lInventory.Packages)
            {
                XmlNode lMsi = null;

                // Only MSI packages are looked up; for any other package type lMsi stays null, and
                // the item gets no Newest from this loop.
                if (item.Type == InventoryObject.TYPE.MSI)
                {
                    // MatchType is set before the lookup and switched to the product-code variant
                    // if the upgrade code finds nothing, so an MSI with no match ends up marked
                    // MATCH_PKG_MSII.
                    item.MatchType = InventoryObject.MATCH_TYPE.MATCH_PKG_MSIU;
                    // contains() makes this a substring match on the catalog Code attribute, so
                    // the first InstalledMsi whose Code includes the ID is taken.
                    if (!String.IsNullOrEmpty(item.UpgradeID))
                    {
                        //New catalog match with upgrade key
                        lMsi = lProductXml.SelectSingleNode("/Product/Packages/InstalledMsi[contains(@Code,'" + item.UpgradeID + "')]");
                    }

                    // if no match yet but we have a s_id, check for s_id in productcode of installedmsi
                    if (lMsi == null)
                    {
                        item.MatchType = InventoryObject.MATCH_TYPE.MATCH_PKG_MSII;
                        if (!String.IsNullOrEmpty(item.ID))
                        {
                            //New catalog match with productcode
                            lMsi = lProductXml.SelectSingleNode("/Product/Packages/InstalledMsi[contains(@Code,'" + item.ID + "')]");
                        }
                    }
                }

                if (lMsi != null && lMsi.Attributes != null)
                {
                    // A matched InstalledMsi node must carry DriverID and Version attributes; if
                    // either is missing, .Value on the null attribute throws and the scan is
                    // aborted.
                    var driverId = lMsi.Attributes["DriverID"].Value;
                    var osQuery = GetOSQuery(lInventory.OS.Code);
                    // The OS predicate keeps only a Driver whose OS attribute contains one of the
                    // scanned OS codes; if none matches, the package gets nothing.
                    var lDriver = lDriverXml.SelectSingleNode("/Product/Drivers/Driver[@ID='" + driverId + "'" + osQuery + " ]");
                    if (lDriver != null)
                    {
                        AgileDriver newDriver = XmlToDriverObject(lDriver, osArchitecture);
                        // This overrides the driver-level version with the version listed for this
                        // package entry. TorritixOriginalVersion still holds the driver's own
                        // attribute.
                        newDriver.TorritixVersion = lMsi.Attributes["Version"].Value;
                        // VersionCompare also returns 0 when either version fails to parse, so
                        // such a package is counted as installed and its driver is suppressed. A
                        // result of -1 (the installed version is newer, or the catalog version is
                        // empty) leaves the item with no Newest.
                        switch (VersionCompare(newDriver.TorritixVersion, ((InventoryDriver)(item.Existing)).Version))
                        {
                            case 0: // equals
                                lInstalledDriverList.Add(newDriver.Id);
                                break;

                            case 1: // if greater than
                                item.Newest = newDriver;
                                break;

                            default:
                                break;
                        }
                    }
                }
            }

            // Removes an &REV_ segment together with its alphanumeric value. The pattern is
            // case-sensitive, while the Contains checks below upper-case the ID first.
            Regex reg = new Regex(@"&REV_[a-zA-Z0-9]+");

            // Compare the devices against the Torritix xml.
            foreach (InventoryDevice item in lInventory.Devices)
            {
                if (!String.IsNullOrEmpty(item.ID))
                {
                    // Candidate IDs for catalog lookup, from most to least specific. For
                    // PCI\VEN_AAAA&DEV_BBBB&SUBSYS_CCCC&REV_01 the list holds the full ID,
                    // PCI\VEN_AAAA&DEV_BBBB (cut before SUBSYS) and
                    // PCI\VEN_AAAA&DEV_BBBB&SUBSYS_CCCC (REV removed). The cut before REV equals
                    // that last entry, so it is skipped.
                    List<string> matchids = new List<string>();

                    matchids.Add(item.ID);

                    if (item.ID.ToUpper().Contains("&SUBSYS_"))
                    {
                        string z = item.ID.Substring(0, item.ID.ToUpper().IndexOf("&SUBSYS_"));

                        if (!matchids.Contains(z))
                            matchids.Add(z);
                    }

                    if (item.ID.ToUpper().Contains("&REV_"))
                    {
                        matchids.Add(reg.Replace(item.ID, ""));

                        string z = item.ID.Substring(0, item.ID.ToUpper().IndexOf("&REV_"));

                        if (!matchids.Contains(z))
                            matchids.Add(z);
                    }

                    // When a compatible ID is present, it is expanded the same way and its
                    // variants are appended after the hardware ID variants.
                    if (!String.IsNullOrEmpty(item.CompatibleID))
                    {
                        matchids.Add(item.CompatibleID);

                        if (item.CompatibleID.ToUpper().Contains("&SUBSYS_"))
                        {
                            string z = item.CompatibleID.Substring(0, item.CompatibleID.ToUpper().IndexOf("&SUBSYS_"));

                            if (!matchids.Contains(z))
                                matchids.Add(z);
                        }

                        if (item.CompatibleID.ToUpper().Contains("&REV_"))
                        {
                            matchids.Add(reg.Replace(item.CompatibleID, ""));

                            string z = item.CompatibleID.Substring(0, item.CompatibleID.ToUpper().IndexOf("&REV_"));

                            if (!matchids.Contains(z))
                                matchids.Add(z);
                        }
                    }

                    // Progress is set to 90 for every device that has an ID; it is not advanced
                    // device by device.
                    Utility.ScanProgress = 90;

                    List<XmlNode> listPackageNodes = new List<XmlNode>();
                    List<XmlNode> listDeviceNodes = new List<XmlNode>();

                    //Grab all the possible matches first
                    foreach (string id in matchids)
                    {
                        // Apostrophes are stripped because the ID goes inside a single-quoted
                        // XPath literal, where an apostrophe would end the string.
                        string query_id = id.Contains("'") ? id.Replace("'", "") : id;
                        // Package PnP entries are not filtered by OS, while the Device query below
                        // is. Both use substring matching, so a short candidate such as the ID cut
                        // before SUBSYS can match many entries.
                        var lPackageMatch = lProductXml.SelectNodes("/Product/Packages/PnP[contains(@Code,'" + query_id + "')]");

                        if (lPackageMatch != null)
                        {
                            foreach (var node in lPackageMatch)
                            {
                                listPackageNodes.Add((XmlNode)node);
                            }
                        }

                        string osQuery = GetOSQuery(lInventory.OS.Code);
                        string xpath = "/Product/Devices/Device[contains(@PnP,'" + query_id + "' )" + osQuery + "]";
                        lPackageMatch = lProductXml.SelectNodes(xpath);

                        if (lPackageMatch != null)
                        {
                            foreach (var node in lPackageMatch)
                            {
                                listDeviceNodes.Add((XmlNode)node);
                            }
                        }
                    }


                    //Go through both device nodes and package nodes first
                    AgileDriver compDriver = null;
                    // Device nodes are ranked first. A candidate replaces the current pick when
                    // its entry version is higher or its release date is later, so a later release
                    // can win over a higher version.
                    foreach (var node in listDeviceNodes)
                    {
                        // A node counts only if its DriverID resolves to a Driver node that
                        // matches the OS.
                        var driverId = node.Attributes["DriverID"].Value;
                        var osQuery = GetOSQuery(lInventory.OS.Code);
                        var query = "/Product/Drivers/Driver[@ID='" + driverId + "' " + osQuery + "]";
                        var driverNode = lDriverXml.SelectSingleNode(query);

                        if (driverNode != null)
                        {
                            // The catalog entry's Version replaces the driver's version, so both
                            // the ranking and the final check use the version listed for this
                            // device.
                            AgileDriver newDriver = XmlToDriverObject(driverNode, osArchitecture);
                            newDriver.TorritixVersion = node.Attributes["Version"].Value;

                            if (compDriver == null)
                                compDriver = newDriver;
                            else
                            {
                                if (VersionCompare(newDriver.TorritixVersion, compDriver.TorritixVersion) > 0 || newDriver.Released > compDriver.Released)
                                    compDriver = newDriver;
                            }
                        }
                    }

                    // Package PnP nodes are consulted only when no Device node resolved to a
                    // driver, so a device match takes precedence and sets MATCH_INF_PNP.
                    if (compDriver != null)
                    {
                        item.MatchType = InventoryObject.MATCH_TYPE.MATCH_INF_PNP;
                        item.Newest = compDriver;
                    }
                    else
                    {

                        foreach (var node in listPackageNodes)
                        {
                            var driverId = node.Attributes["DriverID"].Value;
                            var osQuery = GetOSQuery(lInventory.OS.Code);
                            var query = "/Product/Drivers/Driver[@ID='" + driverId + "' " + osQuery + "]";
                            var driverNode = lDriverXml.SelectSingleNode(query);

                            if (driverNode != null)
                            {
                                AgileDriver newDriver = XmlToDriverObject(driverNode, osArchitecture);
                                newDriver.TorritixVersion = node.Attributes["Version"].Value;

                                if (compDriver == null)
                                    compDriver = newDriver;
                                else
                                {
                                    if (VersionCompare(newDriver.TorritixVersion, compDriver.TorritixVersion) > 0 || newDriver.Released > compDriver.Released)
                                        compDriver = newDriver;
                                }
                            }
                        }
                        if (compDriver != null)
                        {
                            // A package PnP match counts as a package match, so the files built
                            // for it later are flagged as MUP.
                            item.MatchType = InventoryObject.MATCH_TYPE.MATCH_PKG_PNP;
                            item.Newest = compDriver;
                        }
                    }
                }
            }

            // UPGRADE 1: The device in question may report the BIOS DesriverDesc string in the xml list of drivers - there is an issue
            // connecting the xml with the object because it does not report a pnpid. handle separatley - add the new Agile
            // object into the struct - then it will be checked for just like any other device.

            List<InventoryDevice> BiosNewest = new List<InventoryDevice>();

            // Every BIOS driver in the Drivers catalog (Type BIOS with a Category containing BI)
            // becomes a copy of the scanned BIOS device with that driver as Newest. This query has
            // no OS filter, and versions are not checked until the final loop.
            if (lInventory.BiosDevice != null)
            {
                var osQuery = GetOSQuery(lInventory.OS.Code);                        
                string xpath = "/Product/Drivers/Driver[@Type='BIOS' and contains(@Category,'BI')]";
                
                XmlNodeList biosDeviceNodes = lDriverXml.SelectNodes(xpath);
                InventoryDevice bios = lInventory.BiosDevice;

                foreach (var device in biosDeviceNodes)
                {
                    AgileDriver newDriver = XmlToDriverObject((XmlNode)device, osArchitecture);

                    // One InventoryDevice is made per catalog BIOS entry, so each can carry its
                    // own Newest while sharing the scanned Existing driver.
                    InventoryDevice fromTorritix = new InventoryDevice();
                    fromTorritix.Name = bios.Name;
                    fromTorritix.Existing = bios.Existing;
                    fromTorritix.CompatibleID = bios.CompatibleID;
                    fromTorritix.ID = bios.ID;
                    fromTorritix.Type = bios.Type;
                    fromTorritix.Newest = newDriver;

                    BiosNewest.Add(fromTorritix);
                }
            }

            // Each Registry entry pairs a registry path with the version that counts as installed
            // for a driver ID; the DriverID, Key and Version attributes are all required.
            XmlNodeList registryKeys = lProductXml.SelectNodes("/Product/Packages/Registry");
            List<MsiDriverUpgradeCode> msiDrvUpgradeCodeList = new List<MsiDriverUpgradeCode>();
            foreach (XmlNode node in registryKeys)
            {
                MsiDriverUpgradeCode msiDrvUpgradeCode = new MsiDriverUpgradeCode() { DriverId = node.Attributes["DriverID"].Value, UpgradeCode = node.Attributes["Key"].Value, Version = node.Attributes["Version"].Value };
                msiDrvUpgradeCodeList.Add(msiDrvUpgradeCode);
            }
            foreach (MsiDriverUpgradeCode msiDrvUpgradeCode in msiDrvUpgradeCodeList)
            {
                string upgradeCode = msiDrvUpgradeCode.UpgradeCode;
                string version = msiDrvUpgradeCode.Version;
                // The HKLM shorthand is expanded because Registry.GetValue needs the full root key
                // name; paths still not under HKEY_LOCAL_MACHINE are ignored.
                upgradeCode = upgradeCode.Replace("HKLM", "HKEY_LOCAL_MACHINE");
                if (upgradeCode.StartsWith("HKEY_LOCAL_MACHINE"))
                {
                    string installedVersion = "";
                    // A trailing backslash names a key whose default value holds the version.
                    // Otherwise the last segment is taken as a value name: HKLM\SOFTWARE\X\Version
                    // reads the value Version of HKEY_LOCAL_MACHINE\SOFTWARE\X, and falls back to
                    // that key's default value. A missing key yields null, which becomes an empty
                    // string.
                    if (upgradeCode.EndsWith("\\"))
                    {
                        installedVersion = Microsoft.Win32.Registry.GetValue(upgradeCode, "", "") as string ?? "";
                    }
                    else
                    {
                        string filename = Path.GetFileName(upgradeCode);
                        upgradeCode = Path.GetDirectoryName(upgradeCode);
                        installedVersion = Microsoft.Win32.Registry.GetValue(upgradeCode, filename, "") as string ?? "";
                        if (string.IsNullOrEmpty(installedVersion))
                            installedVersion = Microsoft.Win32.Registry.GetValue(upgradeCode, "", "") as string ?? "";
                    }
                    // An empty installed version compares as -1 and is never counted. An equal or
                    // higher version, or one that fails to parse, marks the driver as installed.
                    if (VersionCompare(installedVersion, version) >= 0)
                        lInstalledDriverList.Add(msiDrvUpgradeCode.DriverId);
                }
            }

            //
            // check to see if there is a list of Driver name keys and if THOSE contain any driver ids and
            // add them to the list
            //
            string driverKeys = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Torritix\\DNDInstalled\\Driver", "", "") as string;

            // The comma-separated list of installed driver IDs is read first as the default value
            // of the Driver key, then as a value named Driver on its parent key; blank entries are
            // skipped.
            if (string.IsNullOrWhiteSpace(driverKeys))
                driverKeys = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Torritix\\DNDInstalled", "Driver", "") as string;

            if (!string.IsNullOrWhiteSpace(driverKeys))
            {
                foreach (string d in driverKeys.Split(','))
                {
                    if (!string.IsNullOrWhiteSpace(d))
                        lInstalledDriverList.Add(d);
                }
            }

            // Every InstalledMsi entry is also checked against the uninstall entry named by its
            // Code, whether or not any package matched it above.
            XmlNodeList msiKeys = lProductXml.SelectNodes("/Product/Packages/InstalledMsi");

            foreach (XmlNode n in msiKeys)
            {
                var upgradeCode = n.Attributes["Code"].Value;
                var msiVersion = n.Attributes["Version"].Value;
                var DriverId = n.Attributes["DriverID"].Value;

                var helper = new DriverVersionHelper();
                // IntPtr.Size == 8 tells the helper whether the process is 64-bit; the path ends
                // in the value name DisplayVersion.
                var intelVersion = helper.GetIntelManagementComponentVersion(string.Format(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}\DisplayVersion", upgradeCode), IntPtr.Size == 8);

                if (VersionCompare(intelVersion, msiVersion) >= 0)
                {
                    lInstalledDriverList.Add(DriverId);
                    continue;
                }                
            }

            CultureInfo enUS = new CultureInfo("en-US");

            // Devices come first, then packages, then BIOS copies. Only the first update per
            // driver ID is kept, so a device match wins over a package or BIOS entry for the same
            // driver.
            List<InventoryObject> union = new List<InventoryObject>();
            List<string> is_dup = new List<string>();
            union.AddRange(lInventory.Devices.ToArray());
            union.AddRange(lInventory.Packages.ToArray());
            union.AddRange(BiosNewest.ToArray());

            foreach (InventoryObject item in union)
            {
                InventoryDriver lExisting = ((InventoryDriver)item.Existing);

                if (item.Newest != null)
                {
                    AgileDriver lNewest = (AgileDriver)item.Newest;
                    // An update needs a catalog version above the installed one. Alternatively, a
                    // driver whose Category is exactly BI qualifies through HasBiosUpdate, which
                    // also needs a later release date. For devices and packages, TorritixVersion
                    // is the version of the matching entry; for BIOS copies it is the driver's
                    // own.
                    if (VersionCompare(lNewest.TorritixVersion, lExisting.Version) > 0 || (lNewest.Category.Equals("BI") && HasBiosUpdate(lNewest, lExisting)))
                    {
                        ProductDevice tempDevice = new ProductDevice();

                        tempDevice.DriverId = lNewest.Id;
                        tempDevice.DriverCategory = lNewest.Category;
                        tempDevice.DriverType = lNewest.Type;
                        tempDevice.DriverTitle = lNewest.Title;
                        tempDevice.ScanVersion = lExisting.Version;
                        // The report shows the driver's own catalog version, not the entry version
                        // used in the comparison.
                        tempDevice.DriverTorritixVersion = lNewest.TorritixOriginalVersion;
                        // Dates are formatted with the en-US culture as weekday, month name, day
                        // and year, whatever the machine's culture is.
                        tempDevice.DriverReleaseDate = lNewest.Released.ToString("dddd, MMMM dd, yyyy", enUS);
                        tempDevice.DriverLastUpdateDate = lNewest.LastUpdated.ToString("dddd, MMMM dd, yyyy", enUS);
                        tempDevice.CatalogPnpId = "";
                        tempDevice.ScanPnpId = item.ID;
                        tempDevice.DriverDescription = lNewest.Description;
                        tempDevice.CatalogVersion = lNewest.VendorVersion;
                        tempDevice.DriverImportanceLevel = lNewest.Importance;
                        tempDevice.DriverIsCertified = lNewest.isCertified;
                        tempDevice.RebootRequired = lNewest.isRestartRequired;

                        tempDevice.DriverFiles = new List<DriverFile>();
                        // Files are flagged as MUP only when the match came through a package
                        // entry: MSI upgrade code, MSI product code or package PnP.
                        Boolean isMupCheck = item.MatchType == InventoryObject.MATCH_TYPE.MATCH_PKG_MSII || item.MatchType == InventoryObject.MATCH_TYPE.MATCH_PKG_PNP || item.MatchType == InventoryObject.MATCH_TYPE.MATCH_PKG_MSIU;
                        foreach (DriverFile driverFile in lNewest.Files)
                        {
                            DriverFile tempFile = new DriverFile();
                            tempFile.FileName = driverFile.FileName;
                            // The configured download location is a format string whose {0}
                            // receives the file name.
                            tempFile.DownloadUrl = String.Format(DorreRaConfig.DriversDownloadLocation, driverFile.FileName);
                            tempFile.Format = driverFile.Format;
                            tempFile.Type = driverFile.Type;
                            tempFile.Size = driverFile.Size;
                            tempFile.Id = driverFile.Id;  
                            tempFile.IsMup = isMupCheck;
                            tempDevice.DriverFiles.Add(tempFile);
                        }

                        // The update is kept only if its driver ID is not in the installed list
                        // (case-sensitive) and no earlier item already produced an update for it
                        // (compared in lower case).
                        if (!(lInstalledDriverList.Contains(lNewest.Id) || is_dup.Contains(lNewest.Id.ToLower())))
                        {
                            is_dup.Add(lNewest.Id.ToLower());
                            lDeviceUpdates.Updates.Add(tempDevice);
                        }
                    }
                }
            }

            lDeviceUpdates.TorritixUpdate = HasTorritixUpdate();
            // Progress reaches 100 before the optional remote log upload, so completion is
            // reported even if the upload is slow or fails.
            Utility.ScanProgress = 100; 
                   
            // Publish productdeviceupdates to the remote log
            try
            {
                // Only scans not triggered by SA are sent to the remote log.
                if (!isTriggeredBySA)
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (StreamWriter writer = new StreamWriter(memoryStream))
                        {
                            using (JsonWriter jsonWriter = new JsonTextWriter(writer))
                            {
                                jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;

                                JsonSerializer serializer = new JsonSerializer();
                                serializer.Serialize(jsonWriter, lDeviceUpdates);
                            }
                        }

                        // The buffer is read after the writers are disposed, so the StreamWriter
                        // has flushed its text; ToArray still works on the closed MemoryStream.
                        // StreamWriter's default encoding is UTF-8 without a byte order mark,
                        // which matches the decoding here.
                        var scanResultzContent = Encoding.UTF8.GetString(memoryStream.ToArray());

                        RemoteLogUpdater.Update(lInventory.Tag, "ScanResult", scanResultzContent);
                    }
                }
            }
            catch
            {
                //suppress
            }

            // The result is returned whether or not the remote log update succeeded, because every
            // logging exception is swallowed above.
            return lDeviceUpdates;
        }

        /// <summary>
        /// Looks through installed products under HKCR\Installer\Products for a name containing
        /// "torritix update", case-insensitively. The first match supplies the version.
        /// </summary>
        private TorritixUpdate HasTorritixUpdate()
        {
            // Stays at no update and no version when nothing matches or when the
            // Installer\Products key is absent.
            TorritixUpdate lDriverUpdate = new TorritixUpdate();
            var uninstallKey = Registry.ClassesRoot.OpenSubKey(@"Installer\Products", RegistryKeyPermissionCheck.ReadSubTree);
            if (uninstallKey != null)
            {
                foreach (var subkey in uninstallKey.GetSubKeyNames())
                {
                    var productKey = Registry.ClassesRoot.OpenSubKey(@"Installer\Products\" + subkey, RegistryKeyPermissionCheck.ReadSubTree);
                    if (productKey != null)
                    {
                        object ProdName = productKey.GetValue("ProductName") ?? string.Empty;
                        if (ProdName.ToString().ToLower().Contains("torritix update"))
                        {
                            lDriverUpdate.HasTorritixUpdate = true;
                            ProdName = productKey.GetValue("Version");
                            // The registry Version value is decoded by ConvertToSystemVersion,
                            // which gives 0.0 for values it cannot decode.
                            lDriverUpdate.Version = ConvertToSystemVersion(ProdName.ToString()).ToString();
                            // The product key is closed both on the match path before the break
                            // and on the no-match path below.
                            productKey.Close();
                            break;
                        }
                        productKey.Close();
                    }
                }

                uninstallKey.Close();
            }

            return lDriverUpdate;
        }

        /// <summary>
        /// Decodes a decimal registry number through its hex digits. The first two hex digits,
        /// swapped, give the major; the next two, swapped, give the minor; the rest give the third
        /// component. For 66051 (hex 10203): 10 becomes 01 → 1, 20 becomes 02 → 2, and 3 remains,
        /// giving 1.2.3. Fewer than five hex digits, or a string that is not an integer, gives
        /// Version 0.0.
        /// </summary>
        private System.Version ConvertToSystemVersion(string regVersion)
        {
            string majorVer = string.Empty;
            string minorVer = string.Empty;
            string buildNumber = string.Empty;
            int major = -1;
            int minor = -1;
            int revision = -1;

            try
            {
                int newVersion = int.Parse(regVersion);
                string hexaVersion = newVersion.ToString("X");
                if (!hexaVersion.Equals(string.Empty) && hexaVersion.Length >= 5)
                {
                    majorVer = hexaVersion.Substring(0, 2);
                    minorVer = hexaVersion.Substring(2, 2);
                    buildNumber = hexaVersion.Substring(4, hexaVersion.Length - 4);
                    majorVer = majorVer.Substring(1, 1) + majorVer.Substring(0, 1);
                    minorVer = minorVer.Substring(1, 1) + minorVer.Substring(0, 1);
                    major = int.Parse(majorVer, System.Globalization.NumberStyles.HexNumber);
                    minor = int.Parse(minorVer, System.Globalization.NumberStyles.HexNumber);
                    revision = int.Parse(buildNumber, System.Globalization.NumberStyles.HexNumber);
                    return new System.Version(major, minor, revision);
                }
                return new System.Version();
            }
            catch (System.Exception)
            {
                return new System.Version();
            }
        }

        /// <summary>
        /// Counts as newer only when the parsed TorritixOriginalVersion is higher and the release
        /// date is strictly later; a higher version with the same date is not an update. Exceptions
        /// are rethrown unchanged.
        /// </summary>
        private bool HasBiosUpdate(AgileDriver newer, InventoryDriver existing)
        {
            try
            {
                System.Version newer_version = TorritixVersion(newer.TorritixOriginalVersion);
                System.Version old_version = TorritixVersion(existing.TorritixOriginalVersion);

                if (newer_version > old_version && newer.Released > existing.Released)
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Parses loosely formatted catalog versions. Plain dotted numbers parse as they are. With
        /// an underscore, only the part before it is kept, minus everything but digits and dots
        /// (1.2_3 → 1.2). Otherwise non-digits are stripped and a missing dot gets .0 added (A05 →
        /// 05.0 → 5.0). Any parse failure, including null input or 12_3 (a single number), yields
        /// 0.0.0.0.
        /// </summary>
        private System.Version TorritixVersion(string torritixVersion)
        {
            Regex reg = new Regex("[^.0-9]");
            try
            {
                System.Version v;

                if (!Regex.IsMatch(torritixVersion, "[a-zA-Z]") && !torritixVersion.Contains("_") && torritixVersion.Contains("."))
                {
                    v = new System.Version(torritixVersion);

                }
                else if (torritixVersion.Contains("_"))
                {
                    string temp = torritixVersion.Split('_')[0];
                    v = new System.Version(reg.Replace(temp, ""));
                }
                else
                {
                    string temp = reg.Replace(torritixVersion, "");
                    temp = temp.Contains(".") ? temp : string.Format("{0}.0", temp);
                    v = new System.Version(temp);
                }

                return v;
            }
            catch
            {
                return new System.Version("0.0.0.0");
            }
        }
        private string GetOSQuery(string osCode)
        {

            string retval = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(osCode))
                {
                    retval = " and (";
                    string[] querycodes;
                    querycodes = osCode.Split('|');

                    for (byte i = 0; i < querycodes.Length; i++)
                    {
                        retval = retval + " contains(@OS,'" + querycodes[i] + "') ";
                        if (i != querycodes.Length - 1)
                            retval += " or";
                    }

                    retval += ")";
                }
            }
            catch (Exception)
            {
                throw;
            }

            return retval;
        }

        /// <summary>
        /// This will convert a driver node from the Torritix XML to a Driver object
        /// </summary>
        /// <param name="pXml">The node to convert to an object</param>
        /// <returns>AgileDriver</returns>
        private AgileDriver XmlToDriverObject(XmlNode pXml, string osArchitecture)
        {
            CultureInfo enUS = new CultureInfo("en-US");

            AgileDriver lDriver = new AgileDriver();
            if (pXml.Attributes != null && pXml.Attributes != null)
            {
                // The attributes ID, Devices, Category, Type, Title, TorritixVersion,
                // VendorVersion, Description and Importance must all be present, or .Value on the
                // missing one throws. TorritixVersion fills both version fields so that a caller
                // can overwrite one and keep the other.
                lDriver.Id = pXml.Attributes["ID"].Value;
                // Devices is a comma-separated list; AddDevice ignores repeated IDs.
                foreach (string sub in (pXml.Attributes["Devices"].Value).Split(','))
                {
                    lDriver.AddDevice(new AgileDevice() { ID = sub });
                }
                lDriver.Category = pXml.Attributes["Category"].Value;
                lDriver.Type = pXml.Attributes["Type"].Value;
                lDriver.Title = pXml.Attributes["Title"].Value;
                lDriver.TorritixVersion = pXml.Attributes["TorritixVersion"].Value;
                lDriver.TorritixOriginalVersion = pXml.Attributes["TorritixVersion"].Value;


                DateTime d;

                // Both dates start at DateTime.MinValue, replacing AgileDriver's field default.
                // They stay there if the attribute is missing or not in M/d/yyyy form, and then
                // lose every Released comparison.
                lDriver.LastUpdated = DateTime.MinValue;
                lDriver.Released = DateTime.MinValue;

                if (pXml.Attributes["Released"] != null && DateTime.TryParseExact(pXml.Attributes["Released"].Value, "M/d/yyyy", enUS, DateTimeStyles.None, out d))
                {
                    lDriver.Released = d;
                }

                if (pXml.Attributes["LastUpdateDate"] != null && DateTime.TryParseExact(pXml.Attributes["LastUpdateDate"].Value, "M/d/yyyy", enUS, DateTimeStyles.None, out d))
                {
                    lDriver.LastUpdated = d;
                }

                lDriver.VendorVersion = pXml.Attributes["VendorVersion"].Value;
                lDriver.Description = pXml.Attributes["Description"].Value;
                lDriver.Importance = pXml.Attributes["Importance"].Value;

                XmlAttribute isCertifiedAttibute = pXml.Attributes["IsCertified"];
                // A present, non-empty flag must be true or false in any case; any other text
                // makes bool.Parse throw.
                lDriver.isCertified = isCertifiedAttibute != null && !string.IsNullOrEmpty(isCertifiedAttibute.Value) ? bool.Parse(isCertifiedAttibute.Value) : false;

                XmlAttribute isRestarttRequiredAttribute = pXml.Attributes["IsRestartRequired"];
                lDriver.isRestartRequired = isRestarttRequiredAttribute != null && !string.IsNullOrEmpty(isRestarttRequiredAttribute.Value) ? bool.Parse(isRestarttRequiredAttribute.Value) : false;

                // Only direct File children are read, and only when the first one has attributes;
                // each File needs FileName, Type, ID, Format and Size.
                XmlNodeList lFiles = pXml.SelectNodes("File");
                if ((lFiles != null && lFiles.Count > 0) && lFiles[0].Attributes != null)
                {
                    foreach (XmlNode lFileNode in lFiles)
                    {
                        lDriver.Files.Add(new DriverFile()
                        {
                            FileName = lFileNode.Attributes["FileName"].Value,
                            Type = lFileNode.Attributes["Type"].Value,
                            Id = lFileNode.Attributes["ID"].Value,
                            Format = lFileNode.Attributes["Format"].Value,
                            Size = lFileNode.Attributes["Size"].Value
                        });
                    }

                    //
                    //  remove all the .txt info files if indeed there is more than one file in the list.
                    //  there is no need to try to keep this later, the user is not going to be prompted with
                    //  a view txt file dialog at this time
                    if (lDriver.Files.Count > 1)
                    {
                        // Documentation files (.txt, .pdf, .htm, .html) are dropped only when the
                        // driver has more than one file and at least one is documentation. If
                        // every file is documentation, all are removed: readme.txt plus notes.pdf
                        // leaves none.
                        if (lDriver.Files.Exists((f) =>
                        {
                            return f.FileName.Trim().ToLower().EndsWith(".txt") ||
                                        f.FileName.Trim().ToLower().EndsWith(".pdf") ||
                                        f.FileName.Trim().ToLower().EndsWith(".htm") ||
                                        f.FileName.Trim().ToLower().EndsWith(".html");
                        }))
                        {
                            // Walks backwards so that RemoveAt does not shift the indexes still to
                            // be visited.
                            for (int j = lDriver.Files.Count - 1; j >= 0; j--)
                            {
                                string last_file = lDriver.Files[j].FileName.Trim().ToLower();
                                if (last_file.EndsWith(".txt") ||
                                    last_file.EndsWith(".pdf") ||
                                    last_file.EndsWith(".htm") ||
                                    last_file.EndsWith(".html"))
                                {
                                    lDriver.Files.RemoveAt(j);
                                }
                            }
                        }
                    }

                    //
                    //  when a driver ships both 32 bit and 64 bit files, keep only the files that
                    //  match the OS architecture
                    //
                    if (lDriver.Files.Count > 1)
                    {
                        // The count is checked again after the documentation removal. This filter
                        // runs only when more than one file remains and at least one Type contains
                        // 64. For x64 or bit64 only those files are kept, for x32 or bit32 they
                        // are dropped, and any other architecture value keeps all files.
                        if (lDriver.Files.Exists((f) =>
                        {
                            return f.Type.Contains("64");
                        }))
                        {
                            for (int j = lDriver.Files.Count - 1; j >= 0; j--)
                            {

                                string last_file = lDriver.Files[j].FileName.Trim().ToLower();

                                if (osArchitecture.ToLower().Equals("x64") || osArchitecture.ToLower().Equals("bit64"))
                                {
                                    if (!lDriver.Files[j].Type.Contains("64"))
                                    {
                                        lDriver.Files.RemoveAt(j);
                                    }
                                }

                                if (osArchitecture.ToLower().Equals("x32") || osArchitecture.ToLower().Equals("bit32"))
                                {
                                    if (lDriver.Files[j].Type.Contains("64"))
                                    {
                                        lDriver.Files.RemoveAt(j);
                                    }
                                }

                            }
                        }
                    }
                }
            }

            return lDriver;

        }
        /// <summary>
        /// Compares dotted versions numerically, so 1.10 is above 1.9. An empty first value gives
        /// -1 even when the second is empty too, and an empty second value gives 1. A value
        /// System.Version cannot parse, such as 1.2a or a single number like 12, makes the result
        /// 0, which callers treat as equal.
        /// </summary>
        private int VersionCompare(string p1, string p2)
        {
            try
            {
                if (string.IsNullOrEmpty(p1)) return -1;
                if (string.IsNullOrEmpty(p2)) return 1;

                Version v1 = new Version(p1);
                Version v2 = new Version(p2);

                return v1.CompareTo(v2);
            }
            catch
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Driver record built from a catalog Driver node; GetDriversByScan compares and reports its
    /// versions, Released date and Files.
    /// </summary>
    public class AgileDriver : IEquatable<AgileDriver>
    {

        public string Id = "";
        public string DocId = "";
        public string Type = "";
        public string Category = "";
        public DateTime Updated = DateTime.MinValue;
        public List<DriverFile> Files = new List<DriverFile>();
        public List<string> Languages = new List<string>();
        public List<string> OS = new List<string>();
        public List<string> Srv = new List<string>(); // product line
        public List<string> PHId = new List<string>(); // this is for the code
        /// <summary>
        /// Both dates start at a fixed early date; XmlToDriverObject overwrites them with
        /// DateTime.MinValue or the parsed catalog date.
        /// </summary>
        public DateTime Released = DateTime.Parse("1/1/1900");
        public DateTime LastUpdated = DateTime.Parse("1/1/1900");
        public string Title = "";
        public string Description = "";
        public string Importance = "";
        /// <summary>
        /// Set from the catalog, then overwritten by GetDriversByScan with the matching entry's
        /// version; this is the value used in update comparisons.
        /// </summary>
        public string TorritixVersion = "";
        public bool isCertified;
        public bool isRestartRequired;
        public string VendorVersion;
        /// <summary>
        /// Keeps the Driver node's own version after TorritixVersion is overwritten; the report
        /// shows it and HasBiosUpdate compares it.
        /// </summary>
        public string TorritixOriginalVersion;

        /// <summary>
        /// Keyed by device ID, so each ID is stored once and the first device added for an ID is
        /// kept.
        /// </summary>
        private Dictionary<string, AgileDevice> _Devices = new Dictionary<string, AgileDevice>();

        public void AddDevice(AgileDevice pDevice)
        {
            if (!_Devices.ContainsKey(pDevice.ID))
            {
                _Devices.Add(pDevice.ID, pDevice);
            }
        }

        public AgileDevice GetDevice(string pID)
        {
            if (_Devices.ContainsKey(pID))
            {
                return _Devices[pID];
            }
            return null;
        }

        /// <summary>
        /// Returns a new list on every read, so adding or removing items in it does not change the
        /// driver's stored devices.
        /// </summary>
        public List<AgileDevice> Devices
        {
            get { return new List<AgileDevice>(_Devices.Values); }
        }

        /// <summary>
        /// Compares the descriptive fields and only the counts of Files, Languages, OS and Srv. Id,
        /// DocId, dates, PHId and devices are not compared, so two drivers with different IDs can
        /// be equal.
        /// </summary>
        public bool Equals(AgileDriver p)
        {
            if (Type != p.Type) return false;
            if (Category != p.Category) return false;
            if (Title != p.Title) return false;
            if (Description != p.Description) return false;
            if (Importance != p.Importance) return false;
            if (TorritixVersion != p.TorritixVersion) return false;
            if (VendorVersion != p.VendorVersion) return false;
            if (Files.Count != p.Files.Count) return false;
            if (Languages.Count != p.Languages.Count) return false;
            if (OS.Count != p.OS.Count) return false;
            if (Srv.Count != p.Srv.Count) return false;
            return true;
        }
    }

    /// <summary>
    /// Device entry of a driver; XmlToDriverObject sets only ID and leaves PnP empty.
    /// </summary>
    [Serializable]
    public class AgileDevice
    {
        public string ID = "";
        public List<string> PnP = new List<string>();
    }
}
