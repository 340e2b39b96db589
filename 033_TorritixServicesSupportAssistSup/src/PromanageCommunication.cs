/*
 * Registers, updates contacts and deregisters the device with the phone-home server. Each call
 * forwards fields of the DTO to the static PhoneHomeServerRest methods. Auto update and
 * refresh-token renewal throw NotImplementedException in this class.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistDTO;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class PromanageCommunication : CommunicationBase
    {
        public override ServiceResponse RegisterWithPhoneHomeServer(PhoneHomeServerDto phoneHomeServerDto)
        {
            string pHomeRegId = string.Empty;
            bool success = false;
            try
            {
                Logger.Info("Calling Registration flow");
                Logger.Info("Checking if the refresh token needs renewal");

                // Registration runs directly when the ServerSettingUpdated setting is not
                // "Updated". Otherwise RenewRefreshToken decides, and its throwing override here
                // lands in the catch, so no registration happens and a failed response is
                // returned.
                if (DataAccess.GetAppSettingValue(EAppSetting.ServerSettingUpdated) != EServerSettingUpdated.Updated.ToString() || RenewRefreshToken())
                {
                    // The helper fills the registration ID and the success flag through ref
                    // parameters; their initial values stay if it throws.
                    InvokeRegistrationWithPhonehomeServer(ref pHomeRegId, ref success, phoneHomeServerDto);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error occured during RegisterWithPhoneHomeServer : " + ex.Message);
            }

            // A non-empty registration ID counts as success even when the flag stayed false.
            return new ServiceResponse { Id = pHomeRegId, IsSuccess = success || !string.IsNullOrEmpty(pHomeRegId) };
        }

        internal override bool InvokePhoneHomeServerUpdateContacts(PhoneHomeServerDto phoneHomeServerDto, string prevCompanyName, string prevEmail, string prevPrimaryNumber, string providerType)
        {
            // The previous company name, email and primary number are forwarded together with the
            // current contacts, access token, device details, registration ID and old profile ID.
            return PhoneHomeServerRest.UpdateContacts(phoneHomeServerDto.PrimaryContact, phoneHomeServerDto.SecondaryContact,
                 prevCompanyName, prevEmail, prevPrimaryNumber, phoneHomeServerDto.AccessToken, phoneHomeServerDto.DeviceDetails, 
                 phoneHomeServerDto.PhoneHomeRegistrationId, phoneHomeServerDto.OldProfileId, providerType);
        }
        internal override bool PhoneHomeServerDeRegister(PhoneHomeServerDto phoneHomeServerDto)
        {
            return PhoneHomeServerRest.DeRegister(phoneHomeServerDto.AccessToken, phoneHomeServerDto.PhoneHomeRegistrationId, phoneHomeServerDto.DeviceDetails);
        }

        internal override string PhoneHomeServerRegistration(PhoneHomeServerDto phoneHomeServerDto, bool isTechDirectUser, string providerType)
        {
            // Returns the registration ID string produced by the REST call.
            return PhoneHomeServerRest.Register(phoneHomeServerDto.PrimaryContact, phoneHomeServerDto.SecondaryContact, phoneHomeServerDto.AccessToken, phoneHomeServerDto.IsOneToOne, phoneHomeServerDto.DeviceDetails, isTechDirectUser, providerType);
        }
        public override void TriggerAutoUpdate()
        {
            throw new NotImplementedException("TriggerAutoUpdate functionality is not available in Promanage");
        }

        public override bool RenewRefreshToken()
        {
            throw new NotImplementedException("RenewRefreshToken functionality is not available in Promanage");
        }
    }
}
