/*
 * Commercial alert processor: before alert handling it checks site configuration when the case
 * flow is WEB, and it guards manual case creation behind device registration. GetSiteConfiguration
 * is the body of ValidateSiteConfiguration; a site left at server defaults marks the server
 * setting as updated and pushes it with UpdateServer.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using System;
using System.IO;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class CommercialSupportAssistAlertProcessor : SupportAssistAlertProcessorBase
    {
        #region Fields

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommercialSupportAssistAlertProcessor), "");

        #endregion

        #region Methods

        internal override void CreateMetaDataFile(string batchId)
        {
            // The metadata file is created in the package folder under the machine-wide common
            // application data directory, named by the SupportAssistPackageFolderName constant.
            SupportAssistProcessor.CreateMetaDataFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    DataAccess.GetConstantValue(EConstants.SupportAssistPackageFolderName.ToString())), batchId, false);
        }

        /// <summary>
        /// ValidateSiteConfiguration
        /// </summary>
        internal override bool ValidateSiteConfiguration()
        {
            return GetSiteConfiguration();
        }

        /// <summary>
        /// Get Site Configuration from presentation layer
        /// </summary>
        internal bool GetSiteConfiguration()
        {
            try
            {
                string caseFlow = DataAccess.GetAppSettingValue(EAppSetting.CaseFlow);
                // This is an exact, case-sensitive match, so "web" or any other value skips the
                // check.
                if (!string.IsNullOrEmpty(caseFlow) && caseFlow == "WEB")
                {
                    Logger.Info("Checking site configuration in alert processing");
                    bool isSiteDetailsDefaultAtServer;
                    bool isSiteConfigurationUpdated = SupportAssistCommercialProcessor.UpdateSiteConfiguration(out isSiteDetailsDefaultAtServer);
                    if (isSiteDetailsDefaultAtServer)
                    {
                        DataAccess.SaveAppSettingValue(EAppSetting.ServerSettingUpdated, EServerSettingUpdated.Yes.ToString(), false);
                        SupportAssistProcessor.UpdateServer();
                    }
                    // The result reports whether the site configuration was updated, independent
                    // of the server push above.
                    return isSiteConfigurationUpdated;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured during Checking site configuration in alert processing" + ex.Message);
            }
            // Reached both when the case flow is not WEB and after a caught exception, so neither
            // case fails validation.
            return true;
        }

        /// <summary>
        /// Invoke Client Registration
        /// </summary>
        internal override bool InvokeRegistration()
        {
            // Used only when no device id is stored; its result decides whether manual case
            // creation can go on.
            return SupportAssistProcessor.RegistrationWithServer();
        }

        /// <summary>
        /// ManualCaseCreation
        /// </summary>
        /// <returns>Batch Id</returns>
        public override string ManualCaseCreation(string issueType, string description)
        {
            //Check registration status
            if (string.IsNullOrEmpty(DataAccess.GetAppSettingValue(EAppSetting.DeviceId)) && !InvokeRegistration())
            {
                Logger.Info("Registration is not completed.. So manual case creation not possible");
                return string.Empty;
            }
            // Reached when a device id is already stored or registration has just succeeded;
            // registration is attempted only when the id is empty, because && short-circuits.
            return base.ManualCaseCreation(issueType, description);
        }

        #endregion
    }
}
