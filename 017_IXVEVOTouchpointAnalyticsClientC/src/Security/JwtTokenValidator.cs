/*
 * Turns a compact JWT string into a JwtTokenPayload using JwtSecurityTokenHandler. Success means
 * the text has JWT form and its payload JSON deserializes; the payload is then marked
 * HasVaildPayload. ReadToken is given no key, issuer or lifetime, so only the token's structure
 * and contents are read.
 */
#region Using Directives

using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using log4net;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens.Jwt;

#endregion Using Directives

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Security
{
    public sealed class JwtTokenValidator
    {
        private readonly string _jwtToken;

        private static readonly ILog LOG = LogManager.GetLogger(typeof(JwtTokenValidator));
        private static readonly IEventLog EventLog = EventLogManager.GetEventLogWrapper(typeof(JwtTokenValidator));

        public JwtTokenValidator(String jwtToken)
        {
            // Only null is rejected; empty text is accepted and then fails CanReadToken.
            _jwtToken = jwtToken ?? throw new ArgumentNullException("value 'jwtToken' can't be null/empty");
        }

        public bool ValidateToken(out JwtTokenPayload tokenPayload)
        {
            tokenPayload = null;
            var handler = new JwtSecurityTokenHandler();

            // On failure, only the token's length goes to the log and the event record, not its
            // text.
            if (!handler.CanReadToken(_jwtToken))
            {
                LOG.Warn($"Unable to read token");
                LOG.Info($"token length :: " + _jwtToken.Length);
                EventLog.LogWindowsEventInformation($"Invalid token argument of length :: '{_jwtToken.Length}'", WindowsEventCodes.Invalid_JWT_Argument);
                return false;
            }

            var tempToken = handler.ReadToken(_jwtToken) as JwtSecurityToken;

            if (tempToken is JwtSecurityToken jwtSecurityToken)
            {
                // The header is serialized with line breaks and spaces removed, and that text plus
                // a dot is cut from the token's string form, which joins header and payload JSON
                // with a dot; the remainder is parsed as the payload.
                var headerValue = JsonConvert.SerializeObject(jwtSecurityToken?.Header)?.Replace("\r\n", string.Empty)?.Replace(" ", string.Empty);
                var payload = jwtSecurityToken?.ToString()?.Replace(headerValue + ".", string.Empty)?.Replace("\r\n", string.Empty) ?? string.Empty;

                if (!string.IsNullOrWhiteSpace(payload))
                {
                    tokenPayload = JsonConvert.DeserializeObject<JwtTokenPayload>(payload);
                    if (tokenPayload != null)
                    {
                        tokenPayload.HasVaildPayload = true;
                        return true;
                    }
                    else
                    {
                        // JSON that deserializes to null yields a default payload and a false
                        // result.
                        tokenPayload = new JwtTokenPayload();
                    }
                }
            }

            // False is also returned when the extracted payload text is blank.
            return false;
        }
    }
}
