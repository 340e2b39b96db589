/*
 * Items sit unsorted in one list behind its own lock: Enqueue appends, and Dequeue scans the whole
 * list for the greatest key and removes it, so each dequeue costs time in proportion to the count.
 */
using System;
using System.Collections.Generic;

namespace eSupport.Common.Client.DownloadManager.Core
{
    /// <summary>
    /// Dequeues the item of the greatest priority (by IComparable); items of equal priority come
    /// out in the order they were queued.
    /// </summary>
    public class PriorityQueue
    {
        private readonly List<KeyValuePair<IComparable, object>> _items = new List<KeyValuePair<IComparable, object>>();

        public int Count
        {
            // Read under the same lock as the changes.
            get { lock (_items) return _items.Count; }
        }

        public void Enqueue(object item, IComparable priority)
        {
            lock (_items)
                _items.Add(new KeyValuePair<IComparable, object>(priority, item));
        }

        public object Dequeue()
        {
            lock (_items)
            {
                if (_items.Count == 0)
                    throw new InvalidOperationException("The queue is empty.");
                int best = 0;
                for (int i = 1; i < _items.Count; i++)
                {
                    // Strict > keeps the earliest of equal keys: for priorities 2, 5, 5 the first
                    // 5 queued wins.
                    if (_items[i].Key.CompareTo(_items[best].Key) > 0)
                        best = i;
                }
                object item = _items[best].Value;
                _items.RemoveAt(best);
                return item;
            }
        }
    }
}
