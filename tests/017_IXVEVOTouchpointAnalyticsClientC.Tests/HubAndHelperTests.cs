/*
 * Exercises the orchestrator hub and the provider gate it notifies through, the check on assembly
 * signatures, timing after restart, the PnP event watchers, detaching during a notification, and
 * the deployer helper. In the hub tests, orchestrators defined here are attached to
 * ServiceMonitorOrchestratorImpl, which loads and starts them and then notifies them through
 * ProviderConfigResolverPublisher. The orchestrator then asks that publisher whether each provider
 * may collect, using availability read from the installed config. The watcher tests depend on the
 * WMI repository that TestCloud writes, whose creation event carries a PnP device ID.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler.Monitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces.Monitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Commons.PnpMonitor.Helper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Tests
{
    [Collection("TestCloud")]
    public class HubAndHelperTests
    {

        /// <summary>An orchestrator as the service's are: asks the gate for each of its providers.</summary>
        private sealed class TestOrchestrator : IServiceMonitorOrchestrator, ISubscriber<ProviderConfigResolverPublisher>
        {
            /// <summary>
            /// The calls the hub makes, in arrival order; the test compares the whole sequence.
            /// </summary>
            public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
            /// <summary>
            /// The gate's answer for each provider, keyed by lower-case provider name.
            /// </summary>
            public readonly ConcurrentDictionary<string, bool> Allowed = new ConcurrentDictionary<string, bool>();

            public string Name => "TestOrchestrator";

            public bool Load() { Calls.Enqueue("Load"); return true; }

            public bool Start() { Calls.Enqueue("Start"); return true; }

            public bool Stop() { Calls.Enqueue("Stop"); return true; }

            /// <summary>
            /// Builds an availability map from service.providers in the installed config, asks the
            /// resolver about three providers with their data classes, then reports completion back
            /// to it.
            /// </summary>
            public void Notified(IPublisher<ProviderConfigResolverPublisher> publisher)
            {
                Calls.Enqueue("Notified");
                var available = new ConcurrentDictionary<string, bool>();
                // Names are lower-cased so the keys match the lower-case names asked about below,
                // whatever case the config uses.
                foreach (var provider in JObject.FromObject(TaConfigurationFile.Instance.ReadObject("service.providers")))
                    available[provider.Key.ToLower()] = (bool)provider.Value["available"];
                var resolver = (ProviderConfigResolverPublisher)publisher;
                // Each provider tests one reason. Battery is available and 7.2 is in the manifest.
                // Camera's 7.58 is in the manifest, but camera is unavailable. Audio is available,
                // but 9.9 belongs to another app.
                foreach (var provider in new Dictionary<string, string> { { "battery", "7.2" }, { "camera", "7.58" }, { "audio", "9.9" } })
                    Allowed[provider.Key] = resolver.GetProviderAllowedToCollectData(new ProviderDataCollector(provider.Key, new DataClassKey(provider.Value)), available, out _);
                resolver.OnCompleted(this);
            }
        }

        [Fact]
        public void HubLoadsStartsNotifiesAndStopsItsOrchestrators()
        {
            // The manifest supplies the data classes the gate allows for the device.
            TestCloud.LoadSmartSupportManifest();
            var orchestrator = new TestOrchestrator();
            var hub = new ServiceMonitorOrchestratorImpl();

            hub.AttachOrchestrator(orchestrator);
            hub.LoadAndStartOrchestrator();
            // Waits for the load and start work before notifying, so Notified comes after Start.
            hub.WaitOrchestratorTaskAndNotify();

            // The sequence shows that Load, Start and Notified each ran once, in that order.
            Assert.Equal(new[] { "Load", "Start", "Notified" }, orchestrator.Calls);
            Assert.True(orchestrator.Allowed["battery"]);
            Assert.False(orchestrator.Allowed["camera"]);   // not available in the config
            Assert.False(orchestrator.Allowed["audio"]);    // data class not in the device's entitlements

            hub.StopOrchestrator();
            Assert.Equal("Stop", orchestrator.Calls.Last());
            // Stopping also removes the orchestrator from the resolver's subscribers.
            Assert.DoesNotContain(orchestrator, ProviderConfigResolverPublisher.Instance.SubscriberCollection);
        }

        [Fact]
        public void UnsignedAssemblyIsNotLoaded()
        {
            // The test server's own assembly is copied under a provider-like file name, and the
            // loader must refuse it and return null.
            string copy = Path.Combine(TestCloud.Root, "UnsignedProvider.dll");
            File.Copy(typeof(TouchpointCloud.TouchpointCloudServer).Assembly.Location, copy, true);

            Assert.Null(AssemblyHelper.LoadHPSignedFrom(copy));
        }

        [Fact]
        public void CollectionWaitsAfterRestartForTheListedProviders()
        {
            // The first field of /proc/uptime is the number of seconds since boot. Invariant
            // culture keeps the '.' decimal parsing independent of the locale.
            double uptime = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
            var helper = new DeviceInformationHelper();

            // Five seconds either way covers the time between the two reads.
            Assert.InRange(helper.GetDeviceUpTime().TotalSeconds, uptime - 5, uptime + 5);
            // Battery is in dataCollector.providerAllowed with an elapsedTime of 3650 days, so it
            // must wait, while audio is not listed. Because the lookup uses a capital B, it must
            // match names regardless of case.
            Assert.False(helper.CanCollectDataOnRestartOrResume("Battery"));
            Assert.True(helper.CanCollectDataOnRestartOrResume("audio"));
        }

        [Fact]
        public void PnPWatcherDeliversDeviceEventsToItsHandler()
        {
            // The WQL query polls every two seconds for newly created PnP entities.
            var watcher = new Win32PnPDeviceEventWatcher("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            // Starting before any handler is registered throws.
            Assert.Throws<EventNotRegisterException>(() => watcher.StartEvent());

            var arrived = new ManualResetEventSlim();
            string deviceId = null;
            EventArrivedEventHandler handler = (sender, e) =>
            {
                // TargetInstance is an embedded object, and its DeviceID comes from the creation
                // event in the test WMI repository.
                deviceId = (string)((ManagementBaseObject)e.NewEvent["TargetInstance"])["DeviceID"];
                arrived.Set();
            };
            Assert.True(watcher.RegisterEvent(handler));
            Assert.True(watcher.StartEvent());

            // Ten seconds leaves room for several two-second polls.
            Assert.True(arrived.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(@"USB\VID_0001", deviceId);
            Assert.True(watcher.StopEvent());
            Assert.True(watcher.UnRegisterEvent(handler));
            watcher.Dispose();
        }

        /// <summary>
        /// Counts deliveries, using Interlocked so the count stays exact if events arrive on
        /// another thread.
        /// </summary>
        private sealed class EventCounter
        {
            public int Count;
            public readonly ManualResetEventSlim Arrived = new ManualResetEventSlim();

            public void OnEvent(object sender, EventArrivedEventArgs e)
            {
                Interlocked.Increment(ref Count);
                Arrived.Set();
            }
        }

        [Fact]
        public void PnPWatcherUnregistersAHandlerGivenAsAMethodGroup()
        {
            var watcher = new Win32PnPDeviceEventWatcher("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            var removed = new EventCounter();
            var kept = new EventCounter();
            // Each method-group conversion makes a new delegate, so the unregister must match on
            // target and method and not on delegate instance.
            watcher.RegisterEvent(removed.OnEvent);
            watcher.UnRegisterEvent(removed.OnEvent);
            watcher.RegisterEvent(kept.OnEvent);
            Assert.True(watcher.StartEvent());

            // Waiting for the kept handler gives the event time to reach both, so the zero count
            // below shows the removed handler was not called.
            Assert.True(kept.Arrived.Wait(TimeSpan.FromSeconds(10)));
            watcher.StopEvent();
            watcher.Dispose();
            Assert.Equal(0, removed.Count);
        }

        private sealed class FailingOrchestrator : IServiceMonitorOrchestrator, ISubscriber<ProviderConfigResolverPublisher>
        {
            public string Name => "FailingOrchestrator";

            /// <summary>
            /// Throws during Load; the test then asserts that the hub still goes on to notify the
            /// other orchestrator.
            /// </summary>
            public bool Load() { throw new InvalidOperationException("load failed"); }

            public bool Start() { return true; }

            public bool Stop() { return true; }

            public void Notified(IPublisher<ProviderConfigResolverPublisher> publisher) { }
        }

        [Fact]
        public void HubStillNotifiesWhenOneOrchestratorFailsToLoad()
        {
            TestCloud.LoadSmartSupportManifest();
            var orchestrator = new TestOrchestrator();
            var hub = new ServiceMonitorOrchestratorImpl();

            hub.AttachOrchestrator(new FailingOrchestrator());
            hub.AttachOrchestrator(orchestrator);
            hub.LoadAndStartOrchestrator();
            hub.WaitOrchestratorTaskAndNotify();
            hub.StopOrchestrator();

            Assert.Contains("Notified", orchestrator.Calls);
        }

        private sealed class WorkerSubscriber : ISubscriber<SmartSupportConfigWorker>
        {
            /// <summary>
            /// When _leaves is true, the subscriber detaches itself from the worker while being
            /// notified.
            /// </summary>
            private readonly bool _leaves;
            public int Calls;

            public WorkerSubscriber(bool leaves) { _leaves = leaves; }

            public string Name => "WorkerSubscriber";

            public void Notified(IPublisher<SmartSupportConfigWorker> publisher)
            {
                Calls++;
                if (_leaves)
                    SmartSupportConfigWorker.Instance.Detach(this);
            }
        }

        [Fact]
        public void WorkerNotifiesEverySubscriberWhenOneDetachesItself()
        {
            // Detaching the first subscriber during Notify must neither skip the one attached
            // after it nor call anyone twice, which the two counts of 1 check.
            var leaving = new WorkerSubscriber(true);
            var staying = new WorkerSubscriber(false);
            SmartSupportConfigWorker.Instance.Attach(leaving);
            SmartSupportConfigWorker.Instance.Attach(staying);
            try
            {
                SmartSupportConfigWorker.Instance.Notify();

                Assert.Equal(1, leaving.Calls);
                Assert.Equal(1, staying.Calls);
            }
            finally
            {
                // Both are detached here as well, in case Notify fails before the leaving
                // subscriber removes itself.
                SmartSupportConfigWorker.Instance.Detach(leaving);
                SmartSupportConfigWorker.Instance.Detach(staying);
            }
        }

        /// <summary>
        /// From nonTechpulseDeployer-v1, oema disables battery, oemb disables camera and oemc
        /// disables audio, so the set disabled by every deployer is empty.
        /// </summary>
        [Fact]
        public void ProviderDisabledByOnlyOneDeployerIsNotDisabled()
        {
            // Three deployers, each disabling a different provider: none is disabled by all.
            Assert.Empty(new NonTechpulseDeployerHelper("oema", "oemb", "oemc").GetDisabledProviders());
        }
    }
}
