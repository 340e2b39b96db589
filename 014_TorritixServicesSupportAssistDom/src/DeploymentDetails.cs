/*
 * Holds the deployment settings of one install: proxy values, the hardware-scan schedule, opt-ins,
 * the customer contact and a refresh token. Some properties convert between these fields and the
 * generated XML schema types. UserDetails turns CustomerContact into a string and back through
 * CustomerContactUtility. ScheduledScanItem turns the HardwareScanOption, HardwareScanDay and
 * HardwareScanTime trio into a weekly_scan or monthly_scan object and back. ScheduledTasks and
 * UserOptin build fresh schema objects on each read and keep no state.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using XmlSchemaDefinition.Generated;

    [Serializable]
    public class DeploymentDetails
    {
        /// <summary>
        /// New instances opt in to upload and download and leave AutoCase off, so a caller that
        /// sets nothing gets these defaults.
        /// </summary>
        public DeploymentDetails()
        {
            this.UploadOptIn = true;
            this.DownloadOptIn = true;
            this.AutoCase = false;
        }
        public bool IsSpaceAvailable { get; set; }

        public bool IsSuccess { get; set; }

        public string FilePath { get; set; }

        public string FolderPath { get; set; }

        public EScanScheduled HardwareScanOption { get; set; }

        public string HardwareScanDay { get; set; }

        public string HardwareScanTime { get; set; }

        public EProxyOption ProxyOption { get; set; }

        public string ProxyAddress { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxySecretCode { get; set; }

        public string ProxyPort { get; set; }

        public CustomerContact CustomerContact { get; set; }

        /// <summary>
        /// String form of CustomerContact. Reading it while CustomerContact is null gives an empty
        /// string, because Serialize logs the null error and returns empty.
        /// </summary>
        public string UserDetails
        {
            get
            {
                return CustomerContactUtility.Serialize(this.CustomerContact);
            }

            set
            {
                // Null or empty text leaves the current CustomerContact as it is. Text that fails
                // to deserialize sets it to null, since DeSerialize returns null on error.
                if (!string.IsNullOrEmpty(value))
                {
                    this.CustomerContact = CustomerContactUtility.DeSerialize(value);
                }
            }
        }

        public string RefreshToken { get; set; }

        public bool UploadOptIn { get; set; }

        public bool DownloadOptIn { get; set; }

        public bool AutoCase { get; set; }

        public EDeploymentType EDeploymentType { get; set; }

        /// <summary>
        /// Reads as a schedule object built from the three HardwareScan fields. Setting it copies
        /// the values back from whichever schedule type is given.
        /// </summary>
        public object ScheduledScanItem
        {
            get
            {
                switch (this.HardwareScanOption)
                {
                    // Monthly passes HardwareScanDay through as raw text in day.
                    case EScanScheduled.Monthly:
                        return new monthly_scan
                        {
                            day = this.HardwareScanDay,
                            hour_of_day = this.HardwareScanTime
                        };
                    // Weekly parses HardwareScanDay into the day_of_week enum through EnumUtility,
                    // using "monday" when the day is null.
                    case EScanScheduled.Weekly:
                        return new weekly_scan
                        {
                            day_of_week = EnumUtility<day_of_week>.Parse(this.HardwareScanDay ?? "monday"),
                            hour_of_day = this.HardwareScanTime
                        };
                }

                // Any option other than Monthly or Weekly has no schedule object.
                return null;
            }

            set
            {
                // A null value, or an object of neither schedule type, leaves all three fields
                // unchanged.
                if (value != null)
                {
                    var weekly = value as weekly_scan;
                    var monthly = value as monthly_scan;

                    if (weekly != null)
                    {
                        this.HardwareScanOption = EScanScheduled.Weekly;
                        // The enum is stored back as its name text, so a weekly round trip gives
                        // the getter the same text to parse again.
                        this.HardwareScanDay = Convert.ToString(weekly.day_of_week);
                        this.HardwareScanTime = weekly.hour_of_day;
                    }
                    else if (monthly != null)
                    {
                        this.HardwareScanOption = EScanScheduled.Monthly;
                        this.HardwareScanDay = monthly.day;
                        this.HardwareScanTime = monthly.hour_of_day;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new object with type Item0 on each read. Nothing is stored, so changes to the
        /// returned object are lost.
        /// </summary>
        public scheduled_tasks ScheduledTasks
        {
            get
            {
                return new scheduled_tasks
                {
                    @type = user_type.Item0
                };
            }
        }

        /// <summary>
        /// Each read returns a new user_optin of type Item0 with value true, whatever UploadOptIn
        /// or DownloadOptIn hold.
        /// </summary>
        public user_optin UserOptin
        {
            get
            {
                return new user_optin
                {
                    @type = user_optin_type.Item0,
                    value = true
                };
            }
        }
    }
}
