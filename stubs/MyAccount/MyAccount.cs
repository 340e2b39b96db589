// Stand-in for the MyAccount sign-in service client (the agent's IMyAccount): the sign-in service is not
// rebuilt, so no account is ever signed in here: no tokens, no user details, no refresh token is valid
// and none is renewed. The agent then works as an anonymous (not signed-in) installation.
using System;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    public class MyAccount : IMyAccount
    {
        public MyAccountToken GetTokens(string secretKey, bool sendSecretKeyOld)
        {
            return null;
        }

        public CustomerContact GetUserDetails(string accessToken)
        {
            return null;
        }

        public bool IsRefreshTokenValid(string refreshToken, string accessToken, DateTime modifiedTime, DeviceDetails deviceDetails, bool isRenewRequired)
        {
            return false;
        }

        public MyAccountToken RenewRefreshToken(DeviceDetails deviceDetails)
        {
            return null;
        }
    }
}
