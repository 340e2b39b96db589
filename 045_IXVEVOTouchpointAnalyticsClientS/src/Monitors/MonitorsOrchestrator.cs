/*
 * Schedules and runs the data-collection monitors and their periodic aggregation. Load reads the
 * monitor groups and tidies the monitor folders. Start wraps each monitor that has a group in a
 * provider task that is not yet started, keyed by DataClassKey in _taskKeyValues. Notified then
 * starts or cancels those tasks as the publisher allows each provider, and Stop closes and cancels
 * them all. Each started task waits for a clock boundary, then loops: it saves a sample every
 * SamplePeriod minutes and, at each aggregation deadline, freezes the saved samples and hands them
 * to a GroupAggregator on the thread pool.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces.Monitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Monitoring;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Persistence;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Settings;
using log4net;
using Newtonsoft.Json;
using TouchpointAnalyticsClientAPI.Code.Cloud.Utils;
using TouchpointAnalyticsClientService.Code.TouchpointAnalyticsClient.Service.Monitors.Helper;
using Monitor = IXVEVO.TouchpointAnalyticsClient.Commons.Monitoring.Monitor;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors
{
    /// <summary>
    /// Receives provider-permission changes through Notified and exposes Load, Start and Stop to
    /// the service; Load must run before Start, because Start only works on the groups that Load
    /// copies in.
    /// </summary>
    public sealed class MonitorsOrchestrator :
        ISubscriber<ProviderConfigResolverPublisher>,
        IServiceMonitorOrchestrator
    {
        #region Properties

        /// <summary>
        /// Monitor groups copied from configuration by Load; GetRunningMonitorGroupInfo searches it
        /// and CanRunMonitor requires it to be non-empty.
        /// </summary>
        private readonly List<MonitorGroup> lstMonitorGroups;
        /// <summary>
        /// Shared state between Notified, Stop and the monitor loops: one entry per DataClassKey
        /// holding the provider, its task, its cancellation source and a started flag. Loops
        /// compare their own task id against the entry to learn whether they have been replaced.
        /// </summary>
        private readonly ConcurrentDictionary<string, LazyFunc<MonitorGpV1ProviderTask>> _taskKeyValues;
        /// <summary>
        /// Consulted before every sample to decide whether collection is skipped after a device
        /// restart or resume.
        /// </summary>
        private readonly DeviceInformationHelper deviceInfoHelper;

        /// <summary>
        /// True only when groups are loaded, at least one exists and ShouldHelper.ShouldCollect()
        /// allows collection; any exception while checking yields false.
        /// </summary>
        private bool CanRunMonitor
        {
            get
            {
                try
                {
                    if (lstMonitorGroups == null)
                    {
                        return false;
                    }

                    if (lstMonitorGroups.Count == 0)
                    {
                        LOG.Info("No monitor groups were found. System will not process any monitor.");
                        return false;
                    }

                    if (!ShouldHelper.ShouldCollect())
                    {
                        LOG.Warn("Monitors disabled due to lack of consent (ProcessData is FALSE).");
                        return false;
                    }

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        #endregion

        #region Variables

        private const int samplePointThreshold = 1;
        /// <summary>
        /// 60 * 60 * 1000 = 3,600,000 ms between transfers of the retry folder.
        /// </summary>
        private const int retryMonitorFolderTimer = 60 * 60 * 1000; //1hr
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MonitorsOrchestrator));

        #endregion

        #region Constructor

        /// <summary>
        /// Only creates empty collections; groups arrive through Load and tasks through Start.
        /// </summary>
        public MonitorsOrchestrator()
        {
            _taskKeyValues = new ConcurrentDictionary<string, LazyFunc<MonitorGpV1ProviderTask>>();
            deviceInfoHelper = new DeviceInformationHelper();
            lstMonitorGroups = new List<MonitorGroup>();
        }

        #endregion

        /// <summary>
        /// Elapsed handler of the hourly timer; it hands the transfer to the thread pool and does
        /// not wait for it, so a slow transfer never blocks the timer thread.
        /// </summary>
        private void MonitorRetryFolderWatcher(object sender, System.Timers.ElapsedEventArgs e)
        {
            var task = Task.Run(() =>
                {
                    PersistorFactory.TransferRetryMonitorFolderFile();
                });
        }

        /// <summary>
        /// With deleteAll the whole monitor data folder is removed. Otherwise each top-level
        /// subfolder is deleted unless AGGREGATIONS_FOLDER or SAMPLE_TESTING_FOLDER contains its
        /// path, and inside the kept ones every child folder whose name is not a configured monitor
        /// is deleted. Any exception ends the cleanup with a warning.
        /// </summary>
        private void CleanMonitorFolder(bool deleteAll, List<MonitorGroup> lstMonitorGroup = null)
        {
            try
            {
                var folderMonitors = TouchpointAnalyticsClientConstants.MONITOR_DATA_FOLDER;

                if (Directory.Exists(folderMonitors))
                {
                    if (deleteAll)
                    {
                        if (IOHandler.DeleteFolder(folderMonitors))
                        {
                            LOG.Info($"Start Deleting MonitorFolder at path '{folderMonitors}'");
                        }
                        else
                        {
                            LOG.Warn($"Unable to Deleting MonitorFolder at path '{folderMonitors}'");
                        }
                    }
                    else
                    {
                        // Names of every monitor listed by any group; child folders whose names
                        // are missing from this list are removed below.
                        var lstMonitor = new List<string>();
                        if (lstMonitorGroup != null)
                        {
                            foreach (var rec in lstMonitorGroup)
                            {
                                if (rec.Monitors != null)
                                {
                                    lstMonitor.AddRange(rec.Monitors.ToList());
                                }
                            }
                        }
                        var pathArray = Directory.GetDirectories(folderMonitors);
                        if (pathArray != null)
                        {
                            foreach (var pathItem in pathArray)
                            {
                                // Folders that fail this check are deleted outright and the loop
                                // moves on; only the kept folders reach the per-monitor pruning
                                // below.
                                if (!TouchpointAnalyticsClientConstants.AGGREGATIONS_FOLDER.Contains(pathItem) && !TouchpointAnalyticsClientConstants.SAMPLE_TESTING_FOLDER.Contains(pathItem))
                                {
                                    if (IOHandler.DeleteFolder(pathItem))
                                    {
                                        LOG.Info($"Start Deleting MonitorFolder at path '{pathItem}'");
                                    }
                                    else
                                    {
                                        LOG.Warn($"Unable to Deleting MonitorFolder at path '{pathItem}'");
                                    }
                                    continue;
                                }
                                // else ignore deletion of mentioned above list folder from Monitors folder
                                DirectoryInfo dir = new DirectoryInfo(pathItem);

                                if (dir != null)
                                {
                                    // Keeps a child folder only when its exact name appears in
                                    // lstMonitor, so a monitor dropped from configuration loses
                                    // its data here.
                                    var dirs = dir.GetDirectories().Where(o => !lstMonitor.Contains(o.Name)).ToList();
                                    foreach (var folderToDel in dirs)
                                    {
                                        string path = folderToDel.FullName.ToString();
                                        if (IOHandler.DeleteFolder(path))
                                        {
                                            LOG.Info($"Start Deleting MonitorFolder at path '{path}'");
                                        }
                                        else
                                        {
                                            LOG.Warn($"Unable to Deleting MonitorFolder at path '{path}'");
                                        }
                                    }
                                }
                                else
                                {
                                    LOG.Warn($"No DirectoryInfo found for path '{pathItem}'");
                                }
                            }
                        }
                    }
                }
                else
                {
                    LOG.Warn($"Could not find a part of the path '{folderMonitors}'.");
                }
            }
            catch (Exception ex)
            {
                LOG.Warn($"Unable to Deleting MonitorFolder Due to Exception : {ex} ");
            }
        }

        /// <summary>
        /// Creates the history folder when it is missing; failures are logged and never stop Load.
        /// </summary>
        private void CreateMonitorHistoryFolder()
        {
            try
            {
                var dir = new DirectoryInfo(TouchpointAnalyticsClientConstants.MONITOR_HISTORY_FOLDER);

                if (!dir.Exists)
                {
                    IOHandler.CreateFolder(dir.FullName);
                    LOG.Info($"Monitor-History folder created successfully.");
                }
                else
                {
                    LOG.Info($"Monitor-History Folder exists.");
                }
            }
            catch (Exception ex)
            {
                LOG.Error($"Error while creating Monitor-History Folder.\nEx : {ex}");
            }
        }

        /// <summary>
        /// Deletes the sample folder of one monitor. Notified calls it before a provider starts and
        /// after it stops, so a restarted monitor begins with no old samples.
        /// </summary>
        private void CleanSamplesFolder(string monitorName)
        {
            var samplesDir = Path.Combine(TouchpointAnalyticsClientConstants.SAMPLE_PACKET_FOLDER, monitorName);

            if (Directory.Exists(samplesDir))
            {
                if (IOHandler.DeleteFolder(samplesDir))
                {
                    LOG.Info($"Start Deleting Monitor-Sample Folder at path '{samplesDir}'");
                }
                else
                {
                    LOG.Warn($"Unable to Deleting Monitor-Sample at path '{samplesDir}'");
                }
            }
        }

        /// <summary>
        /// Body of each provider task. It blocks the task's thread until the group's clock
        /// boundary, builds an aggregator for this single monitor, and enters the async loop.
        /// Because the loop is async void, this method, and so the provider task, finishes at the
        /// loop's first await while the loop keeps running in continuations. A null group does
        /// nothing.
        /// </summary>
        private void RunMonitorProviders(string monitorName, Monitor monitor, PacketPersistor persistor, MonitorGroup monitorGroup)
        {
            if(monitorGroup != null)
            {
                AddDelayForAlignedAggregationType(monitorGroup.AggregationType);
                GroupAggregator aggregator = new GroupAggregator(monitorGroup.SamplePointsMin, new[] { monitorName });
                aggregator.SetupTransfer(monitorGroup.TransferData, monitorGroup.TransferType);
                StartMonitorsOrchestrator(monitorName, monitor, persistor, monitorGroup, aggregator);
            }
        }
        /// <summary>
        /// The async void loop runs once per monitor until its provider's token is cancelled. On
        /// each pass it checks two deadlines. When the aggregation deadline has passed, it freezes
        /// the persisted samples and hands them to the aggregator. When the collection deadline has
        /// passed, it takes a sample. Exceptions escape only to the outer catch, and
        /// UpdateProviderRunningFlag then marks the provider as stopped unless a newer task has
        /// replaced this loop's one.
        /// </summary>
        private async void StartMonitorsOrchestrator(string monitorName, Monitor monitor, PacketPersistor persistor, MonitorGroup monitorGroup, GroupAggregator aggregator)
        {
            // Set when an OperationCanceledException other than TaskCanceledException is caught,
            // so that the finally block skips one delay and the loop re-checks the token at once.
            bool isTaskCanceledExceptionExceptionHandled = false;
            // Read before the first await: the provider task that runs this loop.
            var ownTaskId = Task.CurrentId;

            #region Actual logic
            try
            {
                // Local copy, because a changed group configuration can replace the aggregation
                // period while the loop runs.
                var monitorAggregationMinutes = monitorGroup.AggregationPeriod;
                DateTime initializationTime = DateTime.Now;
                // First aggregation deadline: the next boundary of the aggregation period, or now
                // plus the period for a NotAligned group.
                var aggregationEndTime = UpdateTimeSpan(monitorAggregationMinutes, monitorGroup.AggregationType);
                // Equal to now, so the first pass collects a sample immediately.
                var collectionEndTime = initializationTime;

                var samplePeriodInMinutes = monitorGroup.SamplePeriod;
                // Starts true, so each pass ends in the wait until the next whole minute.
                bool isTaskDelayApplied = true;
                if (samplePeriodInMinutes > 0)
                {
                    LOG.Info(
                        $"Monitor [{monitorName}] is using settings defined for [{monitorGroup.Description}] monitor group.");

                    // Records on the monitor's keeper entry which group it runs under.
                    MonitorKeeper.Instance[monitorName].MonitorGroup = monitorGroup.Description;
                    LOG.Info($"Monitor [{monitorName}] will ran every [{samplePeriodInMinutes}] minute(s)");

                    // Falls back to the factory when the caller passed no persistor.
                    if (persistor == null)
                    {
                        persistor = PersistorFactory.GetPacketPersistorForMonitor(monitorName, true);
                    }

                    var rawData = (IEnumerable<object>) null;

                    // Reads the configuration singleton and discards it; the loop reads
                    // monitorGroups from it again at every aggregation deadline.
                    _ = TaConfigurationFile.Instance;
                    // Without a registered provider task, or when a newer task has replaced this
                    // loop's one (e.g. while it slept for alignment), the method returns at once,
                    // and UpdateProviderRunningFlag at the end is not reached.
                    if (_taskKeyValues.TryGetValue(monitor.DataClassKey, out var providerTask) && providerTask != null
                        && providerTask.Value.ProviderTask.Id == ownTaskId)
                    {
                        // Normal exit happens when the token is seen as cancelled here; a
                        // cancellation during the delay leaves the loop through the outer catch
                        // instead.
                        while (!providerTask.Value.TaskCancellationToken.Token.IsCancellationRequested)
                        {
                            initializationTime = DateTime.Now;

                            #region Aggregation_Collection_HartBeat_Delay_Handling
                            try
                            {
                                try
                                {
                                    // Aggregation runs before collection in the same pass, so the
                                    // samples saved up to the deadline are frozen before a new one
                                    // is added.
                                    if (Convert.ToInt64(initializationTime.Ticks) >= Convert.ToInt64(aggregationEndTime.Ticks))
                                    {
                                        var uploadAllAggregated = false;
                                        // Re-reads the group for this monitor. A group with null
                                        // Monitors makes the lookup throw, which is caught below;
                                        // the deadline is then not advanced and the next pass
                                        // retries.
                                        var lstMonitorGroup = TaConfigurationFile.Instance.ReadList<MonitorGroup>("monitorGroups");
                                        var monitorGroupItem = (MonitorGroup)null;

                                        if (lstMonitorGroup != null && lstMonitorGroup.Count > 0)
                                        {
                                            monitorGroupItem = lstMonitorGroup.Where(item => item.Monitors.Contains(monitorName)).FirstOrDefault();
                                            // The private Equals returns true when the freshly
                                            // read group differs in any compared field, so
                                            // uploadAllAggregated is true exactly when the
                                            // configuration changed.
                                            uploadAllAggregated = Equals(monitorGroup, monitorGroupItem);
                                        }

                                        // Freezes the samples collected so far and resets the
                                        // per-window run counter before aggregation starts.
                                        persistor.FreezeForProcessing();
                                        persistor.RunInvokedCount = 0;
                                        var startTime = GetStartSampleCollectionTime(persistor);
                                        if(string.IsNullOrEmpty(startTime))
                                        {
                                            // Fallback window start when the persistor has none:
                                            // the deadline minus the aggregation period, e.g. a
                                            // deadline of 11:00:00 with 60 minutes gives 10:00:00.
                                            startTime = TimeUtils.FormatDateTime(aggregationEndTime.Subtract(new TimeSpan(0, 0, monitorAggregationMinutes, 0)));
                                        }
                                        
                                        var aggType = Convert.ToInt16(monitorGroup.AggregationType);

                                        // WindowsProcessMonitor is the only monitor that also
                                        // passes its SamplePeriod to InspectResults.
                                        if (monitorName.Equals("WindowsProcessMonitor"))
                                        {
                                            // InspectResults returns at once; the aggregation
                                            // itself runs on the thread pool while this loop
                                            // continues.
                                            InspectResults(monitorGroup, aggregator, startTime, aggType, monitorGroup.SamplePeriod, uploadAllAggregated);
                                        }
                                        else
                                        {
                                            InspectResults(monitorGroup, aggregator, startTime, aggType, null, uploadAllAggregated);
                                        }

                                        // After aggregating, the loop adopts the changed group: it
                                        // realigns, resets deadlines and rebuilds the aggregator
                                        // where the matching settings differ.
                                        if (uploadAllAggregated)
                                        {
                                            if (lstMonitorGroup != null && monitorGroupItem != null)
                                            {
                                                if (monitorGroup.AggregationType != monitorGroupItem.AggregationType)
                                                {
                                                    // This Thread.Sleep blocks the thread running the
                                                    // loop until the new type's boundary.
                                                    AddDelayForAlignedAggregationType(monitorGroupItem.AggregationType);
                                                }

                                                if (monitorGroup.SamplePeriod != monitorGroupItem.SamplePeriod)
                                                {
                                                    // Setting initializationTime equal to the new
                                                    // collection deadline makes the collection check
                                                    // below true in this same pass, so a sample is taken
                                                    // at once under the new period.
                                                    initializationTime = collectionEndTime = UpdateTimeSpan(monitorGroupItem.SamplePeriod, monitorGroupItem.AggregationType);
                                                }

                                                if (monitorGroup.AggregationPeriod != monitorGroupItem.AggregationPeriod)
                                                {
                                                    monitorAggregationMinutes = monitorGroupItem.AggregationPeriod;
                                                }

                                                if (monitorGroup.TransferData != monitorGroupItem.TransferData)
                                                {
                                                    // The aggregator is rebuilt only when TransferData
                                                    // changes; a change in SamplePointsMin or
                                                    // TransferType alone keeps the old aggregator.
                                                    aggregator = new GroupAggregator(monitorGroupItem.SamplePointsMin, new[] { monitorName });
                                                    aggregator.SetupTransfer(monitorGroupItem.TransferData, monitorGroupItem.TransferType);
                                                }

                                                // From here on the loop uses the new group's sample
                                                // period and aggregation type.
                                                monitorGroup = monitorGroupItem;
                                            }
                                        }
                                        
                                        // Next aggregation deadline, and a new window start
                                        // written to the persistor so the next aggregation starts
                                        // at the current boundary.
                                        aggregationEndTime = UpdateTimeSpan(monitorAggregationMinutes, monitorGroup.AggregationType);
                                        SetStartSampleCollectionTime(persistor, monitorGroup.AggregationType);
                                    }

                                    if (Convert.ToInt64(initializationTime.Ticks) >= Convert.ToInt64(collectionEndTime.Ticks))
                                    {
                                        // After a restart or resume the sample is skipped, but the
                                        // collection deadline below still advances, so the monitor
                                        // waits a full period.
                                        if(!deviceInfoHelper.CanCollectDataOnRestartOrResume(monitorName))
                                        {
                                            LOG.Debug($"Skipping Data collection for [{monitorName}], as device is restarted or resumed");
                                        }
                                        else
                                        {
                                            // Runs the monitor once; its result is counted for the
                                            // log and then saved as one packet.
                                            rawData = monitor.MonitorGpType.Run();
                                            var dataCount = rawData != null ? rawData.Count() : 0;


                                            LOG.Debug($"'{dataCount}' data found for [{monitorName}]");
                                            // Counts the runs within the current aggregation
                                            // window; the counter is reset to 0 at each
                                            // aggregation.
                                            persistor.RunInvokedCount = (persistor.RunInvokedCount + 1);

                                            SavePacket(monitorName, persistor, rawData);
                                        }

                                        // Next collection deadline, aligned by the group's type,
                                        // e.g. a 5-minute Hour group sampled at 10:17:20 next
                                        // samples at 10:20:00.
                                        collectionEndTime = UpdateTimeSpan(monitorGroup.SamplePeriod, monitorGroup.AggregationType);
                                        // For Hour groups the aggregation deadline is recomputed
                                        // after every sample; aligned, it still points at the next
                                        // full hour, e.g. 11:00:00 from 10:17:20.
                                        if(monitorGroup.AggregationType == IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation.AggregationType.Hour)
                                        {
                                            aggregationEndTime = UpdateTimeSpan(monitorAggregationMinutes, monitorGroup.AggregationType);
                                        }
                                        // Writes a window start only when the persistor has none
                                        // yet, for example after the first sample of a new
                                        // persistor.
                                        if (!StartTimeFilePresent(persistor))
                                        {
                                            SetStartSampleCollectionTime(persistor, monitorGroup.AggregationType);
                                        }
                                    }
                                }
                                catch (TaskCanceledException)
                                {
                                    LOG.Info($"Received a request to cancel [{monitorName}] execution. ");
                                }
                                catch (OperationCanceledException)
                                {
                                    isTaskCanceledExceptionExceptionHandled = true;
                                    LOG.Info($"Received a request to cancel operation [{monitorName}] execution. ");
                                }
                                catch (Exception ex)
                                {
                                    // Any other error is logged and the loop continues with its
                                    // deadlines unchanged, so the failed step is retried on the
                                    // next pass.
                                    LOG.Info($"Error while saving packet sample for monitor [{monitorName}]. Reason: {ex.Message}");
                                }
                            }
                            finally
                            {
                                // Runs after every pass, including passes that ended in a caught
                                // exception.
                                if (isTaskDelayApplied)
                                {
                                    if (isTaskCanceledExceptionExceptionHandled)
                                    {
                                        isTaskCanceledExceptionExceptionHandled = false;
                                    }
                                    else
                                    {
                                        if (!providerTask.Value.ProviderTask.IsCanceled)
                                        {
                                            // Waits until the next whole minute, e.g. 39,750 ms
                                            // from 10:17:20.250. Cancelling the token makes this
                                            // await throw, which ends the loop through the outer
                                            // catch.
                                            await Task.Delay(
                                                AddDelayInMillisec(1),
                                                providerTask.Value.TaskCancellationToken.Token);
                                        }
                                    }
                                }
                                else
                                {
                                    isTaskDelayApplied = true;
                                }
                            }
                            #endregion

                        } //End of While

                        // Reached only when the while condition saw the cancellation.
                        LOG.Info($"The [{monitorName}] monitor execution has finished.");
                        providerTask = null;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    LOG.Warn(
                        $"Invalid sample period for monitor [{monitorName}]. Informed value: {samplePeriodInMinutes}. The monitor will be ignored.");
                }
            }
            catch (Exception ex)
            {
                LOG.Warn("Reason : " + ex);
            }

            #endregion

            // Runs after any ending of the loop except the early return, and after an invalid
            // sample period.
            UpdateProviderRunningFlag(monitor, ownTaskId);
        }

        /// <summary>
        /// Clears the started flag for this provider. A null DataClassKey makes the dictionary
        /// lookup throw, which is only logged at debug level.
        /// </summary>
        private void UpdateProviderRunningFlag(Monitor monitor, int? ownTaskId)
        {
            try
            {
                LOG.Debug($"Update running status of [{monitor?.Provider?.Name}] to [FALSE]");
                // Writes the flag back into the shared dictionary so that Notified can start this
                // provider again later; a newer task that replaced this loop's one keeps its flag.
                if (_taskKeyValues.TryGetValue(monitor?.DataClassKey, out var taskKeyValue) && taskKeyValue != null
                    && taskKeyValue.Value.ProviderTask.Id == ownTaskId)
                {
                    taskKeyValue.Value.ProviderStarted = false;
                    _taskKeyValues[monitor.DataClassKey] = taskKeyValue;
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Error :: {ex}");
            }
        }

        /// <summary>
        /// Wraps the monitor's records in one PacketSample and saves it. A null persistor, a null
        /// result or an empty result all raise an exception that is caught here, so one failed
        /// sample never stops the loop.
        /// </summary>
        private void SavePacket(string monitorName, PacketPersistor persistor, IEnumerable<object> processedInfo)
        {
            try
            {
                if (persistor != null)
                {
                    if (processedInfo != null && processedInfo.Count() > 0)
                    {
                        PacketSample packetSample = new PacketSample(processedInfo);
                        persistor.Save(packetSample);
                    }
                    else
                    {
                        // An empty collection reaches this branch too, so the logged text says
                        // NULL for an empty result as well.
                        throw new Exception(
                            $"ProcessedInfo is NULL for monitor [{monitorName}]");
                    }
                }
                else
                {
                    throw new Exception(
                        $"PacketPersistor is NULL for monitor [{monitorName}]");
                }
            }
            catch (Exception ex)
            {
                var des = $"Error while saving packet for monitor [{monitorName}] \nEx : {ex.Message}";
                LOG.Info(ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the current group is non-null and at least one of the eight
        /// compared fields differs; identical groups, a null current group or an exception such as
        /// a null Description on the previous group give false. Called from this class with two
        /// MonitorGroup arguments, it binds to this overload, not to object.Equals.
        /// </summary>
        private bool Equals(MonitorGroup prevObjMonitorGroup, MonitorGroup currObjMonitorGroup)
        {
            bool flag = false;
            try
            {
                if (currObjMonitorGroup != null)
                {
                    if (!(prevObjMonitorGroup.Description.Equals(currObjMonitorGroup.Description) &&
                        prevObjMonitorGroup.GroupVersion.Equals(currObjMonitorGroup.GroupVersion) &&
                        prevObjMonitorGroup.SamplePeriod.Equals(currObjMonitorGroup.SamplePeriod) &&
                        prevObjMonitorGroup.AggregationPeriod.Equals(currObjMonitorGroup.AggregationPeriod) &&
                        prevObjMonitorGroup.SamplePointsMin.Equals(currObjMonitorGroup.SamplePointsMin) &&
                        prevObjMonitorGroup.TransferData.Equals(currObjMonitorGroup.TransferData) &&
                        prevObjMonitorGroup.AggregationType.Equals(currObjMonitorGroup.AggregationType) &&
                        prevObjMonitorGroup.TransferType.Equals(currObjMonitorGroup.TransferType)))
                    {
                        flag = true;
                    }
                }
            }
            catch (Exception)
            {
                //do nothing..
            }
            return flag;
        }

        /// <summary>
        /// Reads the window start that the persistor stored; an empty value sends the caller to its
        /// computed fallback.
        /// </summary>
        private string GetStartSampleCollectionTime(PacketPersistor persistor)
        {
            return persistor.GetStartTime();
        }

        /// <summary>
        /// Stores the start of the current window, truncated by aggregation type: at 10:47:31.5,
        /// NotAligned gives 10:47:00, Hour gives 10:00:00 and HalfHour gives 10:30:00. Another type
        /// leaves the default DateTime value.
        /// </summary>
        private void SetStartSampleCollectionTime(PacketPersistor persistor, AggregationType aggregationType)
        {
            var collectionStartTime = DateTime.Now;
            var startTime = new DateTime();
            switch (aggregationType)
            {
                case IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation.AggregationType.NotAligned:
                    startTime = collectionStartTime.Subtract(new TimeSpan(0, 0, 0, collectionStartTime.Second, collectionStartTime.Millisecond));
                    break;

                case IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation.AggregationType.Hour:
                    startTime = collectionStartTime.Subtract(new TimeSpan(0, 0, collectionStartTime.Minute, collectionStartTime.Second, collectionStartTime.Millisecond));
                    break;

                case IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation.AggregationType.HalfHour:

                    // For HalfHour the minutes past the half hour are removed, e.g. 10:47 loses 17
                    // minutes; before minute 30 all minutes are removed.
                    if(collectionStartTime.Minute >= 30)
                    {
                        var minute = collectionStartTime.Minute - 30;
                        startTime = collectionStartTime.Subtract(new TimeSpan(0, 0, minute, collectionStartTime.Second, collectionStartTime.Millisecond));
                    }
                    else
                    {
                        startTime = collectionStartTime.Subtract(new TimeSpan(0, 0, collectionStartTime.Minute, collectionStartTime.Second, collectionStartTime.Millisecond));
                    }
                    break;
            }
            persistor.SetStartTime(TimeUtils.FormatDateTime(startTime));
        }

        /// <summary>
        /// Any exception counts as no file, which makes the loop write a fresh window start.
        /// </summary>
        private bool StartTimeFilePresent(PacketPersistor persistor)
        {
            try
            {
               return persistor.FilePresent;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the next due time: now plus the wait that AddDelayInMillisec computes for this
        /// value, not aligned for a NotAligned group. On an exception it returns
        /// default(DateTime), and because every tick is at or past that value, the next pass of the
        /// loop treats the deadline as already due.
        /// </summary>
        private DateTime UpdateTimeSpan(int minutes, AggregationType aggregationType)
        {
            try
            {
                DateTime dtNow = DateTime.Now;
                // Aligned values round up to the next multiple of the period, e.g. 5 minutes at
                // 10:17:20 gives 10:20:00; NotAligned gives now plus the period with seconds
                // dropped, here 10:22:00.
                var updatedTimer = AddDelayInMillisec(minutes, aggregationType == AggregationType.NotAligned);
                return dtNow.AddMilliseconds(updatedTimer);
            }
            catch (Exception)
            {

            }
            return default(DateTime);
        }

        /// <summary>
        /// Runs the aggregation on the thread pool and returns without waiting. It sets the group's
        /// DateTime from startTime, builds the StartTime/EndTime dictionary that replaces value,
        /// and passes both to Process. Errors are logged inside the task.
        /// </summary>
        private void InspectResults(MonitorGroup monitorGroup, GroupAggregator aggregator, string startTime, int aggType, object value = null, bool uploadAllAggregated = false)
        {
            var task = Task.Run(() =>
            {
                LOG.Info($"Aggregator for group [{monitorGroup.Description}] will be executed every [{monitorGroup.SamplePointsMin}] seconds.");
                try
                {
                    if (!string.IsNullOrEmpty(startTime))
                    {
                        // Parsed with the single format yyyyMMddTHHmmss; an empty startTime keeps
                        // the group's previous DateTime.
                        monitorGroup.DateTime = TimeUtils.ParseDateTime(startTime, new string[] { "yyyyMMddTHHmmss" });
                    }
                    // EndTime is set to the start plus AggregationPeriod, added as minutes.
                    value = SetValues(new string[] { "StartTime", "EndTime" }, monitorGroup.DateTime, monitorGroup.DateTime.AddMinutes(monitorGroup.AggregationPeriod));
                    aggregator.Process(monitorGroup, startTime, value, aggType, uploadAllAggregated);
                }
                catch (Exception ex)
                {
                    LOG.Error($"Error whilst processing aggregator. Reason: {ex.Message}");
                }
                LOG.Info($"The aggregator execution has finished. ");
            });
        }

        /// <summary>
        /// Blocks the calling thread with Thread.Sleep until the first boundary for the group's
        /// aggregation type. For example, an Hour group started at 10:17:20 waits until 11:00:00.
        /// An unknown type sleeps 0 ms.
        /// </summary>
        private void AddDelayForAlignedAggregationType(AggregationType aggregationType)
        {
            var alignTime = 0;
            switch (aggregationType)
            {
                case IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation.AggregationType.NotAligned:
                    // NotAligned still waits for the next whole minute, e.g. 10:17:20 waits until
                    // 10:18:00; HalfHour would wait until 10:30:00.
                    alignTime = AddDelayInMillisec(1, false);
                    break;

                case IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation.AggregationType.Hour:
                    alignTime = AddDelayInMillisec(60, false);
                    break;

                case IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation.AggregationType.HalfHour:
                    alignTime = AddDelayInMillisec(30, false);
                    break;
            }
            Thread.Sleep(alignTime);
        }

        /// <summary>
        /// Returns the milliseconds from now until the next due time. Aligned mode rounds up to a
        /// multiple of the period counted from DateTime tick zero, so periods of 1, 30 or 60
        /// minutes land on local clock boundaries. NotAligned mode adds the period and drops
        /// seconds and milliseconds. Any exception yields 0.
        /// </summary>
        private int AddDelayInMillisec(int timeInMinutes, bool isNotAligned = false)
        {
            int delayTime = 0;
            try
            {
                DateTime dt = new DateTime();
                DateTime now = DateTime.Now;
                TimeSpan t = TimeSpan.FromMinutes(timeInMinutes);

                if (!isNotAligned)
                {
                    // Integer ceiling: for 60 minutes at 10:17:20 this gives 11:00:00, a delay of
                    // 2,560,000 ms; exactly on a boundary it gives now and a delay of 0. A period
                    // of 0 divides by zero, which is caught and returns 0.
                    dt = new DateTime((now.Ticks + t.Ticks - 1) / t.Ticks * t.Ticks);
                }
                else
                {
                    // E.g. 5 minutes at 10:17:20.250 gives 10:22:00.000, a delay of 279,750 ms.
                    DateTime temp = now.AddMinutes(timeInMinutes);
                    temp = temp.AddSeconds(-now.Second);
                    temp = temp.AddMilliseconds(-now.Millisecond);
                    dt = new DateTime(temp.Ticks);
                }

                LOG.Info($"Task will be delayed in [{t}] minutes. It will start around [{dt}]");
                delayTime = (int)(dt - now).TotalMilliseconds;
            }
            catch (Exception ex)
            {
                LOG.Warn("Not able to Add Delay : Reason : " + ex);
            }
            return delayTime;
        }

        /// <summary>
        /// Returns the first loaded group that lists the monitor. A group with null Monitors met
        /// before a match throws, and that is caught and reported as null.
        /// </summary>
        private MonitorGroup GetRunningMonitorGroupInfo(string monitorName)
        {
            try
            {
                return lstMonitorGroups.Where(item => item.Monitors.Contains(monitorName)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LOG.Warn("Not able to Get Running MonitorGroup Info : Reason : " + ex);
            }
            return null;
        }


        #region Public_Methods

        /// <summary>
        /// Only registers provider tasks; none is started here, because Notified starts each one
        /// when its provider is allowed. Returns false when CanRunMonitor fails, and true otherwise
        /// even if single monitors failed.
        /// </summary>
        public bool Start()
        {
            try
            {
                if (CanRunMonitor)
                {
                    foreach (var monitor in MonitorKeeper.Instance.Monitors)
                    {
                        var monitorName = $"{monitor?.Provider?.Name}";
                        if (string.IsNullOrEmpty(monitorName))
                        {
                            LOG.Debug($"[{monitor?.Provider?.Name}][{monitor?.Provider?.DataClassKey}] cannot be 'Null/Empty', skip loading..!!");
                            continue;
                        }

                        // A monitor without a group is skipped and gets no task, so Notified can
                        // never start it.
                        var monitorGroup = GetRunningMonitorGroupInfo(monitorName);

                        if (monitorGroup != null)
                        {
                            LOG.Debug($"Initializing controller for {monitorName}");
                            try
                            {
                                // The persistor is created here and captured by the task, so every
                                // run of that entry's task writes to this persistor.
                                var persistor = PersistorFactory.GetPacketPersistorForMonitor(monitorName, true);

                                // An existing entry for the key is kept as it is; a second Start
                                // adds only monitors not yet registered.
                                if (!_taskKeyValues.TryGetValue(monitor.DataClassKey, out var taskKeyValue))
                                {
                                    #region wrap provider into ProviderTask
                                    // The factory builds a cold task with its own cancellation
                                    // source; the values it captures are reused whenever a task is
                                    // built from this entry.
                                    taskKeyValue = new LazyFunc<MonitorGpV1ProviderTask>(() =>
                                    {
                                        var obj = new MonitorGpV1ProviderTask();
                                        obj.Provider = monitor.Provider;
                                        obj.TaskCancellationToken = new CancellationTokenSource();
                                        obj.ProviderStarted = false;
                                        obj.ProviderTask = new Task(() =>
                                        {
                                            RunMonitorProviders(monitorName, monitor, persistor, monitorGroup);
                                        }, obj.TaskCancellationToken.Token);

                                        return obj;
                                    });
                                    // Reading Value here runs the factory at once, only to obtain
                                    // the key from the provider.
                                    _taskKeyValues[taskKeyValue.Value.Provider.DataClassKey] = taskKeyValue;
                                    #endregion
                                }
                            }
                            catch (Exception ex)
                            {
                                LOG.Error($"Unable to process Setup() for monitor [{monitorName}]. Reason: {ex.Message}");
                            }
                        }
                    }

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LOG.Error($"Reason: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Closes each monitor and cancels its token, but keeps the entries; each loop clears its
        /// started flag itself when it ends. Errors for one monitor are logged and the rest are
        /// still stopped.
        /// </summary>
        public bool Stop()
        {
            try
            {
                LOG.Debug("Requesting monitors to Stop...");
                foreach (var monitor in MonitorKeeper.Instance.Monitors ?? Enumerable.Empty<Monitor>())
                {
                    try
                    {
                        LOG.Info($"[{monitor?.Provider?.Name}] stop called...");
                        monitor.MonitorGpType?.Close();

                        // Only tasks not already marked cancelled have their token cancelled.
                        if (_taskKeyValues.TryGetValue(monitor.DataClassKey, out var taskKeyValue)
                            && !taskKeyValue.Value.ProviderTask.IsCanceled
                        )
                        {
                            LOG.Info($"[{monitor?.Provider?.Name}] task Cancel called...");
                            taskKeyValue.Value.TaskCancellationToken?.Cancel();
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.Error($"Unable to process Close() for monitor [{monitor?.Provider?.Name}]. Reason: {ex.Message}");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LOG.Error($"Unable to process Close() Reason: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// For every registered provider asks the publisher whether it may collect: allowed and not
        /// started means clean samples, set up, refresh and start; not allowed but started means
        /// close, cancel and clean. Errors go to ctx.OnError per provider, and OnCompleted follows
        /// the loop.
        /// </summary>
        public void Notified(IPublisher<ProviderConfigResolverPublisher> publisher)
        {
            if (publisher == null)
            {
                return;
            }
            if (publisher is ProviderConfigResolverPublisher ctx)
            {
                try
                {
                    //config allowed providers
                    var programmeSetting = MonitorKeeper.Instance.AllowedProviders;

                    // Enumerating the concurrent dictionary while this loop writes entries back is
                    // allowed and does not throw.
                    foreach (var task in _taskKeyValues ?? Enumerable.Empty<KeyValuePair<string, LazyFunc<MonitorGpV1ProviderTask>>>())
                    {
                        try
                        {
                            var taskKeyValue = task.Value;
                            var provider = taskKeyValue.Value?.Provider;
                            if (provider == null)
                            {
                                continue;
                            }

                            var canRunProvider = ctx
                                .GetProviderAllowedToCollectData(
                                    provider,
                                    programmeSetting,
                                    out var message
                                );

                            LOG.Debug($"[{provider.Name}][{provider.DataClassKey}] can collect Data..?? :: [{canRunProvider}]");
                            LOG.Debug($"{message}");

                            if (canRunProvider)
                            {
                                if (!taskKeyValue.Value.ProviderStarted)
                                {
                                    CleanSamplesFolder(taskKeyValue?.Value?.Provider?.Name);

                                    MonitorKeeper.Instance[taskKeyValue?.Value?.Provider?.Name]
                                        .MonitorGpType
                                        .Setup();

                                    //update shared task..
                                    var refreshed = task.Value.Refresh();
                                    // The refreshed entry is stored before its task starts, so the
                                    // loop, which compares its task id with the stored entry,
                                    // finds itself registered.
                                    _taskKeyValues[task.Key] = refreshed;

                                    refreshed.Value.ProviderTask.Start();
                                    // Set after Start; a second notification before this line
                                    // would see the provider as not started.
                                    refreshed.Value.ProviderStarted = true;
                                    LOG.Debug($"[{taskKeyValue.Value.Provider.Name}] start successfully.");
                                }
                            }
                            else
                            {
                                if (taskKeyValue.Value.ProviderStarted)
                                {
                                    //stop all things
                                    MonitorKeeper.Instance[taskKeyValue?.Value?.Provider?.Name].MonitorGpType.Close();

                                    // Cancellation reaches the loop either at its next token check
                                    // or in its pending delay; the loop then also clears the flag
                                    // through UpdateProviderRunningFlag.
                                    taskKeyValue.Value.TaskCancellationToken.Cancel();
                                    taskKeyValue.Value.ProviderStarted = false;

                                    _taskKeyValues[task.Key] = taskKeyValue;

                                    CleanSamplesFolder(taskKeyValue?.Value?.Provider?.Name);
                                    LOG.Debug($"[{taskKeyValue.Value.Provider.Name}] stop successfully.");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ctx.OnError(this, ex);
                        }
                    }
                    ctx.OnCompleted(this);
                }
                catch (Exception ex)
                {
                    ctx.OnError(this, ex);
                }
            }
            else
            {
                LOG.Debug($"[{publisher?.Name}] is not type of '{typeof(ProviderConfigResolverPublisher).Name}'");
            }
        }

        #endregion

        /// <inheritdoc />
        public string Name => typeof(MonitorsOrchestrator).Name;


        /// <inheritdoc />
        public bool Load()
        {
            TransferRetryMonitorFolderFile();
            CreateMonitorHistoryFolder();
            // A null list means no monitorGroups configuration, which leads to deleting the whole
            // monitor data folder below.
            var monitorConfig = TaConfigurationFile.Instance.ReadList<MonitorGroup>("monitorGroups");

            if (monitorConfig != null)
            {
                // Prunes folders of monitors no longer configured before any monitor runs.
                CleanMonitorFolder(false, monitorConfig);

                if (MonitorKeeper.Instance.RunningMonitors > 0)
                {
                    if (monitorConfig != null && monitorConfig.Count > 0)
                    {
                        LOG.Info($"Loaded {MonitorKeeper.Instance.RunningMonitors} monitoring classes");
                        // Appends, so a second Load adds the groups again; lookups still take the
                        // first match.
                        lstMonitorGroups.AddRange(monitorConfig);
                    }
                    else
                    {
                        LOG.Info("No Monitor Groups configured. Monitors implementations wont be loaded.");
                    }
                }
                else
                {
                    LOG.Info("No monitoring classes were found");
                }
            }
            else
            {
                CleanMonitorFolder(true);
            }

            return true;
        }

        /// <summary>
        /// The timer's first transfer happens one hour after Load, then every hour because
        /// AutoReset is true.
        /// </summary>
        private void TransferRetryMonitorFolderFile()
        {
            var monitorFolderWatcher = new System.Timers.Timer(retryMonitorFolderTimer)
            {
                AutoReset = true,
                Enabled = true
            };

            monitorFolderWatcher.Elapsed += MonitorRetryFolderWatcher;
        }
        
        /// <summary>
        /// Pairs keys with values by index; a key with no matching value gets null, e.g. two keys
        /// with one value leave EndTime null. Duplicate keys make Dictionary.Add throw, which is
        /// not caught here.
        /// </summary>
        private Dictionary<string, object> SetValues(string[] keys, params object[] objValues)
        {
            Dictionary<string, object> dictValue = new Dictionary<string, object>();
            for (int i = 0; i < keys.Length; i++)
            {
                object value = null;
                try
                {
                    value = objValues[i];
                }
                catch { }
                dictValue.Add(keys[i], value);
            }
            return dictValue;
        }
    }
}
