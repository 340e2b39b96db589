using IXVEVO.TouchpointAnalyticsClient.API;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery;
using System;
using System.Windows.Controls;
using TouchpointAnalyticsClientBatteryProvider.UI;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery.UI
{
    public class BatteryViewController: IProviderViewController
    {        
        //A datasource object. Can be used to take BatteryData 
        private DataSource<BatteryProvider, BatteryDataClass> _batteryDataSource;

        //The batteryCount is used to control how many batteries are exist in the system.
        private int _batteryCount;

        /// <summary>
        /// The constructor of the battery widget view controller.
        /// At this part of code, it will "Power" the component to get the battery data first.        
        /// </summary>
        public BatteryViewController()
        {
            //Should not filter out any dataitem, so no filter is passed here.
            _batteryDataSource = new DataSource<BatteryProvider, BatteryDataClass>(true, null);
            // With an empty data source, _batteryCount stays 0. ViewCount then reports no views,
            // and every index fails the checks below.
            if (_batteryDataSource.Count > 0)
            {
                // The installed count is read only from the first item and only once. Batteries
                // added or removed later are not reflected in ViewCount.
                _batteryCount = _batteryDataSource[0].InstalledCount;
            }
        }
        /// <summary>
        /// The method of IProviderViewController from API Library
        /// This method is used to count the data from DataSource.      
        /// </summary>       
        public int ViewCount
        {
            get
            {
                // This returns the count cached in the constructor, not a fresh read from the data
                // source.
                return _batteryCount;
            }
        }

        /// <summary>
        /// The method of IProviderViewController from API Library, and
        /// pass index to the BatterySmallControl function in the UI folder.
        /// this function is used to control the battery data on the widget view.
        /// </summary>
        /// <param name="index">The ID of the battery. Here there are only one battery, so the default value is 0.</param>
        /// <returns></returns>       
        public UserControl GetSmallView(int index)
        {
            // Only the upper bound is checked. A negative index passes and is handed on to the
            // control.
            if (index >= _batteryCount)
            {
                throw new ArgumentOutOfRangeException("UI with index " + index + " requested, but the number of views is " + _batteryCount);
            }
            // The single data source is shared by every view, and the index picks the battery.
            return new BatterySmallControl(_batteryDataSource,index);
        }

        /// <summary>
        /// The method of UserControl, pass index to the BatteryExpandedControl function in the UI folder. 
        /// This function is used to control the battery data in the expanded page.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public UserControl GetExpandedView(int index)
        {
            // This uses the same bound as GetSmallView, so both views accept the same set of
            // indexes.
            if (index >= _batteryCount)
            {
                throw new ArgumentOutOfRangeException("UI with index " + index + " requested, but the number of views is " + _batteryCount);
            }
            return new BatteryControl(_batteryDataSource,index);
        }
    }
}
