/*
 * Reads the machine's model name through WMI and reads feature flags from TaConfigurationFile to
 * decide whether the CaaS and ZR features apply. IsSliceDevice needs both a supported model,
 * matched by substring against a configurable list, and an enabled CaaS flag.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using log4net;
using System;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties
{
    public class SliceLoader
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(SliceLoader));
        /// <summary>
        /// Takes the Model of the first Win32_ComputerSystem instance that has a non-empty value.
        /// If a Model is null, ModelName becomes null, the next Equals throws, and the catch lets
        /// null be returned; callers that call Contains on it then fall into their own catch
        /// blocks.
        /// </summary>
        public static string GetModelNameFromSystemInfo()
        {
            string ModelName = "";
            try
            {
                ManagementClass classInstance = new ManagementClass("Win32_ComputerSystem");
                foreach (ManagementObject obj in classInstance.GetInstances())
                {
                    if (ModelName.Equals(string.Empty))
                    {
                        ModelName = obj.GetPropertyValue("Model")?.ToString();
                    }
                }
                if (ModelName.Equals(string.Empty))
                {
                    return ModelName;
                }
            }
            catch (Exception exp)
            {
                LOG.Error("Error while getting periphrals info by using Device ID. Error Message: " + exp.Message + exp.StackTrace + exp.InnerException);
            }
            return ModelName;
        }

        /// <summary>
        /// A configured list replaces the default entirely, so an empty configured list supports no
        /// model. The default applies when the key is absent or reading it throws.
        /// </summary>
        private static string[] _supportedSliceModelNames()
        {
            var defaultModels = new string[]
            {
                    "IXVEVO Elite Slice G2"
            };

            try
            {
                var sliceModels = TaConfigurationFile.Instance.ReadList<string>("CaaS.SupportedSliceModels");

                if (sliceModels != null)
                {
                    return sliceModels.ToArray();
                }
                return defaultModels;
            }
            catch (Exception exp)
            {
                LOG.Debug(string.Format("Exception getting _supportedSliceModelNames : {0}", exp));
            }
            LOG.Debug("Supported manufacturers : " + string.Join(",", defaultModels));
            return defaultModels;
        }
        /// <summary>
        /// A model name that contains any supported name as a substring counts, even with extra
        /// text around it.
        /// </summary>
        private static bool IsSliceModelSupported(string sModelName)
        {
            foreach (string sSupportedSliceModelName in _supportedSliceModelNames())
            {
                if (sModelName.Contains(sSupportedSliceModelName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks "CaaS.Version2" key first; if that does not enable the feature, checks "CaaS.Version1" key.
        /// </summary>
        public static bool IsCaaSFeatureEnabled()
        {

            // A missing key reads as null and leaves val false. Version1 is read only when
            // Version2 is absent or false.
            bool val = false;

            try
            {

                TaConfigurationFile TaConfigurationFileInstance = TaConfigurationFile.Instance;

                if (TaConfigurationFileInstance != null)
                {
                    bool? IsEnabled = false;
                    IsEnabled = TaConfigurationFileInstance.ReadBool("CaaS.Version2");
                    if (IsEnabled != null)
                    {
                        val = Convert.ToBoolean(IsEnabled);
                    }
                    if (!val)
                    {
                        IsEnabled = TaConfigurationFileInstance.ReadBool("CaaS.Version1");
                        if (IsEnabled != null)
                        {
                            val = Convert.ToBoolean(IsEnabled);
                        }
                    }
                }
                return val;
            }

            catch (Exception ex)
            {
                string Warning = @"Error while SliceLoader::IsCaaSFeatureEnabled.Error : " + ex.Message;
                LOG.Warn(Warning);
            }

            return val;
        }
        /// <summary>
        /// True only when CaaS.ZREnable reads true. A missing key, a null configuration instance or
        /// an error gives false.
        /// </summary>
        public static bool IsZoomRoomEnabled()
        {
            bool val = false;

            try
            {

                TaConfigurationFile TaConfigurationFileInstance = TaConfigurationFile.Instance;

                if (TaConfigurationFileInstance != null)
                {
                    bool? IsEnabled = false;
                    IsEnabled = TaConfigurationFileInstance.ReadBool("CaaS.ZREnable");
                    if (IsEnabled != null)
                    {
                     
                            val = Convert.ToBoolean(IsEnabled);
                    }
                }
                return val;
            }

            catch (Exception ex)
            {
                string Warning = @"Error while SliceLoader::IsZoomRoomEnabled.Error : " + ex.Message;
                LOG.Warn(Warning);
            }

            return val;
        }
        public static bool IsSliceDevice()
        {
            try
            {
                LOG.Info("IsSliceDevice : Checking the device Model Name...");
                // The && short-circuits, so the feature flags are read only when the model is
                // supported.
                if (IsSliceModelSupported(GetModelNameFromSystemInfo()) && IsCaaSFeatureEnabled())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exp)
            {
                LOG.Error("Exception while Invoking CaaS event Loader ...: " + exp.Message);
            }
            return false;
        }
    }
}
