/*
 * Flat deployment settings record with a primary contact and a secondary, Sec-prefixed contact,
 * proxy values, a postal address, tokens and identifiers, and feature toggles. Every value except
 * IsAuthenticationRequired is held as a string. That includes toggles such as ShowNotification and
 * ScheduleScan and the FileCreationTime, so readers must parse these themselves.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    public class DeploymentSettings
    {
        public string CompanyName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string AltrenateEmail { get; set; }

        public string PrimaryNumber { get; set; }

        public string AltrenatePhoneNumber { get; set; }

        public string PreferedContactMethod { get; set; }

        /// <summary>
        /// The Sec fields repeat the primary contact fields above, one for one, for a second
        /// contact.
        /// </summary>
        public string SecFirstName { get; set; }

        public string SecLastName { get; set; }

        public string SecEmail { get; set; }

        public string SecAltrenateEmail { get; set; }

        public string SecPrimaryNumber { get; set; }

        public string SecAltrenatePhoneNumber { get; set; }

        public string SecPreferedContactMethod { get; set; }

        /// <summary>
        /// ProxyOption is text here, while DeploymentDetails holds the same setting as the
        /// EProxyOption enum.
        /// </summary>
        public string ProxyOption { get; set; }

        public string ProxyAddress { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxySecretCode { get; set; }

        public string ProxyPort { get; set; }

        public bool IsAuthenticationRequired { get; set; }

        /// <summary>
        /// Up to four address lines, with the state kept both as a code and as a description.
        /// </summary>
        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string AddressLine3 { get; set; }

        public string AddressLine4 { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string StateCode { get; set; }

        public string StateDecsription { get; set; }

        public string ZipOrPostalCode { get; set; }

        public string TimeZone { get; set; }

        public string Cnpj { get; set; }

        public string Ie { get; set; }

        public string RefreshToken { get; set; }

        /// <summary>
        /// From here on the setting flags are strings, so a true or false value must be parsed by
        /// whoever reads it.
        /// </summary>
        public string AcceptInstallUpdate { get; set; }

        public string SwInfoCollection { get; set; }

        public string IdentificationInformation { get; set; }

        public string FileCreationTime { get; set; }

        public string MyAccountGuid { get; set; }

        public string NewMst { get; set; }

        public string ShowNotification { get; set; }

        public string ShowUserInterface { get; set; }

        public string ManageDriver { get; set; }

        public string ScheduleScan { get; set; }

        public string ScheduleType { get; set; }

        public string ShowUIType { get; set; }

        /// <summary>
        /// CleanFile here is a string setting, not the CleanFile record type of the same name.
        /// </summary>
        public string CleanFile { get; set; }

        public string TunePerformance { get; set; }

        public string NetworkOptimization { get; set; }

        public string VirusDetection { get; set; }

        public string AutoOptimization { get; set; }

        public string Origin { get; set; }

        public string DeviceGroupName { get; set; }

        public string DeploymentKey { get; set; }
    }
}
