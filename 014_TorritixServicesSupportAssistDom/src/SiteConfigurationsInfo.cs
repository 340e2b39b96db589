using System;
using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// This class contains all the site configuration Info and its respective child objects.
    /// </summary>
    [Serializable]
    public class SiteConfigurationsInfo
    {
        /// <summary>
        /// Company Name to add in site configuration.
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Primary Contact to add in site configuration.
        /// </summary>
        public Contact PrimaryContact { get; set; }

        /// <summary>
        /// Secondary Contact to add in site configuration.
        /// </summary>
        public Contact SecondaryContact { get; set; }

        /// <summary>
        /// Shipping Address to add in site configuration
        /// </summary>
        public Address shippingAddress { get; set; }

        /// <summary>
        /// Preferences to add in site configuration.
        /// </summary>
        public preferences Preferences { get; set; }

        /// <summary>
        /// Scan Schedules to add in site configuration.
        /// </summary>
        public ScanSchedules ScanSchedules { get; set; }

        /// <summary>
        /// Software Optimization to add in site configuration.
        /// </summary>
        public SoftwareOptimization SoftwareOptimization { get; set; }

        /// <summary>
        /// UserInteraction to add in site configuration.
        /// </summary>
        public UserInteraction UserInteraction { get; set; }

        /// <summary>
        /// PC Monitoring to add in site configuration.
        /// </summary>
        public PcMonitoring PcMonitoring { get; set; }

        /// <summary>
        /// SystemImageSrc to add in site configuration.
        /// </summary>
        public string SystemImageSrc { get; set; }
    }

    /// <summary>
    /// This class contains properties of contact information available in Site Configurations.
    /// </summary>
    [Serializable]
    public class Contact
    {
        /// <summary>
        /// FirstName of the Contact.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// LastName of the Contact.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Email Address of the contact.
        /// </summary>
        public string emailAddress { get; set; }

        /// <summary>
        /// Alternate Email Address of the Contact.
        /// </summary>
        public string alternateEmailAddress { get; set; }

        /// <summary>
        /// Phone Number of the Contact.
        /// </summary>
        public string phoneNumber { get; set; }

        /// <summary>
        /// Alternate Phone Number of the contact.
        /// </summary>
        public string alternatePhoneNumber { get; set; }

        /// <summary>
        /// Preferred form of contact for the user.
        /// </summary>
        public string preferredContactMethod { get; set; }
    }

    /// <summary>
    /// This class contains the properties of Preferences available in Site configurations.
    /// </summary>
    [Serializable]
    public class preferences
    {
        /// <summary>
        /// Flag indicating whether to update SupportAssist with latest build.
        /// </summary>
        public string keepSupportAssistUpdated { get; set; }

        /// <summary>
        /// Flag indicating whether to include software information is collections data or not.
        /// </summary>
        public string includeSoftwareInformationInCollectedData { get; set; }

        /// <summary>
        /// Flag indicating whether to include identification information in the collections data or not.
        /// </summary>
        public string identificationInformationSettings { get; set; }
    }

    /// <summary>
    /// This class contains the properties of Scan Schedule available in Site configurations.
    /// </summary>
    [Serializable]
    public class ScanSchedules
    {
        /// <summary>
        /// Represents if user has configured the schedule scan or no.
        /// </summary>
        public string performScheduleScan { get; set; }

        /// <summary>
        /// Flag indicating to enable automatic optimization or not and its frequency.
        /// </summary>
        public string automaticOptimizationsFrequency { get; set; }

        /// <summary>
        /// Represents the frequency of scan.
        /// </summary>
        public string Frequency { get; set; }

        /// <summary>
        /// Represents the Frequency for the background scan to download the upgrade files.
        /// </summary>
        public string EnableBackgroundScan { get; set; }
    }

    /// <summary>
    /// This class contains the properties of Software Optimization settings available in Site Configurations.
    /// </summary>
    [Serializable]
    public class SoftwareOptimization
    {
        /// <summary>
        /// Flag to clean internet browser and temporary files of PC's.
        /// </summary>
        public string cleanFiles { get; set; }

        /// <summary>
        /// Flag to tune end user system's performance for high performing system.
        /// </summary>
        public string tunePerformance { get; set; }

        /// <summary>
        /// Flag to optimize internet connection of end user PC.
        /// </summary>
        public string networkOptimization { get; set; }

        /// <summary>
        /// Flag to remove virus and malware from end user PC.
        /// </summary>
        public string removeVirusAndMalware { get; set; }
    }

    /// <summary>
    /// This class contains the properties of User Interaction settings availabel in Site configurations.
    /// </summary>
    [Serializable]
    public class UserInteraction
    {
        /// <summary>
        /// Flag to indicate enable/disable of application UI.
        /// </summary>
        public string enableApplicationUI { get; set; }

        /// <summary>
        /// Flag to indicate notification is enable/disable for this configurations.
        /// </summary>
        public string notifications { get; set; }

        /// <summary>
        /// Flag to enable driver updates.
        /// </summary>
        public string driverUpdates { get; set; }

        /// <summary>
        /// Role has no DataMember here; this class is the binary-serializable form, and it becomes
        /// Role on UserInteractionInfo, which is sent as "role" with Order 2.
        /// </summary>
        public string Role { get; set; }
    }

    /// <summary>
    /// This class contains the properties of PC Monitoring configurations in Api Ops.
    /// </summary>
    [Serializable]
    public class PcMonitoring
    {
        /// <summary>
        /// Gets or Sets the PC Monitoring Flag.
        /// </summary>
        public string pcMonitoringFlg { get; set; }

        /// <summary>
        /// This property holds the duration value after which SupportAssist should stop collecting pcMonitoring data in time specified for PC Monitoring Backend.
        /// </summary>
        public string duration { get; set; }

        /// <summary>
        /// Kept as text here, while duration, also text in this class, becomes an Int64 on
        /// PCMonitoringInfo, so copying between the two needs a numeric parse that can fail on
        /// empty or non-numeric input.
        /// </summary>
        public string applyTime { get; set; }

        /// <summary>
        /// Unlike the other PcMonitoring members this is a bool, so it defaults to false when the
        /// source leaves it out.
        /// </summary>
        public bool privileged { get; set; }

        /// <summary>
        /// Text flag with the same name as InsightFlg on PCMonitoringInfo, sent there as
        /// "insightFlg".
        /// </summary>
        public string insightFlg { get; set; }

        /// <summary>
        /// Text value carried over into InsightUtilizationData on PCMonitoringInfo, sent there as
        /// "insightUtilizationData".
        /// </summary>
        public string insightUtilizationData { get; set; }
    }

    /// <summary>
    /// Machine readable Site configuration info.
    /// </summary>
    [DataContract]
    public class SiteConfigurationInfoCommand
    {
        /// <summary>
        /// Represents the Site Configurations.
        /// </summary>
        [DataMember(Name = "siteConfiguration", Order = 1)]
        public SiteConfigurationsInfoCheckSum Configuration { get; set; }

        /// <summary>
        /// represents the checksum value of the site configuration.
        /// </summary>
        [DataMember(Name = "checkSum", Order = 2)]
        public string Checksum { get; set; }
    }

    /// <summary>
    /// Machine readable Site configuration info.
    /// </summary>
    [DataContract]
    public class SiteConfigurationsInfoCheckSum
    {
        /// <summary>
        /// Represents the OS Version .
        /// </summary>
        [DataMember(Name = "os", Order = 1)]
        public string OSVersion { get; set; }

        /// <summary>
        /// Represents the Name of the Company in Site Configurations.
        /// </summary>
        [DataMember(Name = "companyName", Order = 2)]
        public string CompanyName { get; set; }

        /// <summary>
        /// Represents the Primary contact configured in Site Configurations.
        /// </summary>
        [DataMember(Name = "primaryContact", Order = 3)]
        public ContactInfo PrimaryContact { get; set; }

        /// <summary>
        /// Represents the Secondary contact configured in Site Configurations.
        /// </summary>
        [DataMember(Name = "secondaryContact", Order = 4)]
        public ContactInfo SecondaryContact { get; set; }

        /// <summary>
        /// Represents the Shipping address configured in Site Configurations.
        /// </summary>
        [DataMember(Name = "shippingAddress", Order = 5)]
        public AddressInfo ShippingAddress { get; set; }

        /// <summary>
        /// Represents the Preferences configured in Site Configurations.
        /// </summary>
        [DataMember(Name = "preferences", Order = 6)]
        public PreferencesInfo Preferences { get; set; }

        /// <summary>
        /// Represents the Scan Schedule configured in Site Configurations.
        ///  </summary>
        [DataMember(Name = "scanSchedules", Order = 7)]
        public ScanScheduleInfo ScanSchedules { get; set; }

        /// <summary>
        /// Represents the Software Optimizations configured in Site Configurations.
        /// </summary>
        [DataMember(Name = "softwareOptimization", Order = 8)]
        public SoftwareOptimizationInfo SoftwareOptimization { get; set; }

        /// <summary>
        /// Represents the UserInteractions configured in Site Configurations.
        ///  </summary>
        [DataMember(Name = "userInteraction", Order = 9)]
        public UserInteractionInfo UserInteraction { get; set; }

        /// <summary>
        /// Represents the PCMonitoringDetails configured in Api Ops.
        /// </summary>
        [DataMember(Name = "pcMonitoring", Order = 10)]
        public PCMonitoringInfo PCMonitoring { get; set; }

        /// <summary>
        /// Represents the systemImageSrc configured in Site Configurations.
        /// </summary>
        [DataMember(Name = "systemImageSrc", Order = 11)]
        public string SystemImageSrc { get; set; }
    }

    /// <summary>
    /// All the property for contact information respective to Site Configuration.
    /// </summary>
    [DataContract]
    public class ContactInfo
    {
        /// <summary>
        /// First name of the contact.
        /// </summary>
        [DataMember(Name = "firstName", Order = 1)]
        public string FirstName { get; set; }

        /// <summary>
        /// Last name of the contact.
        /// </summary>
        [DataMember(Name = "lastName", Order = 2)]
        public string LastName { get; set; }

        /// <summary>
        /// Email address of the contact.
        /// </summary>
        [DataMember(Name = "emailAddress", Order = 3)]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Alternate email Address of the Contact.
        /// </summary>
        [DataMember(Name = "alternateEmailAddress", Order = 4)]
        public string AlternateEmailAddress { get; set; }

        /// <summary>
        /// Phone number of the contact.
        /// </summary>
        [DataMember(Name = "phoneNumber", Order = 5)]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Alternate Phone number of the contact.
        /// </summary>
        [DataMember(Name = "alternatePhoneNumber", Order = 6)]
        public string AlternatePhoneNumber { get; set; }

        /// <summary>
        /// Represents the preferred method of contact.
        /// </summary>
        [DataMember(Name = "preferredContactMethod", Order = 7)]
        public string PreferredContactMethod { get; set; }
    }

    /// <summary>
    /// Properties for the Shipping address available in Site configurations.
    /// </summary>
    [DataContract]
    public class AddressInfo
    {
        /// <summary>
        /// Represents the address line 1 of customer address.
        /// </summary>
        [DataMember(Name = "addressLine1", Order = 1)]
        public string AddressLine1 { get; set; }

        /// <summary>
        /// Represents the address line 2 of the the customer address.
        /// </summary>
        [DataMember(Name = "addressLine2", Order = 2)]
        public string AddressLine2 { get; set; }

        /// <summary>
        /// Represents the address line 3 of customer address.
        /// </summary>
        [DataMember(Name = "addressLine3", Order = 3)]
        public string AddressLine3 { get; set; }

        /// <summary>
        /// Represents the City of the customer address.
        /// </summary>
        [DataMember(Name = "city", Order = 4)]
        public string City { get; set; }

        /// <summary>
        /// Represents the State of the customer address.
        /// </summary>
        [DataMember(Name = "state", Order = 5)]
        public string State { get; set; }

        /// <summary>
        /// Represents the Zip code of the customer address.
        /// </summary>
        [DataMember(Name = "zip", Order = 6)]
        public string Zip { get; set; }

        /// <summary>
        /// Represents Country of the customer address.
        /// </summary>
        [DataMember(Name = "country", Order = 7)]
        public string Country { get; set; }

        /// <summary>
        /// Represents CNPJ of the customer address.
        /// </summary>
        [DataMember(Name = "cnpj", Order = 8)]
        public string CNPJ { get; set; }

        /// <summary>
        /// Represents IE of the customer address.
        /// </summary>
        [DataMember(Name = "ie", Order = 9)]
        public string IE { get; set; }
    }

    /// <summary>
    /// Represents the preferences settings available in site configurations.
    /// </summary>
    [DataContract]
    public class PreferencesInfo
    {
        /// <summary>
        /// Represents the auto update configuration value.
        /// </summary>
        [DataMember(Name = "keepSupportAssistUpdated", Order = 1)]
        public string KeepSupportAssistUpdated { get; set; }

        /// <summary>
        /// Flag indicating whether to include software information is collections data or not.
        /// </summary>
        [DataMember(Name = "includeSoftwareInformationInCollectedData", Order = 2)]
        public string IncludeSoftwareInformationInCollectedData { get; set; }

        /// <summary>
        /// Flag indicating whether to include identification information in the collections data or not.
        /// </summary>
        [DataMember(Name = "identificationInformationSettings", Order = 3)]
        public string IdentificationInformationSettings { get; set; }
    }

    /// <summary>
    /// Represents the ScanSchedule settings available in site configurations.
    /// </summary>
    [DataContract]
    public class ScanScheduleInfo
    {
        /// <summary>
        /// Flag indication whether schedule scan is configured or not.
        /// </summary>
        [DataMember(Name = "performScheduleScan", Order = 1)]
        public string PerformScheduleScan { get; set; }

        /// <summary>
        /// Represents whether to enable or disable the automatic optimization.
        /// </summary>
        [DataMember(Name = "automaticOptimizationsFrequency", Order = 2)]
        public string AutomaticOptimizationFrequency { get; set; }

        /// <summary>
        /// Represents the scan frequency timing.
        /// </summary>
        [DataMember(Name = "frequency", Order = 3)]
        public string Frequency { get; set; }

        /// <summary>
        /// Represents the Frequency for the background scan to download the upgrade files.
        /// </summary>
        [DataMember(Name = "enableBackgroundScan", Order = 4)]
        public string EnableBackgroundScan { get; set; }
    }

    /// <summary>
    /// Represents the Software Optimization settings available in site configurations.
    /// </summary>
    [DataContract]
    public class SoftwareOptimizationInfo
    {
        /// <summary>
        /// Flag to indicate wheather to enable cleaning the internet browser and temp files of end user PC.
        /// </summary>
        [DataMember(Name = "cleanFiles", Order = 1)]
        public string CleanFiles { get; set; }

        /// <summary>
        ///Flag to indicate wheather to enable tunning end user's system's performance for high perfoming system.
        /// </summary>
        [DataMember(Name = "tunePerformance", Order = 2)]
        public string TunePerformance { get; set; }

        /// <summary>
        /// Flag to indicate perform optimizetion of connection for end users PC.
        /// </summary>
        [DataMember(Name = "networkOptimization", Order = 3)]
        public string NetworkOptimization { get; set; }

        /// <summary>
        /// Flag to check virus and mulware in end user's PC.
        /// </summary>
        [DataMember(Name = "removeVirusAndMalware", Order = 4)]
        public string RemoveVirusAndMalware { get; set; }
    }

    /// <summary>
    /// Represents the User Interaction settings availbale in Site configurations.
    /// </summary>
    [DataContract]
    public class UserInteractionInfo
    {
        /// <summary>
        /// Flag to indicate enable UI.
        /// </summary>
        [DataMember(Name = "enableApplicationUI", Order = 1)]
        public string EnableApplicationUI { get; set; }

        /// <summary>
        /// Role of the PC.
        /// Role value can be standard/shared device.
        /// </summary>
        [DataMember(Name = "role", Order = 2)]
        public string Role { get; set; }

        /// <summary>
        /// Flag to enable Notification.
        /// </summary>
        [DataMember(Name = "notifications", Order = 3)]
        public string Notifications { get; set; }

        /// <summary>
        /// Flag to enable driver updates.
        /// </summary>
        [DataMember(Name = "driverUpdates", Order = 4)]
        public string DriverUpdates { get; set; }
    }

    /// <summary>
    /// Represents the PC Monitoring settings available in Api Ops.
    /// This call exists since checksum for the entire configuration is computed for installation and updated
    /// in database after the response is received.
    /// This class may not apply to the configuration checksum in Site Configurations.
    /// </summary>
    [DataContract]
    public class PCMonitoringInfo
    {
        /// <summary>
        /// Contains the PC Monitoring feature enable/disable value.
        /// </summary>
        [DataMember(Name = "pcMonitoringFlg", Order = 1)]
        public string PCMonitoringFlg { get; set; }

        /// <summary>
        /// Stores the duration of time in Minutes for which Benzo is supposed to record computer activity.
        /// </summary>
        [DataMember(Name = "duration", Order = 2)]
        public Int64 Duration { get; set; }

        /// <summary>
        /// dateTime in UTC. 
        /// </summary>
        [DataMember(Name = "applyTime", Order = 3)]
        public string ApplyTime { get; set; }

        /// <summary>
        /// Property to handle Insight Ping.
        /// </summary>
        [DataMember(Name = "insightFlg", Order = 4)]
        public string InsightFlg { get; set; }

        /// <summary>
        /// Properties to handle retries for Verify Ops.
        /// </summary>
        [DataMember(Name = "privileged", Order = 5)]
        public bool Privileged { get; set; }

        /// <summary>
        /// Stores the benzo timeresult value.
        /// </summary>
        [DataMember(Name = "insightUtilizationData", Order = 6)]
        public string InsightUtilizationData { get; set; }
    }
}
