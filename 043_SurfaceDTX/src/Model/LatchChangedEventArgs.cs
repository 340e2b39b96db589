namespace SurfaceDTX.Model
{
    using System;

    /// <summary>
    /// The Event args that are passed when the doc's latches change.
    /// </summary>
    public class LatchChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating what is the new latch status.
        /// </summary>
        public LatchStatusType LatchStatus { get; set; }

        /// <summary>
        /// Always false when raised by MockLatch; handlers can use it to tell quiet status updates
        /// from ones to announce.
        /// </summary>
        public bool IsSilent { get; set; }
    }
}
