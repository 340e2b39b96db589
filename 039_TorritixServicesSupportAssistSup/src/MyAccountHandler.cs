/*
 * Answers two account requests from the UI. Login exchanges a secret key for tokens, stores the
 * tokens and the profile id, and replies with the access token, two entitlement flags and contact,
 * address and time zone fields. Validate replies from the stored contacts and tokens, replacing
 * the contact fields with Phone Home server data when that data has a shipping address. Both
 * public methods check the request, build the reply in a private method that fills a dictionary
 * keyed by ERegistrationDetails names, send it through WorkflowEngineManager, and log any
 * exception instead of rethrowing it. The Unity container must set every injected property first,
 * because each step calls through them.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System.Collections.Generic;
using System.Linq;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Represents handler for MyAccount request
    /// </summary>
    public class MyAccountHandler : IRequestHandler
    {
        #region Properties

        /// <summary>
        /// Logger object for logging messages
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MyAccountHandler), "");

        /// <summary>
        /// Instance of WorkflowEngine
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager
        {
            get; set;
        }

        /// <summary>
        /// Gets / sets MyAccount
        /// </summary>
        [Dependency]
        public IMyAccount MyAccount
        {
            get; set;
        }

        /// <summary>
        /// Reads app settings, device details, stored contacts and tokens, and saves the tokens and
        /// profile id obtained during login.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess
        {
            get; set;
        }

        /// <summary>
        /// Returns contacts for an access token and device; entry 0 is used as the primary contact
        /// and entry 1 as the secondary.
        /// </summary>
        [Dependency]
        public IPhoneHomeServer PhoneHomeServer
        {
            get; set;
        }

        /// <summary>
        /// Used only by validation, to validate and save the refresh token before the stored tokens
        /// are read back.
        /// </summary>
        [Dependency]
        public IValidationProcess ValidationProcess
        {
            get; set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Perform the login operation for the user using SecretKey
        /// </summary>
        /// <param name="request">The request for the SecretKey login</param>
        public void Login(BaseModel request)
        {
            // An exception from building or sending the reply is caught and logged here, and then
            // no response is sent.
            try
            {
                // MyAccountStatus reads request.MetaData.Source and the header ids, so a request
                // missing either part is dropped with no acknowledgement or response.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                Logger.Info(string.Format("Sending Ack for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

                // acknowledgement
                if (request.MetaData.AckRequired)
                {
                    // The acknowledgement is not awaited, so the login work below starts at once.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }
                
                // If nothing throws, MyAccountStatus always returns a reply, with Status false
                // when the tokens or the profile could not be obtained. So a response goes out
                // after every request that passes the check above.
                BaseModel displayRequest = MyAccountStatus(request);

                WorkflowEngineManager.SendResponse(displayRequest);
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }

            catch (System.Exception ex)
            {
                Logger.Error("Exception occurred in while processing Login request", ex);
            }
        }

        /// <summary>
        /// Provide the details available with myaccount
        /// </summary>
        /// <param name="request">The request to validate some services</param>
        public void Validate(BaseModel request)
        {
            // Unlike Login, no acknowledgement is sent here, even when the request sets
            // AckRequired.
            try
            { 
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                
                // The reply built here carries MessageType.Request and keeps Status false unless
                // the stored contacts include a first contact with a first name.
                BaseModel displayRequest = MyAccountValidate(request);

                // The log line names the incoming request's ids, while the reply itself carries
                // the MyAccountValidateHandler ids from the command table.
                WorkflowEngineManager.SendResponse(displayRequest);
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }

            catch (System.Exception ex)
            {
                Logger.Error("Exception occurred in while processing Validate request", ex);
            }
        }
        #endregion

        #region private Methods

        /// <summary>
        /// Represents the secret key login and returns the status of the login
        /// </summary>
        /// <param name="request"></param>
        /// <returns>Response of the request</returns>
        private BaseModel MyAccountStatus(BaseModel request)
        {
            // Builds the login reply in order and stops early with Status false when the token
            // exchange or the profile lookup returns null. When it goes on, the tokens and profile
            // id are stored before any contact data is read.
            Logger.Info(string.Format("Forming message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

            // Status starts true and is set to false only by the two early returns. The empty
            // Message dictionary is created here for the later Add calls, and Dictionary.Add
            // throws on a repeated key, so each path below adds each key at most once.
            BaseModel displayRequest = new BaseModel()
            {
                MetaData = new MetaData
                {
                    AckRequired = true, MessageType = MessageType.Response, Target = request.MetaData.Source, Source = ClientSource.SupportAssistAgent,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = Utilities.CommandTable.MyAccountHandler.MessageID,
                    Command = Utilities.CommandTable.MyAccountHandler.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };

            // A missing or null SecretKey entry gives an empty string, which is still passed on to
            // GetTokens. The request's Message itself is read without a null check, so a null
            // Message throws and ends in Login's catch.
            string secretKey = request.MessageHeader.Message.ContainsKey("SecretKey") && request.MessageHeader.Message["SecretKey"] != null ?
                request.MessageHeader.Message["SecretKey"].ToString() : string.Empty;

            #region Generate Access Token and Profile details
            //Check whether to send secret key or access token in HTTP methods
            bool sendSecretKeyOld = DataAccess.GetAppSettingValue(EAppSetting.SendKeyInLegacyMethod).Contains("TRUE");

            // The legacy flag is true only when the setting text contains upper-case TRUE, because
            // string.Contains is case-sensitive: "true" or "True" leave it false.
            MyAccountToken myAccountTokenDetails = MyAccount.GetTokens(secretKey, sendSecretKeyOld);

            // A null token result returns the reply with Status false and an empty Message.
            if (myAccountTokenDetails == null)
            {
                displayRequest.MessageHeader.Status = false;
                return displayRequest;
            }

            // The tokens are saved before the profile lookup, so they stay stored even when the
            // lookup below returns null and the reply reports failure.
            DataAccess.SaveTokens(myAccountTokenDetails, false);

            // The profile is read with the new access token and supplies the fallback first name,
            // last name and email used below.
            CustomerContact profileDetails = MyAccount.GetUserDetails(myAccountTokenDetails.AccessToken);

            if (profileDetails == null)
            {
                displayRequest.MessageHeader.Status = false;
                return displayRequest;
            }

            // Only the profile's Id is saved; the rest of the profile is used just to fill the
            // reply.
            DataAccess.SaveProfileId(profileDetails.Id);

            // A null or empty access token is left out of the reply instead of being sent as an
            // empty value.
            if (!string.IsNullOrEmpty(myAccountTokenDetails.AccessToken))
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.AccessToken.ToString(), myAccountTokenDetails.AccessToken);
            }

            #endregion

            // Device details are read once here and passed to GetContacts below.
            DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();

            // Both entitlement flags are added as booleans before the contact lookup, so they
            // appear in every reply that gets past the profile check.
            bool preferedContact = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.PREFERRED_CONTACT);

            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.showPreferredContact.ToString(), preferedContact);

            // The value under showAutoCaseCreateCheckBox comes from the AUTO_CASE_CREATION
            // entitlement.
            bool isAutoComplete = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.AUTO_CASE_CREATION);

            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.showAutoCaseCreateCheckBox.ToString(), isAutoComplete);

            #region Get Profile Details

            // The server list is fetched with the access token from this login, not with a stored
            // one.
            List<CustomerContact> contactDetailsList = PhoneHomeServer.GetContacts(myAccountTokenDetails.AccessToken, deviceDetails);

            // With no server contacts, only the profile's non-null first name, last name and email
            // are returned as primary fields. No phone, secondary, address, preference or time
            // zone keys are added on this path.
            if (contactDetailsList == null || contactDetailsList.Count == 0)
            {
                if (profileDetails.FirstName != null)
                {
                    displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryFirstName.ToString(), profileDetails.FirstName);
                }
                if (profileDetails.LastName != null)
                {
                    displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryLasName.ToString(), profileDetails.LastName);
                }
                if (profileDetails.Email != null)
                {
                    displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryEmail1.ToString(), profileDetails.Email);
                }

                return displayRequest;
            }

            // Each primary name and the email prefer the server contact and fall back to the
            // profile when the server value is null or empty. For example, a server FirstName of
            // "" with a profile FirstName of "X" puts "X" in the reply. These three keys are added
            // even when both values are null.
            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryFirstName.ToString(), !string.IsNullOrEmpty(contactDetailsList[0].FirstName) ?
                contactDetailsList[0].FirstName : profileDetails.FirstName);
            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryLasName.ToString(), !string.IsNullOrEmpty(contactDetailsList[0].LastName) ?
                contactDetailsList[0].LastName : profileDetails.LastName);
            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryEmail1.ToString(), !string.IsNullOrEmpty(contactDetailsList[0].Email) ?
                contactDetailsList[0].Email : profileDetails.Email);

            // The alternate email and both phone numbers have no profile fallback; they are added
            // only when not null, so an empty string is still added.
            if (contactDetailsList[0].AltrenateEmail != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryEmail2.ToString(), contactDetailsList[0].AltrenateEmail);
            }
            if (contactDetailsList[0].PrimaryNumber != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryPhone1.ToString(), contactDetailsList[0].PrimaryNumber);
            }
            if (contactDetailsList[0].AltrenatePhoneNumber != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryPhone2.ToString(), contactDetailsList[0].AltrenatePhoneNumber);
            }
            // A secondary contact is read only when the list has a second, non-null entry; entries
            // after index 1 are ignored.
            if (contactDetailsList.Count > 1 && contactDetailsList[1] != null)
            {
                if (contactDetailsList[1].FirstName != null)
                {
                    displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryFirstName.ToString(), contactDetailsList[1].FirstName);
                }
                if (contactDetailsList[1].LastName != null)
                {
                    displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryLastName.ToString(), contactDetailsList[1].LastName);
                }
                if (contactDetailsList[1].Email != null)
                {
                    displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryEmail1.ToString(), contactDetailsList[1].Email);
                }
                if (contactDetailsList[1].AltrenateEmail != null)
                {
                    displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryEmail2.ToString(), contactDetailsList[1].AltrenateEmail);
                }
                if (contactDetailsList[1].PrimaryNumber != null)
                {
                    displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryPhone1.ToString(), contactDetailsList[1].PrimaryNumber);
                }
                if (contactDetailsList[1].AltrenatePhoneNumber != null)
                {
                    displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryPhone2.ToString(), contactDetailsList[1].AltrenatePhoneNumber);
                }
            }
            // The primary contact's shipping address fields are added only when a shipping
            // address is present.
            if (contactDetailsList[0].ShippingAddress != null && contactDetailsList[0].ShippingAddress.Country != null)
            {
                // Each address field also gets its own null check, so an address with a null
                // Country just leaves out the Country key while the other fields are still added.
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Country.ToString(), contactDetailsList[0].ShippingAddress.Country);
            }
            if (contactDetailsList[0].ShippingAddress != null && contactDetailsList[0].ShippingAddress.AddressLine1 != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Address1.ToString(), contactDetailsList[0].ShippingAddress.AddressLine1);
            }
            if (contactDetailsList[0].ShippingAddress != null && contactDetailsList[0].ShippingAddress.AddressLine2 != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Address2.ToString(), contactDetailsList[0].ShippingAddress.AddressLine2);
            }
            if (contactDetailsList[0].ShippingAddress != null && contactDetailsList[0].ShippingAddress.AddressLine3 != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Address3.ToString(), contactDetailsList[0].ShippingAddress.AddressLine3);
            }
            if (contactDetailsList[0].ShippingAddress != null && contactDetailsList[0].ShippingAddress.StateCode != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.State.ToString(), contactDetailsList[0].ShippingAddress.StateCode);
            }
            if (contactDetailsList[0].ShippingAddress != null && contactDetailsList[0].ShippingAddress.StateDecsription != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.StateDescription.ToString(), contactDetailsList[0].ShippingAddress.StateDecsription);
            }
            if (contactDetailsList[0].ShippingAddress != null && contactDetailsList[0].ShippingAddress.City != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.City.ToString(), contactDetailsList[0].ShippingAddress.City);
            }
            if (contactDetailsList[0].ShippingAddress != null && contactDetailsList[0].ShippingAddress.ZipOrPostalCode != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Zipcode.ToString(), contactDetailsList[0].ShippingAddress.ZipOrPostalCode);
            }
            // The preferred method and time are added whenever they are not null, whether or not a
            // shipping address exists.
            if (contactDetailsList[0].PreferedContactMethod != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PreferredMethod.ToString(), contactDetailsList[0].PreferedContactMethod);
            }
            if (contactDetailsList[0].PreferedContactTimeFrame != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PreferredTime.ToString(), contactDetailsList[0].PreferedContactTimeFrame);
            }

            // TimeZone is added on every path that reaches here. It uses the shipping address's
            // TimeZone when the address and that value are not null, and otherwise the local
            // machine's TimeZoneInfo.Local.DisplayName; a null ShippingAddress therefore sends the
            // local display name.
            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.TimeZone.ToString(), (contactDetailsList[0].ShippingAddress != null ? contactDetailsList[0].ShippingAddress.TimeZone : null) ?? System.TimeZoneInfo.Local.DisplayName);

            #endregion

            Logger.Info(string.Format("Formed message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            // The reply returned here has Status true, since only the early returns set it to
            // false.
            return displayRequest;
        }

        /// <summary>
        /// Represents and returns the details available in MyAccount for the user
        /// </summary>
        /// <param name="request"></param>
        /// <returns>Response of the request</returns>
        private BaseModel MyAccountValidate(BaseModel request)
        {
            // Builds the validation reply from the stored contacts and tokens, then tries to fill
            // the contact fields from the Phone Home server and falls back to the stored first
            // contact.
            Logger.Info(string.Format("Forming message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

            // Status starts false, becomes true once a usable stored contact is found, and is not
            // set back to false by any later step.
            BaseModel displayRequest = new BaseModel()
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.SupportAssistAgent,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = MessageType.Request,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = Utilities.CommandTable.MyAccountValidateHandler.MessageID,
                    Command = Utilities.CommandTable.MyAccountValidateHandler.Command,
                    Status = false,
                    Message = new Dictionary<string, object>()
                }
            };

            // The stored contact list decides whether the reply carries anything at all.
            List<CustomerContact> contactDetailsList = DataAccess.GetContactDetails();


            // A null or empty list, a null first entry or an empty first name returns the reply
            // with Status false and an empty Message, without reading any tokens.
            if (contactDetailsList == null || contactDetailsList.Count == 0 || contactDetailsList[0] == null ||
                string.IsNullOrEmpty(contactDetailsList[0].FirstName))
            {
                return displayRequest;
            }
            Logger.Info("got contact details");

            // Status is set before the tokens and server contacts are read, so a reply that gets
            // this far reports true even if the server lookup below fails.
            displayRequest.MessageHeader.Status = true;

            #region Get Tokens
            DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();
            
            // This call comes before the tokens are read from storage on the next line; swapping
            // the two would read the tokens before the refresh step runs.
            ValidationProcess.ValidateAndSaveRefreshToken(deviceDetails);

            MyAccountToken myAccountTokenDetails = DataAccess.GetTokens();

            // Only a null access token is left out; unlike Login, an empty string is still added
            // here.
            if (myAccountTokenDetails.AccessToken != null)
            {
                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.AccessToken.ToString(), myAccountTokenDetails.AccessToken);
            }
            #endregion

            #region Get Profile Details

            // Failures in the server lookup are caught here; the reply keeps any fields added
            // before the failure and is still returned with Status true.
            try
            {
                // Device details are read again for the server call instead of reusing the earlier
                // deviceDetails value.
                DeviceDetails deviceDetailsKS = DataAccess.GetDeviceDetails();
                // The server is queried with the stored access token, which may be null, since the
                // check above only skips adding it to the reply.
                List<CustomerContact> contactDetailsListPH = PhoneHomeServer.GetContacts(myAccountTokenDetails.AccessToken, deviceDetailsKS);

                // Server data is used only when its first contact has a shipping address with a
                // non-empty AddressLine1; otherwise every field comes from the stored list. For
                // example, a server contact with names and phones but an empty AddressLine1 is
                // ignored completely.
                if (contactDetailsListPH != null && contactDetailsListPH.Count > 0 && contactDetailsListPH[0] != null && contactDetailsListPH[0].ShippingAddress != null
                    && !string.IsNullOrEmpty(contactDetailsListPH[0].ShippingAddress.AddressLine1))
                {
                    Logger.Info("Got Primary Contact from Phone Home server");

                    if (contactDetailsListPH.Count > 0 && contactDetailsListPH[0] != null)
                    {
                        if (contactDetailsListPH[0].FirstName != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryFirstName.ToString(), contactDetailsListPH[0].FirstName);
                        }
                        if (contactDetailsListPH[0].LastName != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryLasName.ToString(), contactDetailsListPH[0].LastName);
                        }
                        if (contactDetailsListPH[0].Email != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryEmail1.ToString(), contactDetailsListPH[0].Email);
                        }
                        if (contactDetailsListPH[0].AltrenateEmail != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryEmail2.ToString(), contactDetailsListPH[0].AltrenateEmail);
                        }
                        if (contactDetailsListPH[0].PrimaryNumber != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryPhone1.ToString(), contactDetailsListPH[0].PrimaryNumber);
                        }
                        if (contactDetailsListPH[0].AltrenatePhoneNumber != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryPhone2.ToString(), contactDetailsListPH[0].AltrenatePhoneNumber);
                        }
                        // In this branch the preferred method, preferred time and time zone are
                        // added only inside the shipping address block, and unlike Login the time
                        // zone has no local-machine fallback.
                        if (contactDetailsListPH[0].ShippingAddress != null)
                        {
                            Logger.Info("Got shipping address of Primary Contact from Phone Home server");

                            if (contactDetailsListPH[0].ShippingAddress.Country != null)
                            {
                                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Country.ToString(), contactDetailsListPH[0].ShippingAddress.Country);
                            }
                            if (contactDetailsListPH[0].ShippingAddress.AddressLine1 != null)
                            {
                                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Address1.ToString(), contactDetailsListPH[0].ShippingAddress.AddressLine1);
                            }
                            if (contactDetailsListPH[0].ShippingAddress.AddressLine2 != null)
                            {
                                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Address2.ToString(), contactDetailsListPH[0].ShippingAddress.AddressLine2);
                            }
                            if (contactDetailsListPH[0].ShippingAddress.AddressLine3 != null)
                            {
                                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Address3.ToString(), contactDetailsListPH[0].ShippingAddress.AddressLine3);
                            }
                            if (contactDetailsListPH[0].ShippingAddress.StateCode != null)
                            {
                                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.State.ToString(), contactDetailsListPH[0].ShippingAddress.StateCode);
                            }
                            if (contactDetailsListPH[0].ShippingAddress.StateDecsription != null)
                            {
                                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.StateDescription.ToString(), contactDetailsListPH[0].ShippingAddress.StateDecsription);
                            }
                            if (contactDetailsListPH[0].ShippingAddress.City != null)
                            {
                                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.City.ToString(), contactDetailsListPH[0].ShippingAddress.City);
                            }
                            if (contactDetailsListPH[0].ShippingAddress.ZipOrPostalCode != null)
                            {
                                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Zipcode.ToString(), contactDetailsListPH[0].ShippingAddress.ZipOrPostalCode);
                            }
                            if (contactDetailsListPH[0].PreferedContactMethod != null)
                            {
                                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PreferredMethod.ToString(), contactDetailsListPH[0].PreferedContactMethod);
                            }
                            if (contactDetailsListPH[0].PreferedContactTimeFrame != null)
                            {
                                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PreferredTime.ToString(), contactDetailsListPH[0].PreferedContactTimeFrame);
                            }
                            if (contactDetailsListPH[0].ShippingAddress.TimeZone != null)
                            {
                                displayRequest.MessageHeader.Message.Add(ERegistrationDetails.TimeZone.ToString(), contactDetailsListPH[0].ShippingAddress.TimeZone);
                            }
                        }

                    }
                    // Secondary contact fields come only from the server list; the stored-list
                    // branch below adds primary fields only.
                    if (contactDetailsListPH.Count > 1 && contactDetailsListPH[1] != null)
                    {
                        Logger.Info("Got Secondary Contact from Phone Home server");

                        if (contactDetailsListPH[1].FirstName != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryFirstName.ToString(), contactDetailsListPH[1].FirstName);
                        }
                        if (contactDetailsListPH[1].LastName != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryLastName.ToString(), contactDetailsListPH[1].LastName);
                        }
                        if (contactDetailsListPH[1].Email != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryEmail1.ToString(), contactDetailsListPH[1].Email);
                        }
                        if (contactDetailsListPH[1].AltrenateEmail != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryEmail2.ToString(), contactDetailsListPH[1].AltrenateEmail);
                        }
                        if (contactDetailsListPH[1].PrimaryNumber != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryPhone1.ToString(), contactDetailsListPH[1].PrimaryNumber);
                        }
                        if (contactDetailsListPH[1].AltrenatePhoneNumber != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.SecondaryPhone2.ToString(), contactDetailsListPH[1].AltrenatePhoneNumber);
                        }
                    }
                }
                else
                {
                    // The stored first contact here is known to be non-null with a non-empty first
                    // name, from the check near the start of the method.
                    Logger.Info("Got Primary Contact from KickStart");

                    if (contactDetailsList[0].FirstName != null)
                    {
                        displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryFirstName.ToString(), contactDetailsList[0].FirstName);
                    }
                    if (contactDetailsList[0].LastName != null)
                    {
                        displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryLasName.ToString(), contactDetailsList[0].LastName);
                    }
                    if (contactDetailsList[0].Email != null)
                    {
                        displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryEmail1.ToString(), contactDetailsList[0].Email);
                    }
                    if (contactDetailsList[0].AltrenateEmail != null)
                    {
                        displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryEmail2.ToString(), contactDetailsList[0].AltrenateEmail);
                    }
                    if (contactDetailsList[0].PrimaryNumber != null)
                    {
                        // A primary number equal to exactly "9999999999" is sent as an empty
                        // string; any other value is passed through unchanged.
                        displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryPhone1.ToString(), contactDetailsList[0].PrimaryNumber.Equals("9999999999") ? string.Empty : contactDetailsList[0].PrimaryNumber);
                    }
                    if (contactDetailsList[0].AltrenatePhoneNumber != null)
                    {
                        displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PrimaryPhone2.ToString(), contactDetailsList[0].AltrenatePhoneNumber);
                    }
                    // As in the server branch, the preference and time zone fields are added only
                    // when a shipping address is present.
                    if (contactDetailsList[0].ShippingAddress != null)
                    {
                        Logger.Info("Got Shipping address of Primary Contact from Kickstart");

                        if (contactDetailsList[0].ShippingAddress.Country != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Country.ToString(), contactDetailsList[0].ShippingAddress.Country);
                        }
                        if (contactDetailsList[0].ShippingAddress.AddressLine1 != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Address1.ToString(), contactDetailsList[0].ShippingAddress.AddressLine1);
                        }
                        if (contactDetailsList[0].ShippingAddress.AddressLine2 != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Address2.ToString(), contactDetailsList[0].ShippingAddress.AddressLine2);
                        }
                        if (contactDetailsList[0].ShippingAddress.AddressLine3 != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Address3.ToString(), contactDetailsList[0].ShippingAddress.AddressLine3);
                        }
                        if (contactDetailsList[0].ShippingAddress.StateCode != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.State.ToString(), contactDetailsList[0].ShippingAddress.StateCode);
                        }
                        if (contactDetailsList[0].ShippingAddress.StateDecsription != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.StateDescription.ToString(), contactDetailsList[0].ShippingAddress.StateDecsription);
                        }
                        if (contactDetailsList[0].ShippingAddress.City != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.City.ToString(), contactDetailsList[0].ShippingAddress.City);
                        }
                        if (contactDetailsList[0].ShippingAddress.ZipOrPostalCode != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.Zipcode.ToString(), contactDetailsList[0].ShippingAddress.ZipOrPostalCode);
                        }
                        if (contactDetailsList[0].PreferedContactMethod != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PreferredMethod.ToString(), contactDetailsList[0].PreferedContactMethod);
                        }
                        if (contactDetailsList[0].PreferedContactTimeFrame != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.PreferredTime.ToString(), contactDetailsList[0].PreferedContactTimeFrame);
                        }
                        if (contactDetailsList[0].ShippingAddress.TimeZone != null)
                        {
                            displayRequest.MessageHeader.Message.Add(ERegistrationDetails.TimeZone.ToString(), contactDetailsList[0].ShippingAddress.TimeZone);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only the exception's message is logged, at Info level, and the method goes on to
                // return the partly filled reply.
                Logger.Info("Error occured While getting information from phonehome server : " + ex.Message);
            }
            #endregion

            Logger.Info(string.Format("Formed message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            // The returned reply holds the stored access token, when present, and primary contact
            // fields from one source, either the server or the stored list; secondary fields come
            // only from the server.
            return displayRequest;
        }
        #endregion
    }
}
