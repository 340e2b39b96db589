/*
 * Builds the battery panel from a data source. Each battery record becomes a BatteryCapacity, the
 * whole list feeds a health graph, and the last entry's design and full-charge capacity feed a
 * capacity bar. StatusIndicator is then coloured from the newest record of the chosen battery:
 * green at 80 percent health or more, red below. The control is its own DataContext, so the XAML
 * binds to the three properties.
 */
using IXVEVO.TouchpointAnalyticsClient.API;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery.UI
{
    /// <summary>
    /// Interaction logic for BatteryControl.xaml.
    /// </summary>
    public partial class BatteryControl : UserControl
    {
        public BatteryCapacity _batteryCapacity
        {
            get; private set;
        }

        public BatteryHealthGraph _healthGraph
        {
            get; private set;
        }

        public BatteryCapacityBar _capacityBar
        {
            get; private set;
        }

        public BatteryControl(DataSource<BatteryProvider, BatteryDataClass>
            dataSource, int batteryIndex)
        {
            InitializeComponent();

            List<BatteryCapacity> batteryCapacityEntries = new List<BatteryCapacity>();
            if (dataSource != null && dataSource.Count > 0)
            {
                BatteryCapacity batteryCapacity = new BatteryCapacity();
                foreach (BatteryDataClass item in dataSource)
                {
                    batteryCapacity = new BatteryCapacity();
                    // Integer division truncates: remaining 4500 over design 6000 gives 450000 /
                    // 6000 = 75. A zero design capacity yields 0 instead of a division error.
                    batteryCapacity.Percentage = item.DesignCapacity != 0 ? (item.RemainingCapacity * 100) / item.DesignCapacity : 0;
                    batteryCapacity.Time = 5;
                    batteryCapacity.TimePeriod = "months";
                    batteryCapacity.CycleCount = item.CycleCount;
                    batteryCapacity.OriginalCapacity = item.DesignCapacity;
                    batteryCapacity.CurrentCapacity = item.FullChargeCapacity;
                    batteryCapacity.DefaultBatteryCycles = BatteryCapacity.ParseDefaultBatteryCycles(item.Manufacturer);

                    batteryCapacityEntries.Add(batteryCapacity);
                }
                // After the loop this holds the last record in the data source's enumeration
                // order, which is the one the capacity bar shows.
                _batteryCapacity = batteryCapacity;
            }

            // With no records, both the graph and the bar stay null.
            if (batteryCapacityEntries.Count > 0)
            {
                _healthGraph = new BatteryHealthGraph(batteryCapacityEntries);
                _capacityBar = new BatteryCapacityBar(_batteryCapacity.OriginalCapacity, _batteryCapacity.CurrentCapacity);
            }
            try
            {
                // Takes the newest record whose Instance equals the zero-based batteryIndex plus
                // one, and computes health as full charge over design capacity in percent,
                // truncated (5100 / 6000 gives 85). No match, or a null data source, throws, and
                // the empty catch leaves the indicator's fill as it was.
                int batteryHealth = (int)dataSource
                    .Where(battery => battery.Instance == batteryIndex + 1)
                    .OrderByDescending(battery => battery.DateTime)
                    .Take(1)
                    .Select(battery => 100.0f * battery.FullChargeCapacity / battery.DesignCapacity)
                    .First();
                StatusIndicator.Fill = new SolidColorBrush(batteryHealth >= 80 ? Color.FromRgb(0x00, 0xFF, 0x00) : Color.FromRgb(0xFF, 0x00, 0x00));
            }
            catch (Exception)
            {

            }
            // Set last, so the bindings see the graph and bar already built.
            this.DataContext = this;
        }
    }
}
