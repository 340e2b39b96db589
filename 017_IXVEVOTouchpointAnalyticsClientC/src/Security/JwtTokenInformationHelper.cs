/*
 * Supplies entitlement names for the client. It first reads them from the payload held by the
 * JwtSecurityTokenParser singleton. When that gives none, it makes a DiscoveryService-V2 request
 * and passes the returned JWT back through JwtSecurityTokenParser.ParseJwtToken, so the token is
 * validated and saved for later calls. Both paths run under one static lock shared by every
 * instance, and GetEntitlements never returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Security
{
    public sealed class JwtTokenInformationHelper
    {
        /// <summary>
        /// Static, so all helper instances serialize on it. GetEntitlements takes it again through
        /// GetEntitlementFromDiscoveryService, which Monitor allows on the same thread.
        /// </summary>
        private static readonly object _opsMutex = new object();

        private static readonly ILog LOG = LogManager.GetLogger(typeof(JwtTokenInformationHelper));
        private static readonly IEventLog EventLog = EventLogManager.GetEventLogWrapper(typeof(JwtTokenInformationHelper));
        private readonly JwtSecurityTokenParser _tokenParser;

        public JwtTokenInformationHelper()
        {
            _tokenParser = JwtSecurityTokenParser.Instance;
            // Throttled reload: the parser reloads from disk at most once per 15-minute window,
            // shared by every helper because they use one singleton.
            _tokenParser.RefreshJwtTokenPayload();
        }

        public IEnumerable<string> GetEntitlements()
        {
            lock (_opsMutex)
            {
                var securityToken = _tokenParser.GetJwtSecurityToken();

                List<string> entitlements = null;

                if (securityToken != null)
                {
                    // A null result from the utility becomes an empty list, and an empty list
                    // leads to the service request below.
                    entitlements = JwtTokenFuncUtils.GetCachedEntitlementName(securityToken, out StringBuilder sb)?.ToList() ?? new List<string>();
                    LOG.Debug(sb);
                }
                else
                {
                    LOG.Debug("No JwtToken value found.");
                }

                if (entitlements == null || entitlements.Count == 0)
                {
                    LOG.Debug($"No entitlement found, requesting DiscoveryService-V2");
                    entitlements = GetEntitlementFromDiscoveryService()?.ToList() ?? new List<string>();
                }

                if (entitlements == null || entitlements.Count == 0)
                {
                    // The warning event is written only when both the stored payload and the
                    // service give no names.
                    EventLog.LogWindowsEventWarning($"[Smart-Support] Failure for find entitlement from Cached and Discovery-Service", WindowsEventCodes.Discovery_Service_Entitlement_Faliure);
                }

                return entitlements ?? new List<string>();
            }
        }

        private List<string> GetEntitlementFromDiscoveryService()
        {
            lock (_opsMutex)
            {
                try
                {
                    var items = new List<string>();

                    var isSmartHealthAppInstalled = SmartSupportConfigDownloader.Instance.AbsSmartSupportConfigHelper.Value.IsSmartHealthAppInstalled;

                    LOG.Debug($"Smart Health App Installed Status :: [{isSmartHealthAppInstalled}]");
                    // The status goes through its text form and is parsed back, so any text other
                    // than "True" or "False" (ignoring case) becomes false; the request then
                    // carries "True" or "False".
                    if (!bool.TryParse(isSmartHealthAppInstalled.ToString(), out bool biosSmartSupportStatus))
                    {
                        biosSmartSupportStatus = false;
                    }
                    LOG.Debug($"BiosSmartSupportStatus value :: [{biosSmartSupportStatus}]");
                    var requestJwtPayload = DSV2RequestPayloadCreator.RequestPayloadForSnrId(biosSmartSupportStatus.ToString());
                    LOG.Debug($" Discovery-Service Payload :: [{requestJwtPayload}]");

                    var dsv2Helper = new DiscoveryServiceV2Helper(requestJwtPayload);
                    dsv2Helper.ProcessApi();

                    if (dsv2Helper.IsValidData)
                    {
                        // The return value is ignored. The call stores and saves the new token,
                        // while the names below come from dsv2Helper.GetJwtToken.
                        JwtSecurityTokenParser.ParseJwtToken(dsv2Helper.EncodedJwtSecurityToken);

                        items.AddRange(dsv2Helper.GetJwtToken.ServiceName ?? new List<string>());

                        if (items.Count > 0)
                        {
                            // The names go through the two JwtTokenFuncUtils conversions; a null
                            // result becomes an empty list at the return.
                            items =
                                JwtTokenFuncUtils.SetCachedEntitlementName(items, out var sb)?.ConvertToValidEntitlementName()?.ToList();

                            LOG.Debug($"{sb}");
                        }
                    }

                    return items ?? new List<string>();
                }
                catch (Exception e)
                {
                    LOG.Debug($"Error in Discovery-ServiceV2 call. Exception :: {e}");
                }

                // An exception gives an empty list, which makes GetEntitlements write its warning
                // event.
                return new List<string>();
            }
        }
    }
}
