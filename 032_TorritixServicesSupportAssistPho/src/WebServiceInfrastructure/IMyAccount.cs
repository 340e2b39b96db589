using System;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// The MyAccount (identity) service: tokens and the signed-in user's profile. Members as the agent
    /// core and its handlers call them.
    /// </summary>
    public interface IMyAccount
    {
        MyAccountToken GetTokens(string secretKey, bool sendSecretKeyOld);

        CustomerContact GetUserDetails(string accessToken);

        bool IsRefreshTokenValid(string refreshToken, string accessToken, DateTime modifiedTime, DeviceDetails deviceDetails, bool isRenewRequired);

        MyAccountToken RenewRefreshToken(DeviceDetails deviceDetails);
    }
}
