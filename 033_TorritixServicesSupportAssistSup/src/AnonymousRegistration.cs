/*
 * Registers the device with the phone-home server when no registration id is stored yet, using a
 * placeholder anonymous contact. DoAnonymousRegistration runs a chain of gates, each of which can
 * end the attempt early: an existing registration id, the deregistration flag, the upload/privacy
 * setting, network availability and, optionally, the renewal-period control logic. If every gate
 * passes, it saves the system country information, builds a PhoneHomeServerDto from contact and
 * device details, and hands it to the injected Communication for the server call. When the server
 * returns an id, the id and the registration flags are persisted through DataAccess. The
 * dependencies come from Unity property injection, so they must be set before the method is
 * called.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistDTO;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class AnonymousRegistration : IAnonymousRegistration
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AnonymousRegistration));

        /// <summary>
        /// communication to call for webservice
        /// </summary>
        [Dependency]
        public ICommunication Communication { get; set; }

        /// <summary>
        /// The data access layer
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IWebApiClient WebApiClient { get; set; }

        [Dependency]
        public IPrivacySettingsCheck PrivacySettingsCheck { get; set; }

        /// <summary>
        /// Service Window Launcher Interface
        /// </summary>
        [Dependency]
        public IServiceWindowLauncher ServiceWindowLauncher { get; set; }

        /// <summary>
        /// SupportAssist processor existing in Service application
        /// </summary>
        [Dependency]
        public ISupportAssistProcessorUtility supportAssistProcessorUtility { get; set; }

        /// <summary>
        /// If control logic allows perform anonymous registration
        /// </summary>
        /// <returns>bool </returns>
        public bool DoAnonymousRegistration(bool shouldCheckControlLogic, bool doRegistrationEvenUserIsDeregistered = false)
        {
            try
            {
                // The DTO is filled step by step below. Its registration id doubles as the
                // "already registered" check that follows.
                PhoneHomeServerDto phoneHomeServerDto = new PhoneHomeServerDto();
                string isDeregisteredFlag = DataAccess.GetAppSettingValue(EAppSetting.IsDeregistered);
                phoneHomeServerDto.PhoneHomeRegistrationId = DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationId);

                // A stored registration id means the device is already registered, so repeated
                // calls succeed without contacting the server.
                if (!string.IsNullOrEmpty(phoneHomeServerDto.PhoneHomeRegistrationId))
                {
                    return true;
                }

                // Convert.ToBoolean accepts only "True" or "False" (any case). Any other non-empty
                // value throws a FormatException, which the outer catch turns into a false result.
                // Passing doRegistrationEvenUserIsDeregistered bypasses this check entirely.
                if (!doRegistrationEvenUserIsDeregistered && !string.IsNullOrEmpty(isDeregisteredFlag) && Convert.ToBoolean(isDeregisteredFlag))
                {
                    Logger.Info("User has deregistered, so skipping anonymous registration.");
                    return false;
                }

                if (!PrivacySettingsCheck.GetUploadSettings())
                {
                    Logger.Info("Upload setting in SupportAssist is unchecked and EULA is not accepted in Kickstart as well");
                    return false;
                }

                if (!Communication.IsNetworkConnectionAvailable())
                {
                    Logger.Info("Can not proceed for Anonymous Registration as Internet connection is not available");
                    return false;
                }

                Warranty warranty = DataAccess.GetWarranty();
                // The renewal-period check applies only when the caller asks for it and the
                // entitlement includes the feature. If either condition is false, registration
                // proceeds whatever the control logic would say. The warranty value is used only
                // in the log message below.
                if (shouldCheckControlLogic && DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.AnonymousRegistration)
                    && !supportAssistProcessorUtility.CheckControlLogic(ERenewablePeriodFlow.AnonymousRegistration))
                {
                    Logger.Info(string.Format("Not doing anonymous registration as the available warranty is :{0} and system is not in renewable period", warranty));
                    return false;
                }

                Logger.Info("Starting Anonymous Registration.");

                //process to save system's country information back to the DB
                supportAssistProcessorUtility.SaveSystemCountryInformation();

                bool isAnonymous = false;
                var contacts = DataAccess.GetContactDetails();
                // Kickstart consent counts as taken when the first stored contact has a non-empty
                // first name. For example, a stored "Ann" gives true, while an empty list or a
                // blank name gives false.
                bool isKickstartConsentTaken = contacts != null && contacts.Any() && !string.IsNullOrEmpty(contacts[0].FirstName);

                List<CustomerContact> contactDetails = new List<CustomerContact>();
                List<CustomerContact> supportAssistRegistrationInfo = null;

                if (supportAssistRegistrationInfo != null && supportAssistRegistrationInfo.Any() && !string.IsNullOrEmpty(supportAssistRegistrationInfo.First().FirstName))
                {
                    contactDetails = supportAssistRegistrationInfo;
                }
                else
                {
                    // The placeholder contact marks the registration as anonymous. That flag later
                    // decides whether contact details and a profile id are saved.
                    contactDetails.Add(GetAnonymousContact());
                    isAnonymous = true;
                }
                // The first list entry is the primary contact. A second entry, if present, becomes
                // the secondary contact.
                phoneHomeServerDto.PrimaryContact = contactDetails[0];
                phoneHomeServerDto.DeviceDetails = DataAccess.GetDeviceDetails();

                if (contactDetails.Count > 1)
                {
                    phoneHomeServerDto.SecondaryContact = contactDetails[1];
                }

                // These values describe a new registration: no prior registration or profile id,
                // and empty tokens.
                phoneHomeServerDto.IsOneToOne = true;
                phoneHomeServerDto.PhoneHomeRegistrationId = null;
                phoneHomeServerDto.OldProfileId = null;
                phoneHomeServerDto.RefreshToken = "";
                phoneHomeServerDto.AccessToken = "";
                // The Kickstart flag is true only when the contact is not anonymous and no stored
                // contact has a first name.
                phoneHomeServerDto.isKickStart = !isAnonymous && !isKickstartConsentTaken;
                ServiceResponse serviceResponse = Communication.RegisterWithPhoneHomeServer(phoneHomeServerDto);

                if (serviceResponse.IsSuccess)
                {
                    // A successful response with an empty id still returns true, but nothing is
                    // persisted.
                    if (!string.IsNullOrEmpty(serviceResponse.Id))
                    {
                        try
                        {
                            if (supportAssistRegistrationInfo != null && supportAssistRegistrationInfo.Any() && !string.IsNullOrEmpty(supportAssistRegistrationInfo.First().FirstName))
                            {
                                DataAccess.SaveAppSettingValue(EAppSetting.IsKickStartRegistered, true.ToString());
                                Logger.Info("AnonymousRegistration IsKickStartRegistered  : " + true.ToString());
                            }
                            // Only a named, non-anonymous contact is stored, along with its Id as
                            // the profile id.
                            if (!isAnonymous)
                            {
                                DataAccess.SaveContactDetails(contactDetails[0], phoneHomeServerDto.SecondaryContact);
                                DataAccess.SaveProfileId(contactDetails[0].Id);
                            }
                            DataAccess.SaveAppSettingValue(EAppSetting.PhoneHomeRegistrationId, serviceResponse.Id, true);
                            DataAccess.SaveAppSettingValue(EAppSetting.IsRegistered, isAnonymous.ToString());
                        }
                        catch (Exception ex)
                        {
                            // A failure while saving is only logged, and the method still reports
                            // success because the server registration already went through.
                            Logger.Info("Error occured while saving anonymous Details : " + ex.Message + " " + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    Logger.Info("Anonymous Registration done.");
                    return true;
                }
                else
                {
                    Logger.Info("Anonymous Registration failed. " + serviceResponse.ErrorMessage.ToString());
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a failing gate call, ends up here and leads to the
                // false result below.
                Logger.Error("Un excpected error occured during DoAnonymousRegistration : " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// A new placeholder contact is built on every call, with fixed values and email
        /// subscription turned off.
        /// </summary>
        public CustomerContact GetAnonymousContact()
        {
            return new CustomerContact()
            {
                FirstName = "Anonymous",
                LastName = "Anonymous",
                Email = "anonymous@anonymous.com",
                PrimaryNumber = "9999999999",
                PreferedLanguage = "en",
                SubscribeToEmail = false
            };
        }

    }
}
