/*
 * Builds BatteryMonitorDataClass samples in response to trigger events handed in by the
 * EventMonitor base class. A time trigger takes a snapshot whenever a battery is available, while
 * power-mode triggers are narrowed to status changes and resumes. CollectEvent reads the current
 * charge state once from BatteryAPI and passes it to CreateBatteryMonitorDataclass, which queries
 * each reading and encodes the trigger and power mode as integers. Status changes are deduplicated
 * against _lastChargeState, which persists between calls, and CollectEvent returns null for events
 * it skips.
 */
using System;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Battery;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Triggers;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery.V2;
using Microsoft.Win32;

namespace IXVEVO.TouchpointAnalyticsClient.Monitors.Battery.V2
{
    public class BatteryMonitor : EventMonitor<BatteryMonitorDataClass>
    {
        /// <summary>
        /// Direction of a power-source switch. It is inferred from the charge state after the
        /// switch, not read from the event itself.
        /// </summary>
        public enum PwModeChange
        {
            AC_TO_DC,
            DC_TO_AC
        }

        /// <summary>
        /// Charge state seen on the last power-mode sample. It starts null, so the first status
        /// change is always recorded, and time-trigger samples never update it.
        /// </summary>
        private ChargeState? _lastChargeState;

        public override string Name { get { return "BatteryMonitor"; } }

        public override string SampleFile { get; set; }

        /// <summary>
        /// Open and Close hold no resources, and Open always reports success.
        /// </summary>
        public override void Close() {}

        public override bool Open()
        {
            return true;
        }

        /// <summary>
        /// Deletes only the single SampleFile, and only when it is set and exists. Any exception is
        /// caught and discarded, so cleanup does not pass errors to the caller.
        /// </summary>
        public override void CleanSampleFolder()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(SampleFile))
                    return;

                var file = new FileInfo(SampleFile);

                if (file.Exists)
                    FileSystemUtils.DeleteFile(file);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Infers the switch direction from the state reported now: charging or fully charged on AC
        /// maps to DC_TO_AC, and discharging maps to AC_TO_DC. Any other state throws, and that
        /// exception leaves CollectEvent because nothing on the way catches it.
        /// </summary>
        private PwModeChange GetPowerModeACDCChange(ChargeState currentChargeState)
        {
            switch (currentChargeState)
            {
                case ChargeState.ChargingFromAc:
                    return PwModeChange.DC_TO_AC;
                case ChargeState.DischargingFromAc:
                    return PwModeChange.AC_TO_DC;
                case ChargeState.OnAcAndFullyCharged:
                    return PwModeChange.DC_TO_AC;
                default:
                    throw new Exception(string.Format("Unexpected battery charge state: {0}", currentChargeState));
            }
        }

        /// <summary>
        /// Produces the EventTrigger code: 1 for a time trigger, 2 for AC to DC, 3 for DC to AC,
        /// and -1 for any other trigger type.
        /// </summary>
        private int ParseEventTrigger(TriggerEventData triggerEventData, ChargeState currentChargeState)
        {
            switch (triggerEventData.SourceTrigger)
            {
                case TimeTrigger _:
                    return 1;
                case PowerModeChangeTrigger _:
                    switch (GetPowerModeACDCChange(currentChargeState))
                    {
                        case PwModeChange.AC_TO_DC:
                            return 2;
                        case PwModeChange.DC_TO_AC:
                            return 3;
                    }
                    break;
            }

            return -1;
        }

        /// <summary>
        /// Produces the EventPowerMode code: 0 for a time trigger, 1 for StatusChange, 2 for
        /// Resume, 3 for Suspend, and -1 when POWER_MODE fails to parse or names another mode.
        /// CollectEvent already drops Suspend, so code 3 never reaches a sample through it.
        /// </summary>
        private int ParseEventPowerMode(TriggerEventData triggerEventData)
        {
            switch (triggerEventData.SourceTrigger)
            {
                case TimeTrigger _:
                    return 0;
                case PowerModeChangeTrigger _:
                {
                    if (Enum.TryParse(triggerEventData.TriggerData["POWER_MODE"], out PowerModes powerModes))
                    {
                        switch (powerModes)
                        {
                            case PowerModes.StatusChange:
                                return 1;
                            case PowerModes.Resume:
                                return 2;
                            case PowerModes.Suspend:
                                return 3;
                        }
                    }

                    break;
                }
            }

            return -1;
        }

        /// <summary>
        /// Every BatteryAPI reading is queried afresh, after CollectEvent has refreshed the
        /// battery, and the timestamp is local time. The charge state is passed in so that the
        /// stored state and the trigger code both use the one value read earlier.
        /// </summary>
        private BatteryMonitorDataClass CreateBatteryMonitorDataclass(TriggerEventData triggerEventData, ChargeState currentChargeState)
        {
            return new BatteryMonitorDataClass
            {
                DateTime = DateTime.Now,
                BatteryCTNumber = BatteryAPI.GetCTNumber(),
                BatterySerialNumber = BatteryAPI.GetSerialNumber(),
                BatteryCurrent = BatteryAPI.GetCurrent(),
                BatteryFullChargeCapacity = BatteryAPI.GetFullChargeCapacity(),
                BatteryRemainingChargeCapacity = BatteryAPI.GetRemainingChargeCapacity(),
                BatteryVoltage = BatteryAPI.GetVoltage(),
                BatteryTemperature = BatteryAPI.GetTemperature(),
                BatteryCycleCount = BatteryAPI.GetCycleCount(),
                BatteryChargeRate = BatteryAPI.GetChargeRate(),
                BatteryDischargeRate = BatteryAPI.GetDischargeRate(),
                BatteryMaxError = BatteryAPI.BatteryMaxError(),
                BatteryCellVoltages = BatteryAPI.BatteryCellVoltages(),
                BatteryStatusRegister = BatteryAPI.BatteryStatusRegister(),
                BatteryChargeState = PowerEventsHandler.EnumTypeToInt(currentChargeState),
                EventTrigger = this.ParseEventTrigger(triggerEventData, currentChargeState),
                EventPowerMode = this.ParseEventPowerMode(triggerEventData)
            };
        }

        /// <summary>
        /// Branches on the trigger type and returns null for skipped events and for any trigger
        /// other than a time or power-mode change.
        /// </summary>
        protected override BatteryMonitorDataClass CollectEvent(TriggerEventData triggerEventData)
        {
            switch (triggerEventData.SourceTrigger)
            {
                case TimeTrigger _:
                    {
                        // Checked before reading the charge state, so no sample is built when no
                        // battery is available.
                        if (!BatteryAPI.IsBatteryAvailableAndRefresh())
                            return null;

                        var currentChargeState =
                            BatteryAPI.GetChargeState();

                        return this.CreateBatteryMonitorDataclass(triggerEventData, currentChargeState);
                    }

                case PowerModeChangeTrigger _:
                    {
                        // A POWER_MODE value that does not parse produces no sample.
                        if (!Enum.TryParse(triggerEventData.TriggerData["POWER_MODE"], out PowerModes powerEvent))
                            return null;

                        // Only StatusChange and Resume are sampled; Suspend and every other mode
                        // are ignored.
                        if (powerEvent != PowerModes.StatusChange && powerEvent != PowerModes.Resume)
                            return null;

                        if (!BatteryAPI.IsBatteryAvailableAndRefresh())
                            return null;

                        var currentChargeState =
                            BatteryAPI.GetChargeState();

                        if (powerEvent == PowerModes.StatusChange)
                        {
                            // Under the lifted comparison this is true only when a state was
                            // stored and it matches, so for example ChargingFromAc reported twice
                            // in a row yields one sample.
                            if (_lastChargeState == currentChargeState)
                                return null;

                            _lastChargeState = currentChargeState;
                            return this.CreateBatteryMonitorDataclass(triggerEventData, currentChargeState);
                        }
   
                        // Resume always produces a sample, even when the state is unchanged, and
                        // it refreshes the stored state for the next status change.
                        _lastChargeState = currentChargeState;
                        return this.CreateBatteryMonitorDataclass(triggerEventData, currentChargeState);
                    }
            }

            return null;
        }
    }
}
