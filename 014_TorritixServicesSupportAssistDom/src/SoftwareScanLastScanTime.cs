/*
 * Collects, for each scan area, the last scan time as text: clean files, tune performance,
 * network, antivirus and drivers. It also keeps driver counts by kind and the antivirus fix and
 * virus counts.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    public class SoftwareScanLastScanTime
    {
        /// <summary>
        /// The times are kept as strings, so this type does no date parsing or ordering.
        /// </summary>
        public string CleanFilesLastScanTime
        {
            get;
            set;
        }

        public string TunePerformanceLastScanTime
        {
            get;
            set;
        }

        public string OptimizeNetworkLastScanTime
        {
            get;
            set;
        }

        public string AntiVirusLastScanTime
        {
            get;
            set;
        }

        public string DriversLastScanTime
        {
            get;
            set;
        }

        public int DriverRecommended
        {
            get;
            set;
        }
        public int DriverCritical
        {
            get;
            set;
        }
        public int DriverOptional
        {
            get;
            set;
        }



        public int AVFixCount
        {
            get;
            set;
        }
        
        public int VirusCount
        {
            get;
            set;
        }
    }
}
