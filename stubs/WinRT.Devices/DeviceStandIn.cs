// Stand-in for the kernel drivers behind Windows.Devices.Custom: a device is a small in-memory state that a test or
// try sets. A code with a reply is answered at once with it; a call without an output buffer (a command) completes at
// once; any other call (an event wait) stays pending until Raise answers it, the caller cancels it or the device is
// unplugged. Every call is recorded with its input bytes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Buffer = Windows.Storage.Streams.Buffer;

namespace WinRT.Devices
{
    public sealed class DeviceStandIn
    {
        /// <summary>
        /// HRESULT of a call on an unplugged device (ERROR_INVALID_FUNCTION), the result the drivers give while their
        /// device goes away.
        /// </summary>
        public const int E_NODEVICE = unchecked((int)0x80070001);

        private readonly object m_lock = new object();
        private readonly Dictionary<uint, byte[]> m_replies = new Dictionary<uint, byte[]>();
        private readonly List<Pending> m_pending = new List<Pending>();
        private readonly List<KeyValuePair<uint, byte[]>> m_received = new List<KeyValuePair<uint, byte[]>>();
        private bool m_unplugged;

        public DeviceStandIn(Guid interfaceId, string id)
        {
            InterfaceId = interfaceId;
            Id = id;
        }

        public Guid InterfaceId { get; }

        public string Id { get; }

        /// <summary>
        /// Raised on the caller's thread for every call, with its control code and input bytes (null when none), so
        /// a try can act as the driver would (for instance answer a pending wait).
        /// </summary>
        public event Action<uint, byte[]> Called;

        /// <summary>
        /// The bytes a call with this code gets at once from now on.
        /// </summary>
        public void SetReply(uint controlCode, byte[] output)
        {
            lock (m_lock)
            {
                m_replies[controlCode] = output;
            }
        }

        /// <summary>
        /// Answers the oldest pending wait for this code with these bytes; false when none is pending.
        /// </summary>
        public bool Raise(uint controlCode, byte[] output)
        {
            lock (m_lock)
            {
                foreach (Pending pending in m_pending.Where(p => p.ControlCode == controlCode).ToList())
                {
                    m_pending.Remove(pending);
                    Fill(pending.Output, output);
                    if (pending.Source.TrySetResult(pending.Output.Length))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Waits until a call with this code is pending; false when none came within the timeout.
        /// </summary>
        public bool WaitPending(uint controlCode, int timeoutMs)
        {
            return SpinWait.SpinUntil(() => PendingCount(controlCode) > 0, timeoutMs);
        }

        public int PendingCount(uint controlCode)
        {
            lock (m_lock)
            {
                return m_pending.Count(p => p.ControlCode == controlCode && !p.Source.Task.IsCompleted);
            }
        }

        /// <summary>
        /// The calls received so far: control code and input bytes.
        /// </summary>
        public IList<KeyValuePair<uint, byte[]>> Received
        {
            get
            {
                lock (m_lock)
                {
                    return m_received.ToList();
                }
            }
        }

        internal void Call(uint controlCode, byte[] input, Buffer output, TaskCompletionSource<uint> source)
        {
            lock (m_lock)
            {
                if (m_unplugged)
                {
                    source.TrySetException(new COMException("The device is not connected.", E_NODEVICE));
                    return;
                }
                m_received.Add(new KeyValuePair<uint, byte[]>(controlCode, input));
                byte[] reply;
                if (m_replies.TryGetValue(controlCode, out reply))
                {
                    Fill(output, reply);
                    source.TrySetResult(output == null ? 0 : output.Length);
                }
                else if (output == null)
                {
                    source.TrySetResult(0);
                }
                else
                {
                    m_pending.Add(new Pending { ControlCode = controlCode, Output = output, Source = source });
                }
            }
            Called?.Invoke(controlCode, input);
        }

        internal void Unplug()
        {
            lock (m_lock)
            {
                m_unplugged = true;
                foreach (Pending pending in m_pending)
                {
                    pending.Source.TrySetException(new COMException("The device is not connected.", E_NODEVICE));
                }
                m_pending.Clear();
            }
        }

        private static void Fill(Buffer output, byte[] bytes)
        {
            if (output != null && bytes != null)
            {
                int count = Math.Min(bytes.Length, output.Data.Length);
                Array.Copy(bytes, output.Data, count);
                output.Length = (uint)count;
            }
        }

        private sealed class Pending
        {
            public uint ControlCode;
            public Buffer Output;
            public TaskCompletionSource<uint> Source;
        }
    }

    /// <summary>
    /// The devices plugged into this process, and the running watchers told of them.
    /// </summary>
    public static class DeviceRegistry
    {
        private static readonly object s_lock = new object();
        private static readonly List<DeviceStandIn> s_devices = new List<DeviceStandIn>();
        private static readonly List<DeviceWatcher> s_watchers = new List<DeviceWatcher>();

        public static void Plug(DeviceStandIn device)
        {
            List<DeviceWatcher> watchers;
            lock (s_lock)
            {
                s_devices.Add(device);
                watchers = s_watchers.Where(w => Matches(w, device)).ToList();
            }
            watchers.ForEach(w => w.OnAdded(device.Id));
        }

        public static void Unplug(DeviceStandIn device)
        {
            List<DeviceWatcher> watchers;
            lock (s_lock)
            {
                s_devices.Remove(device);
                watchers = s_watchers.Where(w => Matches(w, device)).ToList();
            }
            device.Unplug();
            watchers.ForEach(w => w.OnRemoved(device.Id));
        }

        internal static DeviceStandIn Find(string id)
        {
            lock (s_lock)
            {
                return s_devices.FirstOrDefault(d => d.Id == id);
            }
        }

        internal static List<DeviceStandIn> Watch(DeviceWatcher watcher)
        {
            lock (s_lock)
            {
                s_watchers.Add(watcher);
                return s_devices.Where(d => Matches(watcher, d)).ToList();
            }
        }

        internal static bool Unwatch(DeviceWatcher watcher)
        {
            lock (s_lock)
            {
                return s_watchers.Remove(watcher);
            }
        }

        private static bool Matches(DeviceWatcher watcher, DeviceStandIn device) =>
            watcher.Selector.IndexOf(device.InterfaceId.ToString("B"), StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
