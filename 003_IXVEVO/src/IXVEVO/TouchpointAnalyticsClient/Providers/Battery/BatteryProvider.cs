using System;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery;
using IXVEVO.TouchpointAnalyticsClient.Providers.Battery.UI;
using log4net;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{
    /// <summary>
    /// A Provider for collecting battery data
    /// </summary>

    public class BatteryProvider : Provider
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(BatteryProvider));
        BatteryHelper BatteryHelper = new BatteryHelper();

        internal static string ProviderName => nameof(BatteryProvider).Replace("Provider", String.Empty);
        /// <summary>
        /// See parent class.
        /// </summary>
        public override string Name => "Battery";

        /// <summary>
        /// See parent class.
        /// </summary>
        public override Type DataClassType => typeof(BatteryDataClass);

        /// <summary>
        /// See parent class.
        /// </summary>
        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.BLS_ERROR;

        /// <summary>
        /// See parent class
        /// </summary>
        public override void CollectNewDataClasses(
                                                ProviderStateFile providerStateFile,
                                                IDataClassCollector dataClassCollector)
        {
            List<BatteryDataClass> batteryDataClasses = null;
            // Devices without a battery skip every source and fall through to the no-data path.
            if (PowerOptimizationUtils.IsDeviceWithBattery)
            {
                batteryDataClasses = GetDataForHPDevice();
                //Battery is not reporting for multiple-battery-hidisk manchine. so will try from fusion
                if (batteryDataClasses == null || batteryDataClasses.Count == 0)
                {
                    batteryDataClasses = GetDataForHPFusionDevice();
                }
                //Casl Call is failed Or any exception
                if (batteryDataClasses == null || batteryDataClasses.Count == 0)
                {
                    batteryDataClasses = GetDataForNonHPDevice();
                }
            }

            if (batteryDataClasses == null || batteryDataClasses.Count == 0)
            {
                // Ensures a non-null list so the shared collection step still runs and can account
                // for missing data.
                batteryDataClasses = batteryDataClasses ?? new List<BatteryDataClass>();
                string msg = "No data found for Battery, therefore, no file will be generated.";
                LOG.Info(msg);
                LogWindowsEventError(msg, WindowsEventCodes.BLS_ERROR_NODATA);
            }
            // Called even with no data so the state file and collector are updated for this run.
            CollectCurrentAndMissingDataClasses(batteryDataClasses, providerStateFile, dataClassCollector);
        }


        /// <summary>
        /// To get Battery data from Fusion
        /// </summary>
        public List<BatteryDataClass> GetDataForHPFusionDevice()
        {
            return new FusionBatteryDataStrategy(BatteryHelper).GetBatteryData();
        }

        /// <summary>
        /// To get Battery data from Caslcall
        /// </summary>
        public List<BatteryDataClass> GetDataForHPDevice()
        {
            return new CASLBatteryDataStrategy(BatteryHelper, ProviderDataSourceFolder).GetBatteryData();
        }

        /// <summary>
        /// To get Battery data from Win32BatteryClass (WMI)
        /// </summary>
        public List<BatteryDataClass> GetDataForNonHPDevice()
        {
            return new WMIBatteryDataStrategy(BatteryHelper).GetBatteryData();
        }

        private BatteryViewController _viewController;
        /// <summary>
        /// See parent class.
        /// </summary>
        public override IProviderViewController ViewController
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_viewController == null)
                {
                    _viewController = new BatteryViewController();
                }
                return _viewController;
            }
        }
    }


}
