/*
 * Builds an MTR_DeviceSlot by deserializing a JSON literal held inside the method, and falls back
 * to an empty slot on failure.
 */
using log4net;
using System;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR
{
    public class MTRStateProvider
    {
        /// <summary>
        /// The result is never null. A throw inside the try is logged at Debug level and, like a
        /// null from Json.NET, ends in a new empty MTR_DeviceSlot. Under Json.NET's default
        /// settings, keys in the literal that match no property of MTR_DeviceSlot are ignored.
        /// </summary>
        private MTR_DeviceSlot DeserializeMTRState(string datFileContent)
        {
            MTR_DeviceSlot MTRDeviceSlot = null;
            try
            {
                string _InputMessageformat = @"{
                ""data1"": {
                    ""EntityList"": ""Attribute"",
                    ""KeyName"": ""AkeyName"",
                    ""Value"": ""Avalue""
                        },
                ""data2"": {
                    ""Id"": ""jsdksjkjdiejkwp12193jdmsldm"",
                    ""Status"": ""OK""
                }
            }";
                // Blank text is turned into an empty string, which Json.NET deserializes to null,
                // so the fallback on the return line applies.
                if (string.IsNullOrEmpty(_InputMessageformat) || string.IsNullOrWhiteSpace(_InputMessageformat))
                {
                    _InputMessageformat = string.Empty;
                }

                  MTRDeviceSlot = JsonConvert.DeserializeObject<MTR_DeviceSlot>(_InputMessageformat);


            }
            catch (Exception ex)
            {
                LOG.Debug("Exception::" + ex.Message);
            }
            return MTRDeviceSlot == null ? new MTR_DeviceSlot() : MTRDeviceSlot;
        }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(MTRStateProvider));

    }
}
