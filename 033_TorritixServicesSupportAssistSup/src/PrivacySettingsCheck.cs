/*
 * Reads privacy-related app settings through the injected data access. Both methods return true on
 * all paths, and the download check also switches the promo setting on when it is not already
 * true.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Unity;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class PrivacySettingsCheck : IPrivacySettingsCheck
    {
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        public bool GetDownloadSettings()
        {
            bool promoEnabed;
            try
            {
                // A missing or unparsable value leaves promoEnabed false, so it is then saved as
                // "True".
                bool.TryParse(DataAccess.GetAppSettingValue(EAppSetting.PromoEnabled), out promoEnabed);
                if(!promoEnabed)
                {
                    DataAccess.SaveAppSettingValue(EAppSetting.PromoEnabled, "True");
                }
            }
            catch
            {
                // Exceptions from reading or saving the setting are swallowed and still yield
                // true.
                return true;
            }
            return true;
        }

        public bool GetUploadSettings()
        {

            try
            {
                string userConsent = DataAccess.GetAppSettingValue(EAppSetting.UserConsentForLoggingCompliance);
                // Empty or missing consent counts as granted; a non-boolean value throws
                // FormatException, which the catch below also turns into true.
                return !String.IsNullOrEmpty(userConsent) ? Convert.ToBoolean(userConsent) : true;            
            }
            catch
            {
                return true;
            }
        }
    }
    }
