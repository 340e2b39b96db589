/*
 * Handles device registration and deregistration requests that arrive through the workflow engine.
 * Register and DeRegister share one flow: drop a request that lacks MetaData or MessageHeader,
 * send an acknowledgement if one is asked for, build a response in DoRegistration or DoDeRegister,
 * and send it back through WorkflowEngineManager. Any exception is logged and not rethrown.
 * DoRegistration turns the request's message dictionary into primary and secondary contacts. It
 * then either updates contacts for an already cached registration id through HandlerHelper or
 * registers anew through Communication, and it writes ids, flags and contacts through DataAccess
 * only on success. DoDeRegister asks HandlerHelper to deregister and, on success, clears the
 * stored registration data.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistDTO;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// This clas represent RegistrationHandler
    /// </summary>
    public class RegistrationHandler : IRequestHandler
    {
        /// <summary>
        /// Logger instance 
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(RegistrationHandler), "");

        /// <summary>
        /// Gets or sets WorkflowEngineManager 
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or Sets the Data Access Object
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Gets or sets Communication instance
        /// </summary>
        [Dependency]
        public ICommunication Communication { get; set; }

        /// <summary>
        /// Gets or sets HandlerHelper 
        /// </summary>
        [Dependency]
        public IHandlerHelper HandlerHelper { get; set; }

        /// <summary>
        /// Register the device to get profile id
        /// </summary>
        public void Register(BaseModel request)
        {
            // Every failure inside is caught below, including a null request. A failed
            // registration therefore sends no response at all.
            try
            {
                // A request missing either part is dropped silently, with no acknowledgement, no
                // response and no log entry.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                // This is logged before the AckRequired check, so the entry appears even when no
                // acknowledgement is sent.
                Logger.Info(string.Format("Sending Ack for " +
                    " MessageID-{0} and Command-{1}", request.MessageHeader.MessageID,
                    request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    // The acknowledgement goes out before the registration work starts. Its result
                    // is not waited on, so DoRegistration runs straight after it.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }

                // DoRegistration may call remote services and write local settings. If it throws,
                // the catch below skips SendResponse.
                BaseModel registerResponse = this.DoRegistration(request);

                // The response is sent whether registration succeeded or failed. The outcome
                // travels in its Status and in its RegistrationID entry.
                WorkflowEngineManager.SendResponse(registerResponse);
                Logger.Info(string.Format("Response sent for " +
                    " MessageID-{0} and Command-{1}", request.MessageHeader.MessageID,
                    request.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller of Register never sees
                // it.
                Logger.Error("Exception occurred in while processing Register request", ex);
            }
        }

        /// <summary>
        /// De-register the device
        /// </summary>
        public void DeRegister(BaseModel request)
        {
            try
            {
                // As in Register, a request without MetaData or MessageHeader gets neither an
                // acknowledgement nor a response.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                Logger.Info(string.Format("Sending Ack for " +
                    " MessageID-{0} and Command-{1}", request.MessageHeader.MessageID,
                    request.MessageHeader.Command));
                // Acknowledging first tells the sender the request arrived before the
                // deregistration call runs.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }

                // DoDeRegister runs first, so its remote call and local cleanup finish before
                // anything is sent.
                WorkflowEngineManager.SendResponse(this.DoDeRegister(request));
                Logger.Info(string.Format("Response sent for " +
                    "MessageID-{0} and Command-{1}", request.MessageHeader.MessageID,
                    request.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                // Any exception from DoDeRegister or from the send ends here, and the request gets
                // no response.
                Logger.Error("Exception occurred in while processing DeRegister request", ex);
            }
        }

        /// <summary>
        /// Registers the SupportAssist in client computer
        /// </summary>
        /// <param name="request">Request object</param>
        /// <returns>Return base model type object with register status</returns>
        private BaseModel DoRegistration(BaseModel request)
        {
            // request.MessageHeader.Message is read below without a null check. A null dictionary
            // throws, and Register's catch logs it.
            Logger.Info(string.Format(
                "Forming message for MessageID-{0} and Command-{1}",
                request.MessageHeader.MessageID,
                request.MessageHeader.Command));

            // The response reverses direction: its Target is the request's Source and the Version
            // is echoed back. MessageID and Command come from the registration entry of
            // CommandTable, not from the request. The Message dictionary starts empty and gets
            // exactly one RegistrationID entry in either branch below.
            BaseModel response = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = true,
                    Source = ClientSource.Dce,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = MessageType.Response
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = CommandTable.RegistrationHandler.MessageID,
                    Command = CommandTable.RegistrationHandler.Command,
                    Message = new Dictionary<string, object>()
                }
            };
            // Device details supply the primary contact's CompanyName, the Company argument of the
            // contact update and the DTO for a fresh registration.
            DeviceDetails deviceDetails = this.DataAccess.GetDeviceDetails();
            // Only the part before the first hyphen becomes PreferedLanguage, e.g. "en-US" gives
            // "en"; a value with no hyphen is used whole. Each field below reads the request
            // dictionary using the enum name as key. A present, non-null value is converted with
            // ToString, and anything else becomes an empty string. StateCode also treats an empty
            // value as missing and falls back to "NA": a missing, null or "" State gives "NA",
            // while "TX" stays "TX".
            string languageSetting = this.DataAccess.GetAppSettingValue(EAppSetting.Language);

            // Get Auto Case Create Changed details from UI.
            string isAutoCaseCreationChanged = (request.MessageHeader.Message.ContainsKey
                (ERegistrationDetails.autoCaseCreateChecked.ToString())
                && request.MessageHeader.Message[ERegistrationDetails.autoCaseCreateChecked.ToString()] != null) ?
                request.MessageHeader.Message[ERegistrationDetails.autoCaseCreateChecked.ToString()].ToString() : string.Empty;

            // Get primary contact details from request and form CustomerContact object.
            var primaryContact = new CustomerContact
            {
                CompanyName = deviceDetails.Name,
                ContactType = EContactType.Primary,
                FirstName = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryFirstName.ToString())
                && request.MessageHeader.Message[ERegistrationDetails.PrimaryFirstName.ToString()] != null)
                ? request.MessageHeader.Message[ERegistrationDetails.PrimaryFirstName.ToString()].ToString() : string.Empty,
                LastName = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryLasName.ToString())
                && request.MessageHeader.Message[ERegistrationDetails.PrimaryLasName.ToString()] != null) ?
                request.MessageHeader.Message[ERegistrationDetails.PrimaryLasName.ToString()].ToString() : string.Empty,
                Email = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryEmail1.ToString())
                && request.MessageHeader.Message[ERegistrationDetails.PrimaryEmail1.ToString()] != null) ?
                request.MessageHeader.Message[ERegistrationDetails.PrimaryEmail1.ToString()].ToString() : string.Empty,
                AltrenateEmail = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryEmail2.ToString())
                && request.MessageHeader.Message[ERegistrationDetails.PrimaryEmail2.ToString()] != null) ?
                request.MessageHeader.Message[ERegistrationDetails.PrimaryEmail2.ToString()].ToString() : string.Empty,
                PrimaryNumber = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryPhone1.ToString())
                && request.MessageHeader.Message[ERegistrationDetails.PrimaryPhone1.ToString()] != null) ?
                request.MessageHeader.Message[ERegistrationDetails.PrimaryPhone1.ToString()].ToString() : string.Empty,
                AltrenatePhoneNumber = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryPhone2.ToString())
                && request.MessageHeader.Message[ERegistrationDetails.PrimaryPhone2.ToString()] != null) ?
                request.MessageHeader.Message[ERegistrationDetails.PrimaryPhone2.ToString()].ToString() : string.Empty,
                PreferedContactMethod = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PreferredMethod.ToString())
                && request.MessageHeader.Message[ERegistrationDetails.PreferredMethod.ToString()] != null) ?
                request.MessageHeader.Message[ERegistrationDetails.PreferredMethod.ToString()].ToString() : string.Empty,
                PreferedContactTimeFrame = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PreferredTime.ToString())
                && request.MessageHeader.Message[ERegistrationDetails.PreferredTime.ToString()] != null) ?
                request.MessageHeader.Message[ERegistrationDetails.PreferredTime.ToString()].ToString() : string.Empty,
                PreferedLanguage = languageSetting.Split('-')[0],
                ShippingAddress = new Address()
                {
                    AddressLine1 = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.Address1.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.Address1.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.Address1.ToString()].ToString() : string.Empty,
                    AddressLine2 = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.Address2.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.Address2.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.Address2.ToString()].ToString() : string.Empty,
                    AddressLine3 = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.Address3.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.Address3.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.Address3.ToString()].ToString() : string.Empty,
                    Country = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.Country.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.Country.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.Country.ToString()].ToString() : string.Empty,
                    StateCode = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.State.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.State.ToString()] != null
                    && !string.IsNullOrEmpty(request.MessageHeader.Message[ERegistrationDetails.State.ToString()].ToString())) ?
                    request.MessageHeader.Message[ERegistrationDetails.State.ToString()].ToString() : "NA",
                    StateDecsription = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.StateDescription.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.StateDescription.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.StateDescription.ToString()].ToString() : string.Empty,
                    City = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.City.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.City.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.City.ToString()].ToString() : string.Empty,
                    ZipOrPostalCode = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.Zipcode.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.Zipcode.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.Zipcode.ToString()].ToString() : string.Empty,
                    TimeZone = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.TimeZone.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.TimeZone.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.TimeZone.ToString()].ToString() : string.Empty
                }
            };

            // Get Secondary contact details from request and form CustomerContact object.
            var secondaryContact = new CustomerContact();

            // The secondary names use the same lookup rule as the primary fields, giving an empty
            // string when the key is missing or its value is null.
            string secondaryFirstName = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryFirstName.ToString())
                && request.MessageHeader.Message[ERegistrationDetails.SecondaryFirstName.ToString()] != null)
                ? request.MessageHeader.Message[ERegistrationDetails.SecondaryFirstName.ToString()].ToString() : string.Empty;

            string secondaryLastName = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryLastName.ToString())
                && request.MessageHeader.Message[ERegistrationDetails.SecondaryLastName.ToString()] != null) ?
                request.MessageHeader.Message[ERegistrationDetails.SecondaryLastName.ToString()].ToString() : string.Empty;

            // A secondary contact is built only when both names are non-empty. For example, "Ana"
            // with an empty last name leaves secondaryContact as the default instance created
            // above, and that instance is still passed to the remote calls.
            if (!secondaryFirstName.Equals(string.Empty) && !secondaryLastName.Equals(string.Empty))
            {
                secondaryContact = new CustomerContact
                {
                    ContactType = EContactType.Secondary,
                    FirstName = secondaryFirstName,
                    LastName = secondaryLastName,
                    Email = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryEmail1.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.SecondaryEmail1.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.SecondaryEmail1.ToString()].ToString() : string.Empty,
                    AltrenateEmail = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryEmail2.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.SecondaryEmail2.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.SecondaryEmail2.ToString()].ToString() : string.Empty,
                    PrimaryNumber = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryPhone1.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.SecondaryPhone1.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.SecondaryPhone1.ToString()].ToString() : string.Empty,
                    AltrenatePhoneNumber = (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryPhone2.ToString())
                    && request.MessageHeader.Message[ERegistrationDetails.SecondaryPhone2.ToString()] != null) ?
                    request.MessageHeader.Message[ERegistrationDetails.SecondaryPhone2.ToString()].ToString() : string.Empty
                };
            }

            // A non-empty cached registration id selects the contact update path. A null or empty
            // one selects a fresh registration.
            string registrationIdCached = this.DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationId);

            // The profile id and tokens are read before branching because both paths pass them on.
            // The update path uses only the access token, while a fresh registration sends both
            // tokens.
            var oldProfileId = this.DataAccess.GetProfileId();
            MyAccountToken tokens = this.DataAccess.GetTokens();
            var refreshToken = tokens.RefereshToken;
            var accessToken = tokens.AccessToken;
            if (!string.IsNullOrEmpty(registrationIdCached))
            {
                // Only the update path replaces a null profile id with an empty string. The fresh
                // registration path passes it on unchanged.
                oldProfileId = oldProfileId ?? string.Empty;
                // This is filled through the out argument below. On success its value, not
                // registrationIdCached, is what gets stored and returned.
                string registrationIdcached = string.Empty;

                // The helper receives both contacts, the company from the device details, the
                // access token, the cached id and the profile id, and reports success as a bool.
                bool kickstartStatus = this.HandlerHelper.IsPhoneHomeServerUpdateContacts(primaryContact, secondaryContact, deviceDetails.Company, accessToken, deviceDetails, registrationIdCached, oldProfileId, out registrationIdcached);
                Logger.Info(" Update contact for Registration Status" + kickstartStatus.ToString());
                // On success the settings and contacts are written. On failure nothing is stored,
                // and the response carries a null RegistrationID.
                if (kickstartStatus)
                {

                    Logger.Info("Contact Details Updated for Registration Id" + registrationIdcached);

                    // The cached id is overwritten with the one returned by the update, so later
                    // calls use the new value.
                    this.DataAccess.SaveAppSettingValue(EAppSetting.PhoneHomeRegistrationId, registrationIdcached, true);

                    // false.ToString() stores "False", while ProfileCachedId below is set to the
                    // literal "FALSE". Code reading either setting sees exactly these strings.
                    this.DataAccess.SaveAppSettingValue(EAppSetting.IsKickStartRegistered, false.ToString());
                    Logger.Info("Reg Handler OldPhoneHomeRegistration : IsKickStartRegistered - false");

                    // The key is added once per call, to the response's fresh dictionary, so Add
                    // never meets a duplicate here.
                    response.MessageHeader.Message.Add(ERegistrationDetails.RegistrationID.ToString(), registrationIdcached);
                    response.MessageHeader.Status = true;

                    // Update Profile Cached Id.
                    this.DataAccess.SaveAppSettingValue(EAppSetting.ProfileCachedId, "FALSE");
                    // Stores the UI's auto case creation value, which is an empty string when the
                    // request did not carry it.
                    this.DataAccess.SaveAppSettingValue(EAppSetting.AutoCaseCreationCheckBoxStatus, isAutoCaseCreationChanged);


                    //Save conatct details to data base...
                    if (string.IsNullOrEmpty(secondaryContact.FirstName))
                    {
                        // A secondary contact built above always has a non-empty FirstName. An
                        // empty or null FirstName means none was built, so only the primary is
                        // saved.
                        this.DataAccess.SaveContactDetails(primaryContact, null);
                    }
                    else
                    {
                        // Both contacts are saved together in one call.
                        this.DataAccess.SaveContactDetails(primaryContact, secondaryContact);
                    }
                }
                else
                {
                    // The key is still added, with a null value, so the receiver finds
                    // RegistrationID in both outcomes.
                    response.MessageHeader.Message.Add(ERegistrationDetails.RegistrationID.ToString(), null);
                }

                // Status is set for both outcomes; on success this repeats the true set above.
                response.MessageHeader.Status = kickstartStatus;
                Logger.Info(string.Format(
                 "Formed message for MessageID-{0} and Command-{1}",
                 request.MessageHeader.MessageID,
                 request.MessageHeader.Command));
            }
            else
            {
                PhoneHomeServerDto phoneHomeServerDto = new PhoneHomeServerDto();

                // This DTO is built only for a fresh registration. Its PhoneHomeRegistrationId is
                // the null or empty cached value, and IsOneToOne is fixed to true.
                phoneHomeServerDto = new PhoneHomeServerDto()
                {
                    PrimaryContact = primaryContact,
                    SecondaryContact = secondaryContact,
                    IsOneToOne = true,
                    PhoneHomeRegistrationId = registrationIdCached,
                    OldProfileId = oldProfileId,
                    RefreshToken = refreshToken,
                    AccessToken = accessToken,
                    DeviceDetails = deviceDetails
                };

                // Unlike the update path, both the success flag and the new id come back in the
                // ServiceResponse.
                ServiceResponse registerStatus = this.Communication.RegisterWithPhoneHomeServer(phoneHomeServerDto);
                // ErrorMessage is logged even on success; a null ErrorMessage is logged as empty.
                Logger.Info("Registration Status" + registerStatus.IsSuccess.ToString() + " Error Message : " + registerStatus.ErrorMessage);
                // Success writes the same settings and contacts as the update path. The only
                // difference in order is that the registration id is saved after the response is
                // filled rather than before it.
                if (registerStatus.IsSuccess)
                {

                    // The flag is stored as "False", matching the update path.
                    this.DataAccess.SaveAppSettingValue(EAppSetting.IsKickStartRegistered, false.ToString());
                    Logger.Info("Reg Handler PhoneHomeRegistration : IsKickStartRegistered - false");
                    Logger.Info("Registration Id" + registerStatus.Id + " Error Message : " + registerStatus.ErrorMessage);
                    // The id placed in the response is the same value that is cached just below.
                    response.MessageHeader.Message.Add(ERegistrationDetails.RegistrationID.ToString(), registerStatus.Id);
                    response.MessageHeader.Status = true;

                    // registerStatus.Id becomes the cached registration id. When it is non-empty,
                    // the next DoRegistration takes the update path instead of registering again.
                    this.DataAccess.SaveAppSettingValue(EAppSetting.PhoneHomeRegistrationId, registerStatus.Id, true);
                    // Update Profile Cached Id.
                    this.DataAccess.SaveAppSettingValue(EAppSetting.ProfileCachedId, "FALSE");
                    // As in the update path, an absent checkbox value is stored as an empty
                    // string.
                    this.DataAccess.SaveAppSettingValue(EAppSetting.AutoCaseCreationCheckBoxStatus, isAutoCaseCreationChanged);

                    //Save conatct details to data base...
                    if (string.IsNullOrEmpty(secondaryContact.FirstName))
                    {
                        // With no secondary contact built, only the primary is saved and null is
                        // passed for the secondary.
                        this.DataAccess.SaveContactDetails(primaryContact, null);
                    }
                    else
                    {
                        // The secondary contact built from both names is saved alongside the
                        // primary.
                        this.DataAccess.SaveContactDetails(primaryContact, secondaryContact);
                    }
                }
                else
                {
                    // A failed registration stores nothing locally and reports a null
                    // RegistrationID.
                    response.MessageHeader.Message.Add(ERegistrationDetails.RegistrationID.ToString(), null);
                }

                // Status mirrors IsSuccess whichever way the branch went.
                response.MessageHeader.Status = registerStatus.IsSuccess;
            }

            Logger.Info(string.Format(
                "Formed message for MessageID-{0} and Command-{1}",
                request.MessageHeader.MessageID,
                request.MessageHeader.Command));

            // Returned to Register, which sends it whatever its Status.
            return response;
        }

        /// <summary>
        /// De- registers the SupportAssist in client computer
        /// </summary>
        /// <param name="request">Request object</param>
        /// <returns>Return base model type object with deregister status</returns>
        private BaseModel DoDeRegister(BaseModel request)
        {
            // Uses the same reversed envelope as DoRegistration, but with the deregistration
            // MessageID and Command from CommandTable.
            BaseModel response = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = true,
                    Source = ClientSource.Dce,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = MessageType.Response
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = CommandTable.DeRegisterStatusHandler.MessageID,
                    Command = CommandTable.DeRegisterStatusHandler.Command,
                    Message = new Dictionary<string, object>()
                }
            };

            // The cached id, profile id and device details are read without checks and passed
            // straight to the helper, which decides the outcome.
            string registrationId = this.DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationId);

            var oldProfileId = this.DataAccess.GetProfileId();

            var deviceDetails = this.DataAccess.GetDeviceDetails();

            // Only a true result from the helper triggers the local cleanup below.
            bool result = false;

            result = this.HandlerHelper.DeRegister(oldProfileId, registrationId, deviceDetails);

            if (result)
            {
                // Clears the registration state that DoRegistration writes: both contacts, the
                // cached registration id and the auto case creation flag. A later Register then
                // finds no cached id and takes the fresh registration path.
                this.DataAccess.DeleteContact(EContactType.Primary);
                this.DataAccess.DeleteContact(EContactType.Secondary);
                this.DataAccess.SaveAppSettingValue(EAppSetting.PhoneHomeRegistrationId, null);
                this.DataAccess.SaveAppSettingValue(EAppSetting.AutoCaseCreationCheckBoxStatus, null);
                // RegistrationDetails is cleared with an empty string, while the two settings
                // above are set to null.
                this.DataAccess.SaveAppSettingValue(EAppSetting.RegistrationDetails, string.Empty);
                // Tokens and shipping details are deleted last, after the settings have been
                // cleared.
                this.DataAccess.DeleteTokens();
                this.DataAccess.DeleteShippingDetails();
            }

            // On a false result nothing local has changed, and the response reports Status false.
            response.MessageHeader.Status = result;
            return response;
        }
    }
}
