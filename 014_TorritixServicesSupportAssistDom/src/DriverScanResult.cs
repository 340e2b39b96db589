namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using System.Linq;
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// This class to get the driver scan result from the advance catalog
    /// </summary>
    public class DriverScanResult : IDriverScanResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether driver scan is available for the respective service tags and os info.
        /// </summary>
        /// <value><c>true</c> if the driver scan is available; otherwise, <c>false</c>.</value>
        public bool ProductScanEnabled { get; set; }

        /// <summary>
        /// Gets or sets the Product Code
        /// </summary>
        /// <value>The Product Code.</value>
        public string ProductCode { get; set; }

        /// <summary>
        /// Gets or sets the Service Tag in which driver scan is to be performed. 
        /// </summary>
        /// <value>The Service Tag.</value>
        public string ServiceTag { get; set; }

        /// <summary>
        /// Gets or sets the localization folder name of Operating System
        /// </summary>
        /// <value>The OS locale.</value>
        public string OSLocale { get; set; }

        /// <summary>
        /// Gets or sets the Operating System architype value.
        /// </summary>
        /// <value>The os code.</value>
        public string OSCode { get; set; }

        /// <summary>
        ///  Gets or sets the error object.
        /// </summary>
        /// <value>The error.</value>
        public object Error { get; set; }

        /// <summary>
        ///  Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the status of the catalog scan
        /// </summary>
        public string Status { get; set; }
        
        /// <summary>
        /// Gets or sets the driver update file details.
        /// </summary>
        /// <value>The list of Updates.</value>
        public List<Updates> Updates { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to proceed further or not.
        /// </summary>
        /// <value><c>true</c> if there is any update to proceed; otherwise, <c>false</c>.</value>
        public bool UpdatesFound { get; set; }
    }
}
