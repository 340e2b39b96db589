using System;
using System.Linq;
using Windows.Devices.Custom;
using Windows.Storage.Streams;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace SurfaceDTX.Model
{
    /// <summary>
    /// Base class for collecting device driver events for specific IO control codes.  This class should not be directly exposed as public from the assembly.
    /// </summary>
    /// <typeparam name="O">The device driver's output buffer structure`</typeparam>
    internal class DriverEvent<O> where O : struct
    {
        /// <summary>
        /// Default output published when a driver event call fails.
        /// </summary>
        private static O g_defaultOut = new O();

        /// <summary>
        /// HRESULT carried by the aggregate exception when the wait ends because of a cancellation or disconnection.
        /// </summary>
        private const int COR_E_EXCEPTION = unchecked((int)0x80131500);

        /// <summary>
        /// Raised when an event is sent to the driver.  Allows keeping track of whether or not the driver is currently subscribed to a list.  For instance, telling the upper level it can (or cannot) subscribe to a new list.  
        /// </summary>
        public event EventHandler EventSent;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sidUmDevice">The device handle to be used to make device driver calls</param>
        /// <param name="ioctl">The IO control code used to communicate with the device drier</param>
        public DriverEvent(DriverDevice sidUmDevice, IOControlCode ioctl)
        {
            m_sidUmDevice = sidUmDevice;
            m_ioctl = ioctl;
        }

        /// <summary>
        /// Event that gets raised with each event from the device driver.  Subscribing to this
        /// event automatically starts collecting events from the device driver, and unsubscribing to all
        /// functions stops collecting events from the device driver.
        /// </summary>
        public event EventHandler<O> Event
        {
            add
            {
                if (m_event == null || m_eventLoopTask?.IsCompleted == true)
                {
                    // If nobody was subscribed to this event and somebody has just subscribed, then set up collection.
                    m_event += value;
                    // The first subscriber starts the loop on a thread-pool thread, and so does a
                    // later one once a failed wait has ended the loop. The loop keeps running until
                    // the last subscriber is removed or a wait fails.
                    m_eventLoopTask = Task.Run(EventLoop);
                }
                else
                {
                    lock (m_event)
                    {
                        // If somebody is already subscribed, then just register the new event, and let the current stream of events flow to the new subscriber.
                        m_event += value;
                    }
                }
            }
            remove
            {
                // A remove with no subscribers does nothing.
                if (m_event == null)
                {
                    return;   // Can't do anything, so just leave now.
                }
                lock (m_event)
                {
                    m_event -= value;
                    if (m_event == null && m_eventLoopTask != null)
                    {
                        // Stop the collection of events to the driver, synchronously.
                        m_operation?.Cancel();
                        // Blocks the unsubscribing thread until the loop has seen the cancellation
                        // and exited, unless the removal runs on the loop itself.
                        if (Task.CurrentId != m_eventLoopTask.Id)
                        {
                            m_eventLoopTask.Wait();
                            m_eventLoopTask.Dispose();
                        }
                        m_eventLoopTask = null;
                    }
                }
            }
        }

        /// <summary>
        /// Long-running continuation task for collection of events and publishing to upper levels.
        /// </summary>
        private void EventLoop()
        {
            while (m_event != null)
            {
                try
                {
                    // A new buffer is made on each pass so a published value is never overwritten
                    // by the next request.
                    var outputBuf = new Windows.Storage.Streams.Buffer((uint)Marshal.SizeOf<O>());   /// Create a buffer with the output structure size to capture IO control code data.
                    // Stored before waiting so the remove accessor can cancel exactly this pending
                    // request.
                    m_operation = m_sidUmDevice.EventWait(m_ioctl, outputBuf);
                    if (m_event == null)
                    {
                        m_operation.Cancel();
                        break;
                    }
                    // Raised on every pass, after the request is issued and before the wait, so
                    // listeners know the driver now holds a pending request for this code.
                    EventSent?.Invoke(this, null);
                    m_operation.AsTask().Wait();
                    // We have just woken up from a driver event call, so check to see if there is still anybody to publish events to.
                    if (m_event == null)    // The event has been removed in another thread, so we should not publish and break out of the continuation task.
                    {
                        break;
                    }

                    // Publish the event.
                    byte[] outputAsBytes = new byte[outputBuf.Length];   /// Go back to getting device data as bytes.
                    var reader = DataReader.FromBuffer(outputBuf);
                    reader.ReadBytes(outputAsBytes);
                    GCHandle outputHandle = GCHandle.Alloc(outputAsBytes, GCHandleType.Pinned);
                    try
                    {
                        // m_event is read once here, so a subscriber removed just before still
                        // misses this value.
                        m_event?.Invoke(this, (O)Marshal.PtrToStructure(outputHandle.AddrOfPinnedObject(), typeof(O)));  /// Copy the bytes to memory in a blittable structure and return the structure.
                    }
                    finally
                    {
                        outputHandle.Free();
                    }
                }
                catch (AggregateException e)
                {
                    // Cancellation or disconnection ends the loop. The HResult checked is the
                    // AggregateException's own, so any other failed wait ends it too; the next
                    // subscription starts it again.
                    if (e.InnerException is TaskCanceledException || (e.InnerException != null && e.HResult == COR_E_EXCEPTION))
                    {
                        // The above is whenthe user removes the event subscription, or the device disconnects.
                        break;
                    }
                }
                catch (Exception)
                {
                    // We have just woken up from a driver event call, so check to see if there is still any subscriber to publish events to. 
                    var eventToBroadcast = m_event;
                    // With no subscriber left, nothing is published and the loop ends.
                    if (eventToBroadcast == null)
                    {
                        break;
                    }
                    // Any other failure is reported as an all-default O, and then another wait is
                    // issued.
                    eventToBroadcast.Invoke(this, g_defaultOut);
                }
            }
        }

        /// <summary>
        /// Remove all event subscriptions.
        /// </summary>
        public void UnsubscribeAll()
        {
            if (m_event != null)
            {
                lock(m_event)
                {
                    // The invocation list is a copy, so removing handlers while walking it is
                    // allowed.
                    var invocationList = m_event.GetInvocationList();
                    for (int i = invocationList.Length - 1; i >= 0; i--)
                    {
                        // Goes through the Event remove accessor so the last removal cancels and
                        // joins the loop.
                        Event -= (EventHandler<O>)invocationList[i];
                    }
                }
            }
        }

        //
        // Member data and Constants
        //
        private DriverDevice m_sidUmDevice;
        private IOControlCode m_ioctl;
        private IAsyncOperation<uint> m_operation;
        private EventHandler<O> m_event;
        private Task m_eventLoopTask;
    }
}
