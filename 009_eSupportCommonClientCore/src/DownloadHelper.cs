/*
 * Fetches data from the server in two forms: small encrypted payloads from client endpoints, and
 * XML documents for product, driver, device and OS information. Every fetch walks the proxy
 * options from Utility.GetProxies. It creates a new client for each attempt and disposes it
 * afterwards, then stops at the first attempt that does not throw. GetXmlDocument keeps a local
 * copy of each file type and downloads again only when IsFileNotModified reports a change. The
 * server and local timestamps are recorded through LastUpdatedHelper after encryption with
 * CastingHelper. The private download methods retry after a pause when the payload is empty or the
 * data is invalid.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace eSupport.Common.Client.Core
{
    public class DownloadHelper
    {
        #region Constants
        /// <summary>
        /// Element names used by DownloadProductXmlDocument. Each length plus two, for the angle
        /// brackets, gives the offset just past the matching opening tag.
        /// </summary>
        const string devicesInfo = "DevicesInfo";
        const string driversInfo = "DriversInfo";
        const string productInfo = "ProductInfo";
        #endregion

        /// <summary>
        /// Gets System specific, driver & Device data for sending to server
        /// </summary>
        public static string GetServerData()
        {
           // The endpoint is built from DorreRaConfig.Post and App. No request is made unless
           // SecurityHelper.ValidateDomain accepts the resulting Uri; otherwise
           // InvalidFileException is thrown.
           string url = string.Format("{0}client/GetData?app={1}", DorreRaConfig.Post, DorreRaConfig.App);
           string encodedMessage = string.Empty;

            if (!SecurityHelper.ValidateDomain(new System.Uri(url)))
            {
                throw new InvalidFileException();
            }

            Utility.ResetProxy();
            // Tries each proxy option in turn. A failed attempt waits 10 ms and moves to the next
            // option, while the first call that returns ends the loop at the break below.
            foreach (var proxyTyp in Utility.GetProxies())
            {
                CustomWebClient wClient = null;
                try
                {
                    // Sets the default time in milliseconds for POST requests
                    wClient = Utility.GetWebClient(proxyTyp, 3000, 3000);
                    // An empty response does not throw, so it still counts as success and stops
                    // the loop.
                    encodedMessage = wClient.DownloadString(url);
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }

                }
                catch (Exception)
                {
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }

                    Thread.Sleep(10);
                    continue;
                }
                break;
            }
            // If every proxy failed, encodedMessage is still empty and is returned as it is.
            // Otherwise the response is URL-unescaped back to Base64 ciphertext and then decrypted
            // with the passphrase given here.
            if (string.IsNullOrEmpty(encodedMessage))
            {
                return encodedMessage;
            }
            else
            {
                // Unescapes the data and returns the decoded value from web server
                return CryptoHelper.Decrypt(Uri.UnescapeDataString(encodedMessage), "<PASSPHRASE>");
            }
        }

        /// <summary>
        /// Gets the driver scan registry data from server
        /// </summary>
        public static string GetDriverScanRegistry()
        {
            // Uses the same proxy loop and decrypt step as GetServerData, pointed at the
            // GetDriverScanRegistry endpoint. When nothing was received it returns a literal empty
            // string.
            string url = string.Format("{0}client/GetDriverScanRegistry?app={1}", DorreRaConfig.Post, DorreRaConfig.App);
            string encodedMessage = string.Empty;

            if (!SecurityHelper.ValidateDomain(new System.Uri(url)))
            {
                throw new InvalidFileException();
            }

            Utility.ResetProxy();
            foreach (var proxyTyp in Utility.GetProxies())
            {
                CustomWebClient wClient = null;
                try
                {
                    // Sets the default time in milliseconds for POST requests
                    wClient = Utility.GetWebClient(proxyTyp, 3000, 3000);
                    encodedMessage = wClient.DownloadString(url);
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }

                }
                catch (Exception)
                {
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }

                    Thread.Sleep(10);
                    continue;
                }
                break;
            }
            if (string.IsNullOrEmpty(encodedMessage))
            {
                return  "";
            }
            else
            {   // Unescapes the data and returns the decoded value from web server
                return CryptoHelper.Decrypt(Uri.UnescapeDataString(encodedMessage), "<PASSPHRASE>");
            }
        }

        /// <summary>
        /// Uses the same fetch pattern against the GetICSetting endpoint. If every attempt fails or
        /// returns nothing, it returns a fixed stored string instead of an empty one.
        /// </summary>
        public static string GetInventoryCollectorMd5()
        {
            string url = string.Format("{0}client/GetICSetting?app={1}", DorreRaConfig.Post, DorreRaConfig.App);
            string encodedMessage = string.Empty;

            if (!SecurityHelper.ValidateDomain(new System.Uri(url)))
            {
                throw new InvalidFileException();
            }

            Utility.ResetProxy();
            foreach (var proxyTyp in Utility.GetProxies())
            {
                CustomWebClient wClient = null;
                try
                {
                    // Sets the default time in milliseconds for POST requests
                    wClient = Utility.GetWebClient(proxyTyp, 3000, 3000);
                    encodedMessage = wClient.DownloadString(url);
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }

                }
                catch (Exception)
                {
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }

                    Thread.Sleep(10);
                    continue;
                }
                break;
            }
            if (string.IsNullOrEmpty(encodedMessage))
            {
                // This fallback is returned exactly as stored. Unlike a server response, it is not
                // unescaped or decrypted.
                return "V/4xx8sKLzjmLfqUpQm5mgO7imHFCTx/nSDflJF6lFv+3S40nunO8ERlG43SzSpA";
            }
            else
            {
                // Unescapes the data and returns the decoded value from web server
                return CryptoHelper.Decrypt(Uri.UnescapeDataString(encodedMessage), "<PASSPHRASE>");
            }
        }

        /// <summary>
        /// Gets Config specific data for sending to server
        /// </summary>
        public static string GetConfigData()
        {
            string url = string.Empty;
            string encodedMessage = string.Empty;
            // The base address comes from the Environment app setting: PROD uses PRODPOST and
            // NONPROD uses NONPRODPOST. Any other value, or a missing key, leaves url empty. Only
            // the relative path then remains, and new Uri throws UriFormatException before any
            // request is made.
            string envType = ConfigurationManager.AppSettings["Environment"];
            switch (envType)
            {
                case "PROD":
                    url = ConfigurationManager.AppSettings["PRODPOST"];
                    break;
                case "NONPROD":
                    url = ConfigurationManager.AppSettings["NONPRODPOST"];
                    break;
                default:
                    break;

            }
            url = string.Concat(url, "client/GetConfig?app=", DorreRaConfig.App);

            if (!SecurityHelper.ValidateDomain(new System.Uri(url)))
            {
                throw new InvalidFileException();
            }

            // Same proxy loop as the other endpoint calls, except that a failed attempt waits 100
            // ms before the next proxy.
            foreach (var proxyTyp in Utility.GetProxies())
            {
                CustomWebClient wClient = null;
                try
                {
                    // Sets the default time in milliseconds for POST requests
                    wClient = Utility.GetWebClient(proxyTyp, 3000, 3000);
                    encodedMessage = wClient.DownloadString(url);
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }

                }
                catch (Exception)
                {
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }

                    Thread.Sleep(100);
                    continue;
                }
                break;
            }

            if (string.IsNullOrEmpty(encodedMessage))
            {
                return encodedMessage;
            }
            else
            {
                // Unescapes the data and returns the decoded value from web server
                return CryptoHelper.Decrypt(Uri.UnescapeDataString(encodedMessage), "<PASSPHRASE>");
            }
        }

        /// <summary>
        /// Builds the absolute URL for a file type. driverLogicVersion 1 selects ScanPath and any
        /// other value selects ScanPathBeta. Example with defaults, fileType Drivers, productCode
        /// "abc" and version 1: Url + "published/data/" + "Drivers/abc.gz" + "?app=SA". The OS
        /// types ignore the version and use their configured paths. An unknown fileType leaves the
        /// relative part empty, giving only the base URL plus the app query.
        /// </summary>
        private static string GetDownloadURLbyType(DownloadXMLParam downloadXMLParam)
        {
            string url = "";
            string scanPath = "";

            if (downloadXMLParam.driverLogicVersion.Equals(1))
            {
                scanPath = DorreRaConfig.ScanPath;
            }
            else
            {
                scanPath = DorreRaConfig.ScanPathBeta;
            }
            switch (downloadXMLParam.fileType)
            {
                case DorreRaConfig.Products:
                    url = string.Format("{0}{1}{2}", scanPath, DorreRaConfig.Products, DorreRaConfig.FileExtension);
                    break;
                case DorreRaConfig.Drivers:
                    url = string.Format("{0}{1}/{2}{3}", scanPath, DorreRaConfig.Drivers, downloadXMLParam.productCode, DorreRaConfig.FileExtension);
                    break;
                case DorreRaConfig.Devices:
                    url = string.Format("{0}{1}/{2}{3}", scanPath, DorreRaConfig.Devices, downloadXMLParam.productCode, DorreRaConfig.FileExtension);
                    break;
                case DorreRaConfig.OSCodeInfo:
                    url = DorreRaConfig.OSInfoFilePathNew;
                    break;
                case DorreRaConfig.OSInfo:
                    url = DorreRaConfig.OSInfoFilePath;
                    break;
                default:
                    break;
            }
            return string.Format("{0}{1}?app={2}", DorreRaConfig.Url, url, DorreRaConfig.App);
        }
        /// <summary>
        /// Returns the XML for a file type. It reads the cached copy when the server reports no
        /// change and otherwise downloads, saves and returns a fresh copy. forceFullDownload skips
        /// the cache check, and the recursive calls set it so that they always download.
        /// </summary>
        public static XmlDocument GetXmlDocument(DownloadXMLParam downloadXMLParam, bool forceFullDownload = false)
        {
            string url = GetDownloadURLbyType(downloadXMLParam);
            // The built URL must pass SecurityHelper.CheckDomain before any file is read or
            // request is sent.
            if (!SecurityHelper.CheckDomain(url))
            {
                throw new InvalidFileException();
            }

            XmlDocument xmlDoc = new XmlDocument();
            // With a null resolver the document does not fetch external DTDs or entities while
            // loading.
            xmlDoc.XmlResolver = null;

            string resourceFile = string.Format(@"{0}\Resources", DorreRaConfig.ResourcePath);
            if (!Directory.Exists(resourceFile))
            {
                Directory.CreateDirectory(resourceFile);
            }
            // The cache name depends only on fileType, not productCode. Every Drivers or Devices
            // download therefore reads and replaces the same file.
            string xmlFileLocation = string.Format(@"{0}\{1}.xml", resourceFile, downloadXMLParam.fileType);

            //Check the last updated file and Current File on the machine
            if (!forceFullDownload
                && File.Exists(xmlFileLocation)
                && IsFileNotModified(url, downloadXMLParam.fileType, xmlFileLocation))
            {
                // Reached only when the load is not forced, the file exists and IsFileNotModified
                // returns true. Because of short-circuiting, IsFileNotModified, including its
                // update of the stored server timestamp, runs only in that situation.
                try
                {
                    xmlDoc.Load(xmlFileLocation);
                    return xmlDoc;
                }
                catch (Exception ex)
                {
                    if (!downloadXMLParam.isTriggeredBySA)
                    {
                        ex.Data.Add("Method:", "GetXmlDocument");
                        ex.Data.Add("Param", $"downloadURL:{url},fileType:{downloadXMLParam.fileType},forceFullDownload:{forceFullDownload}");
                        ErrorLog.WriteLog(ex);
                    }
                    // A cached file that fails to load is replaced by a forced download. The error
                    // is logged only when the request did not come from SA.
                    return GetXmlDocument(downloadXMLParam, true);
                }
            }
            else
            {
                // Get new version file from server.
                int proxyCount = 0;
                // Each proxy gets a client with Utility's default timeouts. The first successful
                // download records that proxy through Utility.SetCurrentProxy and ends the loop.
                // If there are no proxies, the loop is skipped and the empty document created
                // above is returned.
                foreach (var proxyTyp in Utility.GetProxies())
                {
                    proxyCount++;

                    CustomWebClient wClient = null;
                    try
                    {
                        wClient = Utility.GetWebClient(proxyTyp);
                        xmlDoc = DownloadXmlDocument(url, true, wClient, xmlFileLocation);
                        Utility.SetCurrentProxy(proxyTyp);
                        if (wClient != null)
                        {
                            wClient.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (wClient != null)
                        {
                            wClient.Dispose();
                        }

                        // Once the last proxy has failed, the request is repeated once on the
                        // other scan path, with 1 becoming 2 and any other value becoming 1, and
                        // isFallback set. If that pass also fails on every proxy,
                        // DriversDataNotFoundException is thrown wrapping the last error. The
                        // caller's DownloadXMLParam is changed in place and keeps the switched
                        // version afterwards.
                        if (proxyCount == Utility.GetProxies().Length)
                        {
                            if (!downloadXMLParam.isFallback)
                            {
                                downloadXMLParam.isFallback = true;
                                downloadXMLParam.driverLogicVersion = downloadXMLParam.driverLogicVersion.Equals(1) ? 2 : 1;
                                return GetXmlDocument(downloadXMLParam, true);
                            }
                            else
                            {
                                throw new DriversDataNotFoundException($"Data is unavailable url-{url} ", ex);
                            }
                        }
                        Thread.Sleep(1000);
                        continue;
                    }
                    break;
                }

                // Stores the saved file's write time, encrypted, under the file type plus "Local".
                // IsFileNotModified later compares it to tell whether the local copy has changed
                // since this download.
                DateTime fileInfo = File.GetLastWriteTime(xmlFileLocation);
                LastUpdatedHelper.SetLastUpdatedValue($"{downloadXMLParam.fileType}Local", new CastingHelper().CastString(fileInfo.ToString()));

                return xmlDoc;
            }

        }

        /// <summary>
        /// Downloads XML file and saves it in local path
        /// </summary>
        /// <param name="downloadURL">url for downloading the file</param>
        /// <param name="canRetry">Retry download if there is any invalidData</param>
        /// <param name="wClient">WebClient to use for download</param>
        /// <param name="fileName">Name for storing the file location</param>
        /// <returns>XmlDocument</returns>
        private static XmlDocument DownloadXmlDocument(string downloadURL, bool canRetry, CustomWebClient wClient, string fileName)
        {
            // Downloads gzip data, decompresses it into an XmlDocument and only then replaces the
            // file at fileName, so a failed parse leaves the earlier cache in place. An empty
            // payload, or InvalidDataException from GZipStream on data that is not gzip, leads to
            // one further call after 10 seconds with canRetry false. That nested call does not
            // retry on its own failures. A second empty payload throws FormatException. Other
            // exceptions get the URL added to Data and are rethrown.
            try
            {
                var rawData = wClient.DownloadData(downloadURL);
                // Unzip the downloaded GZIP file and set it in XMLDocument
                if (rawData != null && rawData.Length > 0)
                {
                    var zipStream = new GZipStream(new MemoryStream(rawData), CompressionMode.Decompress);
                    var xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.Load(zipStream);
                    zipStream.Close();
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                    xDoc.Save(fileName);
                    return xDoc;
                }
                else
                {
                    if (canRetry)
                    {
                        Thread.Sleep(10000);
                        return DownloadXmlDocument(downloadURL, false, wClient, fileName);
                    }
                    else
                    {
                        throw new FormatException();
                    }
                }

            }
            catch (InvalidDataException ex)
            {
                if (canRetry)
                {
                    Thread.Sleep(10000);
                    return DownloadXmlDocument(downloadURL, false, wClient, fileName);
                }
                else
                {
                    ex.Data.Add("url", downloadURL);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("url", downloadURL);
                throw ex;
            }
        }

        /// <summary>
        /// Checks whether the local file and server file are different
        /// </summary>
        private static bool IsFileNotModified(string fileLocation, string fileType, string fileName)
        {
            // fileLocation is the download URL and fileName is the local cache path. A HEAD
            // request reads the server's Last-Modified time. The method returns true only when a
            // stored server timestamp exists and equals it, and the local file's write time equals
            // the stored local timestamp. Both stored values are decrypted with DeCastString
            // before comparing. The comparisons use DateTime.ToString text in the current culture.
            CastingHelper cH = new CastingHelper();
            string last_modified = "";
            try
            {

                HttpWebResponse response = null;
                HttpWebRequest wr =  Utility.getWebRequest(fileLocation);
                wr.Method = "HEAD";
                response = (HttpWebResponse)wr.GetResponse();
                wr.Abort();
                last_modified = response.LastModified.ToString();
                response.Close();
                string saved_modified = File.GetLastWriteTime(fileName).ToString();
                string stored_modified = LastUpdatedHelper.GetLastUpdatedValue(fileType);
                string saved_local_modified = LastUpdatedHelper.GetLastUpdatedValue($"{fileType}Local");
                //Strictly check last modified flag of server file and locally stored last modified date
                if (!string.IsNullOrEmpty(stored_modified) && last_modified.Equals(cH.DeCastString(stored_modified))
                    && saved_modified.Equals(cH.DeCastString(saved_local_modified)))
                {
                    return true;
                }
                // When the check fails, the new server time is stored for next time. The local
                // timestamp is left to GetXmlDocument, which records it after downloading.
                LastUpdatedHelper.SetLastUpdatedValue(fileType, cH.CastString(last_modified.ToString()));
                return false;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(ex);
                //Set last modify date, so that it will be used to compare next time
                LastUpdatedHelper.SetLastUpdatedValue(fileType, cH.CastString(last_modified.ToString()));
                //Always return false as we dont know last modified date, so it will downlaod form server
                return false;
            }
        }

        /// <summary>
        /// Downloads OsXmlDocument Only for Single OSINfo
        /// </summary>
        /// <param name="downloadURL">downnload url</param>
        /// <returns>return the osinfo xml file</returns>
        public static XmlDocument GetOsInfoXmlDocument(string downloadURL)
        {
            // Fetches a caller-supplied OS info URL after ValidateDomain accepts it, without
            // caching anything. The proxy loop is like GetXmlDocument's, but clients are created
            // with the arguments 0, 0 and true. After the last proxy fails, the original exception
            // is rethrown.
            if (!SecurityHelper.ValidateDomain(new System.Uri(downloadURL)))
            {
                throw new InvalidFileException();
            }
            XmlDocument xmlDoc = new XmlDocument();

            int proxyCount = 0;
            foreach (var proxyTyp in Utility.GetProxies())
            {
                proxyCount++;
                CustomWebClient wClient = null;
                try
                {
                    wClient = Utility.GetWebClient(proxyTyp, 0, 0, true);
                    xmlDoc = DownloadOsInfoXmlDocument(downloadURL, true, wClient);
                    Utility.SetCurrentProxy(proxyTyp);
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }
                }
                catch (Exception)
                {
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }

                    if (proxyCount == Utility.GetProxies().Length)
                    {
                        throw;
                    }

                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            return xmlDoc;
        }

        /// <summary>
        /// Downloads XML file and loads the inner XML document
        /// </summary>
        /// <param name="downloadURL">url for downloading the file</param>
        /// <param name="canRetry">Retry download if there is any invalidData</param>
        /// <param name="wClient">WebClient to use for download</param>
        /// <returns></returns>
        private static XmlDocument DownloadOsInfoXmlDocument(string downloadURL, bool canRetry, CustomWebClient wClient)
        {
            // The payload is XML whose root element's text is itself an XML document. The bytes
            // are read as UTF-8 and parsed, the root's InnerText is taken, and that text is parsed
            // again. Example: a root element whose text is the escaped markup for OS yields a
            // document whose root is OS.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            string fileData = string.Empty;
            try
            {
                byte[] fileBytes = wClient.DownloadData(downloadURL);
                // Read the downloaded file and load the inner XML into XMLDocument
                if (fileBytes != null && fileBytes.Length > 0)
                {
                    fileData = Encoding.UTF8.GetString(fileBytes);

                    XmlDocument xmlDoc2 = new XmlDocument();
                    xmlDoc2.XmlResolver = null;
                    xmlDoc2.LoadXml(fileData);
                    fileData = xmlDoc2.DocumentElement.InnerText;

                    xmlDoc.LoadXml(fileData);

                    return xmlDoc;
                }
                else
                {
                    if (canRetry)
                    {
                        Thread.Sleep(10000);
                        return DownloadOsInfoXmlDocument(downloadURL, false, wClient);
                    }
                    else
                    {
                        throw new FormatException();
                    }
                }
            }
            catch (InvalidDataException ex)
            {
                if (canRetry)
                {
                    Thread.Sleep(10000);
                    return DownloadOsInfoXmlDocument(downloadURL, false, wClient);
                }
                else
                {
                    ex.Data.Add("url", downloadURL);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("url", downloadURL);
                // fileData holds the raw text, or the inner text if the first parse succeeded,
                // depending on how far processing got before the failure.
                ex.Data.Add("data", fileData);
                throw ex;
            }
        }

        /// <summary>
        /// Downloads OsXmlDocument Only for driver and Devices
        /// </summary>
        /// <param name="downloadURL">downnload url</param>
        /// <returns>return the product xml file</returns>
        public static ProductDevices GetProductXmlDocument(string downloadURL)
        {
            // Same proxy loop as GetOsInfoXmlDocument, with a 2 second pause between attempts.
            // After the last proxy fails it throws DriversDataNotFoundException wrapping the
            // error.
            ProductDevices productDevice = null;
            int proxyCount = 0;
            foreach (var proxyTyp in Utility.GetProxies())
            {
                proxyCount++;
                CustomWebClient wClient = null;
                try
                {
                    wClient = Utility.GetWebClient(proxyTyp, 0, 0, true);
                    productDevice = DownloadProductXmlDocument(downloadURL, true, wClient);
                    Utility.SetCurrentProxy(proxyTyp);
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    if (wClient != null)
                    {
                        wClient.Dispose();
                    }

                    if (proxyCount == Utility.GetProxies().Length)
                    {
                        throw new DriversDataNotFoundException($"Data is unavailable url-{downloadURL} ", ex);
                    }

                    Thread.Sleep(2000);
                    continue;
                }
                break;
            }
            return productDevice;
        }

        /// <summary>
        /// Downloads XML file and splits it into product, drivers and devices documents
        /// </summary>
        /// <param name="downloadURL">url for downloading the file</param>
        /// <param name="canRetry">Retry download if there is any invalidData</param>
        /// <param name="wClient">WebClient to use for download</param>
        /// <returns></returns>
        private static ProductDevices DownloadProductXmlDocument(string downloadURL, bool canRetry, CustomWebClient wClient)
        {
            ProductDevices productDevice = new ProductDevices();
            string fileData = string.Empty;
            try
            {
                byte[] fileBytes = wClient.DownloadData(downloadURL);
                // Read the downloaded file and load the inner XML into XMLDocuments
                if (fileBytes != null && fileBytes.Length > 0)
                {
                    fileData = Encoding.UTF8.GetString(fileBytes);

                    XmlDocument xmlDoc2 = new XmlDocument();
                    xmlDoc2.XmlResolver = null;
                    xmlDoc2.LoadXml(fileData);
                    fileData = xmlDoc2.DocumentElement.InnerText;

                    // Each section is cut out by text position. It starts just past the first
                    // opening tag and ends at the last closing tag, so only the inner content is
                    // kept. Example: for "<ProductInfo><P/></ProductInfo>" the start is 0 + 11 + 2
                    // = 13 and the slice is "<P/>". A missing closing tag makes the length
                    // negative, so Substring throws and the generic catch handles it.
                    int productStart = fileData.IndexOf("<ProductInfo>") + productInfo.Length + 2;
                    int productEnd = fileData.LastIndexOf("</ProductInfo>");
                    string productResult = fileData.Substring(productStart, productEnd - productStart);

                    int driverStart = fileData.IndexOf("<DriversInfo>") + driversInfo.Length + 2;
                    int driverEnd = fileData.LastIndexOf("</DriversInfo>");
                    string driverResult = fileData.Substring(driverStart, driverEnd - driverStart);

                    int deviceStart = fileData.IndexOf("<DevicesInfo>") + devicesInfo.Length + 2;
                    int deviceEnd = fileData.LastIndexOf("</DevicesInfo>");
                    string deviceResult = fileData.Substring(deviceStart, deviceEnd - deviceStart);

                    // Each slice must hold exactly one root element, or LoadXml throws. Any parse
                    // failure discards the whole result, even if other sections have already
                    // loaded.
                    productDevice.DriversXML = new XmlDocument();
                    productDevice.DriversXML.XmlResolver = null;
                    productDevice.DriversXML.LoadXml(driverResult);
                    productDevice.DevicesXML = new XmlDocument();
                    productDevice.DevicesXML.XmlResolver = null;
                    productDevice.DevicesXML.LoadXml(deviceResult);
                    productDevice.ProductXML = new XmlDocument();
                    productDevice.ProductXML.XmlResolver = null;
                    productDevice.ProductXML.LoadXml(productResult);
                    return productDevice;
                }
                else
                {
                    if (canRetry)
                    {
                        // This method retries after 2 seconds rather than the 10 seconds used by
                        // the other two download methods.
                        Thread.Sleep(2000);
                        return DownloadProductXmlDocument(downloadURL, false, wClient);
                    }
                    else
                    {
                        throw new FormatException();
                    }
                }
            }
            catch (InvalidDataException ex)
            {
                if (canRetry)
                {
                    Thread.Sleep(2000);
                    return DownloadProductXmlDocument(downloadURL, false, wClient);
                }
                else
                {
                    ex.Data.Add("url", downloadURL);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("url", downloadURL);
                ex.Data.Add("data", fileData);
                throw ex;
            }
        }
    }
}
