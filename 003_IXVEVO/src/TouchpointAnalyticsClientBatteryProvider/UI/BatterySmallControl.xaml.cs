/*
 * Shows the health of one battery as full-charge capacity divided by design capacity. The
 * indicator turns green at 80% or more and red below that.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using IXVEVO.TouchpointAnalyticsClient.API;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery;
using IXVEVO.TouchpointAnalyticsClient.Providers.Battery;

namespace TouchpointAnalyticsClientBatteryProvider.UI
{
    /// <summary>
    /// Interaction logic for BatterySmallControl.xaml
    /// </summary>
    public partial class BatterySmallControl : UserControl
    {
        public BatterySmallControl(DataSource<BatteryProvider, BatteryDataClass> dataSource, int batteryIndex)
        {
            InitializeComponent();

            try
            {
                // Entry Instance is one-based while batteryIndex is zero-based, and only the
                // newest entry is used. The int cast truncates the float (42000/50000 gives 84),
                // and a design capacity of zero gives 0.
                var healthPercentage = (int)(dataSource.Where(battery => battery.Instance == batteryIndex + 1).OrderByDescending(battery => battery.DateTime)
                                      .Take(1).Select(battery => battery.DesignCapacity != 0 ? 100f * battery.FullChargeCapacity / battery.DesignCapacity : 0f)
                                      .First());
                HealthPercentage.Text = healthPercentage + "%";
                StatusIndicator.Fill = new SolidColorBrush(healthPercentage >= 80 ? Color.FromRgb(0, 255, 0) : Color.FromRgb(255, 0, 0));
            }
            catch (Exception)
            {
                // When no entry matches, First throws, so the text shows N/A and the indicator
                // fill is left unchanged.
                HealthPercentage.Text = "N/A";
            }
        }
    }
}
