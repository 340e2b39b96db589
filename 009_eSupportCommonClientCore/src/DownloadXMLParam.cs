/*
 * Carries one download request to DownloadHelper.GetXmlDocument: the file type, the product code,
 * the scan-path version and whether SA triggered it. driverLogicVersion defaults to 1 and ignores
 * zero or negative values. isFallback can be set only inside this assembly; GetXmlDocument sets it
 * when it switches scan paths.
 */
namespace eSupport.Common.Client.Core
{
    /// <summary>
    /// Model for Download XML File 
    ///  param-FileType DownloadHelper.Products,
    /// </summary>
    public class DownloadXMLParam
    {
        public DownloadXMLParam(string fileType, bool isTriggeredBySA = false)
        {
            this.fileType = fileType;
            this.isTriggeredBySA = isTriggeredBySA;
        }

        public DownloadXMLParam(string fileType, int driverLogicVersion, string productCode = "", bool isTriggeredBySA = false)
        {
            this.fileType = fileType;
            this.driverLogicVersion = driverLogicVersion;
            this.productCode = productCode;
            this.isTriggeredBySA = isTriggeredBySA;
        }

        public string fileType { get; set; }
        public bool isTriggeredBySA { get; }
        public string productCode { get; set; }
        private int _driverLogicVersion = 1;//1-default

        public int driverLogicVersion
        {
            get
            {
                return _driverLogicVersion;
            }
            set
            {
                // Example: assigning 0 leaves the earlier value, so new DownloadXMLParam(Drivers,
                // 0) still uses version 1.
                if (value > 0)
                {
                    _driverLogicVersion = value;
                }
            }
        }

        public bool isFallback { get; internal set; }
    }
}
