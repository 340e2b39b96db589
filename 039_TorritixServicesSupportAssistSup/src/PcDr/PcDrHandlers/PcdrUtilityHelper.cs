using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers
{
    /// <summary>
    /// Builds the UI's hardware list from the PcDr enumeration held in the scan state: the test
    /// categories of the diagnostics list, each with its devices as the device list describes them.
    /// </summary>
    public class PcdrUtilityHelper
    {
        /// <summary>
        /// Joins the diagnostics list (categories, device ids, scripts) with the device list (names,
        /// descriptions, models). Empty when no enumeration is held; a device the device list lacks
        /// keeps only its id and scripts.
        /// </summary>
        public List<EnumerationDiagCategory> GetCombinedEnumerationInformation(IDiagnosticsManager diagnosticsManager)
        {
            List<EnumerationDiagCategory> categories = new List<EnumerationDiagCategory>();
            SystemInformation enumeratedData = diagnosticsManager?.ScanningInfo?.BaseInfo?.EnumeratedData;
            if (enumeratedData?.DiagsListMessage?.DiagCategories == null)
            {
                return categories;
            }

            List<Device> knownDevices = Flatten(enumeratedData.DeviceListMessage?.Devices).ToList();
            foreach (DiagCategory diagCategory in enumeratedData.DiagsListMessage.DiagCategories)
            {
                categories.Add(new EnumerationDiagCategory
                {
                    CategoryID = diagCategory.CategoryID,
                    Category = diagCategory.Category,
                    Devices = (diagCategory.Devices ?? new List<Devices>()).Where(item => item != null).Select(item =>
                    {
                        Device device = knownDevices.FirstOrDefault(known => known.DeviceID == item.DeviceID);
                        return new EnumerationDevices
                        {
                            DeviceID = item.DeviceID,
                            Scripts = item.Scripts ?? new List<Script>(),
                            Name = device?.Name,
                            Description = device?.Description,
                            Capabilities = device?.Capabilities,
                            Type = device?.Type,
                            Model = device?.Model,
                            PPID = device?.PPID,
                            Manufacturer = device?.Manufacturer
                        };
                    }).ToList()
                });
            }

            return categories;
        }

        /// <summary>
        /// The enumeration answer to the UI (the reply to its HardwareDevice request), with the
        /// categories under DiagCategories.
        /// </summary>
        public BaseModel ConstructEnumerationResponse(List<EnumerationDiagCategory> categories, IWorkflowEngineManager workflowEngineManager)
        {
            return new BaseModel
            {
                MetaData = new MetaData
                {
                    MessageType = MessageType.Response,
                    Source = ClientSource.HardwareTest,
                    Target = ClientSource.UI,
                    Version = "1.0.0",
                    AckRequired = false,
                    SessionSignature = workflowEngineManager?.SessionManager?.GetSessionSignature(ClientSource.UI)
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = CommandTable.HardwareDevice.MessageID,
                    Command = CommandTable.HardwareDevice.Command,
                    Status = true,
                    Message = new Dictionary<string, object> { { "DiagCategories", categories ?? new List<EnumerationDiagCategory>() } }
                }
            };
        }

        private static IEnumerable<Device> Flatten(IEnumerable<Device> devices)
        {
            foreach (Device device in devices ?? Enumerable.Empty<Device>())
            {
                if (device == null)
                {
                    continue;
                }

                yield return device;
                foreach (Device child in Flatten(device.Devices))
                {
                    yield return child;
                }
            }
        }
    }
}
