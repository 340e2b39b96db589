using System;
using log4net;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces.Monitor;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Handler.Monitor
{
    /// <summary>
    /// Holds the attached orchestrators, runs their Load and Start steps as tasks, waits for those
    /// tasks, and then tells the config publisher to notify its subscribers.
    /// </summary>
    public sealed class ServiceMonitorOrchestratorImpl
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ServiceMonitorOrchestratorImpl));

        /// <summary>
        /// The lock is static, so operations are serialized across all instances, not only within
        /// one.
        /// </summary>
        private static readonly object _opsMutex = new object();

        private readonly IList<IServiceMonitorOrchestrator> _orchestrators;

        private readonly LazyFunc<ProviderConfigResolverPublisher> _configResolverLazyFunc;

        private readonly List<Task> _serviceProviderTasks;

        private readonly CancellationTokenSource _cTokenSource;

        public ServiceMonitorOrchestratorImpl() : this(new CancellationTokenSource()) { }

        public ServiceMonitorOrchestratorImpl(CancellationTokenSource cTokenSource)
        {
            _cTokenSource = cTokenSource ?? new CancellationTokenSource();

            _orchestrators = new List<IServiceMonitorOrchestrator>();

            _serviceProviderTasks = new List<Task>();

            _configResolverLazyFunc = new LazyFunc<ProviderConfigResolverPublisher>(() => ProviderConfigResolverPublisher.Instance);
        }

        /// <summary>
        /// An abstraction to attach new go-orchestrator normally monitor, state or engagement etc, expect orchestrator
        /// should return configurable instance state and config to further communicate and use in SmartSupport. 
        /// It abstracts the requirement of calling Smart-Support method synchronously, make it generic 
        /// such that any orchestrator can be attached. Remember orchestrator must implement [IServiceMonitorOrchestrator] and [ISubscriber]
        /// contract.
        /// </summary>
        public void AttachOrchestrator(IServiceMonitorOrchestrator monitorGporchestrator)
        {   
            lock (_opsMutex)
            {
                // Orchestrators that do not also subscribe to the config publisher are silently
                // ignored.
                if (monitorGporchestrator is ISubscriber<ProviderConfigResolverPublisher> monitorSubscriber)
                {
                    _orchestrators.Add(monitorGporchestrator);

                    _configResolverLazyFunc.Value.Attach(monitorSubscriber);
                }
            }
        }

        /// <summary>
        /// All attached orchestrator and subscriber are cleared if do not required any more or
        /// before detaching monitor orchestrator and SmartSupport orchestrator this method should 
        /// be called.
        /// </summary>
        public void DetachAllOrchestrator()
        {
            lock (_opsMutex)
            {
                LOG.Debug($"Requesting to detach [{_orchestrators?.Count}] Orchestrators");

                _orchestrators?.Clear();

                // The subscriber list is copied first because Detach changes the collection while
                // it is being enumerated. This also removes subscribers that were attached by
                // other instances of the singleton publisher.
                var subscriberList = _configResolverLazyFunc.Value.SubscriberCollection?.ToList() ?? new List<ISubscriber<ProviderConfigResolverPublisher>>();

                foreach (var subscriber in subscriberList ?? Enumerable.Empty<ISubscriber<ProviderConfigResolverPublisher>>())
                {
                    try
                    {
                        _configResolverLazyFunc.Value.Detach(subscriber);
                    }
                    catch (Exception e)
                    {
                        LOG.Debug($"Error in DetachAllOrchestrator, Exception :: [{e}]");
                    }
                }
            }
        }


        /// <summary>
        /// Load all orchestrator and start load task and after completion start. Upon called it will 
        /// be blocked for now, victim thread is non-background as of now [monitoring].
        /// </summary>
        public void LoadAndStartOrchestrator()
        {
            lock (_opsMutex)
            {
                int totalOrchestrator = _orchestrators?.Count ?? 0;

                LOG.Debug($"[{totalOrchestrator}] orchestrators found to load.");

                if (totalOrchestrator <= 0)
                {
                    LOG.Debug("Skip Orchestrator loading..!!");
                    return;
                }

                foreach (IServiceMonitorOrchestrator orchestrator in _orchestrators)
                {
                    if (orchestrator != null)
                    {
                        try
                        {
                            // Load and Start run in order on one task. Start runs even when Load
                            // returns false.
                            Task orchestratorTask = Task.Run(() =>
                            {
                                bool isLoaded = orchestrator.Load();
                                LOG.Debug($"[{orchestrator.Name}] orchestrator load successfully..?? :: [{isLoaded}]");

                                bool isStarted = orchestrator.Start();
                                LOG.Debug($"[{orchestrator.Name}] orchestrator start successfully..?? :: [{isStarted}]");
                            });

                            _serviceProviderTasks.Add(orchestratorTask);
                        }
                        catch (TaskCanceledException tcex)
                        {
                            LOG.Debug($"TaskCanceledException :: [{orchestrator?.Name}] {tcex}");
                        }
                        catch (Exception ex)
                        {
                            LOG.Debug($"Warning :: [{orchestrator?.Name}] {ex}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wait all attached and started orchestrator and then notify SmartSupport orchestrator do not call
        /// before starting all orchestrator else race condition may occur. In that case this method will
        /// be blocked.
        /// </summary>
        public void WaitOrchestratorTaskAndNotify()
        {
            lock (_opsMutex)
            {
                try
                {
                    if (_serviceProviderTasks != null && _serviceProviderTasks.Count > 0)
                    {
                        if (!_cTokenSource.IsCancellationRequested)
                        {
                            // Blocks while holding the static lock. When cancelled, WaitAll
                            // throws, and the exception is caught below, so Notify is skipped.
                            try
                            {
                                Task.WaitAll(_serviceProviderTasks.ToArray(), _cTokenSource.Token);
                            }
                            catch (AggregateException aex)
                            {
                                // Every task has finished; one failed orchestrator does not keep the others from being notified.
                                LOG.Debug($"Orchestrator task failed in ServiceMonitorOrchestratorImpl::WaitOrchestratorTaskAndNotify, Error :: {aex}");
                            }
                        }
                        else
                        {
                            // Cancellation requested, just throw the exception
                            _cTokenSource.Token.ThrowIfCancellationRequested();
                        }
                    }

                    // The switch is turned on only after every task has finished, so subscribers
                    // are not notified before their orchestrators have loaded.
                    _configResolverLazyFunc.Value.NotifySwitch = true;

                    _configResolverLazyFunc.Value.Notify();
                }
                catch (OperationCanceledException ocex)
                {
                    LOG.Debug($"OperationCanceledException in  ServiceMonitorOrchestratorImpl::WaitOrchestratorTaskAndNotify, Error :: {ocex}");
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Exception in  ServiceMonitorOrchestratorImpl::WaitOrchestratorTaskAndNotify, Error :: {ex}");
                }
            }
        }

      
        /// <summary>
        /// Last of all stop orchestrator method to stop all orchestrator in manner fashion of stop, intended to 
        /// run when stop requested by process caller.
        /// </summary>
        public void StopOrchestrator()
        {
            // Not under the lock. It stops each orchestrator in turn, and one failing does not
            // prevent the others from stopping.
            try
            {
                int totalOrchestrator = _orchestrators?.Count ?? 0;

                LOG.Debug($"[{totalOrchestrator}] orchestrators found to load.");

                if (totalOrchestrator <= 0)
                {
                    LOG.Debug("Skip Orchestrator Stop..!!");
                    return;
                }

                foreach (IServiceMonitorOrchestrator orchestrator in _orchestrators)
                {
                    if (orchestrator != null)
                    {
                        try
                        {
                            try
                            {
                                LOG.Debug($"Requesting to stop [" + orchestrator.Name + "] orchestrator");

                                bool isStarted = orchestrator.Stop();
                                LOG.Debug($"[{orchestrator.Name}] orchestrator Stop successfully..?? :: [{isStarted}]");
                            }
                            catch (Exception ex)
                            {
                                LOG.Debug($"{ex}");
                            }
                        }
                        catch (TaskCanceledException tcex)
                        {
                            LOG.Debug($"TaskCanceledException :: [{orchestrator?.Name}] {tcex}");
                        }
                        catch (Exception ex)
                        {
                            LOG.Debug($"Warning :: [{orchestrator?.Name}] {ex}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug(ex);
            }

            // Detaching happens after every Stop call, even when stopping threw.
            try 
            { 
                // Last to detach all orchestrator
                DetachAllOrchestrator();

                LOG.Debug("StopOrchestratorTask executed successfully.");
            }
            catch (Exception ex)
            {
                LOG.Debug($"Exception :: {ex}");
            }
        }
    }
}
