/*
 * Builds, per UI page, a map of which SupportAssist features are available by asking the injected
 * processor for each flag. Every public entry point goes through GetFeatureListForPages: the
 * string overloads serialize its FeatureMappingInfo to compact JSON, the GetFeatureMappingInfo
 * overloads return it as an object, and the UpdateFeatureMappingInfo overloads store it in a
 * message header under the key "FeatureMappingInfo". Single-page overloads wrap their page in a
 * one-item list first. Getters report failure as an empty string or an empty FeatureMappingInfo
 * instead of throwing, and the update methods log and stop where they failed.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager
{
    public class FeatureMappingHelper : IFeatureMappingHelper
    {
        /// <summary>
        /// Filled in by the Unity container through property injection; if it is not set, the first
        /// lookup in GetFeatureListForPages throws there and the getters return an empty map.
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SAProcessor { get; set; }

        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(FeatureMappingHelper), "");

        /// <summary>
        /// Wraps the page in a list and serializes the combined map without indentation, dropping
        /// null members from the JSON. It returns an empty string only when serialization itself
        /// throws, because GetFeatureListForPages catches its own errors.
        /// </summary>
        public string GetFeatureListString(FeaturePage forPage)
        {
            FeatureMappingInfo featureMappingInfo = new FeatureMappingInfo();
            string jsonString = string.Empty;
            try
            {
                List<FeaturePage> pageList = new List<FeaturePage>();
                pageList.Add(forPage);
                jsonString = JsonConvert.SerializeObject(this.GetFeatureListForPages(pageList), Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occured while getting feature mapping info for page. Details: {0} ", ex.Message));
                jsonString = string.Empty;
            }

            return jsonString;
        }

        /// <summary>
        /// Works like the single-page overload but for several pages at once, so [History,
        /// Settings] yields JSON with both sections. A null list does not reach this catch:
        /// GetFeatureListForPages catches the resulting exception, and its empty FeatureMappingInfo
        /// is what gets serialized.
        /// </summary>
        public string GetFeatureListString(List<FeaturePage> featurePageList)
        {
            FeatureMappingInfo featureMappingInfo = new FeatureMappingInfo();
            string jsonString = string.Empty;
            try
            {
                jsonString = JsonConvert.SerializeObject(this.GetFeatureListForPages(featurePageList), Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occured while getting feature mapping info for page list. Details: {0} ", ex.Message));
                jsonString = string.Empty;
            }

            return jsonString;
        }

        /// <summary>
        /// Returns the map object instead of JSON. Both this catch and the helper's own catch
        /// substitute a new FeatureMappingInfo, so the result is not null.
        /// </summary>
        public FeatureMappingInfo GetFeatureMappingInfo(FeaturePage featurePage)
        {
            FeatureMappingInfo featureMappingInfo = null;
            try
            {
                List<FeaturePage> pageList = new List<FeaturePage>();
                pageList.Add(featurePage);
                featureMappingInfo = this.GetFeatureListForPages(pageList);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occured while getting feature mapping info for page list. Details: {0} ", ex.Message));
                featureMappingInfo = new FeatureMappingInfo();
            }

            return featureMappingInfo;
        }

        /// <summary>
        /// An empty list yields an empty FeatureMappingInfo, because the loop adds nothing.
        /// </summary>
        public FeatureMappingInfo GetFeatureMappingInfo(List<FeaturePage> featurePageList)
        {
            FeatureMappingInfo featureMappingInfo = null;
            try
            {
                featureMappingInfo = this.GetFeatureListForPages(featurePageList);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occured while getting feature mapping info for page list. Details: {0} ", ex.Message));
                featureMappingInfo = new FeatureMappingInfo();
            }

            return featureMappingInfo;
        }

        /// <summary>
        /// Attaches the map for the given pages to the message header, creating the header and its
        /// Message dictionary when they are missing. A null message or a null or empty page list
        /// leaves the message untouched, so any older FeatureMappingInfo entry stays in place.
        /// </summary>
        public void UpdateFeatureMappingInfo(BaseModel message, List<FeaturePage> featurePageList)
        {
            if (message == null)
            {
                return;
            }

            if (featurePageList == null || featurePageList.Count <= 0)
            {
                return;
            }

            try
            {
                if (message.MessageHeader == null)
                {
                    message.MessageHeader = new MessageHeader();
                }

                if (message.MessageHeader.Message == null)
                {
                    message.MessageHeader.Message = new Dictionary<string, object>();
                }

                // Dictionary.Add throws on an existing key, so the previous entry is removed first
                // and the new map replaces it.
                if (message.MessageHeader.Message.ContainsKey("FeatureMappingInfo"))
                {
                    message.MessageHeader.Message.Remove("FeatureMappingInfo");
                }

                message.MessageHeader.Message.Add("FeatureMappingInfo", this.GetFeatureMappingInfo(featurePageList));
            }
            catch (Exception ex)
            {

                Logger.Error(string.Format("Exception occured while updating feature mapping information for the message. Details: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Unlike the list overload, this form has no guard on the page and writes an entry
        /// whenever the message is not null and no step throws.
        /// </summary>
        public void UpdateFeatureMappingInfo(BaseModel message, FeaturePage featurePage)
        {
            if (message == null)
            {
                return;
            }

            try
            {
                if (message.MessageHeader == null)
                {
                    message.MessageHeader = new MessageHeader();
                }

                if (message.MessageHeader.Message == null)
                {
                    message.MessageHeader.Message = new Dictionary<string, object>();
                }

                List<FeaturePage> featurePageList = new List<FeaturePage>();
                featurePageList.Add(featurePage);

                if (message.MessageHeader.Message.ContainsKey("FeatureMappingInfo"))
                {
                    message.MessageHeader.Message.Remove("FeatureMappingInfo");
                }

                message.MessageHeader.Message.Add("FeatureMappingInfo", this.GetFeatureMappingInfo(featurePageList));
            }
            catch (Exception ex)
            {

                Logger.Error(string.Format("Exception occured while updating feature mapping information for the message. Details: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Walks the pages in order and fills one section per page, each section a dictionary from
        /// feature name to the value the processor returns. Every case creates a fresh dictionary,
        /// so a repeated page keeps only its last pass, and because Init and TroubleShooting both
        /// write TabSettings, [Init, TroubleShooting] ends with TabSettings holding just the
        /// TroubleShooting flag. Pages without a case add nothing.
        /// </summary>
        private FeatureMappingInfo GetFeatureListForPages(List<FeaturePage> featurePageList)
        {
            FeatureMappingInfo featureMappingInfo = new FeatureMappingInfo();
            try
            {
                foreach (FeaturePage featurePage in featurePageList)
                {
                    switch (featurePage)
                    {
                        // The start page gets three tab flags: TroubleShooting and SreOptimization
                        // from IsFeatureAvailable, and GetSupport from ShowGetSupportTab.
                        case FeaturePage.Init:
                            featureMappingInfo.TabSettings = new Dictionary<string, object>();
                            featureMappingInfo.TabSettings.Add(FeaturePage.TroubleShooting.ToString(), this.SAProcessor.IsFeatureAvailable(ESupportAssistFeatures.TroubleShooting));
                            featureMappingInfo.TabSettings.Add(FeaturePage.SreOptimization.ToString(), this.SAProcessor.IsFeatureAvailable(ESupportAssistFeatures.SreOptimization));
                            featureMappingInfo.TabSettings.Add(FeaturePage.GetSupport.ToString(), this.SAProcessor.ShowGetSupportTab());
                            break;
                        case FeaturePage.TroubleShooting:
                            featureMappingInfo.TabSettings = new Dictionary<string, object>();
                            featureMappingInfo.TabSettings.Add(FeaturePage.TroubleShooting.ToString(), this.SAProcessor.IsFeatureAvailable(ESupportAssistFeatures.TroubleShooting));
                            break;
                        case FeaturePage.History:
                            featureMappingInfo.History = new Dictionary<string, object>();
                            featureMappingInfo.History.Add(ESupportAssistFeatures.ViewPreviousScans.ToString(), this.SAProcessor.IsFeatureAvailable(ESupportAssistFeatures.ViewPreviousScans));
                            featureMappingInfo.History.Add(ESupportAssistFeatures.ShareScanResultWithTorritix.ToString(), this.SAProcessor.IsFeatureAvailable(ESupportAssistFeatures.ShareScanResultWithTorritix));
                            break;
                        case FeaturePage.Settings:
                            featureMappingInfo.Settings = new Dictionary<string, object>();
                            featureMappingInfo.Settings.Add(ESupportAssistFeatures.HardwareDetectionAlert.ToString(), this.SAProcessor.IsFeatureAvailable(ESupportAssistFeatures.HardwareDetectionAlert));
                            featureMappingInfo.Settings.Add(ESupportAssistFeatures.SoftwareDetectionAlert.ToString(), this.SAProcessor.IsFeatureAvailable(ESupportAssistFeatures.SoftwareDetectionAlert));
                            featureMappingInfo.Settings.Add(ESupportAssistFeatures.BackupRestoreDrivers.ToString(), this.SAProcessor.IsFeatureAvailable(ESupportAssistFeatures.BackupRestoreDrivers));
                            featureMappingInfo.Settings.Add(ESupportAssistFeatures.BackupRestoreGpo.ToString(), this.SAProcessor.IsFeatureAvailable(ESupportAssistFeatures.BackupRestoreGpo));
                            break;
                        case FeaturePage.GetSupport:
                            featureMappingInfo.GetSupport = new Dictionary<string, object>();
                            featureMappingInfo.GetSupport.Add(ESupportAssistFeatures.GetSupport.ToString(), this.SAProcessor.IsFeatureAvailable(ESupportAssistFeatures.GetSupport));
                            break;
                        // The About section stores whatever ManualUpgrade() returns, under the
                        // ManualUpgrade feature name.
                        case FeaturePage.About:
                            featureMappingInfo.About = new Dictionary<string, object>();
                            featureMappingInfo.About.Add(ESupportAssistFeatures.ManualUpgrade.ToString(), this.SAProcessor.ManualUpgrade());
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occurred while getting feature mapping info for Page - {0}. Details: {1} ", ex.Message, ex));
                // Replacing the object makes the map all-or-nothing: one failing processor call
                // drops the sections already filled for earlier pages.
                featureMappingInfo = new FeatureMappingInfo();
            }

            return featureMappingInfo;
        }
    }
}
