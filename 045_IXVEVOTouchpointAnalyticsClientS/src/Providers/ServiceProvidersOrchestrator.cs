/*
 * Runs service provider modules on a repeating interval, starting and stopping each one as
 * configuration notifications allow. Load fills the provider list. Start builds one unstarted task
 * per distinct DataClassKey into a shared concurrent dictionary. Notified, driven by a
 * ProviderConfigResolverPublisher, starts or closes each task depending on whether its provider
 * may collect data. A started task hands off to a pool loop that calls the module's Run once per
 * configured interval and skips runs while a TouchpointAnalyticsClient process exists; the task
 * Ids kept in the dictionary let that loop and its cleanup tell whether a refresh has replaced
 * them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces.Monitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Providers
{
    internal class ServiceProvidersOrchestrator : ISubscriber<ProviderConfigResolverPublisher>, IServiceMonitorOrchestrator
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ServiceProvidersOrchestrator));
        private static readonly IEventLog _loggingWrapper = EventLogManager.GetEventLogWrapper(typeof(ServiceProvidersOrchestrator));
        /// <summary>
        /// Null until Load runs; Start returns false while it is null or empty, so Load must come
        /// first.
        /// </summary>
        private List<Provider> _providers;
        private readonly ServiceProvidersLoader _providersLoader;
        /// <summary>
        /// Set only by a successful Start and cleared by Stop, so Stop does nothing unless a Start
        /// succeeded since the last Stop.
        /// </summary>
        private bool m_isStarted;
        /// <summary>
        /// Holds one entry per provider DataClassKey. Notified replaces values when it refreshes a
        /// task, and the ProviderTask Id stored here tells a running loop whether it is still the
        /// current one.
        /// </summary>
        private readonly ConcurrentDictionary<string, LazyFunc<ServiceProviderTask>> _taskKeyValues;

        public string Name { get { return typeof(ServiceProvidersOrchestrator).Name; } }

        public ServiceProvidersOrchestrator()
        {
            _taskKeyValues = new ConcurrentDictionary<string, LazyFunc<ServiceProviderTask>>();
            _providersLoader = new ServiceProvidersLoader();
        }

        /// <summary>
        /// Replaces the provider list under the object lock and returns true only when at least one
        /// provider was loaded; any exception is written to the Windows event log and log4net and
        /// yields false.
        /// </summary>
        public bool Load()
        {
            try
            {
                lock (this)
                {
                    _providers = _providersLoader.LoadProviders();
                    LOG.InfoFormat("Loaded {0} service provider", _providers.Count);

                    if (_providers.Count == 0)
                    {
                        LOG.Info("No provider has a service component");
                        return false;
                    }

                    LOG.InfoFormat($"Initializing controllers...");
                    return true;
                }
            }
            catch (Exception e)
            {
                var message = "Exception while collecting SystemStateMonitor sample(s).Error : " + e.Message;
                _loggingWrapper.LogWindowsEventError(message, WindowsEventCodes.ServiceMonitorErrorInLoad);
                LOG.Error(message);
                return false;
            }
        }

        /// <summary>
        /// Creates, but does not start, one ServiceProviderTask per non-null provider; the tasks
        /// start later in Notified, once the publisher allows the provider to collect data.
        /// </summary>
        public bool Start()
        {
            try
            {
                lock (this)
                {
                    if (_providers == null) return false;

                    if (_providers.Count == 0) return false;

                    LOG.InfoFormat("Starting Task");

                    foreach (var provider in _providers)
                    {
                        if (provider == null) continue;

                        LazyFunc<ServiceProviderTask> serviceProviderTask = null;

                        // A key already present is skipped, so a second provider with the same
                        // DataClassKey gets no task, and entries kept after Stop are left as they
                        // are.
                        if (!_taskKeyValues.ContainsKey(provider.DataClassKey))
                        {
                            serviceProviderTask = new LazyFunc<ServiceProviderTask>(() =>
                            {
                                var providerTask = new ServiceProviderTask
                                {
                                    TaskCancellationToken = new CancellationTokenSource(),
                                    ProviderStarted = false,
                                    Provider = provider,
                                };

                                // The task stays unstarted here; RunServiceModule first runs when
                                // Notified calls Start on it.
                                providerTask.ProviderTask = new Task(() =>
                                {
                                    RunServiceModule(provider);

                                }, providerTask.TaskCancellationToken.Token);

                                return providerTask;
                            });

                            _taskKeyValues[serviceProviderTask.Value.Provider.DataClassKey] = serviceProviderTask;

                        }
                    }

                    m_isStarted = true;
                    return true;
                }
            }
            catch (Exception e)
            {
                var message = "Exception in Start() ServiceProvidersOrchestrator.Error : " + e.Message;
                _loggingWrapper.LogWindowsEventError(message, WindowsEventCodes.ServiceMonitorErrorInStart);
                LOG.Error(message);
                return false;
            }
        }

        /// <summary>
        /// Runs without the object lock and closes each module and cancels each token, so running
        /// loops end at their current wait; entries stay in the dictionary, and a failure on one
        /// entry is only logged at debug level before the next is handled.
        /// </summary>
        public bool Stop()
        {
            if (!m_isStarted) return false;
            m_isStarted = false;

            // _providers cannot be null here, because m_isStarted is only set by a Start that
            // found providers.
            if (_providers.Count == 0) return true;

            foreach (var serviceProviderTaskKeyValuePair in _taskKeyValues)
            {
                try
                {
                    if (serviceProviderTaskKeyValuePair.Value.Value == null) continue;

                    serviceProviderTaskKeyValuePair.Value.Value.Provider?.ServiceModule?.Close();
                    serviceProviderTaskKeyValuePair.Value.Value.TaskCancellationToken?.Cancel();
                }
                catch (Exception e)
                {
                    LOG.Debug($"Error :: {e}");
                }
            }

            return true;
        }

        /// <summary>
        /// Reconciles every entry with the publisher's verdict. An allowed provider that is not
        /// started gets a refreshed task, Setup and Start. A disallowed provider that is started
        /// gets Close and a cancelled token. An error on one entry goes to OnError and the loop
        /// goes on, and OnCompleted follows the loop.
        /// </summary>
        public void Notified(IPublisher<ProviderConfigResolverPublisher> publisher)
        {
            lock (this)
            {
                if (publisher == null) return;

                var providersAvailableValue = _providersLoader.GetProvidersAvailableValue();

                if (publisher is ProviderConfigResolverPublisher providerConfigResolverPublisher)
                {
                    try
                    {
                        // Assigning into _taskKeyValues inside this loop is allowed because a
                        // ConcurrentDictionary enumerator does not throw when the dictionary
                        // changes.
                        foreach (var serviceProviderTaskKeyValuePair in _taskKeyValues)
                        {
                            try
                            {
                                var serviceProviderTask = serviceProviderTaskKeyValuePair.Value;

                                var provider = serviceProviderTask.Value.Provider;

                                if (provider == null) continue;
                                var providerAllowedToCollectData = providerConfigResolverPublisher.GetProviderAllowedToCollectData(provider, providersAvailableValue, out var sb);

                                LOG.Debug($"[{provider.Name}][{provider.DataClassKey}] allowed to collect data..?? :: [{providerAllowedToCollectData}]");
                                LOG.Debug(sb);

                                if (providerAllowedToCollectData)
                                {
                                    if (!serviceProviderTask.Value.ProviderStarted)
                                    {
                                        //Update Task values
                                        var refSpt = serviceProviderTask.Refresh();

                                        // Setup Provider
                                        serviceProviderTask.Value.Provider.ServiceModule.Setup(serviceProviderTask.Value.Provider);
                                        // The refreshed wrapper is stored before its task starts,
                                        // so the Id check in RunServiceModule finds this task as
                                        // the current one and runs the loop.
                                        _taskKeyValues[serviceProviderTaskKeyValuePair.Key] = refSpt;
                                        refSpt.Value.ProviderTask.Start();
                                        refSpt.Value.ProviderStarted = true;
                                    }
                                }
                                else
                                {
                                    // A provider that is not running has nothing to close, so the
                                    // entry is left untouched.
                                    if (!serviceProviderTask.Value.ProviderStarted) continue;

                                    //Close Provider
                                    serviceProviderTask.Value.Provider.ServiceModule.Close();
                                    serviceProviderTask.Value.TaskCancellationToken.Cancel();
                                    serviceProviderTask.Value.ProviderStarted = false;

                                    _taskKeyValues[serviceProviderTaskKeyValuePair.Key] = serviceProviderTask;
                                }

                            }
                            catch (Exception e)
                            {
                                providerConfigResolverPublisher.OnError(this, e);
                            }
                        }

                        providerConfigResolverPublisher.OnCompleted(this);
                    }
                    catch (Exception ex)
                    {
                        providerConfigResolverPublisher.OnError(this, ex);
                    }
                }
                else
                {
                    LOG.Debug("[" + publisher?.Name + "] is not type of '" + typeof(ProviderConfigResolverPublisher).Name + "'");
                }
            }
        }

        /// <summary>
        /// True when any process with exactly this name exists.
        /// </summary>
        private bool ClientIsRunning()
        {
            return Process.GetProcessesByName("TouchpointAnalyticsClient").Length > 0;
        }

        /// <summary>
        /// Runs as the body of a provider task but only schedules the real work: it starts an async
        /// loop on the thread pool and returns, so the provider task itself finishes at once.
        /// Because Notified holds the object lock while starting the task, the scheduling here
        /// waits until Notified releases it.
        /// </summary>
        private void RunServiceModule(Provider provider)
        {
            // The provider task that runs this call, read before the loop moves to the pool.
            var ownTaskId = Task.CurrentId;
            lock (this)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        TaConfigurationFile configInstance = TaConfigurationFile.Instance;
                        // The interval is read per provider name each time a loop starts and
                        // treated as seconds; a sampleFrequency of 30 gives delayMs 30000.
                        var collectionInterval = configInstance.ReadInt("service.providers." + provider.Name + ".sampleFrequency");

                        int delayMs = (int)collectionInterval * 1000;

                        // Looks up the task by key; when a newer task has replaced this call's
                        // one, that task runs its own loop and this one ends at once.
                        if (!_taskKeyValues.TryGetValue(provider.DataClassKey, out var serviceProviderTask)) return;
                        if (serviceProviderTask?.Value == null || serviceProviderTask.Value.ProviderTask.Id != ownTaskId) return;

                        // Each pass runs the module once and then waits delayMs; cancelling the
                        // token ends the current wait early and this condition then ends the loop.
                        while (!serviceProviderTask.Value.TaskCancellationToken.Token.IsCancellationRequested)
                        {
                            try
                            {
                                // While the client process runs, a pass only waits one interval
                                // and checks again, so no sample is taken.
                                if (ClientIsRunning())
                                {
                                    await Task.Delay(delayMs, serviceProviderTask.Value.TaskCancellationToken.Token);
                                    continue;
                                }

                                LOG.DebugFormat("Running service provider {0}", provider.Name);
                                var start1 = DateTime.Now;
                                // Locking on the provider keeps Run from overlapping other code
                                // that locks the same provider object.
                                lock (provider)
                                    provider.ServiceModule.Run();

                                var diff1 = (DateTime.Now - start1).TotalMilliseconds;
                                LOG.DebugFormat("Service provider {0} took {1}ms", provider.Name, diff1);
                                // Runs longer than one second are flagged: 1500 ms logs a warning,
                                // 800 ms only the debug line.
                                if (diff1 > 1000)
                                    LOG.WarnFormat("Provider {0} is doing too much work", provider.Name);
                            }
                            catch (Exception ex)
                            {
                                // A failing Run is logged with its stack trace, and the loop still
                                // waits and retries on the next pass.
                                LOG.WarnFormat("Exception while running provider {0}: {1}", provider.Name,
                                    ex.StackTrace);
                            }

                            try
                            {
                                await Task.Delay(delayMs, serviceProviderTask.Value.TaskCancellationToken.Token);
                            }
                            catch (TaskCanceledException te)
                            {
                                // Cancellation during the wait lands here; the while condition
                                // then sees the cancelled token and the loop ends.
                                LOG.Debug($"TaskCanceledException :: {te}");
                            }
                            catch (Exception ex)
                            {
                                LOG.Debug($"Exception :: {ex}");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LOG.Debug($"Exception :: {e}");
                    }

                    // Reached whether the loop ended by cancellation or failed, so that a later
                    // Notified can start the provider again.
                    UpdateProviderRunningFlag(provider, ownTaskId);
                });
            }
        }

        /// <summary>
        /// Clears ProviderStarted so a later Notified that allows the provider refreshes its task
        /// and starts it; any exception here is swallowed.
        /// </summary>
        private void UpdateProviderRunningFlag(Provider provider, int? ownTaskId)
        {
            try
            {
                if (provider == null) return;
                LOG.Debug("Update running status of [" + provider?.Name + "] to [FALSE]");

                // Looks up by key; if a refresh replaced the entry meanwhile, the newer task keeps
                // its flag.
                if (_taskKeyValues.TryGetValue(provider.DataClassKey, out var serviceProviderTask))
                {
                    if (serviceProviderTask == null || serviceProviderTask.Value.ProviderTask.Id != ownTaskId) return;
                    serviceProviderTask.Value.ProviderStarted = false;
                    _taskKeyValues[provider.DataClassKey] = serviceProviderTask;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
