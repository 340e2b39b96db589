/*
 * Singleton publisher that watches running copies of the installer process and tells its
 * subscribers when none with a verified signature is left or when the polling budget runs out.
 * Subscribers are added and removed through Attach and Detach under the shared static lock. Notify
 * starts one background task per subscriber, and each task calls that subscriber's Notified method
 * with this publisher. CheckRunningInstances reads its loop count and interval from the
 * configuration loaded by the static constructor, starts a polling task and returns without
 * waiting for it.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Commons.Configuration;
    using Commons.Interfaces;
    using Commons.Utils;
    using log4net;
    using Properties;

    /// <summary>
    /// TAI running instance publisher.
    /// </summary>
    public sealed class TaiRunningInstancePublisher : IPublisher<TaiRunningInstancePublisher>
    {
        /// <summary>
        /// The LOG
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(TaiRunningInstancePublisher));

        // ReSharper disable once RedundantDefaultMemberInitializer
        /// <summary>
        /// Object instance for thread lock
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// The ta cconfig
        /// </summary>
        // ReSharper disable once RedundantDefaultMemberInitializer
        private static readonly TaConfigurationFile _taConfig = null;

        // ReSharper disable once RedundantDefaultMemberInitializer
        /// <summary>
        /// For singleton instance
        /// </summary>
        private static TaiRunningInstancePublisher _instance = null;

        /// <summary>
        /// The process name
        /// </summary>
        private readonly string _processName = string.Empty;

        /// <summary>
        /// The observable collection for subscriber
        /// </summary>
        private readonly ObservableCollection<ISubscriber<TaiRunningInstancePublisher>> _subscriberCollection;

        /// <summary>
        /// Initializes static members of the <see cref="TaiRunningInstancePublisher" /> class.
        /// </summary>
        static TaiRunningInstancePublisher() { _taConfig = TaConfigurationFile.Instance; }

        /// <summary>
        /// Prevents a default instance of the <see cref="TaiRunningInstancePublisher"/> class from being created.
        /// </summary>
        private TaiRunningInstancePublisher()
        {
            // The same thread already holds this lock when this is called from Instance, and the
            // lock is re-entrant, so it does not deadlock.
            lock (_lock)
            {
                _subscriberCollection = new ObservableCollection<ISubscriber<TaiRunningInstancePublisher>>();
                // GetProcessesByName expects a name without an extension, so only the bare file
                // name of the installer executable is kept.
                _processName = Path.GetFileNameWithoutExtension(TouchpointAnalyticsClientConstants.InstallerExeName);
            }
        }

        /// <summary>
        /// Gets a collection of subscriber.
        /// </summary>
        /// <value>
        /// The subscriber collection.
        /// </value>
        public ReadOnlyCollection<ISubscriber<TaiRunningInstancePublisher>> SubscriberCollection
        {
            get
            {
                ObservableCollection<ISubscriber<TaiRunningInstancePublisher>> subscriberCol = _subscriberCollection;
                // Returns a copy, so later calls to Attach or Detach do not change a list a caller
                // is already holding.
                return subscriberCol?.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the name of the publisher.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get { return "TaiRunningInstancePublisher"; } }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static TaiRunningInstancePublisher Instance
        {
            get
            {
                // Creation and lookup share one lock, so concurrent first calls still end up with
                // a single instance.
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new TaiRunningInstancePublisher();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Attach new subscriber.
        /// </summary>
        /// <param name="subscriber">The subscriber.</param>
        /// <exception cref="System.ArgumentNullException">Value can't be null</exception>
        public void Attach(ISubscriber<TaiRunningInstancePublisher> subscriber)
        {
            lock (_lock)
            {
                if (subscriber == null)
                {
                    // Null is refused here, which is why Notify and Detach never meet a null entry
                    // added through this method.
                    throw new ArgumentNullException("Value can't be null");
                }

                // Duplicates are ignored; Contains decides sameness with the subscriber's own
                // equality.
                if (!_subscriberCollection.Contains(subscriber)) { LOG.Info($"Adding '{subscriber.Name}' in subscriber(s) collection"); _subscriberCollection.Add(subscriber); }
            }
        }

        /// <summary>
        /// Detach exciting subscriber.
        /// </summary>
        /// <param name="subscriber">The subscriber.</param>
        public void Detach(ISubscriber<TaiRunningInstancePublisher> subscriber)
        {
            lock (_lock)
            {
                // A subscriber that is not attached, including null, is silently ignored.
                if (_subscriberCollection.Contains(subscriber))
                {
                    LOG.Debug($"Detach '{subscriber.Name}'");
                    _subscriberCollection.Remove(subscriber);
                }
            }
        }

        /// <summary>
        /// Notify attached subscribers.
        /// </summary>
        public void Notify()
        {
            LOG.Debug("Notifying subscriber.....");
            // Iterates the live collection, not a SubscriberCollection copy.
            var subscribers = _subscriberCollection ?? Enumerable.Empty<ISubscriber<TaiRunningInstancePublisher>>();

            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (ISubscriber<TaiRunningInstancePublisher> subscriber in subscribers)
            {
                if (subscriber != null)
                {
                    try
                    {
                        // Each subscriber runs on its own task, so a slow subscriber does not hold
                        // up the others and Notify returns before any of them finish.
                        Task.Run(() =>
                        {
                            LOG.Debug("Updating " + subscriber.Name);
                            subscriber.Notified(this);
                        });
                    }
                    catch (TaskCanceledException ex)
                    {
                        LOG.Info($"TaskCanceledException of Notify.Error :: {ex}");
                    }
                    catch (Exception ex)
                    {
                        LOG.Info($"Exception of Notify.Error :: {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Fire event when notification completed.
        /// </summary>
        /// <param name="subscriber">The subscriber.</param>
        public void OnCompleted(ISubscriber<TaiRunningInstancePublisher> subscriber)
        {
            LOG.Debug("OnCompleted trigger for :: '" + subscriber?.Name + "'");
        }

        /// <summary>
        /// Check running instances contineously and close process if passed.
        /// </summary>
        public void CheckRunningInstances()
        {
            try
            {
                // A missing loop count defaults to 10; the post-decrement test below then allows
                // 11 passes, for loopCount values 10 down to 0.
                var loopCount = _taConfig.ReadInt("service.clientScheduling.loopCount") ?? 10;

                // The text must be exactly hours, minutes and seconds, so "00:00:30" gives 30
                // seconds; any other or missing value falls back to two minutes.
                if (!TimeSpan.TryParseExact(_taConfig.ReadString("service.clientScheduling.sleepTimeSpan"), @"hh\:mm\:ss", null, out TimeSpan sleepTimeSpan))
                {
                    sleepTimeSpan = new TimeSpan(0, 0, 2, 0);
                }

                // Records whether the loop already notified, so subscribers are told once per call
                // rather than again after the loop.
                bool subscriberNotified = false;
                // The task is not awaited, so the method returns at once and polling runs in the
                // background.
                var sometask = Task.Run(async () =>
                {
                    while (loopCount-- >= 0)
                    {
                        try
                        {
                            int count = 0;
                            // The list is fetched once per pass and then both counted for the log
                            // and walked below.
                            var processes = Process.GetProcessesByName(_processName);
                            // this is even an expensive operation compared to Count() for IEnumerable so doing single time process listing and doing count as well as for each.
                            LOG.Debug($"'{processes?.Count() ?? 0}' running instance found of process '{_processName}'");

                            foreach (var subProcess in processes ?? Enumerable.Empty<Process>())
                            {
                                try
                                {
                                    // Reading a process's main module can throw, for example when
                                    // access is denied; such a process is logged below and not
                                    // counted.
                                    var exeToStart = subProcess.MainModule.FileName;
                                    var fileInfo = new FileInfo(exeToStart);
                                    if (fileInfo.Exists)
                                    {
                                        // Only processes whose executable exists on disk and
                                        // passes this signature check count as running instances.
                                        if (SecurityUtils.VerifyFileSignature(fileInfo, "ltIeoabx6sZpCYtMVqVijvLX1V5z13IUSHfe0f+k9Ugu4Oe831hjLbAgZytxD/QcC6VXJRphRf8TaXgeKUMHKQ=="))
                                        {
                                            LOG.Debug("Digital signature verified :: '" + exeToStart + "'");
                                            count++;
                                        }
                                        else
                                        {
                                            LOG.Debug("Digital signature not verified :: '" + exeToStart + "'");
                                        }
                                    }
                                    else
                                    {
                                        LOG.Debug($"File '{exeToStart}' is not found.");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LOG.Debug($"Exception :: '{subProcess.ProcessName}'.Error :: {ex}");
                                }
                            }

                            // Zero verified instances ends polling early with a notification, for
                            // example on the first pass if none is running.
                            if (count == 0)
                            {
                                subscriberNotified = true;
                                Notify();
                                break;
                            }

                            // A pass that finds at least one verified instance waits for the
                            // configured interval before looking again.
                            await Task.Delay(sleepTimeSpan);
                        }
                        catch (Exception ex)
                        {
                            // An exception in a pass is logged and the loop moves on to the next
                            // pass.
                            LOG.Debug($"TAI-Process exception :: {ex}");
                        }
                    }

                    // Reached when the passes run out while verified instances are still found, so
                    // subscribers are still told once.
                    if (!subscriberNotified)
                    {
                        Notify();
                    }
                });
            }
            catch (TaskCanceledException ex)
            {
                // These handlers only cover starting the task and reading configuration; the
                // polling itself runs after this method has returned.
                LOG.Info($"TaskCanceled of CheckRunningInstances.Error :: {ex}");
            }
            catch (Exception ex)
            {
                LOG.Info($"Exception of CheckRunningInstances.Error :: {ex}");
            }
        }
    }
}
