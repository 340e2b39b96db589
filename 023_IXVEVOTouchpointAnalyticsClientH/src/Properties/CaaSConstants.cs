/*
 * Shared string constants for the device model, application type codes and detection states.
 */
namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties
{
    class CaaSConstants
    {
        public const string SliceDeviceModel = "IXVEVO Elite Slice G2";
        //Constant Strings
        public const string MTR_Application = "MTR";
        public const string ZR_Application = "ZR";
        public const string UC_Application = "UC";
        public static string PeripheralRootNull
        {
            get
            {

                // Device ID of the root device; ProcessWMIResult skips events for it.
                return @"HTREE\ROOT\0";
            }

        }
        /// <summary>
        /// Mutable static that starts as the UC code.
        /// </summary>
        public static string ApplicationType = CaaSConstants.UC_Application;
        //Data class constants
        public const string DATA_CLASS_DETECTED = "detected";
        public const string DATA_CLASS_MISSING = "missing";
    }

}
