/*
 * Handles requests about stored contact details and user consent. Contacts, entitlements, settings
 * and tokens are read through DataAccess and flattened into a dictionary keyed by
 * ERegistrationDetails names. An incoming dictionary with the same keys is rebuilt into primary
 * and secondary contacts, sent to the phone home server, and saved locally only if the server
 * accepts it. Each public method wraps its work in a try/catch that logs failures and sends its
 * response through WorkflowEngineManager.SendResponse. The four [Dependency] properties are filled
 * by the Unity container and must be set before any handler method runs.
 */
using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistDTO;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Request handler for the settings screen. Each public method takes the request BaseModel and
    /// returns nothing; the reply goes out as a separate message whose Target is the request's
    /// Source.
    /// </summary>
    public class SettingsHandler : IRequestHandler
    {
        /// <summary>
        /// One shared logger for every instance. Handler methods log failures here instead of
        /// rethrowing.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SettingsHandler), "");

        /// <summary>
        /// Workflow engine manager
        /// </summary>
        [Dependency]
        public WorkflowEngine.IWorkflowEngineManager WorkflowEngineManager
        {
            get;
            set;
        }

        /// <summary>
        /// DataAccess Instance
        /// </summary>
        [Dependency]
        public DataAccessLayer.IDataAccess DataAccess
        {
            get;
            set;
        }

        /// <summary>
        /// Communication Layer Instance
        /// </summary>
        [Dependency]
        public ICommunication Communication
        {
            // Used only by SaveContactInfo to push contact changes to the phone home server.
            get;
            set;
        }

        /// <summary>
        /// Validation Process Instance
        /// </summary>
        [Dependency]
        public SupportAssistAgentCore.IValidationProcess ValidationProcess
        {
            // Used to refresh the stored token before reading it, both when building the contact
            // reply and before the contact update call.
            get;
            set;
        }
        /// <summary>
        /// Get contact details including profile Id.
        /// </summary>
        /// <param name="request"></param>
        public void GetContact(BaseModel request)
        {
            try
            {
                // A request missing either part returns silently: nothing is sent back and nothing
                // is logged. The caller then gets no reply at all.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                Logger.Info(string.Format("Getting response for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                // GetContactInfo builds the whole reply synchronously. Any exception it throws
                // skips both SendResponse and the second log line, and lands in the catch below.
                WorkflowEngineManager.SendResponse(GetContactInfo(request));
                Logger.Info(string.Format("Response sent for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing GetContact request", exception);
            }
        }

        /// <summary>
        /// Update contact details including profile Id.
        /// </summary>
        /// <param name="request"></param>
        public void UpdateContact(BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                // The acknowledgement goes out before the contact is processed, so the sender
                // learns the request arrived even if the later server update fails.
                if (request.MetaData.AckRequired)
                {
                    Logger.Info(string.Format("Sending Ack for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                    // This call is not awaited here, so the update below runs without waiting for
                    // the acknowledgement to finish.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }
                Logger.Info(string.Format("Updating contact for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                // This can block on the phone home server call. The reply is sent only after that
                // call returns.
                var saveContactInfo = SaveContactInfo(request);
                WorkflowEngineManager.SendResponse(saveContactInfo);
                // The IDs logged here come from the reply, which SaveContactInfo fills from
                // CommandTable rather than from the request. They can therefore differ from the
                // IDs logged before the update.
                Logger.Info(string.Format("Response sent for  MessageID-{0} and Command-{1}", saveContactInfo.MessageHeader.MessageID, saveContactInfo.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing UpdateContact request", exception);
            }
        }

        /// <summary>
        /// Save the user consent option selected in UI
        /// </summary>
        /// <param name="request"></param>
        public void UserConsent(BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                // Unlike UpdateContact, no acknowledgement is sent and nothing is logged before
                // saving. The status in the reply reflects only the settings write.
                var userConsentResponse = SaveUserConsent(request);
                WorkflowEngineManager.SendResponse(userConsentResponse);
                Logger.Info(string.Format("Response sent for  MessageID-{0} and Command-{1}", userConsentResponse.MessageHeader.MessageID, userConsentResponse.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing UserConsent request", exception);
            }
        }

        /// <summary>
        /// Gets user consent details
        /// </summary>
        /// <param name="request"></param>
        public void GetUserConsent(BaseModel request)
        {
            // This method does not check request.MetaData or MessageHeader for null first. A
            // missing part throws during reply construction and is only logged by the catch, so no
            // reply is sent.
            try
            {
                //Preparing the Response for GetUserConsent Request
                var userConsentResponse = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = false,
                        Source = ClientSource.SupportAssistUI,
                        Target = request.MetaData.Source,
                        Version = request.MetaData.Version,
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Status = true,
                        MessageID = request.MessageHeader.MessageID,
                        Command = request.MessageHeader.Command,
                        Message = new Dictionary<string, object>()
                    }
                };
                // The value read here is the one SaveUserConsent wrote, which it upper-cases, for
                // example "TRUE".
                string isConsentAccepted = DataAccess.GetAppSettingValue(EAppSetting.IsUserConsentAccepted);
                // When the setting is empty or missing, the key is left out. The reply is still
                // sent with Status true and an empty Message, so the UI cannot tell "never
                // answered" from "declined" by status alone.
                if (!string.IsNullOrEmpty(isConsentAccepted))
                {
                    // The value is lower-cased before conversion, so "TRUE" becomes "true" and
                    // then true. A stored value that is not true or false makes Convert.ToBoolean
                    // throw FormatException. That is caught below, and no reply is sent.
                    userConsentResponse.MessageHeader.Message.Add(EAppSetting.IsUserConsentAccepted.ToString(),
                                                                   Convert.ToBoolean(isConsentAccepted.ToLower()));
                }
                // The reply uses the request's MessageID and Command, so the sender can match it
                // to its request.
                WorkflowEngineManager.SendResponse(userConsentResponse);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing GetUserConsent request", exception);
            }
        }

        /// <summary>
        /// Builds the contact reply from local storage. Status is true only when at least one
        /// contact exists. The first list entry fills the Primary keys and the second fills the
        /// Secondary keys; any further entries are ignored. When there are contacts, entitlement
        /// flags, the current access token and the stored auto-case choice are added as well.
        /// </summary>
        private BaseModel GetContactInfo(BaseModel request)
        {
            // SequenceNumber is copied here but not in the other replies built by this class.
            var response = new BaseModel()
                               {
                                   MetaData = new MetaData()
                                                  {
                                                      AckRequired = false,
                                                      Source = ClientSource.SupportAssistUI,
                                                      Target = request.MetaData.Source,
                                                      Version = request.MetaData.Version,
                                                      SequenceNumber = request.MetaData.SequenceNumber
                                                  },
                                   MessageHeader = new MessageHeader()
                                   {
                                       MessageID = request.MessageHeader.MessageID,
                                       Command = request.MessageHeader.Command,
                                       Message = new Dictionary<string, object>()
                                   }
                               };
            // With a null or empty list, the reply carries Status false and an empty Message, and
            // none of the later reads, including the token refresh, take place.
            List<CustomerContact> customerContacts = DataAccess.GetContactDetails();
            if (customerContacts != null && customerContacts.Count > 0)
            {
                // The locale is read before the contact fields are filled. Its language part is
                // used for PreferredLanguage below.
                String appset = DataAccess.GetAppSettingValue(EAppSetting.UserSelectedLocale);
                response.MessageHeader.Status = true;
                // These two entitlement flags tell the UI whether to show the preferred-contact
                // fields and the auto case creation checkbox.
                bool FeatureAvailability = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.PhoneHome);
                response.MessageHeader.Message.Add(ERegistrationDetails.showPreferredContact.ToString(), FeatureAvailability);
                bool isEntitled = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.AutoCaseCreation);
                response.MessageHeader.Message.Add(ERegistrationDetails.showAutoCaseCreateCheckBox.ToString(), isEntitled);
                // Dictionary.Add throws if a key is already present. Each key is therefore added
                // exactly once per reply, and a new key must not repeat an existing
                // ERegistrationDetails name.
                if (customerContacts.Count >= 1)
                {
                    response.MessageHeader.Message.Add(ERegistrationDetails.PrimaryFirstName.ToString(), customerContacts[0].FirstName);
                    response.MessageHeader.Message.Add(ERegistrationDetails.PrimaryLasName.ToString(), customerContacts[0].LastName);
                    response.MessageHeader.Message.Add(ERegistrationDetails.PrimaryEmail1.ToString(), customerContacts[0].Email);
                    response.MessageHeader.Message.Add(ERegistrationDetails.PrimaryEmail2.ToString(), customerContacts[0].AltrenateEmail);
                    response.MessageHeader.Message.Add(ERegistrationDetails.PrimaryPhone1.ToString(), customerContacts[0].PrimaryNumber);
                    response.MessageHeader.Message.Add(ERegistrationDetails.PrimaryPhone2.ToString(), customerContacts[0].AltrenatePhoneNumber);
                    // The address fields read from ShippingAddress without a null check, so every
                    // stored primary contact is expected to carry an address.
                    response.MessageHeader.Message.Add(ERegistrationDetails.Country.ToString(), customerContacts[0].ShippingAddress.Country);
                    response.MessageHeader.Message.Add(ERegistrationDetails.Address1.ToString(), customerContacts[0].ShippingAddress.AddressLine1);
                    response.MessageHeader.Message.Add(ERegistrationDetails.Address2.ToString(), customerContacts[0].ShippingAddress.AddressLine2);
                    response.MessageHeader.Message.Add(ERegistrationDetails.Address3.ToString(), customerContacts[0].ShippingAddress.AddressLine3);
                    response.MessageHeader.Message.Add(ERegistrationDetails.State.ToString(), customerContacts[0].ShippingAddress.StateCode);
                    response.MessageHeader.Message.Add(ERegistrationDetails.StateDescription.ToString(), customerContacts[0].ShippingAddress.StateDecsription);
                    response.MessageHeader.Message.Add(ERegistrationDetails.City.ToString(), customerContacts[0].ShippingAddress.City);
                    response.MessageHeader.Message.Add(ERegistrationDetails.Zipcode.ToString(), customerContacts[0].ShippingAddress.ZipOrPostalCode);
                    response.MessageHeader.Message.Add(ERegistrationDetails.PreferredMethod.ToString(), customerContacts[0].PreferedContactMethod);
                    response.MessageHeader.Message.Add(ERegistrationDetails.PreferredTime.ToString(), customerContacts[0].PreferedContactTimeFrame);
                    response.MessageHeader.Message.Add(ERegistrationDetails.TimeZone.ToString(), customerContacts[0].ShippingAddress.TimeZone);
                    // Only the part before the first hyphen is sent. For example, "en-US" splits
                    // to ["en", "US"], giving "en". A value without a hyphen, such as "fr", is
                    // sent whole. A null setting throws here, and GetContact then sends no reply.
                    response.MessageHeader.Message.Add(ERegistrationDetails.PreferredLanguage.ToString(), appset.Split('-')[0]);
                }
                // Only the name, email and phone fields are sent for the secondary contact. No
                // address or preference keys exist for it.
                if (customerContacts.Count >= 2)
                {
                    response.MessageHeader.Message.Add(ERegistrationDetails.SecondaryFirstName.ToString(), customerContacts[1].FirstName);
                    response.MessageHeader.Message.Add(ERegistrationDetails.SecondaryLastName.ToString(), customerContacts[1].LastName);
                    response.MessageHeader.Message.Add(ERegistrationDetails.SecondaryEmail1.ToString(), customerContacts[1].Email);
                    response.MessageHeader.Message.Add(ERegistrationDetails.SecondaryEmail2.ToString(), customerContacts[1].AltrenateEmail);
                    response.MessageHeader.Message.Add(ERegistrationDetails.SecondaryPhone1.ToString(), customerContacts[1].PrimaryNumber);
                    response.MessageHeader.Message.Add(ERegistrationDetails.SecondaryPhone2.ToString(), customerContacts[1].AltrenatePhoneNumber);
                }
                // The token is refreshed before it is read, so GetTokens below returns the
                // refreshed token rather than the one held before this call.
                ValidationProcess.ValidateAndSaveRefreshToken(DataAccess.GetDeviceDetails());
                //Get the latest access token from Db and pass to UI via contact api to load entitlement from my account
                MyAccountToken myAccountToken = DataAccess.GetTokens();
                // When there is no token or it is empty, the AccessToken key is simply omitted.
                if (myAccountToken != null && !string.IsNullOrEmpty(myAccountToken.AccessToken))
                {
                    response.MessageHeader.Message.Add(ERegistrationDetails.AccessToken.ToString(), myAccountToken.AccessToken);
                }
                // The checkbox state saved by SaveContactInfo is read back here.
                string isAutoCaseCreateChecked = DataAccess.GetAppSettingValue(EAppSetting.isAutoCaseCreateChecked);
                bool autoCaseCreateChecked = false;
                if (!string.IsNullOrEmpty(isAutoCaseCreateChecked))
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case and throws on
                    // anything else. An empty or missing setting keeps the default false, so the
                    // key is always present in a successful reply.
                    autoCaseCreateChecked = Convert.ToBoolean(isAutoCaseCreateChecked);
                }
                response.MessageHeader.Message.Add(ERegistrationDetails.autoCaseCreateChecked.ToString(), autoCaseCreateChecked);
            }
            else
            {
                // No contacts stored means no registration data, and the UI receives only this
                // false status.
                response.MessageHeader.Status = false;
            }
            return response;
        }

        /// <summary>
        /// Turns the request dictionary into contacts, sends them to the phone home server and
        /// saves them locally only if the server accepts them. The reply's Status is the server
        /// result.
        /// </summary>
        private BaseModel SaveContactInfo(BaseModel request)
        {
            // This reply is an Event that needs an acknowledgement. Its MessageID and Command are
            // fixed values from CommandTable, not the request's own.
            var response = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = true,
                    Source = ClientSource.SupportAssistUI,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = MessageType.Event
                },
                MessageHeader = new MessageHeader()
                {
                    MessageID = CommandTable.SettingsHandlerUpdateContact.MessageID,
                    Command = CommandTable.SettingsHandlerUpdateContact.Command,
                    Message = new Dictionary<string, object>()
                }
            };
            // The device details supply the company name for the primary contact and are also sent
            // to the server and used for the token refresh.
            var deviceDetails = DataAccess.GetDeviceDetails();
            string autoCaseCreateChackedValue;
            // A missing key or a null value both become an empty string. That empty string is
            // still saved below when the server update succeeds, and GetContactInfo then reads it
            // back as false.
            if (request.MessageHeader.Message.ContainsKey(ERegistrationDetails.autoCaseCreateChecked.ToString()) && request.MessageHeader.Message[ERegistrationDetails.autoCaseCreateChecked.ToString()] != null)
            {
                autoCaseCreateChackedValue = request.MessageHeader.Message[ERegistrationDetails.autoCaseCreateChecked.ToString()].ToString();
            }
            else
            {
                autoCaseCreateChackedValue = string.Empty;
            }

            //Set Primary contact details
            var primaryContactDetails = new CustomerContact()
            {
                CompanyName = deviceDetails.Name,
                ContactType = EContactType.Primary,
                FirstName = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryFirstName.ToString()) && request.MessageHeader.Message[ERegistrationDetails.PrimaryFirstName.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.PrimaryFirstName.ToString()].ToString() : string.Empty,
                LastName = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryLasName.ToString()) && request.MessageHeader.Message[ERegistrationDetails.PrimaryLasName.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.PrimaryLasName.ToString()].ToString() : string.Empty,
                Email = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryEmail1.ToString()) && request.MessageHeader.Message[ERegistrationDetails.PrimaryEmail1.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.PrimaryEmail1.ToString()].ToString() : string.Empty,
                AltrenateEmail = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryEmail2.ToString()) && request.MessageHeader.Message[ERegistrationDetails.PrimaryEmail2.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.PrimaryEmail2.ToString()].ToString() : string.Empty,
                PrimaryNumber = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryPhone1.ToString()) && request.MessageHeader.Message[ERegistrationDetails.PrimaryPhone1.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.PrimaryPhone1.ToString()].ToString() : string.Empty,
                AltrenatePhoneNumber = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PrimaryPhone2.ToString()) && request.MessageHeader.Message[ERegistrationDetails.PrimaryPhone2.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.PrimaryPhone2.ToString()].ToString() : string.Empty,
                PreferedContactMethod = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PreferredMethod.ToString()) && request.MessageHeader.Message[ERegistrationDetails.PreferredMethod.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.PreferredMethod.ToString()].ToString() : string.Empty,
                PreferedContactTimeFrame = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PreferredTime.ToString()) && request.MessageHeader.Message[ERegistrationDetails.PreferredTime.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.PreferredTime.ToString()].ToString() : string.Empty,
                PreferedLanguage = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.PreferredLanguage.ToString()) && request.MessageHeader.Message[ERegistrationDetails.PreferredLanguage.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.PreferredLanguage.ToString()].ToString() : string.Empty,
                ShippingAddress = new Address()
                {
                    AddressLine1 = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.Address1.ToString()) && request.MessageHeader.Message[ERegistrationDetails.Address1.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.Address1.ToString()].ToString() : string.Empty,
                    AddressLine2 = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.Address2.ToString()) && request.MessageHeader.Message[ERegistrationDetails.Address2.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.Address2.ToString()].ToString() : string.Empty,
                    AddressLine3 = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.Address3.ToString()) && request.MessageHeader.Message[ERegistrationDetails.Address3.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.Address3.ToString()].ToString() : string.Empty,
                    Country = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.Country.ToString()) && request.MessageHeader.Message[ERegistrationDetails.Country.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.Country.ToString()].ToString() : string.Empty,
                    StateCode = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.State.ToString()) && request.MessageHeader.Message[ERegistrationDetails.State.ToString()] != null && !string.IsNullOrEmpty(request.MessageHeader.Message[ERegistrationDetails.State.ToString()].ToString()) ? request.MessageHeader.Message[ERegistrationDetails.State.ToString()].ToString() : "NA",
                    StateDecsription = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.StateDescription.ToString()) && request.MessageHeader.Message[ERegistrationDetails.StateDescription.ToString()] != null && !string.IsNullOrEmpty(request.MessageHeader.Message[ERegistrationDetails.StateDescription.ToString()].ToString()) ? request.MessageHeader.Message[ERegistrationDetails.StateDescription.ToString()].ToString() : string.Empty,
                    City = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.City.ToString()) && request.MessageHeader.Message[ERegistrationDetails.City.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.City.ToString()].ToString() : string.Empty,
                    ZipOrPostalCode = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.Zipcode.ToString()) && request.MessageHeader.Message[ERegistrationDetails.Zipcode.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.Zipcode.ToString()].ToString() : string.Empty,
                    TimeZone = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.TimeZone.ToString()) && request.MessageHeader.Message[ERegistrationDetails.TimeZone.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.TimeZone.ToString()].ToString() : string.Empty
                }
            };

            //Set Secondary contact details
            var firstName = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryFirstName.ToString()) && request.MessageHeader.Message[ERegistrationDetails.SecondaryFirstName.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.SecondaryFirstName.ToString()].ToString() : string.Empty;
            // Each field uses the same pattern: take the value's ToString() if the key exists and
            // is non-null, otherwise use an empty string. StateCode is the exception and falls
            // back to "NA" when missing or empty.
            var lastName = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryLastName.ToString()) && request.MessageHeader.Message[ERegistrationDetails.SecondaryLastName.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.SecondaryLastName.ToString()].ToString() : string.Empty;
            // A default contact is kept when the secondary contact is incomplete, so
            // SecondaryContact in the server request is never null.
            var secondaryContactDetails = new CustomerContact();
            // A secondary contact is built only when both first and last name are non-empty. For
            // example, a first name with an empty last name leaves the default object in place.
            if (!string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName))
            {
                secondaryContactDetails = new CustomerContact()
                {
                    ContactType = EContactType.Secondary,
                    FirstName = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryFirstName.ToString()) && request.MessageHeader.Message[ERegistrationDetails.SecondaryFirstName.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.SecondaryFirstName.ToString()].ToString() : string.Empty,
                    LastName = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryLastName.ToString()) && request.MessageHeader.Message[ERegistrationDetails.SecondaryLastName.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.SecondaryLastName.ToString()].ToString() : string.Empty,
                    Email = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryEmail1.ToString()) && request.MessageHeader.Message[ERegistrationDetails.SecondaryEmail1.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.SecondaryEmail1.ToString()].ToString() : string.Empty,
                    AltrenateEmail = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryEmail2.ToString()) && request.MessageHeader.Message[ERegistrationDetails.SecondaryEmail2.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.SecondaryEmail2.ToString()].ToString() : string.Empty,
                    PrimaryNumber = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryPhone1.ToString()) && request.MessageHeader.Message[ERegistrationDetails.SecondaryPhone1.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.SecondaryPhone1.ToString()].ToString() : string.Empty,
                    AltrenatePhoneNumber = request.MessageHeader.Message.ContainsKey(ERegistrationDetails.SecondaryPhone2.ToString()) && request.MessageHeader.Message[ERegistrationDetails.SecondaryPhone2.ToString()] != null ? request.MessageHeader.Message[ERegistrationDetails.SecondaryPhone2.ToString()].ToString() : string.Empty,
                };
            }

            //Set values for request params
            var updateContactRequest = new PhoneHomeServerDto();
            // The registration ID saved in app settings identifies this device's registration to
            // the phone home server.
            updateContactRequest.PhoneHomeRegistrationId = DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationID);
            updateContactRequest.DeviceDetails = deviceDetails;
            updateContactRequest.PrimaryContact = primaryContactDetails;
            updateContactRequest.SecondaryContact = secondaryContactDetails;
            //If access token expired
            ValidationProcess.ValidateAndSaveRefreshToken(deviceDetails);
            // The profile ID is read after the token refresh, just before the server call, and
            // sent as OldProfileId.
            updateContactRequest.OldProfileId = DataAccess.GetProfileId();
            // The token is read only after ValidateAndSaveRefreshToken has run, so a refreshed
            // token is sent rather than an expired one.
            updateContactRequest.AccessToken = DataAccess.GetTokens().AccessToken;
            // The whole server request goes out in this single call. Nothing is written locally
            // before it returns.
            bool updateResponse = Communication.UpdateContactsWithPhoneHomeServer(updateContactRequest);
            // The reply reports the server result directly, whether or not the local saves below
            // run.
            response.MessageHeader.Status = updateResponse;
            //Save the contact details
            if (updateResponse)
            {
                // A contact with an empty or null FirstName counts as no secondary contact, and
                // null is passed instead. This covers the default object kept when the name check
                // above failed.
                if (string.IsNullOrEmpty(secondaryContactDetails.FirstName))
                {
                    DataAccess.SaveContactDetails(primaryContactDetails, null);
                }
                else
                {
                    DataAccess.SaveContactDetails(primaryContactDetails, secondaryContactDetails);
                }
                // The auto-case choice is saved only together with a successful server update. On
                // failure, both the contacts and this setting keep their previous stored values.
                DataAccess.SaveAppSettingValue(EAppSetting.isAutoCaseCreateChecked, autoCaseCreateChackedValue, false);
            }
            return response;
        }

        /// <summary>
        /// Save the user consent value
        /// </summary>
        /// <param name="request">Request as base model. </param>
        private BaseModel SaveUserConsent(BaseModel request)
        {
            //Prepare the response
            BaseModel userConsentResponse = new BaseModel
            {
                MetaData = new MetaData()
                {
                    AckRequired = false,
                    Source = ClientSource.SupportAssistUI,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = MessageType.ActionResponse
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = request.MessageHeader.MessageID,
                    Command = request.MessageHeader.Command
                }
            };

            // When the IsAccepted key is present, its value is converted with Convert.ToString and
            // upper-cased, so a boolean true is stored as "TRUE". Without the key, an empty string
            // is stored, and GetUserConsent then omits the consent flag.
            var isAccepted = request.MessageHeader.Message.ContainsKey(ESettings.IsAccepted.ToString()) && !string.IsNullOrEmpty(ESettings.IsAccepted.ToString()) ? Convert.ToString(request.MessageHeader.Message[ESettings.IsAccepted.ToString()]).ToUpper() : string.Empty;
            // The reply status is the result of the settings write. No check is made that the
            // stored text is a valid boolean.
            userConsentResponse.MessageHeader.Status = DataAccess.SaveAppSettingValue(EAppSetting.IsUserConsentAccepted, isAccepted, false);

            // This reply carries no Message dictionary, only the status, the original MessageID
            // and Command, and the ActionResponse type.
            return userConsentResponse;
        }
    }
}
