/*
 * Commercial variant of CommunicationBase that overrides registration, auto-update and
 * refresh-token renewal. RegisterWithPhoneHomeServer renews the refresh token first when the
 * server settings are marked as updated. It then calls InvokeRegistrationWithPhonehomeServer,
 * passing registrationId and useRESTApi by ref, and turns their final values into a
 * ServiceResponse. PhoneHomeServerRegistration adds the agent build version from the extension
 * settings to the DTO fields it passes to PhoneHomeServer.Register.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistDTO;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class CommercialCommunication : CommunicationBase
    {
        public override ServiceResponse RegisterWithPhoneHomeServer(PhoneHomeServerDto phoneHomeServerDto)
        {
            string registrationId = string.Empty;
            bool useRESTApi = false;
            try
            {
                Logger.Info("Calling Registration flow");
                Logger.Info("Checking if the refresh token needs renewal");
                bool isServerSettingsUpdated = DataAccess.GetAppSettingValue(EAppSetting.IsServerSettingsUpdated) == EServerSettingUpdated.SettingUpdated.ToString();
                // When the settings are not marked updated, renewal is skipped and treated as
                // success. When they are marked updated, a failed renewal skips the registration
                // call, so the response carries an empty Id and IsSuccess false.
                bool isRefreshTokenRenewed = !isServerSettingsUpdated || RenewRefreshToken();

                if (isRefreshTokenRenewed)
                {
                    InvokeRegistrationWithPhonehomeServer(ref registrationId, ref useRESTApi, phoneHomeServerDto);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error occured during RegisterWithPhoneHomeServer : " + ex.Message);
            }

            // Success means either the REST flag was set or a non-empty id came back. For example,
            // useRESTApi true with an empty id still counts as success. An exception before the
            // call leaves both defaults in place, which yields a failure.
            return new ServiceResponse()
            {
                Id = registrationId,
                IsSuccess = (useRESTApi || !String.IsNullOrEmpty(registrationId)) ? true : false
            };

        }

        internal override string PhoneHomeServerRegistration(PhoneHomeServerDto phoneHomeServerDto, bool isTechDirectUser, string providerType)
        {
           string agentBuild = DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.AgentBuildVersion);
           return PhoneHomeServer.Register(phoneHomeServerDto.PrimaryContact, phoneHomeServerDto.SecondaryContact, phoneHomeServerDto.AccessToken, phoneHomeServerDto.IsOneToOne, phoneHomeServerDto.DeviceDetails, isTechDirectUser, providerType,agentBuild);
        }


        internal override void UpdateRegistrationDetails()
        {
            // Registration details are reset before the registry values are reset.
            ResetRegistrationDetails();
            ResetRegistry();
        }

        public override void TriggerAutoUpdate()
        {
            AutoUpdate.TriggerAutoUpdate(DataAccess.GetInstalledVersion());
        }

        public override bool RenewRefreshToken()
        {
            // The result becomes true only after a new token has been obtained. With no network,
            // the method returns false without attempting renewal.
            bool isRefreshTokenUpdated = false;
            try
            {
                Logger.Info("Start: Renew the refresh Token");
                if (IsNetworkConnectionAvailable())
                {
                    Logger.Info("Network connection is available");
                    DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();
                    MyAccountToken tokensFromDB = DataAccess.GetTokens();
                    string refreshToken = tokensFromDB.RefereshToken;

                    // The stored refresh token and its modified time are checked first. An invalid
                    // token ends the method with false before any renewal request is made.
                    if (!MyAccount.IsRefreshTokenValid(refreshToken, string.Empty,tokensFromDB.ModifiedTime, deviceDetails, false))
                    {
                        Logger.Info("Refresh Token in the Answer file/MST are invalid");
                        return false;
                    }

                    Logger.Info("Renewing the refresh Token");
                    MyAccountToken myAccountNewToken = MyAccount.RenewRefreshToken(deviceDetails);

                    if (myAccountNewToken != null)
                    {
                        isRefreshTokenUpdated = true;
                        Logger.Info("Refresh Token successfully renewed, saving in DB");
                        DataAccess.SaveTokens(myAccountNewToken, false);
                    }
                    else
                    {
                        Logger.Info("Renewing the refresh token failed ");
                    }
                    Logger.Info("End: Renew the refresh Token");
                }
            }
            catch(Exception exc)
            {
                // The exception is logged and not rethrown, so callers only see the returned flag.
                Logger.Error(string.Format("An exception occurred while renewing Refresh Token: {0}", exc));
            }
            return isRefreshTokenUpdated;
        }
    }
}
