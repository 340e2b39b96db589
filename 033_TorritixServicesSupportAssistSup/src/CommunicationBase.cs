using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SupportAssistDTO;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;

using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Helper Class to for the communication with phone home server
    /// </summary>
    public abstract class CommunicationBase : ICommunication
    {
        /// <summary>
        /// Declaring Logger.
        /// </summary>
        internal static readonly ILogger Logger = LogManager.GetLogger(typeof(CommunicationBase));

        /// <summary>
        /// Gets or sets the AutoUpgrade Helper COnfigurationReaderWriter instance
        /// </summary>
        [Dependency]
        public IConfigurationReaderWriter ConfigurationReaderWriter { get; set; }

        /// <summary>
        /// Gets or sets the Data Access instance
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Gets or sets the My Account Service instance
        /// </summary>
        [Dependency]
        public IMyAccount MyAccount { get; set; }

        /// <summary>
        /// Gets or sets the Phone Home Service instance
        /// </summary>
        [Dependency]
        public IPhoneHomeServer PhoneHomeServer { get; set; }

        /// <summary>
        /// Gets or sets the Phone Home Service Rest instance
        /// </summary>
        [Dependency]
        public IPhoneHomeServerRest PhoneHomeServerRest { get; set; }

        /// <summary>
        /// Gets or sets the Tech Direct Service instance
        /// </summary>
        [Dependency]
        public ITechDirectServer TechDirectServer { get; set; }

        /// <summary>
        /// Gets or sets the Device Details Provider instance
        /// </summary>
        [Dependency]
        public IDeviceDetailsProvider DeviceDetailsProvider { get; set; }

        /// <summary>
        /// Gets or sets the FileUpload instance
        /// </summary>
        [Dependency]
        public IFileUpload FileUpload { get; set; }

        /// <summary>
        /// Gets or sets the AzureFileUpload instance
        /// </summary>
        [Dependency]
        public IAzureFileUpload AzureFileUpload { get; set; }

        /// <summary>
        /// Gets or sets the MyAccountService instance
        /// </summary>
        [Dependency]
        public IMyAccountService MyAccountService { get; set; }

        /// <summary>
        /// PrivacySettingsCheck dependency object
        /// </summary>
        [Dependency]
        public IPrivacySettingsCheck PrivacySettingsCheck { get; set; }

        /// <summary>
        /// NetworkConnectivityProcessor dependency object
        /// </summary>
        [Dependency]
        public INetworkConnectivityProcessor NetworkConnectivityProcessor { get; set; }

        /// <summary>
        /// Gets or sets the Auto Update instance
        /// </summary>
        [Dependency]
        public IAutoUpdate AutoUpdate { get; set; }

        /// <summary>
        /// Gets or sets the Repository instance
        /// </summary>
        [Dependency]
        public IRepository Repository { get; set; }

        /// <summary>
        /// Trigger AutoUpdate
        /// </summary>
        public abstract void TriggerAutoUpdate();

        /// <summary>
        /// Renew Refresh Token
        /// </summary>
        /// <returns>Renew Refresh status</returns>
        public abstract bool RenewRefreshToken();

        /// <summary>
        /// Checks the SupportAssist Remediation Engine (SRE) relation
        /// </summary>
        /// <returns>true if succeeded</returns>
        public bool IsSREEnabled()
        {
            // SRE availability depends on the installed version read from storage.
            return this.AutoUpdate.IsSREEnabled(this.DataAccess.GetInstalledVersion());
        }

        /// <summary>
        /// Checks the SupportAssist Bradbury relation
        /// </summary>
        /// <returns>true if succeeded</returns>
        public bool IsBradburyEnabled()
        {
            // The decision is left entirely to AutoUpdate.
            return AutoUpdate.IsBradburyEnabled();
        }

        /// <summary>
        /// De Registers the service with server
        /// </summary>
        /// <returns>True if registration successful, False otherwise</returns>
        public bool DeRegisterFromServer(string accessToken = null)
        {
            // Any exception is logged and reported as false, so callers never see a throw.
            try
            {
                Logger.Info("De Registering with server started.");

                // Set Device Details , reg id and C4C Profile Id
                var phoneHomeServerDto = GetInputDataForDeRegister(accessToken);

                // Make sure Phone Home Registration id is present.
                if (!string.IsNullOrEmpty(phoneHomeServerDto.PhoneHomeRegistrationId) && !string.IsNullOrEmpty(phoneHomeServerDto.OldProfileId))
                {
                    // Both the registration ID and the profile ID must be present; otherwise the
                    // method returns false without contacting the server.
                    if (this.IsNetworkConnectionAvailable())
                    {
                        // Call server to register
                        bool phoneHomeServerDeRegisteration = this.PhoneHomeServerDeRegister(phoneHomeServerDto);

                        // Reset the registration details if de registration is success.
                        if (phoneHomeServerDeRegisteration)
                        {
                            // Local registration data is cleared only after the server confirms
                            // de-registration.
                            Logger.Info("De Registering with server Successfully");

                            // Update other relevant details about registration.
                            this.UpdateRegistrationDetails();
                        }

                        // A server refusal returns false and leaves local data intact.
                        return phoneHomeServerDeRegisteration;
                    }

                    // Without a network connection, the method falls through to return false.
                    Logger.Info("Network Connectivity is NOT available.. De registration failed.");
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error while De Registering with server : {ex}");
            }

            return false;
        }

        /// <summary>
        /// Registers the service with server
        /// It will return the Registration Id and Boolean representing the success
        /// </summary>
        /// <returns>True if registration successful, False otherwise</returns>
        public virtual ServiceResponse RegisterWithPhoneHomeServer(PhoneHomeServerDto phoneHomeServerDto)
        {
            // These stay at their defaults if the flow throws, which gives an unsuccessful
            // response.
            string registrationId = string.Empty;
            bool isRegistrationSuccess = false;

            try
            {
                Logger.Info("Calling Registration flow");
                // The ref arguments let each branch set either the new ID or the success flag,
                // depending on which path it takes.
                this.InvokeRegistrationWithPhonehomeServer(ref registrationId, ref isRegistrationSuccess, phoneHomeServerDto);

            }
            catch (Exception ex)
            {
                // Only the message is logged here, not the stack trace.
                Logger.Error("Unexpected error occured during RegisterWithPhoneHomeServer : " + ex.Message);
            }

            // Success is reported when either a new ID was issued or a contact update succeeded.
            ServiceResponse response = new ServiceResponse()
            {
                Id = registrationId,
                IsSuccess = isRegistrationSuccess || !string.IsNullOrEmpty(registrationId),
            };

            return response;
        }

        /// <summary>
        /// Update contact to the Phone Home server
        /// </summary>
        /// <returns>True if update success, False otherwise</returns>
        public bool UpdateContactsWithPhoneHomeServer(PhoneHomeServerDto phoneHomeServerDto)
        {
            bool updateContactsWithPhoneHomeServer = false;
            // The current contact values are sent as the "previous" ones unless no profile exists
            // yet.
            string prevCompanyName = phoneHomeServerDto.PrimaryContact.CompanyName;
            string prevEmail = phoneHomeServerDto.PrimaryContact.Email;
            string prevPrimaryNumber = phoneHomeServerDto.PrimaryContact.PrimaryNumber;
            string providerType = string.Empty;
            List<CustomerContact> customerContact = DataAccess.GetContactDetails();
            // A stored primary contact with a first name marks a KickStart registration.
            bool isKickStartRegister = customerContact != null && customerContact.Any() && !string.IsNullOrEmpty(customerContact[0].FirstName);

            // Throws if PrimaryContact or its FirstName is null; this check is outside the try
            // block.
            if (phoneHomeServerDto.PrimaryContact.FirstName.Equals("Anonymous"))
            {
                providerType = EProviderType.Anonymous.ToString();
            }
            else if (isKickStartRegister)
            {
                providerType = EProviderType.KickStart.ToString();
            }
            else
            {
                providerType = EProviderType.My.ToString();
            }

            try
            {
                // Call Web Interface to Register
                Logger.Info("Updating Customer Contact with Phone Home Server");
                // With no old profile ID, the server gets fixed anonymous placeholder values as
                // the previous contact.
                this.ResetToPreRegisterDetails(phoneHomeServerDto.OldProfileId, ref prevCompanyName, ref prevEmail, ref prevPrimaryNumber);

                updateContactsWithPhoneHomeServer = InvokePhoneHomeServerUpdateContacts(phoneHomeServerDto, prevCompanyName, prevEmail, prevPrimaryNumber, providerType);

            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error occurred while updating contact details with Phone Home Server", ex);
            }

            return updateContactsWithPhoneHomeServer;
        }

        /// <summary>
        /// Check whether internet connection is available or not
        /// </summary>
        /// <returns>Is connection available returns true, else false</returns>
        public bool IsNetworkConnectionAvailable()
        {
            // Any failure while reading the proxy or checking connectivity counts as no
            // connection.
            bool isConnectionAvailable = false;
            try
            {
                // Get the proxy details.
                Proxy proxy = DataAccess.GetProxy();

                // Check for the internet connection
                isConnectionAvailable = this.NetworkConnectivityProcessor.IsNetworkConnectionAvailable(proxy);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while Checking internet." + ex.Message);
            }

            return isConnectionAvailable;
        }

        /// <summary>
        /// To trigger the AutoUpdate for .hash db
        /// </summary>
        public bool TriggerAutoUpdateForHashDB()
        {
            // All failures are logged and return false, so the workflow caller continues.
            try
            {
                // Check for internet availability
                if (!this.IsNetworkConnectionAvailable())
                {
                    Logger.Error("Network Connection not available");
                    return false;
                }

                // Check for Privacy Settings
                if (!PrivacySettingsCheck.GetDownloadSettings())
                {
                    Logger.Error("User has decided not to receive updates and alerts by unckecking the privacy setting in SupportAssist .hash db Auto Update cannot be triggered");
                    return false;
                }

                Logger.Info("Start - Trigger AutoUpdate For HashDB");

                // Fetch Current HashDB Details
                AntiVirusHashDb baseHashDbDetailsFromDB = DataAccess.GetBaseHashDbDetails();
                // Throws into the catch if either stored record is null, because .Version is read
                // on the next call.
                AntiVirusHashDb updateHashDbDetailsFromDB = DataAccess.GetUpdateHashDbDetails();

                SupportAssistAgentConfiguration xmlData = null;

                // Call the C3F library to check for the availability of both BaseHashDb and UpdateHashDb
                bool isNewHashDbAvailable = AutoUpdate.UpdateHashDb(baseHashDbDetailsFromDB.Version, updateHashDbDetailsFromDB.Version, out baseHashDbDetailsFromDB, out updateHashDbDetailsFromDB, out xmlData,string.Empty);

                // If New Hash Db is Available Update the HashDB Details in the DB
                if (isNewHashDbAvailable)
                {
                    DataAccess.UpdateHashDbDetails(baseHashDbDetailsFromDB, updateHashDbDetailsFromDB);
                }

                // Returns true only when a new hash database was found and saved.
                return isNewHashDbAvailable;
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error occured during TriggerAutoUpdateForHashDB : " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// This method gets customer contact.
        /// </summary>
        /// <param name="customerContact">Contains tuple object.</param>
        /// <param name="accessToken">Access token for authentication</param>
        /// <returns>Customer contact.</returns>
        private CustomerContact GetCustomerContact(CustomerContact customerContact, string accessToken)
        {
            // Get user details from my account service.
            CustomerContact customerContactMyAccount = this.MyAccount.GetUserDetails(accessToken);

            // Update My account ID into primary contact.
            if (customerContact != null && customerContactMyAccount != null && string.IsNullOrEmpty(customerContact.Id))
            {
                customerContact.Id = customerContactMyAccount.Id;
            }
            else if (customerContact == null)
            {
                customerContact = customerContactMyAccount;
            }

            return customerContact;
        }
        
        /// <summary>
        /// This method gets input for De-Register.
        /// </summary>
        /// <param name="accessToken">Nullable parameter to pass access token as field</param>
        /// <returns>Object of PhoneHomeServerDto.</returns>
        private PhoneHomeServerDto GetInputDataForDeRegister(string accessToken = null)
        {
            // Either stored ID may be empty; DeRegisterFromServer then skips the server call.
            return new PhoneHomeServerDto()
            {
                DeviceDetails = this.DataAccess.GetDeviceDetails(),
                PhoneHomeRegistrationId = this.DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationId),
                OldProfileId = this.DataAccess.GetProfileId(),
                AccessToken = accessToken
            };
        }

        /// <summary>
        /// Reset given details to Pre-registration values.
        /// </summary>
        /// <param name="oldProfileId">Old profile ID</param>
        /// <param name="prevCompanyName">Previous company name</param>
        /// <param name="prevEmail">Previous email</param>
        /// <param name="prevPrimaryNumber">Previous phone number</param>
        private void ResetToPreRegisterDetails(string oldProfileId, ref string prevCompanyName, ref string prevEmail, ref string prevPrimaryNumber)
        {
            // Only a missing profile triggers the placeholders; otherwise the caller's values pass
            // through unchanged.
            if (string.IsNullOrEmpty(oldProfileId))
            {
                prevCompanyName = string.Empty;
                prevEmail = "anonymous@anonymous.com";
                prevPrimaryNumber = "9999999999";
            }
        }

        /// <summary>
        /// Updated the Registration Status in DB
        /// </summary>
        internal virtual void UpdateRegistrationDetails()
        {
            ResetRegistrationDetails();
        }
        
        /// <summary>
        /// Clears contacts, the registration ID, tokens, token timestamps and shipping details, so
        /// the device reads as unregistered.
        /// </summary>
        internal void ResetRegistrationDetails()
        {
            this.DataAccess.DeleteContact(EContactType.Primary);
            this.DataAccess.DeleteContact(EContactType.Secondary);
            this.DataAccess.SaveAppSettingValue(EAppSetting.PhoneHomeRegistrationId, null);
            this.DataAccess.SaveAppSettingValue(EAppSetting.RefreshTokenTimeStamp, null);
            this.DataAccess.SaveAppSettingValue(EAppSetting.TokenExpirationDateTime, string.Empty);
            this.DataAccess.DeleteTokens();
            this.DataAccess.DeleteShippingDetails();
        }

        /// <summary>
        /// This method resets the Registered Flag in Registry
        /// </summary>
        internal void ResetRegistry()
        {
            // Only the registry flag is changed; stored data is not touched.
            this.Repository.SetValue(RegistryEnum.Application, "Registration", "FALSE");
        }

        /// <summary>
        /// This method invoke the Phone Home Update Contact.
        /// </summary>
        /// <param name="phoneHomeServerDto">Dto object containing details to be sent to Phone Home Server</param>
        /// <param name="prevCompanyName">Previous company name.</param>
        /// <param name="prevEmail">Previous email.</param>
        /// <param name="prevPrimaryNumber">Previous phone number.</param>
        /// <param name="providerType">Provider Type</param>
        /// <returns>Boolean.</returns>
        internal virtual bool InvokePhoneHomeServerUpdateContacts(PhoneHomeServerDto phoneHomeServerDto, string prevCompanyName, string prevEmail, string prevPrimaryNumber, string providerType)
        {
            // A non-empty returned ID counts as success and is handed to SaveRegistrationId first.
            string regId = this.PhoneHomeServer.UpdateContacts(phoneHomeServerDto.PrimaryContact, phoneHomeServerDto.SecondaryContact, prevCompanyName, prevEmail, prevPrimaryNumber, phoneHomeServerDto.AccessToken,
                phoneHomeServerDto.DeviceDetails, phoneHomeServerDto.PhoneHomeRegistrationId, phoneHomeServerDto.OldProfileId, providerType);
            this.SaveRegistrationId(regId);
            return !string.IsNullOrEmpty(regId);
        }

        /// <summary>
        /// Save the new registration Id issued from PH server
        /// Derived class will be responsible for saving the new registration Id
        /// </summary>
        /// <param name="regId"></param>
        /// <returns></returns>
        internal virtual void SaveRegistrationId(string regId)
        {

        }

        /// <summary>
        /// This method Invoke the Registration Flow.
        /// </summary>
        /// <param name="registrationId">Pre-registration id.</param>
        /// <param name="isRegistrationSuccess">Flag to indicate registration success.</param>
        /// <param name="phoneHomeServerDto">Dto object containing details to be sent to Phone Home Server</param>
        internal void InvokeRegistrationWithPhonehomeServer(ref string registrationId, ref bool isRegistrationSuccess, PhoneHomeServerDto phoneHomeServerDto)
        {
            Logger.Info("Invoke Registration call");

            // Check if Phone Home Registration Id is not null or empty
            bool isPreRegistrationDone = !string.IsNullOrEmpty(phoneHomeServerDto.PhoneHomeRegistrationId);

            // Check if Refresh Token is not null or empty
            bool hasRefreshToken = !string.IsNullOrEmpty(phoneHomeServerDto.RefreshToken);
            // Called even when PrimaryContact is null, and its result is stored only inside that
            // branch.
            bool isTechDirectUser = this.TechDirectServer.IsTechDirectUser(phoneHomeServerDto.AccessToken);

            // Check if primary contact is available
            if (phoneHomeServerDto.PrimaryContact != null)
            {
                // Check if fresh registration
                string providerType = phoneHomeServerDto.PrimaryContact.FirstName.Equals("Anonymous") ?
                                       EProviderType.Anonymous.ToString() :
                                       phoneHomeServerDto.isKickStart ?
                                       EProviderType.KickStart.ToString() :
                                       EProviderType.My.ToString();

                // Update subscribe email as per provider.
                phoneHomeServerDto.PrimaryContact.SubscribeToEmail = !providerType.Equals(EProviderType.Anonymous.ToString());

                //Save TechDirect user status
                this.DataAccess.SaveTdUser(isTechDirectUser);

                // An existing registration ID means at least pre-registration happened, so
                // contacts are updated instead of creating a new registration.
                if (isPreRegistrationDone)
                {
                    if (!string.IsNullOrEmpty(phoneHomeServerDto.OldProfileId))
                    {
                        // If refresh token is valid..
                        if (hasRefreshToken)
                        {
                            // Get My account account details.
                            phoneHomeServerDto.PrimaryContact = GetCustomerContact(phoneHomeServerDto.PrimaryContact, phoneHomeServerDto.AccessToken);

                            // If the profile id after fetching from My account API is different from stored profile id.
                            // Authenticate user got invalid
                            if (phoneHomeServerDto.PrimaryContact != null && string.Compare(phoneHomeServerDto.OldProfileId, phoneHomeServerDto.PrimaryContact.Id, StringComparison.OrdinalIgnoreCase) != 0)
                            {
                                Logger.Info("Old profile Id stored and new MyAccocunt Id are different. This means deregister with phone home server and register again with new myAccount");
                                // The de-registration result is ignored; registration is attempted
                                // whatever it returns.
                                this.PhoneHomeServerDeRegister(phoneHomeServerDto);
                                registrationId = this.PhoneHomeServerRegistration(phoneHomeServerDto, isTechDirectUser, providerType);
                            }
                            else
                            {
                                // If this is the case then both the profile ids are same..
                                // Post registration, simply update the contact details in the server
                                Logger.Info("Calling update contact");
                                // Success is shown through the flag, not through registrationId,
                                // which stays empty on this path.
                                isRegistrationSuccess = this.UpdateContactsWithPhoneHomeServer(phoneHomeServerDto);
                                Logger.Info("Old profile id is same as new profile id, so no need to re-register, hence registration is already successful");
                            }
                        }
                        else
                        {
                            // Token is no longer valid. Terminate process
                            Logger.Info("Refresh Token has expired and is no longer valid");
                        }
                    }
                    else
                    {
                        // We have nothing stored for profile Id (other than secondary contact and uninstall guid only) but we have phone home Id which means partial registration is done at least..
                        // So call my account to get user profile information
                        // Post registration, simply update the contact details in the server
                        // This will happen only when the old profileID is absent in the DB
                        if (phoneHomeServerDto.PrimaryContact != null && string.IsNullOrEmpty(phoneHomeServerDto.PrimaryContact.Id))
                        {
                            // A null account result leaves the ID empty rather than null.
                            CustomerContact customerContact = this.MyAccount.GetUserDetails(phoneHomeServerDto.AccessToken);
                            phoneHomeServerDto.PrimaryContact.Id = customerContact != null ? customerContact.Id : string.Empty;
                        }

                        if (phoneHomeServerDto.PrimaryContact != null && !string.IsNullOrEmpty(phoneHomeServerDto.PrimaryContact.PhRegistrationId))
                        {
                            // The registration IDs are compared ignoring case; a mismatch
                            // de-registers before updating contacts.
                            if (string.Compare(phoneHomeServerDto.PrimaryContact.PhRegistrationId, phoneHomeServerDto.PhoneHomeRegistrationId, StringComparison.OrdinalIgnoreCase) != 0)
                            {
                                // In this case the registration information doesn't have HPI uuid, hence we are using the phHomeRegId, to trigger a deregister again.
                                string accessToken = phoneHomeServerDto.AccessToken;
                                phoneHomeServerDto.AccessToken = phoneHomeServerDto.OldProfileId;
                                Logger.Info("Old PhoneHome registration Id stored and new registration Id received through RegistrationInfo API are different. This means deregister with phone home server and register again with new myAccount");
                                this.PhoneHomeServerDeRegister(phoneHomeServerDto);
                                phoneHomeServerDto.AccessToken = accessToken;
                                isRegistrationSuccess = UpdateContactsWithPhoneHomeServer(phoneHomeServerDto);
                            }
                            else
                            {
                                Logger.Info("Registration has already happened, updating the latest contact details with Server");
                                // Post registration, simply update the contact details in the server
                                isRegistrationSuccess = UpdateContactsWithPhoneHomeServer(phoneHomeServerDto);
                            }
                        }
                        else
                        {
                            // Post registration, simply update the contact details in the server
                            isRegistrationSuccess = UpdateContactsWithPhoneHomeServer(phoneHomeServerDto);
                        }
                    }
                }
                else if (hasRefreshToken)
                {
                    // Since Phone Home Registration Id is missing,
                    // We should do the complete REgistration from the beginning
                    // Get MyAccount ID and update Primary Contact.
                    phoneHomeServerDto.PrimaryContact = GetCustomerContact(phoneHomeServerDto.PrimaryContact, phoneHomeServerDto.AccessToken);

                    Logger.Info("PhoneHomeServer Registration id is missing, so registering with the new MyAccount Id");
                    // With no registration ID but a refresh token, a full registration is done.
                    registrationId = this.PhoneHomeServerRegistration(phoneHomeServerDto, isTechDirectUser, providerType);

                }
                else if (string.IsNullOrEmpty(phoneHomeServerDto.OldProfileId)) // Condition to check whether partial registration is done or not..
                {
                    // Validate if the Phone Home Registration is Complete or Not(Profile Id and  Refresh Token)
                    // If Profile Id or Refresh Token is missing then will go for full registration
                    // Partial registration will happen for first time, and this happens only once.
                    Logger.Info("PhoneHomeServer Registration id is missing, and profile id is not available, so doing Pre-registration");
                    // With neither a registration ID, a refresh token nor a profile ID, only
                    // pre-registration is done; a stored profile without a token does nothing.
                    registrationId = this.PhoneHomeServerRegistration(phoneHomeServerDto, isTechDirectUser, providerType);
                }
            }

            // The event log entry is written only when a new ID was issued, not for contact
            // updates.
            if (!string.IsNullOrEmpty(registrationId))
            {
                byte[] registrationSuccessMessage = Encoding.ASCII.GetBytes("Registration successful");
                this.PhoneHomeServer.WriteInfoToEventLog("SupportAssistClient", "Registration event", EventLogEntryType.Information, 12352, 0, registrationSuccessMessage);

            }
        }

        /// <summary>
        /// Invokes server register
        /// </summary>
        /// <param name="phoneHomeServerDto">Dto object containing details to be sent to Phone Home Server</param>
        /// <param name="isTechDirectUser">Is TechDirect user bool</param>
        /// <param name="providerType">Provider Type</param>
        /// <returns></returns>
        internal virtual string PhoneHomeServerRegistration(PhoneHomeServerDto phoneHomeServerDto, bool isTechDirectUser, string providerType)
        {
            // Returns the new registration ID; an empty value means failure.
            return this.PhoneHomeServer.Register(phoneHomeServerDto.PrimaryContact, phoneHomeServerDto.SecondaryContact,
                    phoneHomeServerDto.AccessToken, phoneHomeServerDto.IsOneToOne,
                    phoneHomeServerDto.DeviceDetails, isTechDirectUser, providerType);
        }

        /// <summary>
        /// Invokes server DeRegister
        /// </summary>
        /// <param name="phoneHomeServerDto">Dto object containing details to be sent to Phone Home Server</param>
        /// <returns></returns>
        internal virtual bool PhoneHomeServerDeRegister(PhoneHomeServerDto phoneHomeServerDto)
        {
            // Identifies the device by the old profile ID, the registration ID and the device
            // details.
            return this.PhoneHomeServer.DeRegister(phoneHomeServerDto.OldProfileId, phoneHomeServerDto.PhoneHomeRegistrationId, phoneHomeServerDto.DeviceDetails);
        }
    }
}
