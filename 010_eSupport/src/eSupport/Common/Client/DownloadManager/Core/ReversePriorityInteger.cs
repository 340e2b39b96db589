/*
 * Wraps an int so that comparison runs in reverse, making a larger priority sort before a smaller
 * one in any ascending sort.
 */
using System;

namespace eSupport.Common.Client.DownloadManager.Core
{
    public class ReversePriorityInteger : IComparable
    {
        private readonly int _priority;

        public ReversePriorityInteger(int priority)
        {
            this._priority = priority;
        }

        public int CompareTo(object obj)
        {
            ReversePriorityInteger objPriority = obj as ReversePriorityInteger;
            // A null argument or any other type throws instead of being ordered.
            if (objPriority == null)
                throw new InvalidCastException();

            // Example: comparing 5 with 3 returns -1, so 5 sorts first; equal priorities return 0.
            if (this._priority < objPriority._priority)
                return 1;
            else if (this._priority == objPriority._priority)
                return 0;
            else 
                return -1;
        }
    }
}
