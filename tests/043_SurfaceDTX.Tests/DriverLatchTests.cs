using System;
using System.Collections.Generic;
using System.Linq;
using SurfaceDTX.Model;
using Windows.Devices.Custom;
using WinRT.Devices;
using Xunit;

namespace SurfaceDTX.Tests
{
    public class DriverLatchTests : IDisposable
    {
        /// <summary>
        /// The devices this test plugged. A test that unplugs a device itself also removes it here,
        /// so Dispose does not unplug it a second time.
        /// </summary>
        private readonly List<DeviceStandIn> m_plugged = new List<DeviceStandIn>();
        private readonly DriverLatch m_latch = new DriverLatch();

        private DeviceStandIn Plug(string id)
        {
            var device = new DeviceStandIn(Device.Latch, id);
            DeviceRegistry.Plug(device);
            m_plugged.Add(device);
            return device;
        }

        /// <summary>
        /// xUnit builds a new instance for each test and calls Dispose after it. The latch is
        /// disposed first, and then every device still listed here is unplugged.
        /// </summary>
        public void Dispose()
        {
            m_latch.Dispose();
            m_plugged.ForEach(DeviceRegistry.Unplug);
        }

        [Fact]
        public void Commands_GoToTheDriverAsCommandNumberAndTimeout()
        {
            DeviceStandIn device = Plug("latch-commands");
            m_latch.Start();
            Assert.True(m_latch.IsDevicePresent);

            m_latch.OpenLatch(5000);
            m_latch.RequestDetachButtonPress();
            m_latch.CancelDetachButtonPress();

            // Each command is two 32-bit ints: the command number, then the timeout.
            // OpenLatch(5000) gives (1, 5000), the detach request gives (3, 0) and the cancel
            // gives (4, 0). Only LatchCommand calls are kept, so the status queries made at Start
            // are not counted.
            Assert.Equal(
                new[] { Device.Ints(1, 5000), Device.Ints(3, 0), Device.Ints(4, 0) },
                device.Received.Where(c => c.Key == Device.LatchCommand).Select(c => c.Value));
        }

        /// <summary>
        /// The status reply is three ints: status, left side, right side. When the status is not
        /// Mismatched, the sides are ignored (first row: Closed despite Opened/Opened). When it is
        /// Mismatched, the result is one of the two sides, for example FailedToUnlock wins over
        /// Opened.
        /// </summary>
        [Theory]
        [InlineData(LatchStatusType.LatchStatusClosed, LatchStatusType.LatchStatusOpened, LatchStatusType.LatchStatusOpened, LatchStatusType.LatchStatusClosed)]
        [InlineData(LatchStatusType.LatchStatusMismatched, LatchStatusType.LatchStatusOpened, LatchStatusType.LatchStatusClosed, LatchStatusType.LatchStatusClosed)]
        [InlineData(LatchStatusType.LatchStatusMismatched, LatchStatusType.LatchStatusClosed, LatchStatusType.LatchStatusOpened, LatchStatusType.LatchStatusClosed)]
        [InlineData(LatchStatusType.LatchStatusMismatched, LatchStatusType.LatchStatusFailedToUnlock, LatchStatusType.LatchStatusOpened, LatchStatusType.LatchStatusFailedToUnlock)]
        public void LatchStatus_ReportsAMismatchAsTheLaterSideInThePriorityList(LatchStatusType status, LatchStatusType left, LatchStatusType right, LatchStatusType expected)
        {
            DeviceStandIn device = Plug("latch-status");
            // The reply is set before Start, so every status query the latch makes gets these
            // bytes.
            device.SetReply(Device.LatchStatus, Device.Ints(status, left, right));
            m_latch.Start();

            Assert.Equal(expected, m_latch.LatchStatus);
        }

        [Fact]
        public void LatchStatus_WithoutDevice_Throws()
        {
            // No device is plugged, yet Start still completes. Reading LatchStatus is what throws.
            m_latch.Start();

            Assert.False(m_latch.IsDevicePresent);
            Assert.Throws<InvalidOperationException>(() => m_latch.LatchStatus);
        }

        [Fact]
        public void LatchChanged_PublishesDriverEventsUntilTheLastHandlerLeaves()
        {
            DeviceStandIn device = Plug("latch-changed");
            m_latch.Start();
            var received = new List<LatchChangedEventArgs>();
            // Events arrive on another thread, so the list is locked both here and in the polling
            // check.
            EventHandler<LatchChangedEventArgs> handler = (s, e) => { lock (received) received.Add(e); };

            m_latch.LatchChanged += handler;
            // Raising before the latch's request is pending would answer nothing.
            Assert.True(device.WaitPending(Device.LatchChanged, 5000));
            device.Raise(Device.LatchChanged, Device.Ints(LatchStatusType.LatchStatusMismatched, LatchStatusType.LatchStatusOpened, LatchStatusType.LatchStatusClosed));
            Assert.True(Device.Until(() => { lock (received) return received.Count == 1; }));
            // Mismatched with Opened and Closed resolves to Closed, by the same rule as the theory
            // above.
            Assert.Equal(LatchStatusType.LatchStatusClosed, received[0].LatchStatus);
            Assert.False(received[0].IsSilent);

            m_latch.LatchChanged -= handler;
            // Removing the last handler withdraws the pending request. Nothing is left to answer,
            // so a later Raise returns false.
            Assert.Equal(0, device.PendingCount(Device.LatchChanged));
            Assert.False(device.Raise(Device.LatchChanged, Device.Ints(LatchStatusType.LatchStatusOpened, 0, 0)));
        }

        [Fact]
        public void LatchChanged_LastHandlerLeavingBeforeAnyRequest_StopsTheLoop()
        {
            // No device: the loop never gets a request to the driver that the leaving handler could cancel.
            m_latch.Start();
            EventHandler<LatchChangedEventArgs> handler = (s, e) => { };

            m_latch.LatchChanged += handler;

            // The test passes only if the removal returns without an exception.
            Assert.Null(Record.Exception(() => m_latch.LatchChanged -= handler));
        }

        [Fact]
        public void LatchChanged_LastHandlerLeavingFromItsOwnEvent_Returns()
        {
            DeviceStandIn device = Plug("latch-leave");
            m_latch.Start();
            var left = new System.Threading.ManualResetEventSlim();
            EventHandler<LatchChangedEventArgs> handler = null;
            // The handler removes itself from inside its own event. left.Wait times out if that
            // removal never returns.
            handler = (s, e) => { m_latch.LatchChanged -= handler; left.Set(); };

            m_latch.LatchChanged += handler;
            Assert.True(device.WaitPending(Device.LatchChanged, 5000));
            device.Raise(Device.LatchChanged, Device.Ints(LatchStatusType.LatchStatusOpened, 0, 0));

            Assert.True(left.Wait(5000));
            // Once the handler has left, the loop makes no new request.
            Assert.True(Device.Until(() => device.PendingCount(Device.LatchChanged) == 0));
        }

        [Fact]
        public void DriverEvent_LaterHandler_RestartsTheLoopAFailedWaitEnded()
        {
            DeviceStandIn first = Plug("event-first");
            DeviceStandIn second = Plug("event-second");
            using (var driver = new DriverDevice(Device.Latch))
            {
                driver.Start();
                // Built the same way as Device.Code, so this is the LatchChanged control code.
                var latchChanged = new DriverEvent<uint>(driver, new IOControlCode(0x8000, 0x812, IOControlAccessMode.Read, IOControlBufferingMethod.Buffered));
                latchChanged.Event += (s, e) => { };
                Assert.True(first.WaitPending(Device.LatchChanged, 5000));

                // The pending wait fails and ends the loop while the first handler stays.
                DeviceRegistry.Unplug(first);
                m_plugged.Remove(first);
                // The private loop task is read by reflection. It must complete after the unplug
                // makes the pending wait fail.
                var loop = typeof(DriverEvent<uint>).GetField("m_eventLoopTask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                Assert.True(Device.Until(() => ((System.Threading.Tasks.Task)loop.GetValue(latchChanged)).IsCompleted));
                // A handler added after the loop has ended starts a new wait, which now lands on
                // the second device.
                latchChanged.Event += (s, e) => { };

                Assert.True(second.WaitPending(Device.LatchChanged, 5000));
                // Handlers are cleared before the using block disposes the driver.
                latchChanged.UnsubscribeAll();
            }
        }

        [Fact]
        public void DetachStateChanged_AnnouncesItsWaitAndDeliversTheReplayedState()
        {
            DeviceStandIn device = Plug("latch-detach");
            // As the driver does: a detach-state request answers the pending detach wait with the current state.
            device.Called += (code, input) =>
            {
                // Called fires for each control call, with its code and input.
                if (code == Device.DetachState)
                {
                    device.Raise(Device.DetachChanged, Device.Ints(DetachStateType.DetachStateAttachedBd));
                }
            };
            m_latch.Start();
            int ready = 0;
            var states = new List<DetachStateType>();
            // Counted by polling below. The test expects exactly one notice once the detach wait
            // is pending.
            m_latch.CanSubscribeToLatchChanged += (s, e) => ready++;

            // Subscribing is what starts the detach wait.
            m_latch.DetachStateChanged += (s, e) => { lock (states) states.Add(e.DetachState); };
            Assert.True(device.WaitPending(Device.DetachChanged, 5000));
            Assert.True(Device.Until(() => ready == 1));
            // This request makes the Called handler answer the pending detach wait with
            // AttachedBd, which is the first state delivered.
            m_latch.RequestDetachStateChangeEvent();
            Assert.True(Device.Until(() => { lock (states) return states.Count == 1; }));
            // The state is only delivered if the loop has put a new detach wait in place after the
            // first answer.
            device.Raise(Device.DetachChanged, Device.Ints(DetachStateType.DetachStateButtonPress));

            Assert.True(Device.Until(() => { lock (states) return states.Count == 2; }));
            Assert.Equal(new List<DetachStateType> { DetachStateType.DetachStateAttachedBd, DetachStateType.DetachStateButtonPress }, states);
        }

        [Fact]
        public void RemovingTheDeviceInUse_OpensTheNextOne()
        {
            DeviceStandIn first = Plug("latch-first");
            DeviceStandIn second = Plug("latch-second");
            // Only the second device answers the status query, with Opened, so the final status
            // shows which device is open.
            second.SetReply(Device.LatchStatus, Device.Ints(LatchStatusType.LatchStatusOpened, 0, 0));
            m_latch.Start();
            var presence = new List<bool>();
            m_latch.IsDevicePresentChanged += (s, e) => presence.Add(e.Present);

            // The presence list is checked right after Unplug with no polling. Both the absent and
            // present events must be raised before Unplug returns.
            DeviceRegistry.Unplug(first);
            m_plugged.Remove(first);

            Assert.Equal(new[] { false, true }, presence);
            Assert.Equal(LatchStatusType.LatchStatusOpened, m_latch.LatchStatus);
        }
    }
}
