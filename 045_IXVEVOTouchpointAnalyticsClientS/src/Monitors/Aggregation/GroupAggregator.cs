/*
 * Aggregates persisted monitor samples for one group and hands successful results to a transfer
 * handler. Process stores its arguments in fields and then inspects every configured monitor in
 * parallel, and each worker reads those shared fields. For each monitor, too few samples means the
 * persisted samples are deleted. Otherwise the samples are summarized, saved and committed, and
 * only then sent. SetupTransfer must run before any aggregation succeeds, because the transfer
 * handler is only created there.
 */
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Persistence;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Settings;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Transfer;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation
{
    public class GroupAggregator
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(GroupAggregator));
        /// <summary>
        /// Minimum number of persisted samples a monitor needs before aggregation; with fewer, the
        /// samples are discarded.
        /// </summary>
        private readonly int _collectedSamplesOperMin;
        private TransferHandler _transferHandler;
        private readonly string[] _monitors;
        private MonitorGroup monitorGroup;
        private string aggregateTime = string.Empty;
        private object value = 0;
        private int aggType;
        private bool UploadAllAggregated;

        public GroupAggregator(int collectedSamplesOperMin, string[] monitors)
        {
            _collectedSamplesOperMin = collectedSamplesOperMin;
            _monitors = monitors;
        }

        /// <summary>
        /// The arguments are kept in fields so the per-monitor worker, which receives only the
        /// monitor name, can read them. Process blocks until every monitor has been inspected.
        /// </summary>
        public void Process(MonitorGroup monitorGroup, string aggregateTime, object value, int aggType, bool uploadAllAggregated=false)
        {
            this.monitorGroup = monitorGroup;
            this.aggregateTime = aggregateTime;
            this.value = value;
            this.aggType = aggType;
            this.UploadAllAggregated = uploadAllAggregated;

            Parallel.ForEach(_monitors, InspectSamplesToAggregate);
        }

        private void InspectSamplesToAggregate(string monitor)
        {
            var persistor = PersistorFactory.GetPacketPersistorForMonitor(monitor, addExtensionWhenPersisting: false);

            var numberOfAvailableSamples = persistor.SamplesAvailable;

            // Example: with a minimum of 10 and 7 samples found, Cleanup deletes the 7 and nothing
            // is aggregated or sent for this monitor.
            if (numberOfAvailableSamples < _collectedSamplesOperMin)
            {
                LOG.Info("Not enought packets available for aggregation for monitor [" + monitor +
                         "]. Minimum Expected [" + _collectedSamplesOperMin + "]; Found [" + numberOfAvailableSamples +
                         "]. Existent samples will be deleted.");
                persistor.Cleanup();

                LOG.Info("Samples discarded. Ready to collect new samples.");
                return;
            }

            LOG.Info("[" + numberOfAvailableSamples + "] sampled packets available after [" + persistor.RunInvokedCount +
                     "] collections. Aggreation will start.");

            // Caps the sample count at the number of sample periods in one aggregation period;
            // both periods are in minutes. For example, 60 / 5 gives 12.
            int maxAllowedSamples = (monitorGroup.AggregationPeriod / monitorGroup.SamplePeriod);

            // Aggregate returns true only when the summary processing succeeded and the persistor
            // then committed; a false result leaves nothing to send.
            var aggregationSuccess = Aggregate(persistor, _collectedSamplesOperMin, aggregateTime, value, maxAllowedSamples, aggType);

            if (aggregationSuccess)
            {
                _transferHandler.SendAggregatedContent(monitor, monitorGroup, UploadAllAggregated, aggType);
            }
            else {
                LOG.Warn("Sample content for monitor [" + monitor + "] was not successfully aggregated");
            }
        }

        /// <summary>
        /// Returns false without touching the persistor further when no content comes back or the
        /// content is empty. Otherwise the monitor's summary, looked up by the persistor's bind
        /// text, processes the packets. Success saves that monitor's state and commits, and failure
        /// rolls the persisted files back.
        /// </summary>
        private static bool Aggregate(PacketPersistor persistor, int minSamplePoints, string aggregateTime, object value, int maxAllowedSample, int aggType)
        {
            var monitorBind = persistor.Bind.ToString();

            LOG.Debug("Starting to process [" + monitorBind + "] sample content");

            var packetsContent = persistor.GetContentForProcessing();

            if (packetsContent == null)
            {
                LOG.Debug("No samples Found to process.");
                return false;
            }

            if (packetsContent.Length == 0)
            {
                LOG.Debug("Zero samples found to process.");
                return false;
            }

            LOG.Debug("Found [" + packetsContent.Length + "] samples to process.");

            var processingSuccedded =
                MonitorKeeper.Instance[monitorBind].Summary.Process(packetsContent, minSamplePoints, aggregateTime, value, maxAllowedSample, aggType);

            //If processing succeeds we must persist the file and commit the packets location
            if (processingSuccedded)
            {
                MonitorKeeper.Instance.Save(monitorBind);
                return persistor.CommitProcessing();
            }

            LOG.Warn("Unable to process samples from monitor [" + monitorBind + "]. Rollbacking the files.");
            persistor.Rollback();
            return false;
        }

        /// <summary>
        /// Creates the transfer handler used after each successful aggregation; calling it again
        /// replaces the earlier one.
        /// </summary>
        public void SetupTransfer(int monitorGroupTransferData, TransferType monitorGroupTransferType)
        {
            _transferHandler = new TransferHandler(monitorGroupTransferData, monitorGroupTransferType); ;
        }
    }
}
