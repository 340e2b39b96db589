/*
 * Returns the configured provider blacklists for three areas: BYOD, web activity and software
 * inventory. Each list is read again from configuration on every property access and normalized
 * the same way.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public struct BlackListedPrivacyProviderHelper
    {
        public List<string> ByodBlackListProviders
        {
            get => GetBlackListedProviders("blacklistProvider.byod")?.ToList() ?? new List<string>();
        }

        public List<string> WebActivityBlackListProviders
        {
            get => GetBlackListedProviders("blacklistProvider.webActivity")?.ToList() ?? new List<string>();
        }

        public List<string> SwInventoryBlackListProviders
        {
            get => GetBlackListedProviders("blacklistProvider.swInventory")?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Reads the list stored under key, treating a missing list as empty. The items go through
        /// SortItems with the ToLower option and then Distinct, so items that become equal after
        /// that step appear once. The result is never null.
        /// </summary>
        private IEnumerable<string> GetBlackListedProviders(string key)
        {
            var blackLists = TaConfigurationFile.Instance.ReadList<string>(key) ?? new List<string>();
            LOG.Debug($"[{key}] provider(s) :: [" + (blackLists != null ? LinqFuncUtils.ConvertToString(blackLists) : null) + "]");
            return blackLists?.SortItems(StringValueCaseTypeEnum.ToLower, false)?.Distinct()?.ToList() ?? new List<string>();
        }

        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(BlackListedPrivacyProviderHelper));
    }
}
